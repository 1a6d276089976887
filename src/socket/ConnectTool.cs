/*
 * Owns the single TCP link to the device and bridges it to the embedded web page. Init sets the
 * endpoint and setWebView sets the page and form; both must be called before Connect. Connect runs
 * a background retry loop and, on success, starts ReadData's polling reader, which feeds
 * RecvBuffer and from there PackageTool.Parse. Outgoing frames go through SendDataToMcu. Results
 * go to the page as JavaScript, always posted to the form's UI thread. The flags isConnecting and
 * isRead are shared between these threads and Close, and they stop the retry loop and the reader.
 */
using VALLEMEX.util;
using Kyozy.MiniblinkNet;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace VALLEMEX.socket
{
    class ConnectTool
    {
        /// <summary>
        /// Created lazily by GetConnectTool on its first call, so later callers share one instance.
        /// </summary>
        private static ConnectTool connectTool;

        /// <summary>
        /// Counts the failures left in one auto-connect run; it is reset to 100 at the start of
        /// each run and when a run gives up.
        /// </summary>
        private int autoConNum = 100;

        private TcpClient tcpClient;
        private WebView webView;
        private Form mWin;
        private bool isRead;
        private bool isConnecting;
        private RecvBuffer recvbuf;
        private String ip;
        private int port;

        public ConnectTool()
        {

        }

        public static ConnectTool GetConnectTool()
        {
            if (connectTool == null)
            {
                connectTool = new ConnectTool();
            }
            return connectTool;
        }
        public string IP { get { return this.ip; } }
        public int Port { get { return this.port; } }

        public void Init(String ip, int port)
        {
            this.ip = ip;
            this.port = port;
        }

        public void setWebView(WebView web, Form form)
        {
            this.webView = web;
            this.mWin = form;
        }

        public void Connect(bool autoconnect)
        {
            if (isConnecting)
            {
                Console.WriteLine("is connecting! return");
                return;
            }
            // Set before the thread starts, so a second Connect during the 3 s wait returns, and
            // again inside it, as a Close during the wait does not cancel the attempt.
            this.isConnecting = true;

            new Thread(() =>
            {
                if (autoconnect)
                {
                    Thread.Sleep(3000);
                }
                this.isConnecting = true;
                // Starts true, so leaving the loop without any failed attempt still counts as
                // connected.
                Boolean isConn = true;
                int i = 0;
                autoConNum = 100;
                while (this.isConnecting)
                {
                    i++;
                    try
                    {
                        Console.WriteLine("begin connect ip=" + this.ip + " port=" + this.port + " for count=" + i);
                        tcpClient = new TcpClient();
                        tcpClient.SendTimeout = 3000;
                        // SendTimeout affects only sends; Connect itself blocks for as long as the
                        // socket stack allows.
                        tcpClient.Connect(this.ip, this.port);
                        this.isRead = true;
                        ReadData();
                        this.isConnecting = false;
                        isConn = true;
                    }
                    catch (System.Exception e)
                    {
                        Console.WriteLine("connect ip=" + this.ip + " port=" + this.port + " autoc=" + autoconnect + " fail! e=" + e);
                        // With autoconnect, up to 100 failed attempts are made, with 3 s sleeps
                        // after the first 99. Adding the initial 3 s wait, a run that never
                        // connects takes about 300 s plus the time each connect attempt needs.
                        tcpClient.Close();
                        isConn = false;
                        if (!autoconnect)
                        {
                            this.isConnecting = false;
                        }
                        else
                        {
                            autoConNum--;
                            if (autoConNum > 0)
                            {
                                Thread.Sleep(3000);
                            }
                            else
                            {
                                autoConNum = 100;
                                this.isConnecting = false;
                                break;
                            }
                        }
                    }
                }
                Console.WriteLine(">>>Connect Thread exit!!!");
                 // Runs on the UI thread. On success it asks Command for the UI parameters; on
                 // failure it tells the page is_connect(0). If mWin was never set, no result is
                 // reported at all.
                 MethodInvoker method = delegate {
                                  if(isConn)
                                    Command.ReqUIParams(true);
                                  else
                                    webView.RunJS("is_connect(0)");
                              };
                 if(mWin!=null)
                mWin.BeginInvoke(method);
                 
            }).Start();
        }


        /// <summary>
        /// Starts a polling reader: each received chunk goes into a fresh RecvBuffer, which splits
        /// and dispatches complete packets. A new buffer per connection drops leftover bytes from
        /// the previous link. The reader keeps to this connection's socket, and ends when that
        /// socket is closed or fails.
        /// </summary>
        private void ReadData()
        {
            this.recvbuf = new RecvBuffer(new RecvBuffer.Splitter());
            Socket socket = tcpClient.Client;
            new Thread(() =>
            {
                try
                {
                    while (this.isRead)
                    {
                        if (socket.Available > 0)
                        {
                            byte[] bytes = new byte[512];
                            int recvLen = socket.Receive(bytes);
                            if (recvLen != 0)
                            {
                                Console.WriteLine(">>>RADE ALL:" + HEX.ToHexString(bytes, 0, recvLen));
                                this.recvbuf.Append(bytes, 0, recvLen);
                            }
                        }
                        else
                        {
                            Thread.Sleep(50);
                        }
                    }
                } catch (Exception e) when (e is SocketException || e is ObjectDisposedException) {
                    Console.WriteLine("read error=" + e.Message);
                }
                Console.WriteLine(">>>RADE Thread exit!!!");

            }).Start();
        }

        public void sendConnected(int type)
        {
            // BeginInvoke puts RunJS on the form's thread, so this can be called from socket
            // threads; mWin must already be set.
            mWin.BeginInvoke(new Action(() =>
            {
                webView.RunJS("is_connect(" + type + ")");
            }));
        }

        public void Close()
        {
            // Clearing this ends the retry loop in Connect after its current attempt or sleep.
            this.isConnecting = false;
            // isRead is only true after a successful connect, so Close does nothing to the socket
            // while no link was ever made.
            if (this.isRead)
            {
                // Cleared first so the reader loop stops polling. If it is mid-read, disposing the
                // socket below raises an exception that the reader catches.
                this.isRead = false;
                if (tcpClient.Client != null && tcpClient.Client.Connected == true)
                {
                    Console.WriteLine("Close Sockdet connected=" + tcpClient.Connected);
                    try
                    {
                        tcpClient.Client.Disconnect(true);

                    } catch (Exception e) {
                        Console.WriteLine("close error=" + e);
                    }
                }
                tcpClient.Close();
                // Set to null so SendDataToMcu reports the link as down instead of using a
                // disposed client.
                tcpClient = null;
            }
        }

        public void resetFactory()
        {
            // Only acts when called off the UI thread. A call made on the UI thread, or before
            // setWebView, does nothing.
            if (mWin != null && mWin.InvokeRequired)
            {

                // Close and then Connect(true) run in this order on the UI thread. The reconnect
                // therefore starts on a cleared state and first waits 3 s.
                mWin.BeginInvoke(new Action(() =>
                {
                    Console.WriteLine("resetFactory...");
                    this.Close();
                    this.Connect(true);
                }));
            }
        }

        public Boolean SendDataToMcu(byte[] data)
        {
            // Index 4 is the first payload byte in the PackageSend layout. Frames whose first
            // payload byte is 4 are not logged, and data must be at least 5 bytes long.
            if (data[4] != 4)
            {
                Console.WriteLine("<<<SENDTOMCU:" + HEX.ToHexString(data, 0, data.Length));
            }
            if (tcpClient!=null)
            {
                if (tcpClient.Client.Connected)
                {
                    int i = 0;
                    int bytLen = 0;
                    int sendLen = data.Length;
                    // Send may accept fewer bytes than asked, so the loop repeats from offset i
                    // until all sendLen bytes are written.
                    do
                    {
                        bytLen = this.tcpClient.Client.Send(data, i, sendLen - i, SocketFlags.None); //实际发送出去的字符长度
                        i = i + bytLen;
                    } while (sendLen - i > 0);
                    return true;
                }
            }
            // Reached when there is no client or the socket is not connected; the caller gets
            // false and nothing is sent.
            Console.WriteLine("tcpClient disConnected!!!");
            return false;
        }

        public void sendToWeb(byte adr, object value, object value2)
        {
             // value is inserted as a raw JavaScript expression, while value2 is wrapped in single
             // quotes as a string. For example, adr 2, value 5 and value2 ok give
             // callbackFromWin(2, 5,'ok').
             String content = "callbackFromWin("+adr+", "+value+",'"+value2+"')";
            Console.WriteLine("sendToWeb value=" +content );
            if(mWin!=null && mWin.InvokeRequired)
            {
                 mWin.BeginInvoke(new Action(() =>{
                       webView.RunJS(content);
                  }));
                 return;
            }
            // Reached on the UI thread or when mWin is null, so the script runs directly on the
            // calling thread.
            webView.RunJS(content);

        }
    }
}
