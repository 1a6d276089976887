/*
 * Translates calls from the embedded web page into short byte commands for the device, and turns
 * the device's replies back into calls to the page. Web calls enter HandWebToMcuCmds, which builds
 * a byte array for each address and passes it to sendToMcu. That method parks anything sent within
 * 50 ms of the previous send so the 2.5 s timer can flush it, and it keeps a copy that the timer
 * resends twice. Replies enter HandAppToWebCmds, which drops echoes of our own sends and repeated
 * values before decoding the rest for the page. A connection starts with a poll and
 * channel-request chain that ends by starting the timer; scenes are captured from replies into
 * encrypted JSON files and replayed frame by frame on a worker thread.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Kyozy.MiniblinkNet;
using Newtonsoft.Json;
using VALLEMEX.util;
using System.Threading;
using System.Linq;
namespace VALLEMEX.socket
{
    /// <summary>
    /// Static relay between the web interface and the device: every method and field is static, so
    /// there is one shared link state per process. The 2.5 s timer thread, the web callback thread
    /// and the worker threads all touch the same fields; only the parked commands are locked.
    /// </summary>
    class Command
    {
        /// <summary>
        /// Counts consecutive timer ticks whose poll failed or was parked. Any successful poll
        /// resets it to 0. Once it passes five (six failures in a row, about 15 s at 2.5 s per
        /// tick), the link is closed.
        /// </summary>
        private static int errCount = 0;
        //记录最后一次接受到mcu指令内容,一致则直接返回,避免滚轮滚动时回来值依次变化
        private static byte mRecAdr;
        private static byte mRecValue;
        //发送间隔各时间的定时器
        private static System.Timers.Timer mTimer;
        /// <summary>
        /// Poll command sent on every tick. It is assigned only when the timer is first created, so
        /// it stays null until ReqUIParams(false) has run once.
        /// </summary>
        private static byte[] timebyte;
        //record file save path
        private static String fileSavePath = "";
        /// <summary>
        /// Hex text of every reply frame received while capturing, two lowercase digits per byte,
        /// with frames joined and no separator.
        /// </summary>
        private static String sceneData = "";
        /// <summary>
        /// True between the device's 0x39 start reply and its 0xff end reply. While it is true,
        /// replies other than 0x39 and 0x07 are captured instead of being decoded for the page.
        /// </summary>
        private static Boolean startSaveScene = false;
        /// <summary>
        /// Set false when a handshake starts or standby is requested, and true once the channel
        /// chain reaches ReqUIParams(false). The 8 s watcher and the slot-load path both read it.
        /// </summary>
        private static Boolean isConnected = false;
        /// <summary>
        /// Prefix of file names chosen in the save dialog, and the typeStr stored in each saved
        /// scene.
        /// </summary>
        private static string TYPESTR = "DEVICEPRESET";
        /// <summary>
        /// Offset of the next chunk of mcudatas that HandMcuUpgrade sends; it is reset to 0 when
        /// the last chunk has gone.
        /// </summary>
        private static int mcudataStart = 0;
        /// <summary>
        /// Bytes of the file being streamed to the device; emptied after the last chunk.
        /// </summary>
        private static byte[] mcudatas;
        /// <summary>
        /// Commands that came within 50 ms of the previous send, keyed by data[0] and data[1]. A
        /// newer command with the same key replaces the older one, so only the latest value is
        /// flushed by the timer. Locked while read or changed.
        /// </summary>
        private static Dictionary<int, byte[]> delayContains = new Dictionary<int, byte[]>();
        /// <summary>
        /// Holds one "address_lastbyte" entry per direct send of a non-poll command. A reply with
        /// the same address and last byte consumes one entry and is treated as an echo, so it is
        /// not forwarded. The list is cleared on disconnect.
        /// </summary>
        private static List<string> sendCmds = new List<string>();
        /// <summary>
        /// Copy of the latest command passed through sendToMcu, except 0x04, 0x24 and 0x39. The
        /// next tick sends it twice more and then empties it.
        /// </summary>
        private static byte[] repeatCmds;
        /// <summary>
        /// Named scenes are kept in zenvalio/scene under the user's profile folder.
        /// </summary>
        private static String sceneFilepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "zenvalio", "scene");
        /// <summary>
        /// Time in milliseconds of the last send that passed the 50 ms check; parked commands do
        /// not update it.
        /// </summary>
        private static long sendTime = 0;

       
        /**
         * 请求ch0-3参数
         * isFirst 如是第一次运行则延时8秒等待mcu请求.
         */
        public static void ReqUIParams(Boolean isFirst)
        {
            //获取
            byte[] data = new byte[3] { 0x04, 0x00, 0x00 };
            // With isFirst, the request carries 1 in its last byte and the link is marked down. An
            // 8 s watcher then starts the last channel step itself if nothing has completed the
            // chain. Without isFirst, the chain is complete, so the link is marked up and polling
            // starts.
            if (isFirst)
            {
                isConnected = false;
                data[2] = 0x01;
                System.Threading.Thread thread = new System.Threading.Thread(() =>
                {
                    System.Threading.Thread.Sleep(8000);
                    Console.WriteLine("connet is ok=" + isConnected);
                    if (!isConnected)
                    {
                        // If the device stays silent, this asks for type 4. A 0x24 reply whose
                        // type byte is 4 or more makes HandAppToWebCmds call ReqUIParams(false).
                        ReqCHParams(4);
                    }
                }){
                    Name = "RequestCh Params"
                };
                thread.Start();
            }
            else
            {
                isConnected = true;
                data[2] = 0x00;
                // The timer and its handler are created once per connection. disConnectMcu sets
                // mTimer to null, so after a reconnect a fresh timer is built and status 1 is
                // reported to the page again.
                if (mTimer == null)
                {
                    ConnectTool.GetConnectTool().sendConnected(1);
                    mTimer = new System.Timers.Timer(2500);
                    mTimer.AutoReset = true;
                    mTimer.Enabled = true;
                    mTimer.Elapsed += new ElapsedEventHandler(mcuTimer);
                    timebyte = new byte[3] { 0x04, 0x00, 0x00 };
                }
                mTimer.Start();
            }
            // The request goes straight out and skips the 50 ms window, so it can never be parked.
            directSendToMcu(data);
        }
        /**
         * 定时timer的处理函数.
         * 功能:1:发送请求参数
         *      2:发送在发送间隔被丢弃的指令
         */
        private static void mcuTimer(object source, ElapsedEventArgs e)
        {
            // The poll uses sendToMcu, so a poll parked because another command went out less than
            // 50 ms earlier also counts as a failure.
            if(sendToMcu(timebyte)){
                errCount = 0;
            }else{
                errCount++;
            }
            // After six failed ticks the page is told status 3. disConnectMcu stops and drops the
            // timer, but this tick still finishes the flush below.
            if (errCount > 5)
            {
                disConnectMcu();
                errCount = 0;
                ConnectTool.GetConnectTool().sendConnected(3);
            }
            lock (delayContains)
            {
                if (delayContains.Count > 0)
                {
                    // Each key is handled once per tick. sendToMcu waits for the lock, so a newer
                    // command for a parked key goes out after the parked one.
                    foreach(int key in delayContains.Keys){
                        byte[] data = delayContains[key];
                        // A parked command with the same first byte as the pending repeat
                        // overwrites it in place, so the repeat sends the newest value. For
                        // example, a parked {0x00,0,0x50} replaces a pending repeat of
                        // {0x00,0,0x48}.
                        if (repeatCmds != null && repeatCmds.Length>0 && repeatCmds[0]==data[0])
                        {
                            data.CopyTo(repeatCmds, 0);
                        }
                        directSendToMcu(data);
                        Console.WriteLine("send delay key=" + key);
                        System.Threading.Thread.Sleep(100);
                    }
                    delayContains.Clear();
                }
            }
            if (repeatCmds != null && repeatCmds.Length > 0)
            {
                // The last command goes out two more times, 100 ms apart. repeatCmds is then
                // emptied, so the repeat happens on one tick only.
                int sends = 2;
                while (sends > 0)
                {
                    sends -= 1;
                    directSendToMcu(repeatCmds);
                    System.Threading.Thread.Sleep(100);
                }
                repeatCmds = new byte[0];
            }
          }        
        /**
         * 请求CH参数.
         */
        public static void ReqCHParams(byte type)
        {
            // Sends {0x24, 0, type}. A 0x24 reply with type byte n below 4 makes HandAppToWebCmds
            // ask for n+1, so a request for type 1 walks through 2, 3 and 4 before
            // ReqUIParams(false) ends the chain.
            sendToMcu(new byte[] { 0x24, 0x00, type });
        }
        /**
         * 设置音量值
         */
        public static void SetVol(byte adr, float vol)
        {
            // Maps a level to one byte as (vol + 60) * 2, which gives half-unit steps from -60:
            // -20 gives 80 and 0 gives 120. HandAppToWebCmds reverses this with byte / 2 - 60.
            sendToMcu(new byte[] { adr, 0x00, (byte)((vol + 60) * 2) });
        }
        /**
         * 连接MCU.
         * autoconnect 是否为自动重连
         */	
        private static void connectMcu(Boolean autoconnect)
        {
            ConnectTool.GetConnectTool().Connect(autoconnect);
        }
        /**
         * 关闭连接.
         */
        public static void disConnectMcu()
        {
            // Clearing the echo records here keeps replies that arrive after a reconnect from
            // being matched against old sends.
            ConnectTool.GetConnectTool().Close();
            sendCmds.Clear();
            if (mTimer != null)
            {
                mTimer.Stop();
                mTimer = null;
            }
        }
        /**
         * 处理timer开始及暂停
         */
        private static void handleHeadTime(Boolean start)
        {
            // Pauses or resumes polling without dropping the timer; it does nothing when no timer
            // exists yet.
            if (start)
            {
                if (mTimer != null)
                {
                    mTimer.Start();
                }
            }
            else
            {
                if (mTimer != null)
                {
                    mTimer.Stop();
                }
            }
        }
        /**
         * 发送数据
         * 检测最后一次发送时间,小于50毫秒则保存,由定时器补发.
         */
        private static Boolean sendToMcu(byte[] data)
        {
            // Ticks / 10000 gives milliseconds. For example, with the last send at 1000 ms and
            // this call at 1030 ms, dt is 30, which is under 50, so the command is parked and
            // false is returned. A call at 1060 ms would go out.
            long t = System.DateTime.Now.Ticks / 10000;
            long dt = t - sendTime;
            // The key holds only the first two bytes, so {0x10, 0x03, ...} gives 0x1003. Value
            // bytes are ignored, which lets a newer value for the same target replace an older
            // one.
            int key = data[0] << 8 | data[1];//不考虑值
            lock (delayContains)
            {
                // An older parked command with the same key is discarded even when this one is
                // sent at once. The timer therefore never sends the old value after the new one.
                if(delayContains.ContainsKey(key)){
                    delayContains.Remove(key);
                }
                if (dt < 50)
                {
                    Console.WriteLine("save key=" + key);
                    delayContains.Add(key, data);
                    return false;
                }
            }
            // Polls, channel requests and scene start or stop markers are not kept for repeating.
            if (data[0] != 0x04 && data[0] != 0x24 && data[0] != 0x39)
            {
                repeatCmds = new byte[data.Length];
                data.CopyTo(repeatCmds,0);
            }
            sendTime = t;
            return directSendToMcu(data);
        }
        /**
         * 直接打包发送数据
         */
        private static Boolean directSendToMcu(byte[] data)
        {
            // Wraps the payload with PackageTool and writes it. Unlike sendToMcu, it ignores the
            // 50 ms window and leaves sendTime and repeatCmds alone. The echo record stores the
            // last byte of the packaged frame, which HandAppToWebCmds compares with the last byte
            // of a reply.
            byte[] bytes = PackageTool.PackageSend(data);
            if (data[0] != 0x04 && data[0] != 0x24 && data[0] != 0x39)
            {
                sendCmds.Add(data[0] + "_" + bytes[bytes.Length - 1]);
            }
            return ConnectTool.GetConnectTool().SendDataToMcu(bytes);
        }
        /**
         * web命令解析.
         */
        public static void HandWebToMcuCmds(IntPtr es, IntPtr param)
        {
            // Argument 0 is the address that selects the case, and the remaining arguments are
            // logged as text before each case parses them. Most cases build a three-byte {address,
            // sub, value} array; the others size their own.
            byte adr = (byte)JsValue.Arg(es,0).ToInt32(es);
            int argCount = JsValue.ArgCount(es);
            string msg = ">>>>>Receive webToApp cmd:" + adr +" count="+argCount;
            // 获取函数参数
            for (int i = 1; i < argCount; i++)
            {
                msg += " "+JsValue.Arg(es, i).ToString(es);
            }
            Console.WriteLine(msg);
            LogSave.saveMsg(msg);
            Byte[] data = new byte[] { adr, 0x00, 0x00 };
            switch (adr) {
                case 0xfe:	//连接
                    // Closes any open link first, so the timer and echo records start fresh before
                    // connecting.
                    disConnectMcu();
                    connectMcu(false);
                    break;
                case 0xef://手动断开连接
                    disConnectMcu();
                    break;
                case 0xf2:   //save scene
                    {
                        SaveFileDialog sfd = new SaveFileDialog();
                        sfd.Filter = "*.bin|*.BIN";
                        sfd.Title = "选择路径";
                        sfd.OverwritePrompt = true;
                        if (sfd.ShowDialog() == DialogResult.OK)
                        {
                            String filepath = sfd.FileName;
                            int divide = filepath.LastIndexOf(Path.DirectorySeparatorChar);
                            String path=filepath.Substring(0, divide + 1);
                            String fn = filepath.Substring(divide + 1);
                            fn = fn.Replace(".bin", "").Replace(".BIN", "") ;
                            // The user's name is wrapped with the type prefix and a timestamp. For
                            // example, choosing "mix.bin" in folder D gives D +
                            // "DEVICEPRESET-mix-" + timestamp + ".bin".
                            fn = TYPESTR + "-" + fn + "-" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".bin";
                            Console.WriteLine("save fiel=" + filepath +" path="+path+" name="+fn);
                            fileSavePath = path + fn;
                            data[0] = 0x07;
                            data[1] = 0x00;
                            data[2] = 0x00;
                            // The file is not written here. 0x07 is sent, and the capture between
                            // the device's 0x39 start and end replies is saved to the path set
                            // above.
                            sendToMcu(data);
                        }
                    }
                    break;
                case 0xf3:      //load scene
                    {
                        OpenFileDialog ofd = new OpenFileDialog();
                        ofd.Filter = "*.bin|*.BIN";
                        ofd.Title = "选择文件";
                        if (ofd.ShowDialog() == DialogResult.OK)
                        {
                            loadSceneFile(ofd.FileName);
                        }
                    }
                    break;
                case 0xf4:      //read program from file
                    {
                        OpenFileDialog ofd = new OpenFileDialog();
                        ofd.Filter = "*.bin|*.BIN";
                        ofd.Title = "选择文件";
                        if (ofd.ShowDialog() == DialogResult.OK)
                        {
                            // Polling stays paused for the whole transfer, and the page gets
                            // progress 0 in mode 2. The whole file is read into mcudatas, and a
                            // fixed frame is written directly without PackageTool. HandMcuUpgrade
                            // then answers the device's requests.
                            handleHeadTime(false);
                            Console.WriteLine("read file=" + ofd.FileName);
                            sendToWeb(0x39, 0, 2);
                            mcudatas = File.ReadAllBytes(ofd.FileName);
                            Console.WriteLine("read mcucontent len=" + mcudatas.Length);
                            byte[] message = new byte[7] { 0xa5, 0x5a, 0x04, 0x04, 0x1a, 0x88, 0xa6 };
                            ConnectTool.GetConnectTool().SendDataToMcu(message);
                        }
                    }
                    break;
                case 0xf5:   //exist scene
                case 0xf6:   //save scene
                case 0xf7:   //delete scene
                case 0xf8:   //load scene
                    // Named-scene actions take the scene name as the second argument.
                    handScene(adr, JsValue.Arg(es, 1).ToString(es));
                    break;
                case 0x00:	//ch1
                case 0x02:   //ch2
                    float volume = JsValue.Arg(es, 1).ToFloat(es);
                    SetVol(adr, volume);
                    break;
                case 0x01:   //ch1 MUTE
                case 0x03:	//ch2 
                case 0x0a:   //MASTER MUTE
                case 0x2d:	//Bright
                case 0x43:
                case 0x44:
                case 0x45:
                    byte value = (byte)JsValue.Arg(es, 1).ToInt32(es);
                    data[1] = 0x00;
                    data[2] = value;
                    sendToMcu(data);
                    break;
                case 0x0b:	//input SWITCH   0=L 1=R  2=Stereo
                case 0x0c:	//output SWITCH   0=L 1=R  2=Stereo
                    byte para = (byte)JsValue.Arg(es, 1).ToInt32(es);
                    data[1] = 0x00;
                    // The page uses 6 and 9 where the device uses 1 and 2. Other values, such as
                    // 0, pass through unchanged, and the reply path maps them back.
                    if (para==6)
                    {
                        para = 0x01;
                    }else if(para==9)
                    {
                        para = 0x02;
                    }
                    data[2] = para;
                    sendToMcu(data);
                    break;
                case 0x05:	//各每道 MUTE SWITCH
                    // The second argument is the channel byte. The level uses the same (v + 60) *
                    // 2 encoding as SetVol.
                    data[1] = (byte)JsValue.Arg(es, 1).ToInt32(es);
                    volume = JsValue.Arg(es, 2).ToFloat(es);
                    data[2] = (byte)((volume + 60) * 2);
                    sendToMcu(data);
                    break;
                case 0x0D:  //CH1 SWITCH EN--SP--SOL--SM--SW1--SW2
                    // Arguments are taken in pairs, so "1_0_1_1" gives {0x0D,1,0,1,1}. With an odd
                    // count the last value is not copied and its byte stays 0: "1_0_1" gives
                    // {0x0D,1,0,0}.
                    string[] paras = JsValue.Arg(es, 1).ToString(es).Split("_".ToCharArray());
                    var paramdata = new byte[paras.Length + 1];
                    paramdata[0] = adr;
                    for (int _i = 0; _i < paras.Length / 2; _i++)
                    {
                        paramdata[_i * 2 + 1] = Convert.ToByte(paras[_i * 2]);
                        paramdata[_i * 2 + 2] = Convert.ToByte(paras[_i * 2 + 1]);
                    }
                    sendToMcu(paramdata);
                    break;
                case 0x0E:     //SUM THE SAME DATA
                case 0x0F:	//SUM THE GP
                    // One trailing underscore is dropped before splitting, so "3_4_" gives {adr,
                    // n, 3, 4}, where n comes from the first argument.
                    string para1 = JsValue.Arg(es, 2).ToString(es);
                    if(para1.EndsWith("_")){
                        para1 = para1.Substring(0,para1.Length-1);
                    }
                    string[] paras1 = para1.Split("_".ToCharArray());
                    var data1 = new byte[paras1.Length + 2];
                    data1[0] = adr;
                    data1[1] = Convert.ToByte(JsValue.Arg(es, 1).ToInt32(es));
                    for (int _j = 0; _j < paras1.Length; _j++)
                    {
                        data1[_j + 2] = Convert.ToByte(paras1[_j]);
                    }
                    sendToMcu(data1);
                    break;
                case 0x10:	//各路效果器开关配置
			            //0=EN	1=PA   2=P 	3-4=F0 5-6=Q0	7-8=GAIN  9-10=CNTS
                case 0x11:	//组
			            //0=EN	1=PA   2=P 	3-4=F0 5-6=Q0	7-8=GAIN  9-10=CNTS
                    var _data = new byte[10];
                    _data[0] = adr;
                    _data[1] = Convert.ToByte(JsValue.Arg(es, 1).ToInt32(es));
                    string  dstr = JsValue.Arg(es, 2).ToString(es);
                    // A string holding "undefined" anywhere is silently not sent.
                    if (dstr.IndexOf("undefined") >= 0)
                    {
                        break;
                    }
                    // Expects six fields: a type, a 16-bit index sent high byte first, a gain
                    // scaled by convertEQGain, and three single bytes. For example,
                    // "2_1000_-3.5_1_0_1" gives index bytes 0x03, 0xE8 and gain 85, sent as bytes
                    // 0x00, 0x55.
                    string[] dstrs = dstr.Split("_".ToCharArray());
                    _data[2] = Convert.ToByte(dstrs[0]);//eq type
                    int dIndex = Convert.ToInt32(dstrs[1]);
                    _data[3] = Convert.ToByte((dIndex >> 8) & 0xff);
                    _data[4] = Convert.ToByte(dIndex  & 0xff);
                    int dgain = Convert.ToInt32(convertEQGain(Convert.ToDouble(dstrs[2]),true));
                    _data[5] = Convert.ToByte((dgain >> 8) & 0xff);
                    _data[6] = Convert.ToByte(dgain  & 0xff);
                    _data[7] = Convert.ToByte(dstrs[3]);
                    _data[8] = Convert.ToByte(dstrs[4]);
                    _data[9] = Convert.ToByte(dstrs[5]);
                    sendToMcu(_data);
                    break;
                case 0x12://CH1-- M--DR--DT
                    string[] ddt = JsValue.Arg(es, 2).ToString(es).Split("_".ToCharArray());
                    var data2 = new byte[4];
                    data2[0] = adr;
                    data2[1] = Convert.ToByte(JsValue.Arg(es, 1).ToInt32(es));
                    data2[2] = Convert.ToByte(ddt[0]);//M
                    data2[3] = Convert.ToByte(ddt[1]);//DT
                    sendToMcu(data2);
                    break;
                case 0x13:	//CH1--值
                case 0x14:	//CH1--GAIN
                case 0x16:	//GAIN
                    // The value goes in the last byte, and byte 2 stays 0.
                    var data3 = new byte[4] { adr, 0, 0, 0 };
                    data3[1] = Convert.ToByte(JsValue.Arg(es, 1).ToInt32(es));
                    data3[2] = 0x00;
                    data3[3] = Convert.ToByte(JsValue.Arg(es, 2).ToInt32(es));
                    sendToMcu(data3);
                    break;
                case 0x15://CH1--EN -- SGP -- GP
                case 0x17://CH1--vol
                    var data4 = new byte[4] { adr, 0, 0, 0 };
                    data4[1] = Convert.ToByte(JsValue.Arg(es, 1).ToInt32(es));
                    // The value is split high byte first, so 300 gives 0x01, 0x2C.
                    int x1 = JsValue.Arg(es, 2).ToInt32(es);
                    data4[2] = Convert.ToByte((x1 >> 8) & 0xff);
                    data4[3] = Convert.ToByte(x1  & 0xff);
                    sendToMcu(data4);
                    break;
                case 0x18:	//CH1--AC--值
                case 0x19:	//CH1--DC--值
                    var data5 = new byte[4] { adr, 0, 0, 0 };
                    data5[1] = Convert.ToByte(JsValue.Arg(es, 1).ToInt32(es));
                    data5[2] = 0x00;
                    data5[3] = Convert.ToByte(JsValue.Arg(es, 2).ToInt32(es));
                    sendToMcu(data5);
                    break;
                case 0x1a:
                case 0x1b:
                    var data7 = new byte[4] { adr, 0, 0, 0 };
                    data7[1] = Convert.ToByte(JsValue.Arg(es, 1).ToInt32(es));
                    // The float is rounded to the nearest int before the split, so 12.6 gives 13,
                    // sent as bytes 0x00, 0x0D.
                    int idata1 = Convert.ToInt32(JsValue.Arg(es, 2).ToFloat(es));
                    data7[2] = Convert.ToByte((idata1 >> 8) & 0xff);
                    data7[3] = Convert.ToByte(idata1  & 0xff);
                    sendToMcu(data7);
                    break;
                case 0x1c:	//四通道增益
                case 0x1d:
                case 0x1e:
                case 0x1f:
                case 0x20:
                case 0x21:
                case 0x22:
                case 0x23:
                    volume = JsValue.Arg(es, 1).ToFloat(es);
                    SetVol(adr,volume);
                    break;
                case 0x25:
                case 0x38:
                    //wrire to buf mcu set
                    data[1] = Convert.ToByte(JsValue.Arg(es, 1).ToInt32(es));
                    data[2] = Convert.ToByte(JsValue.Arg(es, 2).ToInt32(es));
                    sendToMcu(data);
                    break;
                case 0x2e:	//EQ组
                    var data8 = new byte[4] { adr, 0, 0, 0 };
                    data8[1] = Convert.ToByte(JsValue.Arg(es, 1).ToInt32(es));
                    string[] dp8 = JsValue.Arg(es, 2).ToString(es).Split("_".ToCharArray());
                    data8[2] = Convert.ToByte(dp8[0]);
                    data8[3] = Convert.ToByte(dp8[1]);
                    sendToMcu(data8);
                    break;
                case 0x33:	//地址链接集合
                    string[] args = JsValue.Arg(es, 2).ToString(es).Split("_".ToCharArray());
                    // Eight underscore-separated values become bytes 1 to 8 after the address.
                    sendToMcu(new byte[] { adr, Convert.ToByte(args[0]), Convert.ToByte(args[1]), Convert.ToByte(args[2]), Convert.ToByte(args[3]), Convert.ToByte(args[4]), Convert.ToByte(args[5]), Convert.ToByte(args[6]), Convert.ToByte(args[7]) });
                    break;
                case 0x34:	//ch1使用哪一组数据
                case 0x35:	//ch2使用哪一组数据
                case 0x36:
                case 0x37:
                case 0x40:
                case 0x41:
                case 0x42://CH3-CH4
			            //func addr f1 f2 f3 f4 f5 f6
                    var data9 = new byte[4] {adr,0,0,0};
                    // Three underscore fields fill bytes 1 to 3.
                    string[] ps = JsValue.Arg(es, 2).ToString(es).Split("_".ToCharArray());
                    data9[1] = Convert.ToByte(ps[0]);
                    data9[2] = Convert.ToByte(ps[1]);
                    data9[3] = Convert.ToByte(ps[2]);
                    sendToMcu(data9);
                    break;
                case 0x46://设置待机
                     isConnected = false;
                    data[1] = 0x00;
                    data[2] = 0x00;
                    sendToMcu(data);
                    // The timer is stopped and dropped so no poll follows the standby command. The
                    // next ReqUIParams(false) builds a new timer.
                    if (mTimer != null)
                    {
                        mTimer.Stop();
                        mTimer = null;
                    }
                    //延迟6秒后发送重启，以免断开连接
                    Thread thread = new Thread(() =>
                    {
                        System.Threading.Thread.Sleep(6000);
                        ConnectTool.GetConnectTool().resetFactory();
                    });
                    thread.Start();
                    break;
                case 0x59:
                    // The 19 bytes hold the address, the first argument, 0xff, and then up to
                    // eight 16-bit values, high byte first. The last split element is skipped,
                    // which suits strings ending in "_": "100_200_" gives 0x00,0x64 and 0x00,0xC8,
                    // and the remaining bytes stay 0.
                    var data10 = new byte[19];
                    data10[0] = adr;
                    data10[1] = Convert.ToByte(JsValue.Arg(es, 1).ToInt32(es));
                    data10[2] = 0xff;
                    string[] pts = JsValue.Arg(es, 2).ToString(es).Split("_".ToCharArray());
                    int ptCount = pts.Length - 1;
                    for (int k = 0; k < ptCount; k++)
                    {
                        int pv = Convert.ToInt32(pts[k]);
                        Console.WriteLine("i=" + k + " value=" + pv);
                        data10[k * 2 + 3] = Convert.ToByte((pv >> 8) & 0xff);
                        data10[k * 2 + 4] = Convert.ToByte(pv & 0xff);
                    }
                    sendToMcu(data10);
                    break;
                 default:
                    break;
            }
        }
        /**
         * MCU发往WEB的消息处理.
         */
        public static void HandAppToWebCmds(Byte addr,ref Byte[] data,int start)
        {
            // A frame's length is the byte at start+2 plus 3, so 0x05 gives an 8-byte frame.
            // Fields are read at fixed offsets from start, and in most cases start+5 and start+6
            // are the first value bytes.
            int clen = data[start + 2] + 3;
            string msg = "RADE mcuToApp:" + HEX.ToHexString(data, start, start + clen);
            LogSave.saveMsg(msg);
            Console.WriteLine(msg);
            //场景记忆
            if(startSaveScene && addr!=0x39 && addr!=0x07){
                if (fileSavePath.Length > 0)
                {
                    try
                    {
                        for (int _i = 0; _i < clen; _i++)
                        {
                            sceneData += String.Format("{0:x2}", data[start + _i]);
                        }
                    }catch(Exception e)
                    {
                        Console.WriteLine(e.ToString());
                        Console.WriteLine("start=" + start + " len=" + clen + " dlen=" + data.Length);
                    }
                }
                return;
            }
            byte lastByte = data[start + clen - 1];
            // Echo filter: a reply that matches a command we sent is consumed and not forwarded,
            // so the page does not get back the value it just set. Poll and channel replies are
            // never filtered here.
            if (sendCmds.Contains(addr + "_" + lastByte) && addr != 0x04 && addr !=0x24)
            {
                Console.WriteLine("RADE addr:" + addr + " is same send,return!!!");
                sendCmds.Remove(addr + "_" + lastByte);
                return;
            }
            // Only consecutive repeats are dropped; a reply for a different address in between
            // resets the check.
            if (addr == mRecAdr)
            {
                if (lastByte == mRecValue)
                {
                    Console.WriteLine("Receiver addr:" + addr + " is same value=" + lastByte + ",return!!!");
                    return;
                }
            }
            mRecAdr = addr;
            mRecValue = lastByte;
            // In the grouped cases below, para0 is a channel bitmask where bit i set means channel
            // i+1. For example, 0x05 sends channels 1 and 3.
            byte para0 = data[start + 5];
            switch (addr)
            {
                case 0x04:  //请求UI参数,当MCU发送过来为请求ch0
                    // A 0x04 reply starts the channel chain at type 1.
                    ReqCHParams(1);
                    break;
                case 0x24:  //请求通道参数
                    byte chtype = data[start + 6];
                    if (chtype < 4)
                    {
                        ReqCHParams((Convert.ToByte(chtype + 1)));
                    }
                    else
                    {
                        ReqUIParams(false);
                    }
                    break;
                case 0x00:    //ch1
                case 0x02:    //ch2
                case 0x1c:	//四通道增益
                case 0x1d:
                case 0x1e:
                case 0x1f:
                case 0x20:
                case 0x21:
                case 0x22:
                case 0x23:
                    // This is the inverse of SetVol, so byte 80 gives -20.
                    float gain = (data[start + 6] / 2f - 60);
                    sendToWeb(addr, gain, 0);
                    break;
                case 0x06:    //加载场景
                    // The device reports the slot it loaded, and handScene 0xf9 loads the matching
                    // local file.
                    handScene(0xf9, data[start + 6].ToString());
                    break;
                case 0x01:		 //ch1
                case 0x03:		//ch2
                case 0x0a:      //MASTER MUTE
                case 0x45:
                case 0x46:
                    sendToWeb(addr, data[start + 6], 0);
                    break;
                case 0x05:		// mute switch
                    sendToWeb(addr, data[start + 5], (data[start + 6] / 2f - 60));
                    break;
                case 0x0b:		 //INPUT SWITCH   0=L 1=R  2=Stereo
                case 0x0c:		//OUTPUT SWITCH   0=L 1=R  2=Stereo
                    byte para = 0;
                    // Reverses the web-side mapping: 1 becomes 6, 2 becomes 9, and every other
                    // value becomes 0.
                    if (data[start + 6] == 1)
                    {
                        para = 6;
                    }else if(data[start + 6] == 2)
                    {
                        para = 9;
                    }
                    sendToWeb(addr, para, 0);
                    break;
                case 0x0D:  //CH1 SWITCH EN--SP--SOL--SM--SW1--SW2
                    string ms = "";
                    // Takes the bytes from start+5 to start+20, sixteen values in all, joined with
                    // underscores and no trailing one.
                    for(int i=5;i<21;i++)
                    {
                        if(i==20){
                            ms += data[start+i];
                        }else{
                            ms += data[start+i] + "_";
                        }
                    }
                    sendToWeb(addr, 0, ms);
                    break;
                case 0x0E:   //SUM THE SAME DATA
                    for (int i = 0; i < 8; i++)
                    {
                        if ((para0 >> i & 1) == 1)
                        {
                            sendToWeb(addr, i + 1, data[start + 6] + "_" + data[start + 7] + "_" + data[start + 8] + "_" + data[start + 9] + "_" + data[start + 10] + "_" + data[start + 11]);
                        }
                    }
                    break;
                case 0x0F://SUM THE GP
                    for (int i = 0; i < 8; i++)
                    {
                        if ((para0 >> i & 1) == 1)
                        {
                            sendToWeb(addr, i + 1, data[start + 6] + "_" + data[start + 7]);
                        }
                    }
                    break;
                case 0x10://各路效果器开关配置
                    //0=EN	1=PA   2=P 	3-4=F0 5-6=Q0	7-8=GAIN  9-10=CNTS
                case 0x11://组
                    //0=EN	1=PA   2=P 	3-4=F0 5-6=Q0	7-8=GAIN  9-10=CNTS
                    for (int i = 0; i < 8; i++)
                    {
                        if ((para0 >> i & 1) == 1)
                        {
                            // Uses the same field order as the web side. The gain bytes at start+9
                            // and start+10 form a 16-bit value that convertEQGain turns back, so
                            // 85 gives -3.5.
                            sendToWeb(addr, i + 1, data[start + 6] + "_" + ((data[start + 7] << 8) | data[start + 8]) + "_" + convertEQGain((data[start + 9] << 8) | data[start + 10],false) + "_" + data[start + 11] + "_" + data[start + 12] + "_" + data[start + 13]);
                        }
                    }
                    break;
                case 0x13://CH1 M
                    for (int i = 0; i < 8; i++)
                    {
                        if ((para0 >> i & 1) == 1)
                        {
                            sendToWeb(addr, i + 1, data[start + 7]);
                        }
                    }
                    break;
                case 0x14://CH1 GAIN
                case 0x16:
                    for (int i = 0; i < 8; i++)
                    {
                        if ((para0 >> i & 1) == 1)
                        {
                            // The gain byte is scaled by 6 for the page, so 4 gives 24.
                            sendToWeb(addr, i + 1, data[start+7]*6);
                        }
                    }
                    break;
                case 0x15://CH1 EN--SGP--GP
                case 0x17:
                    for (int i = 0; i < 8; i++)
                    {
                        if ((para0 >> i & 1) == 1)
                        {
                            sendToWeb(addr, i + 1, (data[start + 6] << 8) | data[start + 7]);
                        }
                    }
                    break;
                case 0x18:
                case 0x19:
                    for (int i = 0; i < 8; i++)
                    {
                        if ((para0 >> i & 1) == 1)
                        {
                            sendToWeb(addr, i + 1, data[start + 7]);
                        }
                    }
                    break;
                case 0x1A:
                case 0x1B:
                    for (int i = 0; i < 8; i++)
                    {
                        if ((para0 >> i & 1) == 1)
                        {
                            sendToWeb(addr, i + 1, (data[start + 6] << 8) | data[start + 7]);
                        }
                    }
                    break;
                case 0x27:
                case 0x2e:
                    sendToWeb(addr, 0, data[start + 6]);
                    break;
                case 0x2d:
                    // Here the mask comes from start+6, and the two values sent are the bytes on
                    // either side of it.
                    para0 = data[start + 6];
                    for (int i = 0; i < 8; i++)
                    {
                        if ((para0 >> i & 1) == 1)
                        {
                            sendToWeb(addr, i + 1, data[start + 5] + "_" + data[start + 7]);
                        }
                    }
                    break;
                case 0x2f://20 POINT
                    String p2f = "";
                    for (int i = 0; i < 20; i++)
                    {
                        // Each of the twenty bytes is sign and magnitude: bit 7 is the sign and
                        // the low seven bits are the size. So 0x85 gives -5 and 0x05 gives 5.
                        int sign = data[start + 6 + i] & 0x80;
                        int value = data[start + 6 + i] & 0x7f;
                        if (sign > 0)
                        {
                            value = -value;
                        }
                        if (i == 0)
                        {
                            p2f += value;
                        }
                        else
                        {
                            p2f += ("_" + value);
                        }
                    }
                    sendToWeb(addr, 0, p2f);
                    break;
                case 0x33:  //地址链接集合
                    sendToWeb(addr,0,data[start+5]+"_"+data[start+6]+"_"+data[start+7]+"_"+data[start+8]+"_"+data[start+9]+"_"+data[start+10]+"_"+data[start+11]+"_"+data[start+12]);
                    break;
                case 0x34://CH1使用哪一组数据
                case 0x35://CH2使用的哪一组数据
                case 0x36:
                case 0x37:
                case 0x40:
                case 0x41:
                case 0x42://CH3-CH4
                    //func id f1 f2 f3 f4 f5 f7
                    sendToWeb(addr,0,data[start+5] + "_" + data[start+6] + "_" + data[start+7]);
                    break;
                case 0x38:    //设置Bypass
                    sendToWeb(addr, data[start + 5], data[start + 6]);
                    break;
                case 0x39:    //从MCU加载数据结果
                    // Capture markers: 0x00 at start+7 clears the buffer and starts recording.
                    // 0xff stops it, writes the buffer as encrypted JSON if a path was set, and
                    // clears the path so a later capture without a new path is not saved. Other
                    // values are ignored.
                    if (data[start + 7] == 0x00)
                    {
                        sceneData = "";
                        startSaveScene = true;
                        sendToWeb(addr, 0,1);
                    }
                    else if (data[start + 7] == 0xff)
                    {
                        startSaveScene = false;
                        if (fileSavePath.Length > 0)
                        {
                            // Saved scenes always carry name "A" and type 0; only the data, the
                            // date string and typeStr come from elsewhere.
                            SceneData sd = new SceneData();
                            sd.data = sceneData;
                            sd.dateStr = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
                            sd.name = "A";
                            sd.type = 0;
                            sd.typeStr = TYPESTR;
                            string sdjson = JsonConvert.SerializeObject(sd);
                            Console.WriteLine("save json str="+sdjson);
                            File.WriteAllText(fileSavePath, AESHelper.Encrypt(sdjson));
                            fileSavePath = "";
                        }
                        sendToWeb(addr, 0, 0);
                    }
                    break;
                case 0x43:
                    sendToWeb(addr, 0, data[start + 6]);
                    break;
                case 0x59:
                    // Reads eight 16-bit values, high byte first, from start+6 to start+21, and
                    // passes start+5 as the value.
                    sendToWeb(addr, data[start+5], ((data[start+6] << 8)|data[start+7]) +"_"+((data[start+8] << 8)|data[start+9]) + "_" + ((data[start+10] << 8)|data[start+11]) + "_" + ((data[start+12] << 8)|data[start+13]) + "_" + ((data[start+14] << 8) | data[start+15]) + "_" + ((data[start+16] << 8)|data[start+17]) + "_" + ((data[start+18] << 8)|data[start+19]) + "_" + ((data[start+20] << 8)|data[start+21]));
                    break;
                default:
                    break;
            }
         }
        public static void HandMcuUpgrade(byte cmd,ref Byte[] data,int start)
        {
            // cmd 1 is answered with a fixed seven-byte frame written directly. cmd 2 asks for the
            // next chunk and is ignored when no file has been read.
            if (cmd == 0x01)
            {
                Console.WriteLine("mcu update=" + HEX.ToHexString(data, start, start + 15));
                byte[] message = new byte[] { 0xa5, 0x5a, 0x04, 0x04, 0x1a, 0x99, 0xb7 };
                //发送数据  
                ConnectTool.GetConnectTool().SendDataToMcu(message);
            }else if(cmd==0x02 && mcudatas != null)
            {
                // Chunks are at most 128 bytes. A 300-byte file goes out as 128, 128 and 44 bytes,
                // with progress 42 and 85 reported after the first two.
                int readlen = Math.Min(128, mcudatas.Length - mcudataStart);
                byte[] mdata = new byte[readlen + 8];
                mdata[0] = 0xa5;
                mdata[1] = 0x5a;
                // The length byte counts the frame minus three, matching the receive-side rule. A
                // full chunk gives 133 and a 136-byte frame.
                mdata[2] = Convert.ToByte(readlen + 5);
                mdata[3] = 0x04;
                mdata[4] = 0x1b;
                //frist index of content data
                mdata[5] = data[start+5];
                mdata[6] = data[start+6];
                byte checksum = 0;
                Array.Copy(mcudatas, mcudataStart, mdata, 7, readlen);
                // The checksum is the byte sum from index 3 up to the end of the payload, which
                // wraps modulo 256.
                for(int j=3;j<(readlen+7);j++){
                    checksum += mdata[j];
                }
                mdata[readlen+7] = checksum;
                ConnectTool.GetConnectTool().SendDataToMcu(mdata);
                mcudataStart += readlen;
                // After the last chunk, the state is reset, a fixed end frame is sent and the page
                // gets mode 0. The link is then closed and reopened in auto-connect mode.
                if (mcudataStart >= mcudatas.Length)
                {
                    //update complete
                    Console.WriteLine("mcu update complete!");
                    mcudataStart = 0;
                    mcudatas = new byte[0];
                    byte[] message = new byte[] { 0xa5, 0x5a, 0x04, 0x04, 0x1c, 0x01, 0x21 };
                    ConnectTool.GetConnectTool().SendDataToMcu(message);
                    sendToWeb(0x39, 0,0);
                    disConnectMcu();
                    connectMcu(true);
                }
                else
                {
                    Console.WriteLine("mcu update press=" + mcudataStart + " total=" + mcudatas.Length);
                    int progress = mcudataStart * 100 / mcudatas.Length;
                    sendToWeb(0x39,progress,2);
                }
            }
        }
        private static void sendToWeb(byte adr,object value,object json)
        {
            ConnectTool.GetConnectTool().sendToWeb(adr, value, json);
        }
        /// <summary>
        /// Forward (rever true) maps v to v*10 + 120, and reverse divides back. So -3.5 gives 85,
        /// 85 gives -3.5, and 0 maps to 120.
        /// </summary>
        private static float convertEQGain(Double value,Boolean rever){
            if (rever)
            {
                return (float)(value *10) + 120;
            }
            else
            {
                return (float)(value - 120) / 10;
            }
        }
        private static void handScene(byte adr,String value)
        {
            // Handles named-scene actions from the page (0xf5 to 0xf8) and slot loads reported by
            // the device (0xf9). Names are resolved under sceneFilepath.
            switch (adr)
            {
                case 0xf5:     //exist scene
                    // The first call only creates the folder and sends nothing. Later calls send
                    // every file name joined with no separator, and send nothing when the folder
                    // is empty.
                    if (!Directory.Exists(sceneFilepath))
                    {
                        Directory.CreateDirectory(sceneFilepath);
                    }else{
                        try{
                        string[] files = Directory.GetFiles(sceneFilepath);
                        if (files.Length > 0)
                        {
                            String retfile = "";
                            for (var i = 0; i < files.Length; i++)
                            {
                                int j = files[i].LastIndexOf(Path.DirectorySeparatorChar) + 1;
                                String filename = files[i].Substring(j,files[i].Length - j);
                                retfile += filename;
                            }
                            Console.WriteLine("exit scene file=" + retfile);
                            sendToWeb(adr, 0, retfile);
                        }
                        }catch(Exception e){
                            Console.WriteLine("exit scene error "+e.ToString());
                        }
                    }
                    break;
                case 0xf6:       //save scene
                    {
                        //save scene parameter
                        String scenePath = sceneFileOf(value);
                        // A name that resolves outside the scene folder is ignored.
                        if (scenePath == null)
                        {
                            break;
                        }
                        fileSavePath = scenePath;
                Console.WriteLine("save scene file=" + fileSavePath);
                //delete file first
                String[] files = value.Split("-".ToCharArray());
                string[] lists = Directory.GetFiles(sceneFilepath);
                if (lists.Length > 0)
                {
                    for (var i = 0; i < lists.Length; i++)
                    {
                        if (lists[i].Contains(files[0]))
                        {
                            File.Delete(lists[i]);
                            break;
                        }
                    }
                }
                byte[] data = new byte[3] { 0x07, 0x00, 0x00 };
                if (files[0]=="sceneB")
                {
                    data[2] = 0x01;
                }
                directSendToMcu(data);
                        }
                    break;
                case 0xf7:    //delete scene
                {
                string filestr = sceneFileOf(value);
                Console.WriteLine("delste scene file=" + filestr);
                if (filestr != null)
                {
                    File.Delete(filestr);
                }
                        }
                    break;
                case 0xf8:     //load scene from select
                {
                    string filestr = sceneFileOf(value);
                    Console.WriteLine("load scene file=" + filestr);
                    if (filestr != null && File.Exists(filestr))
                    {
                        loadSceneFile(filestr);
                    }
                }
                    break;
                case 0xf9:
                    // Runs only while connected. Device value "1" means sceneB, "0" means sceneA,
                    // and anything else means "scene0". The first file whose full path contains
                    // that prefix is loaded, such as sceneA-live.bin for "0".
                    if(isConnected){
                    string slot = "0";
                    if (value == "1")
                    {
                        slot = "B";
                    }else if (value == "0")
                    {
                        slot = "A";
                    }
                    string filestr = Path.Combine(sceneFilepath, "scene" + slot);
                    Console.WriteLine("load scene file=" + filestr);
                    if (!Directory.Exists(sceneFilepath))
                    {
                        Directory.CreateDirectory(sceneFilepath);
                    }else{
                        try{
                            string[] files = Directory.GetFiles(sceneFilepath);
                            if (files.Length > 0)
                            {
                                for (var i = 0; i < files.Length; i++)
                                {
                                    if (files[i].Contains(filestr))
                                    {
                                        loadSceneFile(files[i]);
                                        break;
                                    }
                                }
                            }                  
                        }catch(Exception e){
                            Console.WriteLine("LOAD scene error "+e.ToString());
                        }
                    }
                    }
                break;
            }
        }
        private static string sceneFileOf(string value)
        {
            // Builds the full path of name + ".bin" inside the scene folder and returns null if it
            // resolves anywhere else; for example, "..\x" resolves to the parent folder. The
            // trailing separator keeps a sibling folder such as "scene2" from passing the prefix
            // test.
            string baseDir = Path.GetFullPath(sceneFilepath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(baseDir, value + ".bin"));
            if (!full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return full;
        }
        private static void loadSceneFile(string filename){
             // Pauses polling and tells the page mode 1. The replay and its sleeps then run on a
             // worker thread.
             handleHeadTime(false);
                Console.WriteLine("read file=" + filename);
                sendToWeb(0x39, 0,1);
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        //set stop
                        byte[] data = new byte[4] { 0x39, 0x00, 0x00, 0x00 };
                        // The stop marker {0x39,0,0,0} goes through sendToMcu, so it can be parked
                        // if another command went out less than 50 ms earlier.
                        sendToMcu(data);
                        string json = AESHelper.Decrypt(File.ReadAllText(filename));
                        SceneData sd = JsonConvert.DeserializeObject<SceneData>(json);
                        Console.WriteLine("dec json str=" + json);
                        int sceneLen = sd.data.Length;
                        byte[] sceneDatas = new byte[sceneLen / 2];
                        for (int i = 0; i < sceneLen; i += 2)
                        {
                            // Two hex digits make one byte, so "0a1b" gives {0x0a, 0x1b}. An
                            // odd-length string throws and lands in the catch.
                            sceneDatas[i / 2] = Convert.ToByte(sd.data.Substring(i, 2), 16);
                        }
                        Thread.Sleep(100);
                        int datalen = sceneDatas.Length;
                        for (int i = 0; i < datalen; i++)
                        {
                            // Frames are found by the two-byte marker 0x5a 0xa5, and the byte
                            // after it plus 3 is the frame length, as in HandAppToWebCmds. Each
                            // frame is written raw, without PackageTool, 30 ms apart; bytes
                            // outside frames are skipped one at a time.
                            if (i + 1 < datalen && sceneDatas[i] == 0x5a && sceneDatas[i + 1] == 0xa5)
                            {
                                int count = sceneDatas[i + 2] + 3;
                                if(i+count>datalen){
                                    Console.WriteLine("!!!send scene data error!!! pos=" + i + " len=" + count + " size=" + datalen);
                                    break;
                                }
                                byte[] rbyte = new byte[count];
                                System.Array.Copy(sceneDatas, i, rbyte, 0, count);
                                ConnectTool.GetConnectTool().SendDataToMcu(rbyte);
                                // Together with the loop's increment, this moves i to the first
                                // byte after the frame.
                                i += (count);
                                i--;
                                Thread.Sleep(30);
                            }
                        }
                        Thread.Sleep(100);
                        // The same array with 1 in its last byte marks the end of the replay.
                        data[3] = 0x01;
                        sendToMcu(data);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                    }finally{
                        //请求UI参数
                        ReqUIParams(true);
                        Thread.Sleep(5000);
                        sendToWeb(0x39, 0,0);
                        Console.WriteLine("mcu load scene thread exit!");
                    }
                });
                thread.Start(); 
        }
    }
}
