// Stand-in of the framework's message buffers: the bytes of zero or more encoded OMNM messages.
using System;
using System.IO;

namespace com.prideren.omne.om
{
    public class OMMessage
    {
        internal byte[] PRI_aBytes;

        public OMMessage()
        {
            PRI_aBytes = new byte[0];
        }

        public OMMessage(OMBuffer oBuffer)
        {
            PRI_aBytes = oBuffer.PRI_oBytes.ToArray();
        }

        internal OMMessage(byte[] aBytes)
        {
            PRI_aBytes = aBytes;
        }

        public int OMgetMsgLen()
        {
            return PRI_aBytes.Length;
        }

        public void OMappendMsg(OMMessage oMsg)
        {
            byte[] aBytes = new byte[PRI_aBytes.Length + oMsg.PRI_aBytes.Length];
            Buffer.BlockCopy(PRI_aBytes, 0, aBytes, 0, PRI_aBytes.Length);
            Buffer.BlockCopy(oMsg.PRI_aBytes, 0, aBytes, PRI_aBytes.Length, oMsg.PRI_aBytes.Length);
            PRI_aBytes = aBytes;
        }
    }

    public class OMBuffer
    {
        internal readonly MemoryStream PRI_oBytes = new MemoryStream();

        public void OMappend(OMMessage oMsg)
        {
            PRI_oBytes.Write(oMsg.PRI_aBytes, 0, oMsg.PRI_aBytes.Length);
        }

        public int OMgetCurLen()
        {
            return (int)PRI_oBytes.Length;
        }

        public void OMreset()
        {
            PRI_oBytes.SetLength(0);
        }
    }
}
