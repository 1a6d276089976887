using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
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
    /// The program's main window on its own thread, created as the program creates it, and
    /// everything the program prints (the web view stand-in prints each script as "JS> script").
    /// </summary>
    static class App
    {
        private static readonly Capture output = new Capture();
        internal static WebView WebView;
        private static MainForm window;

        static App()
        {
            Console.SetOut(output);
            // The window's thread must not touch this class's fields while it is being set up.
            ManualResetEvent ready = new ManualResetEvent(false);
            MainForm form = null;
            Thread ui = new Thread(() =>
            {
                form = new MainForm();
                IntPtr handle = form.Handle;
                ready.Set();
                Application.Run(form);
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ready.WaitOne();
            window = form;
            WebView = form.webView;
        }

        /// <summary>
        /// Collects what is printed, from any thread.
        /// </summary>
        private class Capture : StringWriter
        {
            public override void Write(char value)
            {
                lock (this) base.Write(value);
            }

            public override void Write(string value)
            {
                lock (this) base.Write(value);
            }

            public override void Write(char[] buffer, int index, int count)
            {
                lock (this) base.Write(buffer, index, count);
            }
        }

        /// <summary>
        /// Waits until the window's thread has run all that was handed to it so far.
        /// </summary>
        internal static void Flush()
        {
            window.Invoke(new MethodInvoker(() => { }));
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

    /// <summary>
    /// The device: a listener on loopback that ConnectTool is pointed at. It keeps every byte it
    /// receives and, with handshake, answers the program's parameter request chain (04 00 01,
    /// then 24 00 n) a little over the program's 50 ms send gap apart.
    /// </summary>
    class TestDevice : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<byte> received = new List<byte>();
        private Socket socket;
        private readonly bool handshake;
        internal int Connections;
        internal int Disconnects;

        internal TestDevice(bool handshake = true)
        {
            this.handshake = handshake;
            // The window first: it points ConnectTool at the address in its settings.
            RuntimeHelpers.RunClassConstructor(typeof(App).TypeHandle);
            listener.Start();
            ConnectTool.GetConnectTool().Init("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A device that the page has connected to, with the request chain answered.
        /// </summary>
        internal static TestDevice Connected()
        {
            TestDevice device = new TestDevice();
            int mark = App.Mark();
            App.WebView.Call("webToApp(0xfe)");
            Assert.True(App.WaitFor("JS> is_connect(1)", mark));
            return device;
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    Socket s = listener.AcceptSocket();
                    socket = s;
                    Interlocked.Increment(ref Connections);
                    byte[] buf = new byte[1024];
                    int n, scanned;
                    lock (received) scanned = received.Count;
                    // A link the program reset ends here; the device goes on to the next one.
                    try
                    {
                        while ((n = s.Receive(buf)) > 0)
                        {
                            byte[] frames;
                            lock (received)
                            {
                                received.AddRange(buf.Take(n));
                                frames = received.Skip(scanned).ToArray();
                            }
                            for (int i = 0; i + 7 <= frames.Length; i++, scanned++)
                            {
                                if (handshake && frames[i] == 0xA5 && frames[i + 1] == 0x5A && frames[i + 3] == 0x00 && frames[i + 5] == 0x00
                                    && (frames[i + 4] == 0x04 && frames[i + 6] == 0x01 || frames[i + 4] == 0x24))
                                {
                                    Thread.Sleep(100);
                                    Send(frames[i + 4], 0x00, frames[i + 4] == 0x04 ? (byte)0x00 : frames[i + 6]);
                                }
                            }
                        }
                    }
                    catch (SocketException)
                    {
                    }
                    Interlocked.Increment(ref Disconnects);
                }
            }
            catch (Exception)
            {
                // Stopped by Dispose, or the link was closed.
            }
        }

        /// <summary>
        /// Sends payload framed as a device frame.
        /// </summary>
        internal void Send(params byte[] payload)
        {
            SendRaw(App.DeviceFrame(payload));
        }

        internal void SendRaw(params byte[] frame)
        {
            socket.Send(frame);
        }

        internal byte[] Received()
        {
            lock (received) return received.ToArray();
        }

        /// <summary>
        /// Waits until bytes have been received, in this order, anywhere in what came.
        /// </summary>
        internal bool WaitFor(params byte[] bytes)
        {
            return WaitFrom(0, bytes);
        }

        internal bool WaitFrom(int from, params byte[] bytes)
        {
            return App.Until(() => IndexOf(bytes, from) >= 0);
        }

        /// <summary>
        /// Answers the last block of the request chain and waits for the program to take it
        /// (its reply is the request 04 00 00), so that the program's 8 s fallback request does
        /// not reach a later test's device.
        /// </summary>
        internal void EndRequestChain()
        {
            int from = Received().Length;
            Send(0x24, 0x00, 0x04);
            Assert.True(WaitFrom(from, PackageTool.PackageSend(new byte[] { 0x04, 0x00, 0x00 })));
            App.Flush();
        }

        internal int IndexOf(byte[] bytes, int from = 0)
        {
            byte[] all = Received();
            for (int i = from; i + bytes.Length <= all.Length; i++)
            {
                if (all.Skip(i).Take(bytes.Length).SequenceEqual(bytes)) return i;
            }
            return -1;
        }

        /// <summary>
        /// The device goes away without a word.
        /// </summary>
        internal void Drop()
        {
            listener.Stop();
            socket.Close();
        }

        public void Dispose()
        {
            Command.disConnectMcu();
            listener.Stop();
            if (socket != null) socket.Close();
        }
    }
}
