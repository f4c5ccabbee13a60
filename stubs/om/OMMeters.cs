// Stand-in of the framework's meters: only the members OmneChannelMeters and the callbacks use.
using System;

namespace com.prideren.omne.om
{
    public class OMAddress
    {
        protected internal string PRO_sAddress;

        public OMAddress(OMAddress oAddress)
        {
            PRO_sAddress = oAddress.PRO_sAddress;
        }
    }

    public class OMMeters
    {
        protected internal DateTime PRO_oCreationTime = DateTime.Now;
        protected internal DateTime PRO_oResetTime = DateTime.Now;
        protected internal long PRO_lResetCount;

        public DateTime OMgetCreationTime() { return PRO_oCreationTime; }
        public DateTime OMgetResetTime() { return PRO_oResetTime; }
        public long OMgetResetCount() { return PRO_lResetCount; }

        public double OMelapsedSinceCreation()
        {
            return DateTime.Now.Subtract(PRO_oCreationTime).TotalSeconds;
        }

        public double OMelapsedSinceReset()
        {
            return DateTime.Now.Subtract(PRO_oResetTime).TotalSeconds;
        }

        public virtual void OMreset()
        {
            PRO_oResetTime = DateTime.Now;
            PRO_lResetCount++;
        }
    }

    public class OMStreamMeters : OMMeters
    {
        protected internal long PRO_lBytesRecv, PRO_lBytesSent;
        protected internal long PRO_lLogicalReads, PRO_lPhysicalReads, PRO_lLogicalWrites, PRO_lPhysicalWrites;
        protected internal long PRO_lLargestLogicalRcvd, PRO_lLargestPhysicalRcvd;
        protected internal long PRO_lLargestLogicalSent, PRO_lLargestPhysicalSent;
        protected internal long PRO_lLastReadTime, PRO_lLastWriteTime;
        protected internal OMAddress PRO_oLocalAddress, PRO_oPeerAddress;

        public long OMgetBytesRecv() { return PRO_lBytesRecv; }
        public long OMgetBytesSent() { return PRO_lBytesSent; }
        public long OMgetLogicalReads() { return PRO_lLogicalReads; }
        public long OMgetPhysicalReads() { return PRO_lPhysicalReads; }
        public long OMgetLogicalWrites() { return PRO_lLogicalWrites; }
        public long OMgetPhysicalWrites() { return PRO_lPhysicalWrites; }
        public long OMgetLargestLogicalRcvd() { return PRO_lLargestLogicalRcvd; }
        public long OMgetLargestPhysicalRcvd() { return PRO_lLargestPhysicalRcvd; }
        public long OMgetLargestLogicalSent() { return PRO_lLargestLogicalSent; }
        public long OMgetLargestPhysicalSent() { return PRO_lLargestPhysicalSent; }
        public long OMgetLastReadTime() { return PRO_lLastReadTime; }
        public long OMgetLastWriteTime() { return PRO_lLastWriteTime; }
        public OMAddress OMgetLocalAddress() { return PRO_oLocalAddress; }
        public OMAddress OMgetPeerAddress() { return PRO_oPeerAddress; }

        public void OMincLogicalReads() { PRO_lLogicalReads++; }
        public void OMincLogicalWrites() { PRO_lLogicalWrites++; }
        public void OMincBytesRecv(long lBytes) { PRO_lBytesRecv += lBytes; }
        public void OMincBytesSent(long lBytes) { PRO_lBytesSent += lBytes; }
        public void OMsetLargestLogicalRcvd(long lBytes) { PRO_lLargestLogicalRcvd = lBytes; }
        public void OMsetLargestLogicalSent(long lBytes) { PRO_lLargestLogicalSent = lBytes; }

        public override void OMreset()
        {
            PRO_lBytesRecv = PRO_lBytesSent = 0;
            PRO_lLogicalReads = PRO_lPhysicalReads = PRO_lLogicalWrites = PRO_lPhysicalWrites = 0;
            PRO_lLargestLogicalRcvd = PRO_lLargestPhysicalRcvd = PRO_lLargestLogicalSent = PRO_lLargestPhysicalSent = 0;
            base.OMreset();
        }
    }

    public class OMQueueMeters
    {
        protected internal long PRO_lBytesQueued, PRO_lBytesConsumed;

        public long OMgetBytesQueued() { return PRO_lBytesQueued; }
        public long OMgetBytesConsumed() { return PRO_lBytesConsumed; }
    }
}
