// Stand-in for the Miniblink web view (a Windows-only browser engine): nothing is rendered.
// Scripts that the program runs are printed as "JS> script"; calls that the page would make are
// typed on standard input, one a line, such as webToApp(0x10, 1, '1_1000_-3.5_0_0_0').
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace Kyozy.MiniblinkNet
{
    /// <summary>
    /// A function bound for the page; es stands for the call's arguments, read with JsValue.
    /// </summary>
    public delegate void JsFunction(IntPtr es, IntPtr param);

    public class WebView
    {
        private static readonly Regex CallPattern = new Regex(@"^\s*(\w+)\s*\((.*)\)\s*;?\s*$");
        private readonly Dictionary<string, JsFunction> functions = new Dictionary<string, JsFunction>();
        private Control owner;

        /// <summary>
        /// Binds the view to its window and starts reading typed calls from standard input.
        /// </summary>
        public void Bind(Control control)
        {
            owner = control;
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    try
                    {
                        Call(line);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("WebView: " + line + " failed: " + e);
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void BindFunction(string name, JsFunction function)
        {
            functions[name] = function;
        }

        public void LoadFile(string path)
        {
            Console.WriteLine("WebView: page loaded " + path);
        }

        public void RunJS(string script)
        {
            Console.WriteLine("JS> " + script);
        }

        /// <summary>
        /// Runs one call written as the page would make it, on the bound window's thread. Returns
        /// false, after printing why, when the line does not parse or names no bound function.
        /// </summary>
        public bool Call(string line)
        {
            Match m = CallPattern.Match(line);
            JsFunction function;
            object[] args;
            if (!m.Success || (args = ParseArgs(m.Groups[2].Value)) == null)
            {
                Console.WriteLine("WebView: cannot parse " + line);
                return false;
            }
            if (!functions.TryGetValue(m.Groups[1].Value, out function))
            {
                Console.WriteLine("WebView: no function " + m.Groups[1].Value);
                return false;
            }
            GCHandle handle = GCHandle.Alloc(args);
            try
            {
                MethodInvoker call = () => function(GCHandle.ToIntPtr(handle), IntPtr.Zero);
                if (owner != null && owner.InvokeRequired)
                {
                    owner.Invoke(call);
                }
                else
                {
                    call();
                }
            }
            finally
            {
                handle.Free();
            }
            return true;
        }

        internal static object[] ArgsOf(IntPtr es)
        {
            return (object[])GCHandle.FromIntPtr(es).Target;
        }

        /// <summary>
        /// Numbers (decimal, 0x hex, with a fraction) become doubles; quoted text becomes a string.
        /// </summary>
        private static object[] ParseArgs(string text)
        {
            List<object> args = new List<object>();
            int i = 0;
            while (i < text.Length)
            {
                while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
                if (i == text.Length && args.Count == 0) break;
                if (i < text.Length && (text[i] == '\'' || text[i] == '"'))
                {
                    int end = text.IndexOf(text[i], i + 1);
                    if (end < 0) return null;
                    args.Add(text.Substring(i + 1, end - i - 1));
                    i = end + 1;
                }
                else
                {
                    int end = text.IndexOf(',', i);
                    if (end < 0) end = text.Length;
                    string token = text.Substring(i, end - i).Trim();
                    long hex;
                    double number;
                    if (token.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                        && long.TryParse(token.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hex))
                    {
                        args.Add((double)hex);
                    }
                    else if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    {
                        args.Add(number);
                    }
                    else
                    {
                        return null;
                    }
                    i = end;
                }
                while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
                if (i < text.Length && text[i++] != ',') return null;
            }
            return args.ToArray();
        }
    }
}
