/*
 * Payload for address 0x02, laid out like the address 0x00 one: GetBytes gives CMD, 0x02, data0,
 * data1.
 */
using VALLEMEX.util;
using System;

namespace VALLEMEX.bean
{
    class SubLevel : BaseData
    {
        public const byte Adr = 0x02;

        public SubLevel()
        {

        }
        public SubLevel(byte data1)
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
            // Unlike the address 0x00 payload, the value is read three bytes past start; len is
            // used only for the hex log below.
            this.data1 = bytes[start + 3];
            Console.WriteLine("RADE:" + HEX.ToHexString(bytes, start, start + len));
        }
    }
}
