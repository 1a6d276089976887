/*
 * Builds outgoing A5 5A frames and scans incoming bytes for frames. The scan handles two kinds: 5A
 * A5 frames with a length byte and a checksum, which go to Command.HandAppToWebCmds, and
 * fixed-length A5 5A 05 04 device upgrade reports, which go to Command.HandMcuUpgrade. Parse is
 * called through RecvBuffer's Splitter, and its return value tells the buffer how many trailing
 * bytes to keep.
 */
using VALLEMEX.util;
using System;

namespace VALLEMEX.socket
{
    class PackageTool
    {
        /// <summary>
        /// Shared across all Parse calls, so a repeated 0x8A report is passed on only when its two
        /// value bytes change.
        /// </summary>
        private static String lastMcuStr = "";

        public static Byte[] PackageSend(byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            // Layout is A5 5A, a length byte, 00, the payload, then the checksum. The length byte
            // counts the payload plus two. For a 4-byte payload the frame is 9 bytes, byte 2 is 6,
            // and the checksum goes to index 2+6=8, the last byte.
            byte[] sendPack = new byte[data.Length + 5];
            sendPack[0] = 0xA5;
            sendPack[1] = 0x5A;
            sendPack[2] = (byte)(data.Length + 2);
            sendPack[3] = 0x00;
            Array.Copy(data, 0, sendPack, 4, data.Length);
            // The checksum is the byte-wrapping sum of the payload only; the header and the 00
            // byte are not included.
            byte chk = 0;
            for (int i = 0; i < data.Length; i++)
                chk += data[i];
            sendPack[2 + sendPack[2]] = chk;

            return sendPack;
        }


        /// <summary>
        /// Returns how many bytes from the end of bytes[0..len) are left unconsumed; RecvBuffer
        /// keeps that tail for the next append. Skipped bytes before a handled frame are consumed
        /// with it.
        /// </summary>
        public static int Parse(byte[] bytes, int start, int len)
        {

            int moveLen = len;
            int pos = start;

            while (pos < len)
            {

                int surplus = len - pos;
                // At least 8 bytes must remain before a frame header is tried. The frame spans
                // datLen+3 bytes starting at the 5A.
                if (surplus > 7 && bytes[pos] == 0x5A && bytes[pos + 1] == 0xA5)
                {
                    //是app to web的包
                    int datLen = BinaryUtil.TranByteToInt(bytes[pos + 2]);

                    // The frame is not complete yet, so the scan stops. Everything from the last
                    // consumed frame onward is kept for the next Append.
                    if (datLen + 3 > surplus)
                    {
                        return moveLen;

                    }

                    byte cmdType = bytes[pos + 4];
                    //校验
                    byte chkNum = 0;

                    // The sum covers the datLen-1 bytes after the length byte, and the last byte
                    // of the frame holds the expected value. With datLen 6 it sums pos+3..pos+7
                    // and compares the result with pos+8.
                    for (int i = 0; i < (datLen - 1); i++)
                    {
                        chkNum = (byte)(chkNum + bytes[(pos + 3 + i)]);

                    }

                    if (chkNum != bytes[(pos + 2 + datLen)])
                    {
                        Console.WriteLine("Error! check sum=" + bytes[(pos + 2 + datLen)] + " check num=" + chkNum);
                        // A frame that fails the checksum is still consumed whole, so it is not
                        // scanned again.
                        pos = pos + 3 + datLen;
                        moveLen = len - pos;
                        continue;
                    }
                    Command.HandAppToWebCmds(cmdType, ref bytes, pos);
                    pos = pos + 3 + datLen;
                    moveLen = len - pos;
                    continue;
                }
                else if (surplus > 7 && bytes[pos] == 0xA5 && bytes[pos + 1] == 0x5A
                        && bytes[pos + 2] == 0x05 && bytes[pos + 3] == 0x04)
                {

                    if (bytes[pos + 4] == 0xF1)
                    {
                        // An 0xF1 report needs 15 bytes. With fewer, the scan moves on one byte,
                        // but moveLen still keeps those bytes for the next pass.
                        if (surplus <= 14)
                        {
                            pos++;
                            continue;
                        }
                        Command.HandMcuUpgrade(1, ref bytes, pos);
                        pos = pos + 15;
                        moveLen = len - pos;
                        continue;
                    }
                    else if (bytes[pos + 4] == 0x8A)
                    {
                        //PT_CMD8A:  A5 5A 05 04 8A MN IC CK5D

                        Console.WriteLine("mcu update=" + HEX.ToHexString(bytes, pos, pos + 8));
                        // The value bytes at offsets 5 and 6 form the key used to drop repeated
                        // reports, for example 1_3.
                        String str = (bytes[pos + 5]).ToString() + "_" + bytes[pos + 6];
                        if (str != lastMcuStr)
                        {
                            Command.HandMcuUpgrade(2, ref bytes, pos);
                        }
                        lastMcuStr = str;
                        pos = pos + 8;
                        moveLen = len - pos;
                        continue;

                    }
                }
                pos++;
            }
            // When no frame was handled, this is len, so all bytes stay buffered.
            return moveLen;

        }


    }
}
