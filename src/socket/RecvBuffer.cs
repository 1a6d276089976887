/*
 * Accumulates received bytes and lets a Splitter remove whole frames from the front. Each Append
 * copies the chunk in, runs the splitter over everything buffered, and shifts any unconsumed tail
 * to the front.
 */
using System;

namespace VALLEMEX.socket
{

    public class RecvBuffer
    {
        /// <summary>
        /// buf has capacity size, of which the first byteCount bytes hold data.
        /// </summary>
        private byte[] buf;
        private int size;
        public int byteCount;
        private Splitter splitter;

        public RecvBuffer(Splitter splitter)
        {
            this.splitter = splitter;

        }

        public void Append(byte[] arr, int start, int byteCount)
        {

            // Invalid or empty ranges are ignored silently and leave the buffer unchanged.
            if (arr == null || start < 0 || byteCount <= 0 || start + byteCount > arr.Length)
            {
                return;
            }

            //空间不够，重新分配内存
            if (size < this.byteCount + byteCount)
            {
                if (size == 0)
                {
                    size = this.byteCount + byteCount;
                    buf = new byte[size];
                }
                else
                {
                    // The buffer grows only to the exact size needed. The existing bytes are
                    // copied over, and the new chunk is copied in at the end.
                    size = this.byteCount + byteCount;
                    byte[] newBuf = new byte[size];
                    Array.Copy(buf, 0, newBuf, 0, this.byteCount);
                    buf = newBuf;
                }
            }
            Array.Copy(arr, start, buf, this.byteCount, byteCount);

            this.byteCount += byteCount;

            //执行分包
            if (splitter != null)
            {
                // Split returns the number of bytes consumed from the front. For example, with 20
                // bytes buffered and a 3-byte tail kept, it returns 17.
                int num = splitter.Split(buf, this.byteCount);
                if (num > 0)
                {
                    Remove(0, num);
                }
            }

        }
        public int GetByteCount()
        {
            return byteCount;
        }
        private int Remove(int start, int byteCount)
        {
            if (buf == null)
            {
                return 0;
            }
            if (start < 0 || byteCount <= 0 || start + byteCount > this.byteCount)
            {
                return this.byteCount;
            }

            if (start + byteCount == this.byteCount)
            {
                this.byteCount = start;
            }
            else
            {
                // Here start is 0, so the count drops by the consumed bytes and the tail moves to
                // index 0.
                this.byteCount -= (start + byteCount);
                Array.Copy(buf, start + byteCount, buf, start, this.byteCount);
            }

            return this.byteCount;
        }

        public class Splitter
        {

            public int Split(byte[] buffer, int byteCount)
            {
                int ret = PackageTool.Parse(buffer, 0, byteCount);
                // Turns Parse's count of kept bytes into the count of consumed bytes that Append
                // removes.
                return byteCount - ret;
            }
        }

    }

}
