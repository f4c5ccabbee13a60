// Stand-in of the framework's runtime (OMNEVerse): keeps registered objects, devices and repeating timers
// in this process. A device here is no connection: what is sent on it is kept and logged, what arrives is
// handed in by the host through OMreceive, and it neither encrypts nor reconnects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using com.prideren.omne.callbacks;

namespace com.prideren.omne.om
{
    public class OMNEVerse
    {
        private class Device
        {
            public bool bOpen, bInput = true;
            public OMStdStreamCB oStreamCB;
            public OMStdOpenCloseCB oCloseCB;
            public object oContext;
            public readonly List<OMMessage> oSent = new List<OMMessage>(), oHeld = new List<OMMessage>(), oQueued = new List<OMMessage>();
        }

        private readonly string PRI_sUniqueName;
        private readonly Hashtable PRI_oObjects = Hashtable.Synchronized(new Hashtable());
        private readonly Dictionary<string, Device> PRI_oDevices = new Dictionary<string, Device>();
        private readonly Dictionary<string, Timer> PRI_oTimers = new Dictionary<string, Timer>();

        public OMNEVerse(string sUniqueName)
        {
            PRI_sUniqueName = sUniqueName;
        }

        public string OMgetUniqueName()
        {
            return PRI_sUniqueName;
        }

        public void OMregisterObject(string sKey, object oObject)
        {
            PRI_oObjects[sKey] = oObject;
        }

        public object OMfetchObject(string sKey)
        {
            return PRI_oObjects[sKey];
        }

        /* ---- devices ---- */

        public void OMopenDevice(string sDevice, OMStdStreamCB oStreamCB, OMStdOpenCloseCB oCloseCB, object oContext)
        {
            Device oDevice = PRI_device(sDevice);
            oStreamCB.PRO_oVerse = oCloseCB.PRO_oVerse = this;
            oDevice.oStreamCB = oStreamCB;
            oDevice.oCloseCB = oCloseCB;
            oDevice.oContext = oContext;
            oDevice.bOpen = true;
            OMMisc.OMlog(sDevice + " opened");
        }

        public void OMsendMessage(string sDevice, OMMessage oMsg)
        {
            Device oDevice = PRI_open(sDevice);
            PRI_flush(sDevice, oDevice);
            PRI_write(sDevice, oDevice, oMsg);
        }

        /// <summary>Held until the next send on the device, or its close.</summary>
        public void OMqueueMessage(string sDevice, OMMessage oMsg)
        {
            Device oDevice = PRI_open(sDevice);
            lock (oDevice)
                oDevice.oQueued.Add(oMsg);
        }

        public IList<OMMessage> OMgetSent(string sDevice)
        {
            Device oDevice = PRI_device(sDevice);
            lock (oDevice)
                return oDevice.oSent.ToArray();
        }

        /// <summary>The host's part: a buffer arrives on the device.</summary>
        public void OMreceive(string sDevice, OMMessage oMsg)
        {
            Device oDevice = PRI_open(sDevice);
            lock (oDevice)
            {
                if (!oDevice.bInput)
                {
                    oDevice.oHeld.Add(oMsg);
                    return;
                }
            }
            oDevice.oStreamCB.OMcall(sDevice, oMsg, oDevice.oContext);
        }

        public void OMenableInput(string sDevice)
        {
            Device oDevice = PRI_device(sDevice);
            OMMessage[] aHeld;
            lock (oDevice)
            {
                oDevice.bInput = true;
                aHeld = oDevice.oHeld.ToArray();
                oDevice.oHeld.Clear();
            }
            foreach (OMMessage oMsg in aHeld)
                OMreceive(sDevice, oMsg);
        }

        public void OMdisableInput(string sDevice)
        {
            PRI_device(sDevice).bInput = false;
        }

        public long OMgetPendingInput(string sDevice)
        {
            Device oDevice = PRI_device(sDevice);
            return PRI_length(oDevice, oDevice.oHeld);
        }

        public long OMgetPendingOutput(string sDevice)
        {
            Device oDevice = PRI_device(sDevice);
            return PRI_length(oDevice, oDevice.oQueued);
        }

        /// <summary>The host's part: calls the start-close callback while the device is still open, then closes it.</summary>
        public void OMcloseDevice(string sDevice)
        {
            Device oDevice = PRI_open(sDevice);
            oDevice.oCloseCB.OMcall(sDevice, oDevice.oContext);
            PRI_flush(sDevice, oDevice);
            oDevice.bOpen = false;
            OMMisc.OMlog(sDevice + " closed");
        }

        public void OMsetEncryption(string sDevice, string sKey)
        {
            PRI_device(sDevice);
            OMMisc.OMlog(sDevice + " encryption " + (sKey == null ? "off" : "on"));
        }

        public void OMsetRecoverFreq(string sDevice, long lInitMillis, long lMillis)
        {
            PRI_device(sDevice);
            OMMisc.OMlog(sDevice + " recovery every " + lMillis + " ms, first after " + lInitMillis + " ms");
        }

        /* ---- timers ---- */

        /// <summary>Repeats every lMillis until cancelled; a timer set again under the same name replaces it.</summary>
        public void OMsetTimer(string sName, long lMillis, OMTimerCallback oCallback, object oContext)
        {
            if (oCallback is OMStdTimerCB)
                ((OMStdTimerCB)oCallback).PRO_oVerse = this;
            OMcancelTimer(sName);
            Timer oTimer = new Timer(oState =>
            {
                try
                {
                    oCallback.OMcall(sName, oContext);
                }
                catch (Exception E)
                {
                    OMMisc.OMlog("timer " + sName + " : " + E);
                }
            }, null, lMillis, lMillis);
            lock (PRI_oTimers)
                PRI_oTimers[sName] = oTimer;
        }

        public void OMcancelTimer(string sName)
        {
            lock (PRI_oTimers)
            {
                if (PRI_oTimers.Remove(sName, out Timer oTimer))
                    oTimer.Dispose();
            }
        }

        public bool OMhasTimer(string sName)
        {
            lock (PRI_oTimers)
                return PRI_oTimers.ContainsKey(sName);
        }

        /* ---- internals ---- */

        private Device PRI_device(string sDevice)
        {
            lock (PRI_oDevices)
            {
                if (!PRI_oDevices.TryGetValue(sDevice, out Device oDevice))
                    PRI_oDevices[sDevice] = oDevice = new Device();
                return oDevice;
            }
        }

        private Device PRI_open(string sDevice)
        {
            Device oDevice = PRI_device(sDevice);
            if (!oDevice.bOpen)
                throw OMErrors.OMcreate(7, this, "device " + sDevice + " is not open");
            return oDevice;
        }

        private void PRI_flush(string sDevice, Device oDevice)
        {
            OMMessage[] aQueued;
            lock (oDevice)
            {
                aQueued = oDevice.oQueued.ToArray();
                oDevice.oQueued.Clear();
            }
            foreach (OMMessage oMsg in aQueued)
                PRI_write(sDevice, oDevice, oMsg);
        }

        private void PRI_write(string sDevice, Device oDevice, OMMessage oMsg)
        {
            lock (oDevice)
                oDevice.oSent.Add(oMsg);
            OMNM oNM = new OMNM();
            oNM.OMsetMsg(oMsg);
            for (bool bMore = oNM.OMfirst(); bMore; bMore = oNM.OMnext())
                OMMisc.OMlog(sDevice + " <- " + oNM);
        }

        private static long PRI_length(Device oDevice, List<OMMessage> oMsgs)
        {
            long lBytes = 0;
            lock (oDevice)
                foreach (OMMessage oMsg in oMsgs)
                    lBytes += oMsg.OMgetMsgLen();
            return lBytes;
        }
    }
}
