// Stand-in for the Miniblink web view's JavaScript values: the arguments of a typed call,
// converted as JavaScript would convert them.
using System;
using System.Globalization;

namespace Kyozy.MiniblinkNet
{
    public class JsValue
    {
        /// <summary>
        /// A double, a string, or null for undefined (an argument the call did not pass).
        /// </summary>
        private readonly object value;

        private JsValue(object value)
        {
            this.value = value;
        }

        public static int ArgCount(IntPtr es)
        {
            return WebView.ArgsOf(es).Length;
        }

        public static JsValue Arg(IntPtr es, int i)
        {
            object[] args = WebView.ArgsOf(es);
            return new JsValue(i < args.Length ? args[i] : null);
        }

        public int ToInt32(IntPtr es)
        {
            double d = ToDouble();
            return double.IsNaN(d) || double.IsInfinity(d) ? 0 : unchecked((int)(long)d);
        }

        public float ToFloat(IntPtr es)
        {
            return (float)ToDouble();
        }

        public string ToString(IntPtr es)
        {
            if (value is double)
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            return value == null ? "undefined" : (string)value;
        }

        private double ToDouble()
        {
            if (value is double)
            {
                return (double)value;
            }
            string s = value == null ? null : ((string)value).Trim();
            double d;
            if (s == "")
            {
                return 0;
            }
            return s != null && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : double.NaN;
        }
    }
}
