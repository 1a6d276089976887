/*
 * Payload for address 0x00. GetBytes gives the four bytes CMD, 0x00, data0, data1 for
 * PackageTool.PackageSend to frame. ParseData only refreshes data1 from the byte six past start
 * and ignores len.
 */
using VALLEMEX.util;
using System;

namespace VALLEMEX.bean
{
    class MainLevel : BaseData
    {
        public const byte Adr = 0x00;

        public MainLevel()
        {

        }
        public MainLevel(byte data1)
        {
            this.data0 = 0;
            this.data1 = data1;
        }

        public Byte data0 { get; set; }

        public Byte data1 { get; set; }


        public override byte[] GetBytes()
        {
            return new byte[] { this.CMD, Adr, this.data0, this.data1 };
        }

        public override void ParseData(byte[] bytes, int start, int len)
        {
            this.data1 = bytes[start + 6];
        }


    }
}
