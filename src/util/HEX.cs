using System;
using System.Text;

namespace VALLEMEX.util
{
    class HEX
    {
        /// <summary>
        /// Hex text of bytes[start..end), end exclusive, for example "5A A5 05".
        /// </summary>
        public static String ToHexString(byte[] bytes, int start, int end)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = start; i < end; i++)
            {
                sb.Append(bytes[i].ToString("X2")).Append(' ');
            }
            return sb.ToString().TrimEnd();
        }
    }
}
