using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Kyozy.MiniblinkNet;
using VALLEMEX.socket;
using Xunit;

// The tests share Command's and ConnectTool's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALLEMEX.Tests
{
    /// <summary>
    /// The program's window on its own thread, as the program runs it, and everything the
    /// program prints (the web view stand-in prints each script as "JS> script").
    /// </summary>
    static class App
    {
        private static readonly StringWriter output = new StringWriter();
        internal static WebView WebView;

        static App()
        {
            Console.SetOut(TextWriter.Synchronized(output));
            // The window's thread must not touch this class's fields while it is being set up.
            ManualResetEvent ready = new ManualResetEvent(false);
            WebView webView = null;
            Thread ui = new Thread(() =>
            {
                Form form = new Form();
                webView = new WebView();
                webView.Bind(form);
                webView.BindFunction("webToApp", Command.HandWebToMcuCmds);
                ConnectTool.GetConnectTool().setWebView(webView, form);
                IntPtr handle = form.Handle;
                ready.Set();
                Application.Run(form);
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ready.WaitOne();
            WebView = webView;
        }

        internal static int Mark()
        {
            lock (output) return output.GetStringBuilder().Length;
        }

        internal static string Since(int mark)
        {
            lock (output) return output.GetStringBuilder().ToString(mark, output.GetStringBuilder().Length - mark);
        }

        /// <summary>
        /// Waits until text has been printed after mark.
        /// </summary>
        internal static bool WaitFor(string text, int mark, int ms = 5000)
        {
            return Until(() => Since(mark).Contains(text), ms);
        }

        internal static int Count(string text, int mark)
        {
            string s = Since(mark);
            int n = 0;
            for (int i = s.IndexOf(text); i >= 0; i = s.IndexOf(text, i + 1)) n++;
            return n;
        }

        internal static bool Until(Func<bool> condition, int ms = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// A device frame: 5A A5, length, 00, payload, checksum (byte sum of the payload).
        /// </summary>
        internal static byte[] DeviceFrame(params byte[] payload)
        {
            byte[] frame = new byte[] { 0x5A, 0xA5, (byte)(payload.Length + 2), 0x00 }.Concat(payload).ToArray();
            return frame.Concat(new[] { (byte)payload.Sum(b => b) }).ToArray();
        }
    }
}
