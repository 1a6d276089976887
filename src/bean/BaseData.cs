/*
 * Base class for small command payloads; each subclass writes itself out with GetBytes and reads
 * its fields back with ParseData.
 */
using VALLEMEX.util;
using System;

namespace VALLEMEX.bean
{
    public abstract class BaseData
    {

        public BaseData()
        {
            this.CMD = 0;
        }
        public Byte CMD { get; set; }
        public abstract byte[] GetBytes();
        public abstract void ParseData(byte[] bytes, int start, int len);

    }
}
