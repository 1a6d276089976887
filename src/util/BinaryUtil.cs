namespace VALLEMEX.util
{
    class BinaryUtil
    {
        public static int TranByteToInt(byte b)
        {
            return b & 0xff;
        }
    }
}
