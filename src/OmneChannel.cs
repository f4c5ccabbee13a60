/*
 * Groups named transport devices of the OMNEVerse runtime into one logical channel that writes to
 * them and meters traffic both ways. A channel registers itself as "<name>:OmneChannel", and each
 * admin page fetches it by that key and calls one of its methods. Each opened device gets a new
 * omnechannel_stream_callback with the channel as context, which copies each buffer read to any
 * input clone, counts it, and passes it message by message to the channel's OMNMCallback. sendMsg
 * may hold output for throttling, then writes to one accepting device or to all. A heartbeat timer
 * callback sends heartbeat requests and reports quiet channels.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;
using com.prideren.omne;
using com.prideren.omne.callbacks;
using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
    /*==============================================================================*/
    /*                       <<< P R O T E C T E D   C L A S S >>>                  */
    /*==============================================================================*/

    public class TimerPair
    {
        /* ---------------------------------------------------------------------- */

        protected internal OMTimerCallback PRO_oCallback;
        /// <summary>
        /// TimerPair keeps the callback and context that setTimer stores under a timer name in the
        /// channel's timer map, so the runtime timer itself only needs the channel as its context.
        /// </summary>
        protected internal System.Object   PRO_oContext;

        /* ---------------------------------------------------------------------- */

        public TimerPair(OMTimerCallback oCallback, System.Object oContext)
        {
            this.PRO_oCallback = oCallback;
            this.PRO_oContext  = oContext;
        }

    }; /* TimerPair */

    /*==============================================================================*/
    /*                       <<< P R O T E C T E D   C L A S S >>>                  */
    /*==============================================================================*/

    public class UserEvent : Observable
    {
        /* ---------------------------------------------------------------------- */

        protected internal string           PRO_sEvent;
        /// <summary>
        /// The event name, the user's callback and context, and the channel's own event map, from
        /// which the observer removes the event when it fires.
        /// </summary>
        protected internal OMTimerCallback  PRO_oCallback;
        protected internal System.Object    PRO_oContext;
        protected internal IDictionary      PRO_oEventMap;

        /* ---------------------------------------------------------------------- */

        public UserEvent(string sEvent, OMTimerCallback oCallback, System.Object oContext, IDictionary oEventMap)
        {
            this.PRO_sEvent    = sEvent;
            this.PRO_oCallback = oCallback;
            this.PRO_oContext  = oContext;
            this.PRO_oEventMap = oEventMap;
            // The event is marked changed once, at creation; notifyCaller later calls
            // notifyObservers on it, and the observer's update removes it from the map, so after
            // it has fired notifyCaller finds nothing under that name until it is added again.
            this.setChanged();
        }

    }; /* UserEvent */

    /*==============================================================================*/
    /*                       <<< P R O T E C T E D   C L A S S >>>                  */
    /*==============================================================================*/

    public class UserEventObserver : Observer
    {
        /* ---------------------------------------------------------------------- */

        public void update(Observable oRq, System.Object oArg)
        {
            // addUserEvent attaches this observer to a UserEvent it has just made, so the cast
            // holds for events made there.
            UserEvent    oEvt      =                 (UserEvent)oRq;
            string       sEvent    = oEvt.PRO_sEvent;
            OMTimerCallback oCallback = oEvt.PRO_oCallback;
            System.Object   oContext  = oEvt.PRO_oContext;
            IDictionary  oEventMap = oEvt.PRO_oEventMap;

            try
            {
                // The entry is removed before the callback runs, so a callback that adds the same
                // event name again keeps its new entry, and the entry is gone even when the
                // callback throws. Removing a name that is no longer present does nothing.
                oEventMap.Remove(sEvent);
                // The event name is passed where a timer callback would get its timer name.
                oCallback.OMcall(sEvent, oContext);
            }
            catch (System.Exception E)
            {
                // Exceptions from the callback are logged here and do not leave update.
                OMMisc.OMlog(this + "(" + oRq + ") : " + E);
            }
        }

    }; /* UserEventObserver */

    /*==============================================================================*/
    /*                          <<< P U B L I C   C L A S S >>>                     */
    /*==============================================================================*/

    /// <summary>
    /// One logical connection to a peer, carried over one or more transport devices of the
    /// runtime. The channel is registered in the runtime as "&lt;name&gt;:OmneChannel", where
    /// the admin commands find it.
    /// </summary>
    public class OmneChannel
    {
        /* ---------------------------------------------------------------------- */

        public const string CHANNEL_TYPE_TP_CL = "tp_close";
        public const string CHANNEL_OP_WRITE   = "write";

        /// <summary>
        /// Period of the metrics timer that openChannel sets, in milliseconds, as OMsetTimer takes
        /// everywhere in this file.
        /// </summary>
        private const long METRICS_INTERVAL = 60000;   /* 60 seconds */

        /* ---------------------------------------------------------------------- */

        protected internal OMNEVerse           PRO_oVerse;
        /// <summary>
        /// Channel name; the prefix of the runtime registration key and of the ":metrics" and
        /// ":heartbeat" timer names.
        /// </summary>
        protected internal string              PRO_sChannel;
        /// <summary>
        /// Receives each message of each buffer read, from the stream callback, together with
        /// PRO_oContext.
        /// </summary>
        protected internal OMNMCallback        PRO_oNmCB;
        protected internal OMOpenCloseCallback PRO_oStrtClsCB;
        protected internal HeartbeatListener   PRO_oHeartBeatListener;
        /// <summary>
        /// Caller's context, passed to the OMNMCallback and the heartbeat listener; devices and the
        /// channel's timers get the channel itself as context instead.
        /// </summary>
        protected internal System.Object       PRO_oContext;

        /// <summary>
        /// Device names in the order added; write tries them in this order, so while broadcast is
        /// off the first one that accepts a message gets it. Duplicates are not rejected.
        /// </summary>
        protected internal IList               PRO_oDevices        = new ArrayList();
        /// <summary>
        /// 0 until openChannel sets it to 1; no other value is set in this file. At 1, addDevice
        /// and the settings methods act on devices at once, and the heartbeat callback does its
        /// work.
        /// </summary>
        protected internal int                 PRO_iStatus;
        protected internal bool                PRO_bBroadcast;
        protected internal bool                PRO_bThrottling;
        /// <summary>
        /// Throttle limit in bytes, compared with the held buffer's length after each append.
        /// </summary>
        protected internal long                PRO_lThrottle;
        /// <summary>
        /// Messages held while throttling is on, appended in send order.
        /// </summary>
        protected internal OMBuffer            PRO_oThrottleBuffer = new OMBuffer();
        /// <summary>
        /// Device names that get a copy of each buffer read (input) or of each successful write
        /// (output); null means no copy.
        /// </summary>
        protected internal string              PRO_sInputClone;
        protected internal string              PRO_sOutputClone;
        /// <summary>
        /// Encryption key handed to each device by handSettings; dump reports encryption as on
        /// whenever it is not null.
        /// </summary>
        protected internal string              PRO_sEncKey;
        /// <summary>
        /// Recovery frequencies in milliseconds, always handed to a device together by
        /// handSettings.
        /// </summary>
        protected internal long                PRO_lRecoverFreq;
        protected internal long                PRO_lInitRecoverFreq;
        /// <summary>
        /// Set by suspendInput and cleared by resumeInput; openDevice and the stream callback's
        /// flow control read it so a suspended channel's input stays disabled.
        /// </summary>
        protected internal bool                PRO_bSuspended;
        /// <summary>
        /// Written by the stream callback from OMmore for each message before that message is
        /// passed on.
        /// </summary>
        protected internal bool                PRO_bMore;

        /// <summary>
        /// 0 when disabled; the heartbeat callback compares the quiet time with this value.
        /// </summary>
        protected internal long                PRO_lHeartBeatInterval;
        /// <summary>
        /// Data of the MNM_REQUEST field in each heartbeat message; null until setHeartbeatRq is
        /// called.
        /// </summary>
        protected internal string              PRO_sHeartBeatRq;
        /// <summary>
        /// Time of the last buffer read, starting at construction, so a channel with no input
        /// counts as quiet from the moment it is made.
        /// </summary>
        protected internal DateTime            PRO_oLastMsgRcpt    = DateTime.Now;

        /// <summary>
        /// Both maps are synchronized Hashtables; the event map is also handed to each UserEvent,
        /// whose observer removes entries from it.
        /// </summary>
        protected internal IDictionary         PRO_oTimerMap       = Hashtable.Synchronized(new Hashtable());
        protected internal IDictionary         PRO_oEventMap       = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Open messages, stored serialized; openDevice sends them joined into one buffer to each
        /// device it opens.
        /// </summary>
        protected internal IList               PRO_oOpenMsgs       = new ArrayList();
        /// <summary>
        /// Close messages are kept three ways, as a list, as one joined buffer and as meters;
        /// clearCloseMsgs resets all three together.
        /// </summary>
        protected internal IList               PRO_oCloseMsgs      = new ArrayList();
        protected internal OMBuffer            PRO_oCloseBuffer    = new OMBuffer();
        protected internal OmneChannelMeters   PRO_oCloseMeters    = new OmneChannelMeters();
        /// <summary>
        /// Live meters for the channel: the stream callback adds reads and countWrite adds writes.
        /// </summary>
        protected internal OmneChannelMeters   PRO_oMeters         = new OmneChannelMeters();
        protected internal long                PRO_lTpCloseCount;

        // Read by the stream callback's flow control; nothing in this package queues input.
        protected internal bool                PRO_bQueued;
        /// <summary>
        /// The stream callback re-enables input only when this is 1.
        /// </summary>
        protected internal int                 PRO_iFlowControl;
        /// <summary>
        /// Lock and queue meters used by the stream callback's flow-control branch, which reads
        /// them only when PRO_iFlowControl is 1.
        /// </summary>
        protected internal System.Object       PRO_oMsgStoreLock;
        protected internal OMQueueMeters       PRO_oQueueMeters;

        /// <summary>
        /// Private monitor behind getLock and putLock.
        /// </summary>
        private readonly System.Object         PRI_oLock = new System.Object();

        /* ---------------------------------------------------------------------- */

        public OmneChannel(OMNEVerse oVerse, string sChannel, OMNMCallback oNmCB,
                           OMOpenCloseCallback oStrtClsCB, HeartbeatListener oHeartBeatListener,
                           System.Object oContext)
        {
            // The constructor only stores its arguments and registers the channel; devices are
            // added and opened later.
            this.PRO_oVerse             = oVerse;
            this.PRO_sChannel           = sChannel;
            this.PRO_oNmCB              = oNmCB;
            this.PRO_oStrtClsCB         = oStrtClsCB;
            this.PRO_oHeartBeatListener = oHeartBeatListener;
            this.PRO_oContext           = oContext;
            oVerse.OMregisterObject(sChannel + ":OmneChannel", this);
        }

        /* ---------------------------------------------------------------------- */

        /// <summary>A device added to an open channel is opened at once.</summary>
        public void addDevice(string sDevice)
        {
            // The name is listed before it is opened, so a device that fails to open stays in the
            // list.
            PRO_oDevices.Add(sDevice);
            // On a channel not yet open, the device waits for openChannel.
            if (PRO_iStatus == 1)
                openDevice(sDevice);
        }

        /// <summary>
        /// Opens every listed device, then marks the channel open and starts the metrics timer.
        /// With no devices the channel is still marked open, and each later addDevice opens its
        /// device at once.
        /// </summary>
        public void openChannel()
        {
            // An exception from opening a device is not caught, so the devices after it are not
            // opened, status stays 0 and no metrics timer is set.
            foreach (string sDevice in PRO_oDevices)
                openDevice(sDevice);
            PRO_iStatus = 1;
            PRO_oVerse.OMsetTimer(PRO_sChannel + ":metrics", METRICS_INTERVAL,
                                  new omnechannel_metrics_timer_callback(), this);
        }

        public int getStatus()
        {
            return PRO_iStatus;
        }

        // The device gets the channel's callbacks and settings, then the open messages as one buffer.
        private void openDevice(string sDevice)
        {
            // Each device gets its own new stream and start-close callback objects, with the
            // channel as context, so every callback reaches the same channel state.
            PRO_oVerse.OMopenDevice(sDevice, new omnechannel_stream_callback(),
                                    new omnechannel_start_close_callback(), this);
            // Settings go to the device even when unset: a null key and zero frequencies are
            // passed as they are.
            handSettings(sDevice);
            // A device opened while input is suspended starts suspended, matching the others.
            if (PRO_bSuspended)
                PRO_oVerse.OMdisableInput(sDevice);
            // The open messages go straight to this one device, outside write, so throttling,
            // broadcast and the output clone do not apply, and a send failure propagates to the
            // caller.
            if (PRO_oOpenMsgs.Count > 0)
            {
                // Two open messages become one buffer, sent once and metered by countWrite as one
                // logical write whose walk counts both messages.
                OMBuffer oBuffer = new OMBuffer();
                foreach (OMMessage oMsg in PRO_oOpenMsgs)
                    oBuffer.OMappend(oMsg);
                OMMessage oOpenMsg = new OMMessage(oBuffer);
                PRO_oVerse.OMsendMessage(sDevice, oOpenMsg);
                countWrite(oOpenMsg);
            }
        }

        /* ---------------------------------------------------------------------- */

        /// <summary>
        /// Writes to the first device that takes the message, or to every open device while
        /// broadcast is on. While throttling is on, messages are held in one buffer that is
        /// written once it holds at least the limit in bytes.
        /// </summary>
        public void sendMsg(OMNM oNM)
        {
            // OMwriteMsg turns the OMNM into the message that is then either written or held.
            OMMessage oMsg = oNM.OMwriteMsg();

            if (!PRO_bThrottling)
                write(oMsg);
            else
            {
                // Example with a limit of 1000: messages of 400, 400 and 300 bytes leave 400, then
                // 800 held; the third makes 1100, and the whole 1100-byte buffer goes out as one
                // logical write. A limit of 0 or less writes at every append.
                PRO_oThrottleBuffer.OMappend(oMsg);
                if (PRO_oThrottleBuffer.OMgetCurLen() >= PRO_lThrottle)
                    writeHeld();
            }
        }

        private void writeHeld()
        {
            // The buffer is reset before write, so if write throws, the held messages are not kept
            // for another try.
            OMMessage oMsg = new OMMessage(PRO_oThrottleBuffer);
            PRO_oThrottleBuffer.OMreset();
            write(oMsg);
        }

        private void write(OMMessage oMsg)
        {
            // Set by the first accepted send; with broadcast on, one accepting device is enough
            // for the write to count as done.
            bool bWritten = false;

            foreach (string sDevice in PRO_oDevices)
            {
                try
                {
                    // An OMException moves on to the next device; any other exception leaves write
                    // at once, without the output clone copy or metering.
                    PRO_oVerse.OMsendMessage(sDevice, oMsg);
                    bWritten = true;
                }
                catch (OMException)
                {
                    continue;
                }
                // Without broadcast the loop stops after the first device that accepts.
                if (!PRO_bBroadcast)
                    break;
            }
            // Also reached when the device list is empty. Nothing is metered for a failed write.
            if (!bWritten)
                throw OMErrors.OMcreate(7, this, "sendMsg");

            // A failure to write the copy to the output clone does not fail the send.
            if (PRO_sOutputClone != null)
            {
                try
                {
                    PRO_oVerse.OMsendMessage(PRO_sOutputClone, oMsg);
                }
                catch (OMException)
                {
                }
            }
            // Metered once per logical write whatever the number of devices: a 500-byte message
            // broadcast to three devices adds 500 bytes sent, not 1500.
            countWrite(oMsg);
        }

        // One logical write of the buffer, measured into the channel meters.
        private void countWrite(OMMessage oMsg)
        {
            measure(oMsg, PRO_oMeters);
            PRO_oMeters.OMincLogicalWrites();
            // Largest logical sent keeps the maximum whole-buffer length; the largest single
            // message is tracked by measure.
            if (oMsg.OMgetMsgLen() > PRO_oMeters.OMgetLargestLogicalSent())
                PRO_oMeters.OMsetLargestLogicalSent(oMsg.OMgetMsgLen());
        }

        /// <summary>
        /// Counts the bytes of a buffer to be sent and, per message in it, the sent-side counts,
        /// classified as the stream callback classifies what it reads. No logical write.
        /// </summary>
        public void measure(OMMessage oMsg, OmneChannelMeters oMeters)
        {
            // A fresh OMNM is used on each call, so measure keeps no walk state between calls.
            OMNM oNM = new OMNM();
            long lMsgLen;

            // Bytes are counted once for the whole buffer, before the walk; message counts come
            // per message below.
            oMeters.OMincBytesSent(oMsg.OMgetMsgLen());
            oNM.OMsetMsg(oMsg);
            // Walks each message in the buffer; OMfirst and OMnext return false when none is left.
            for (bool bMore = oNM.OMfirst(); bMore; bMore = oNM.OMnext())
            {
                oMeters.incMsgsSent();
                // Each message lands in exactly one of three classes, checked in this order: any
                // field 32767 makes it a response; else an MNM_REQUEST field makes it a request,
                // or an implicit request when that field's first data item is null; else it counts
                // as data.
                if (oNM.OMgetFieldCount(32767) > 0)
                    oMeters.incRpsSent();
                else if (oNM.OMgetFieldCount(OMMetaDef.MNM_REQUEST) > 0)
                {
                    if (oNM.OMgetDataItem(OMMetaDef.MNM_REQUEST, 0) != null)
                        oMeters.incRqsSent();
                    else
                        oMeters.incImplicitRqsSent();
                }
                else
                {
                    oMeters.incElseSent();
                    // A message with no fields is counted both as data and as empty, so the data
                    // count includes the empty ones.
                    if (oNM.OMgetNumberOfFields() == 0)
                        oMeters.incEmptySent();
                }

                // The running maximum uses the current message's length from OMgetCurMsgLen.
                lMsgLen = oNM.OMgetCurMsgLen();
                if (lMsgLen > oMeters.getLargestMsgSent())
                    oMeters.setLargestMsgSent(lMsgLen);
            }
        }

        /* ---------------------------------------------------------------------- */

        public void addOpenMsg(OMNM oNM)
        {
            // Stored serialized; only devices opened after this call get it, since openDevice is
            // where open messages are sent.
            PRO_oOpenMsgs.Add(oNM.OMwriteMsg());
        }

        /// <summary>Close messages are also kept as one buffer, measured for when it is sent.</summary>
        public void addCloseMsg(OMNM oNM)
        {
            // The same serialized message goes into the list, the joined buffer and the close
            // meters, so the three stay in step until clearCloseMsgs.
            OMMessage oMsg = oNM.OMwriteMsg();
            PRO_oCloseMsgs.Add(oMsg);
            PRO_oCloseBuffer.OMappend(oMsg);
            measure(oMsg, PRO_oCloseMeters);
        }

        public IList getOpenMsgList()
        {
            // The live list is returned, so changes made through it change what openDevice sends.
            return PRO_oOpenMsgs;
        }

        public IList getCloseMsgList()
        {
            // The live list; clearing it directly leaves the close buffer and close meters as they
            // were, unlike clearCloseMsgs.
            return PRO_oCloseMsgs;
        }

        public void clearOpenMsgs()
        {
            // Devices opened after this get no open messages.
            PRO_oOpenMsgs.Clear();
        }

        public void clearCloseMsgs()
        {
            PRO_oCloseMsgs.Clear();
            PRO_oCloseBuffer.OMreset();
            // A new meters object replaces the old one rather than resetting it.
            PRO_oCloseMeters = new OmneChannelMeters();
        }

        /* ---------------------------------------------------------------------- */

        public void enableBroadcast()
        {
            // write reads the flag for each later write, so messages held by throttling go out
            // under whatever setting holds when they are flushed.
            PRO_bBroadcast = true;
        }

        public void disableBroadcast()
        {
            PRO_bBroadcast = false;
        }

        public void enableThrottling(long lThrottle)
        {
            // Changing the limit keeps what is already held; the next sendMsg compares the held
            // total with the new limit.
            PRO_lThrottle   = lThrottle;
            PRO_bThrottling = true;
        }

        /// <summary>What throttling holds is written at once.</summary>
        public void disableThrottling()
        {
            // The flag goes off first, so even if the flush throws, later sends write directly.
            PRO_bThrottling = false;
            if (PRO_oThrottleBuffer.OMgetCurLen() > 0)
                writeHeld();
        }

        public void setInputClone(string sDevice)
        {
            // The stream callback reads this field for every buffer, so the change applies from
            // the next buffer read.
            PRO_sInputClone = sDevice;
        }

        public void unsetInputClone()
        {
            PRO_sInputClone = null;
        }

        public void setOutputClone(string sDevice)
        {
            // write reads this field after each successful write, so copies start with the next
            // one.
            PRO_sOutputClone = sDevice;
        }

        public void setEnc(string sKey)
        {
            // A null key is passed on to every device as well, which is how unsetEnc works.
            PRO_sEncKey = sKey;
            handSettings();
        }

        public void unsetEnc()
        {
            setEnc(null);
        }

        public void setRecoverFreq(long lMillis)
        {
            // Both frequencies are handed over together, so changing one re-sends the other as it
            // stands.
            PRO_lRecoverFreq = lMillis;
            handSettings();
        }

        public void setInitRecoverFreq(long lMillis)
        {
            // Milliseconds; the admin page converts its value from seconds.
            PRO_lInitRecoverFreq = lMillis;
            handSettings();
        }

        // The devices of an open channel get the settings now, the others when they are opened.
        private void handSettings()
        {
            if (PRO_iStatus == 1)
                foreach (string sDevice in PRO_oDevices)
                    handSettings(sDevice);
        }

        private void handSettings(string sDevice)
        {
            // Each call sets both encryption and the recovery frequencies on the device, whichever
            // one changed.
            PRO_oVerse.OMsetEncryption(sDevice, PRO_sEncKey);
            PRO_oVerse.OMsetRecoverFreq(sDevice, PRO_lInitRecoverFreq, PRO_lRecoverFreq);
        }

        /* ---------------------------------------------------------------------- */

        public void suspendInput()
        {
            // The flag keeps devices opened later disabled and stops the stream callback's flow
            // control from turning input back on.
            PRO_bSuspended = true;
            foreach (string sDevice in PRO_oDevices)
                PRO_oVerse.OMdisableInput(sDevice);
        }

        public void resumeInput()
        {
            PRO_bSuspended = false;
            // The flag is cleared first, so flow control may enable input again as well.
            enableInput();
        }

        /// <summary>
        /// Enables input on every device without touching PRO_bSuspended; the stream callback calls
        /// it when its queue is empty and the channel is not suspended.
        /// </summary>
        public void enableInput()
        {
            foreach (string sDevice in PRO_oDevices)
                PRO_oVerse.OMenableInput(sDevice);
        }

        public long getPendingInput()
        {
            // Sum of the runtime's figures over all devices; 0 when there are none.
            long lBytes = 0;
            foreach (string sDevice in PRO_oDevices)
                lBytes += PRO_oVerse.OMgetPendingInput(sDevice);
            return lBytes;
        }

        public long getPendingOutput()
        {
            long lBytes = 0;
            foreach (string sDevice in PRO_oDevices)
                lBytes += PRO_oVerse.OMgetPendingOutput(sDevice);
            return lBytes;
        }

        /* ---------------------------------------------------------------------- */

        /// <summary>The heartbeat timer runs every half interval, at least every millisecond.</summary>
        public void enableHeartbeat(long lMillis)
        {
            // Example: 10000 ms gives a 5000 ms timer period; 1 ms gives 0, raised to 1. The
            // stored interval is what the callback compares the quiet time against.
            PRO_lHeartBeatInterval = lMillis;
            PRO_oVerse.OMsetTimer(PRO_sChannel + ":heartbeat", Math.Max(1, lMillis / 2),
                                  new omnechannel_heartbeat_timer_callback(), this);
        }

        public void disableHeartbeat()
        {
            PRO_lHeartBeatInterval = 0;
            PRO_oVerse.OMcancelTimer(PRO_sChannel + ":heartbeat");
        }

        public void setHeartbeatRq(string sRequest)
        {
            // Read on each heartbeat tick, so a change applies to the next heartbeat sent.
            PRO_sHeartBeatRq = sRequest;
        }

        /* ---------------------------------------------------------------------- */

        public void setTimer(string sName, long lMillis, OMTimerCallback oCallback, System.Object oContext)
        {
            // A second setTimer with the same name replaces the stored callback and context. The
            // name goes to the runtime as given, without the channel prefix used for the metrics
            // and heartbeat timers.
            PRO_oTimerMap[sName] = new TimerPair(oCallback, oContext);
            PRO_oVerse.OMsetTimer(sName, lMillis, new omnechannel_user_timer_callback(), this);
        }

        /// <summary>
        /// The runtime timer runs on until it next expires; the user timer callback then finds
        /// no entry and extinguishes it.
        /// </summary>
        public void removeTimer(string sName)
        {
            PRO_oTimerMap.Remove(sName);
        }

        public void extinguishTimer(string sName)
        {
            // Cancels only the runtime timer; the TimerPair stays in the map until removeTimer.
            PRO_oVerse.OMcancelTimer(sName);
        }

        public void addUserEvent(string sEvent, OMTimerCallback oCallback, System.Object oContext)
        {
            // A new observer per event; the event carries the channel's event map so the observer
            // can remove it.
            UserEvent oEvent = new UserEvent(sEvent, oCallback, oContext, PRO_oEventMap);
            oEvent.addObserver(new UserEventObserver());
            // Adding a name already present replaces the earlier event, which then can no longer
            // fire through notifyCaller.
            PRO_oEventMap[sEvent] = oEvent;
        }

        /// <summary>Fires the user event named "&lt;device&gt;:&lt;type&gt;:&lt;op&gt;", if one is added.</summary>
        public void notifyCaller(string sDevice, string sType, string sOp)
        {
            // Example: device "dev1", type "t" and op "w" look up "dev1:t:w". A missing key gives
            // null from the Hashtable, and nothing happens.
            UserEvent oEvent = (UserEvent)PRO_oEventMap[sDevice + ":" + sType + ":" + sOp];
            if (oEvent != null)
                oEvent.notifyObservers(null);
        }

        /* ---------------------------------------------------------------------- */

        /// <summary>Re-entrant. Without waiting, false when another thread holds the lock.</summary>
        public bool getLock(bool bWait)
        {
            // TryEnter returns at once, so the heartbeat callback, which uses this form, skips a
            // tick instead of waiting on a busy channel.
            if (!bWait)
                return Monitor.TryEnter(PRI_oLock);
            // Monitor is re-entrant, so a thread holding the lock may take it again, and it must
            // call putLock once for each successful getLock.
            Monitor.Enter(PRI_oLock);
            return true;
        }

        public void putLock()
        {
            // Monitor.Exit throws SynchronizationLockException when the calling thread does not
            // hold the lock, so putLock pairs only with a getLock that returned true.
            Monitor.Exit(PRI_oLock);
        }

        public void resetMeters()
        {
            // Resets the live object in place, so anyone holding the result of getMeters sees the
            // zeroed counts.
            PRO_oMeters.reset();
        }

        public OmneChannelMeters getMeters()
        {
            // Returns the live object, not a copy; the OmneChannelMeters copy constructor gives a
            // snapshot.
            return PRO_oMeters;
        }

        /// <summary>State, settings and meters, one per line.</summary>
        public void dump(StringBuilder oBuffer)
        {
            // The values are read live, one after another, so while traffic goes on they are not
            // one consistent snapshot.
            OmneChannelMeters oMeters = PRO_oMeters;

            dumpLine(oBuffer, "Channel", PRO_sChannel);
            dumpLine(oBuffer, "Status", PRO_iStatus);
            // Copying to an ArrayList gives an array for string.Join; device names are separated
            // by single spaces.
            dumpLine(oBuffer, "Devices", string.Join(" ", new ArrayList(PRO_oDevices).ToArray()));
            dumpLine(oBuffer, "Broadcast", PRO_bBroadcast ? "on" : "off");
            dumpLine(oBuffer, "Throttling", PRO_bThrottling ? "on, limit " + PRO_lThrottle + " bytes" : "off");
            dumpLine(oBuffer, "Held for throttling (bytes)", PRO_oThrottleBuffer.OMgetCurLen());
            dumpLine(oBuffer, "Input clone", PRO_sInputClone ?? "none");
            dumpLine(oBuffer, "Output clone", PRO_sOutputClone ?? "none");
            dumpLine(oBuffer, "Encryption", PRO_sEncKey != null ? "on" : "off");
            dumpLine(oBuffer, "Recover frequency (ms)", PRO_lRecoverFreq);
            dumpLine(oBuffer, "Initial recover freq. (ms)", PRO_lInitRecoverFreq);
            dumpLine(oBuffer, "Input", PRO_bSuspended ? "suspended" : "resumed");
            // Pending bytes are asked of the runtime for each device at dump time.
            dumpLine(oBuffer, "Pending input (bytes)", getPendingInput());
            dumpLine(oBuffer, "Pending output (bytes)", getPendingOutput());
            dumpLine(oBuffer, "Heartbeat interval (ms)", PRO_lHeartBeatInterval);
            // A heartbeat request never set prints as an empty value, since concatenating null
            // adds nothing.
            dumpLine(oBuffer, "Heartbeat request", PRO_sHeartBeatRq);
            dumpLine(oBuffer, "Last message received", PRO_oLastMsgRcpt.ToString("yyyy-MM-dd HH:mm:ss"));
            dumpLine(oBuffer, "Open messages", PRO_oOpenMsgs.Count);
            dumpLine(oBuffer, "Close messages", PRO_oCloseMsgs.Count);
            dumpLine(oBuffer, "User timers", PRO_oTimerMap.Count);
            dumpLine(oBuffer, "User events", PRO_oEventMap.Count);
            dumpLine(oBuffer, "Transport closes", PRO_lTpCloseCount);
            dumpLine(oBuffer, "Meters reset", oMeters.OMgetResetTime().ToString("yyyy-MM-dd HH:mm:ss")
                                              + " (" + oMeters.OMgetResetCount() + " resets)");
            dumpLine(oBuffer, "Buffers read", oMeters.OMgetLogicalReads());
            dumpLine(oBuffer, "Bytes read", oMeters.OMgetBytesRecv());
            dumpLine(oBuffer, "Largest buffer read", oMeters.OMgetLargestLogicalRcvd());
            dumpLine(oBuffer, "Messages read", oMeters.getMsgsRcvd());
            dumpLine(oBuffer, "Requests read", oMeters.getRqsRcvd());
            dumpLine(oBuffer, "Implicit requests read", oMeters.getImplicitRqsRcvd());
            dumpLine(oBuffer, "Responses read", oMeters.getRpsRcvd());
            dumpLine(oBuffer, "Data messages read", oMeters.getElseRcvd());
            dumpLine(oBuffer, "Empty messages read", oMeters.getEmptyRcvd());
            dumpLine(oBuffer, "Largest message read", oMeters.getLargestMsgRcvd());
            dumpLine(oBuffer, "Buffers written", oMeters.OMgetLogicalWrites());
            dumpLine(oBuffer, "Bytes written", oMeters.OMgetBytesSent());
            dumpLine(oBuffer, "Largest buffer written", oMeters.OMgetLargestLogicalSent());
            dumpLine(oBuffer, "Messages written", oMeters.getMsgsSent());
            dumpLine(oBuffer, "Requests written", oMeters.getRqsSent());
            dumpLine(oBuffer, "Implicit requests written", oMeters.getImplicitRqsSent());
            dumpLine(oBuffer, "Responses written", oMeters.getRpsSent());
            dumpLine(oBuffer, "Data messages written", oMeters.getElseSent());
            dumpLine(oBuffer, "Empty messages written", oMeters.getEmptySent());
            dumpLine(oBuffer, "Largest message written", oMeters.getLargestMsgSent());
        }

        private static void dumpLine(StringBuilder oBuffer, string sLabel, System.Object oValue)
        {
            // Labels are right-aligned to 29 characters so the colons line up: "Status" gets 23
            // leading spaces, then " : ", the value and a newline.
            oBuffer.Append(sLabel.PadLeft(29) + " : " + oValue + "\n");
        }

    }; /* OmneChannel */

    /// <summary>
    /// Admin command that turns broadcast on for the named channel. Like every page in this file,
    /// it fails with error 7 when nothing is registered under the key and with error 6 when the
    /// registered object is not an OmneChannel.
    /// </summary>
    public class enable_channel_broadcast : OmneChannelPage
    {
        public enable_channel_broadcast()
        {
        OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
        }

        public override void OMrunPage(OMNEVerse oVerse, string sDeviceName,
                                        OMNM oReadNM, OMMessage  oWriteMsg, string sLang)
        {
            System.Object               oChannel;
            OmneChannel                 oOmneChannel;
            System.String               rType;
            System.String               sChannel;
            // MNM_OMNECHANNEL_NAME carries the channel name in every command in this file.
            sChannel      = OMPage.getParam( oReadNM, OMMetaDef.MNM_OMNECHANNEL_NAME);              

            rType = sChannel + ":OmneChannel";
            oChannel = oVerse.OMfetchObject(rType); if(oChannel == null) {
                 throw OMErrors.OMcreate(7,this,"enable_channel_broadcast");}

                try 
                {
                    // The cast fails when some other kind of object is registered under the same
                    // key.
                    oOmneChannel = (OmneChannel) oChannel;
                }
                catch (InvalidCastException) 
                {
                    throw OMErrors.OMcreate(6,this,"enable_channel_broadcast");
                }
            // Applies from the next sendMsg or throttle flush on.
            oOmneChannel.enableBroadcast();
        }
    }

    /**************************************************************/

    public class OmneChannelMeters : OMStreamMeters
    {
        /* ------------------------------------------------- */

  protected internal long PRO_lMsgsRcvd;
        /// <summary>
        /// Per-message counters kept beside the base stream meters: received and sent counts per
        /// class, and the largest single message each way.
        /// </summary>
        protected internal long PRO_lRqsRcvd;
        protected internal long PRO_lImplicitRqsRcvd;
        protected internal long PRO_lRpsRcvd;
        protected internal long PRO_lElseRcvd;
        protected internal long PRO_lEmptyRcvd;
        protected internal long PRO_lLargestMsgRcvd;

        protected internal long PRO_lMsgsSent;
        protected internal long PRO_lRpsSent;
        protected internal long PRO_lRqsSent;
        protected internal long PRO_lImplicitRqsSent;
        protected internal long PRO_lElseSent;
        protected internal long PRO_lEmptySent;
        protected internal long PRO_lLargestMsgSent;

        /* ------------------------------------------------- */

public OmneChannelMeters() : base()
{
PRO_lMsgsRcvd = 0;
            PRO_lRqsRcvd = 0;
            PRO_lImplicitRqsRcvd = 0;
            PRO_lRpsRcvd = 0;
            PRO_lElseRcvd = 0;
            PRO_lEmptyRcvd = 0;
            PRO_lLargestMsgRcvd = 0;

            PRO_lMsgsSent = 0;
            PRO_lRqsSent = 0;
            PRO_lImplicitRqsSent = 0;
            PRO_lRpsSent = 0;
            PRO_lElseSent = 0;
            PRO_lEmptySent = 0;
            PRO_lLargestMsgSent = 0;

}

        /// <summary>
        /// Snapshot constructor: copies every base counter, time and address and every channel
        /// counter from another meters object, so later counter changes in the source do not show
        /// in the copy.
        /// </summary>
        public OmneChannelMeters(OmneChannelMeters oMeters) : base()
        {
            this.PRO_lResetCount = oMeters.OMgetResetCount();
            this.PRO_lBytesRecv = oMeters.OMgetBytesRecv();
            this.PRO_lBytesSent = oMeters.OMgetBytesSent();
            this.PRO_lLogicalReads = oMeters.OMgetLogicalReads();
            this.PRO_lPhysicalReads = oMeters.OMgetPhysicalReads();
            this.PRO_lLogicalWrites = oMeters.OMgetLogicalWrites();
            this.PRO_lPhysicalWrites = oMeters.OMgetPhysicalWrites();
            this.PRO_lLargestLogicalRcvd = oMeters.OMgetLargestLogicalRcvd();
            this.PRO_lLargestPhysicalRcvd = oMeters.OMgetLargestPhysicalRcvd();
            this.PRO_lLargestLogicalSent = oMeters.OMgetLargestLogicalSent();
            this.PRO_lLargestPhysicalSent = oMeters.OMgetLargestPhysicalSent();
            this.PRO_lLastReadTime = oMeters.OMgetLastReadTime();
            this.PRO_lLastWriteTime = oMeters.OMgetLastWriteTime();
            // The DateTime values are rebuilt from their ticks, which keeps the instant but leaves
            // the Kind unspecified.
            this.PRO_oCreationTime = (new System.DateTime(oMeters.OMgetCreationTime().Ticks));
            this.PRO_oResetTime = (new System.DateTime(oMeters.OMgetResetTime().Ticks));

            // Addresses stay null when the source has none; otherwise a new OMAddress is built
            // from the source's.
            if (oMeters.OMgetLocalAddress() != null)
                this.PRO_oLocalAddress = new OMAddress(oMeters.OMgetLocalAddress());

            if (oMeters.OMgetPeerAddress() != null)
                this.PRO_oPeerAddress = new OMAddress(oMeters.OMgetPeerAddress());

            this.PRO_lMsgsRcvd = oMeters.getMsgsRcvd();
            this.PRO_lRqsRcvd = oMeters.getRqsRcvd();
            this.PRO_lImplicitRqsRcvd = oMeters.getImplicitRqsRcvd();
            this.PRO_lRpsRcvd = oMeters.getRpsRcvd();
            this.PRO_lElseRcvd = oMeters.getElseRcvd();
            this.PRO_lEmptyRcvd = oMeters.getEmptyRcvd();
            this.PRO_lLargestMsgRcvd = oMeters.getLargestMsgRcvd();

            this.PRO_lMsgsSent = oMeters.getMsgsSent();
            this.PRO_lRqsSent = oMeters.getRqsSent();
            this.PRO_lImplicitRqsSent = oMeters.getImplicitRqsSent();
            this.PRO_lRpsSent = oMeters.getRpsSent();
            this.PRO_lElseSent = oMeters.getElseSent();
            this.PRO_lEmptySent = oMeters.getEmptySent();
            this.PRO_lLargestMsgSent = oMeters.getLargestMsgSent();

        }

        /// <summary>
        /// Adds another meters object into this one: counts and byte totals are summed, largest
        /// values keep the maximum of the two, and times and addresses are left as they are.
        /// Example: largest message sent 800 here and 1200 there gives 1200, while 10 and 5
        /// messages sent give 15.
        /// </summary>
        public virtual void accumulate(OmneChannelMeters oMeters)
        {
            this.PRO_lResetCount += oMeters.OMgetResetCount();
            this.PRO_lBytesRecv += oMeters.OMgetBytesRecv();
            this.PRO_lBytesSent += oMeters.OMgetBytesSent();
            this.PRO_lLogicalReads += oMeters.OMgetLogicalReads();
            this.PRO_lPhysicalReads += oMeters.OMgetPhysicalReads();
            this.PRO_lLogicalWrites += oMeters.OMgetLogicalWrites();
            this.PRO_lPhysicalWrites += oMeters.OMgetPhysicalWrites();

            this.PRO_lMsgsRcvd += oMeters.getMsgsRcvd();
            this.PRO_lRqsRcvd += oMeters.getRqsRcvd();
            this.PRO_lImplicitRqsRcvd += oMeters.getImplicitRqsRcvd();
            this.PRO_lRpsRcvd += oMeters.getRpsRcvd();
            this.PRO_lElseRcvd += oMeters.getElseRcvd();
            this.PRO_lEmptyRcvd += oMeters.getEmptyRcvd();

            this.PRO_lMsgsSent += oMeters.getMsgsSent();
            this.PRO_lRqsSent += oMeters.getRqsSent();
            this.PRO_lImplicitRqsSent += oMeters.getImplicitRqsSent();
            this.PRO_lRpsSent += oMeters.getRpsSent();
            this.PRO_lElseSent += oMeters.getElseSent();
            this.PRO_lEmptySent += oMeters.getEmptySent();

            if (this.PRO_lLargestLogicalRcvd < oMeters.OMgetLargestLogicalRcvd())
                this.PRO_lLargestLogicalRcvd = oMeters.OMgetLargestLogicalRcvd();

            if (this.PRO_lLargestPhysicalRcvd < oMeters.OMgetLargestPhysicalRcvd())
                this.PRO_lLargestPhysicalRcvd = oMeters.OMgetLargestPhysicalRcvd();

            if (this.PRO_lLargestLogicalSent < oMeters.OMgetLargestLogicalSent())
                this.PRO_lLargestLogicalSent = oMeters.OMgetLargestLogicalSent();

            if (this.PRO_lLargestPhysicalSent < oMeters.OMgetLargestPhysicalSent())
                this.PRO_lLargestPhysicalSent = oMeters.OMgetLargestPhysicalSent();

            if (this.PRO_lLargestMsgRcvd < oMeters.getLargestMsgRcvd())
                this.PRO_lLargestMsgRcvd = oMeters.getLargestMsgRcvd();

            if (this.PRO_lLargestMsgSent < oMeters.getLargestMsgSent())
                this.PRO_lLargestMsgSent = oMeters.getLargestMsgSent();
        }



        /* ------------------------------------------------- */

        public virtual long getMsgsRcvd()
        {
            return PRO_lMsgsRcvd;
        }

        public virtual void incMsgsRcvd()
        {
            PRO_lMsgsRcvd++;
        }

        public virtual long getRqsRcvd()
        {
            return PRO_lRqsRcvd;
        }

        public virtual void incRqsRcvd()
        {
            PRO_lRqsRcvd++;
        }

        public virtual long getImplicitRqsRcvd()
        {
            return PRO_lImplicitRqsRcvd;
        }

        public virtual void incImplicitRqsRcvd()
        {
            PRO_lImplicitRqsRcvd++;
        }

        public virtual long getRpsRcvd()
        {
            return PRO_lRpsRcvd;
        }

        public virtual void incRpsRcvd()
        {
            PRO_lRpsRcvd++;
        }

        public virtual long getElseRcvd()
        {
            return PRO_lElseRcvd;
        }

        public virtual void incElseRcvd()
        {
            PRO_lElseRcvd++;
        }

        public virtual long getLargestMsgRcvd()
        {
            return PRO_lLargestMsgRcvd;
        }

        public virtual void setLargestMsgRcvd(long lLargest)
        {
            PRO_lLargestMsgRcvd = lLargest;
        }

        public virtual long getMsgsSent()
        {
            return PRO_lMsgsSent;
        }

        public virtual void incMsgsSent()
        {
            PRO_lMsgsSent++;
        }
        public virtual long getRqsSent()
        {
            return PRO_lRqsSent;
        }

        public virtual void incRqsSent()
        {
            PRO_lRqsSent++;
        }

        public virtual long getImplicitRqsSent()
        {
            return PRO_lImplicitRqsSent;
        }

        public virtual void incImplicitRqsSent()
        {
            PRO_lImplicitRqsSent++;
        }

        public virtual long getRpsSent()
        {
            return PRO_lRpsSent;
        }

        public virtual void incRpsSent()
        {
            PRO_lRpsSent++;
        }

        public virtual long getElseSent()
        {
            return PRO_lElseSent;
        }

        public virtual void incElseSent()
        {
            PRO_lElseSent++;
        }

        public virtual long getEmptyRcvd()
        {
            return PRO_lEmptyRcvd;
        }

        public virtual void incEmptyRcvd()
        {
            PRO_lEmptyRcvd++;
        }

        public virtual long getEmptySent()
        {
            return PRO_lEmptySent;
        }

        public virtual void incEmptySent()
        {
            PRO_lEmptySent++;
        }

        public virtual long getLargestMsgSent()
        {
            return PRO_lLargestMsgSent;
        }

        public virtual void setLargestMsgSent(long lLargest)
        {
            PRO_lLargestMsgSent = lLargest;
        }

        /// <summary>
        /// Zeroes the channel counters, then the base meters through OMreset; the object itself
        /// stays, so references to it stay valid.
        /// </summary>
        public virtual void reset()
        {
            PRO_lMsgsRcvd = 0;
            PRO_lRqsRcvd = 0;
            PRO_lImplicitRqsRcvd = 0;
            PRO_lRpsRcvd = 0;
            PRO_lElseRcvd = 0;
            PRO_lEmptyRcvd = 0;
            PRO_lLargestMsgRcvd = 0;

            PRO_lMsgsSent = 0;
            PRO_lRqsSent = 0;
            PRO_lImplicitRqsSent = 0;
            PRO_lRpsSent = 0;
            PRO_lElseSent = 0;
            PRO_lEmptySent = 0;
            PRO_lLargestMsgSent = 0;

            base.OMreset();
        }
    }

    /**************************************************************/

    public class change_channel_init_recover_frequency : OmneChannelPage
    {
        /// <summary>
        /// Admin command that sets the channel's initial recovery frequency from a value given in
        /// seconds.
        /// </summary>
        public change_channel_init_recover_frequency()
        {
            OMsetHelp("MNM_OMNECHANNEL_NAME 1 data " +
                      "MNM_TM_EXEC_FREQUENCY 1 data\n");
        }

        public override void OMrunPage(OMNEVerse oVerse, string sDeviceName,
                                        OMNM oReadNM, OMMessage  oWriteMsg,string sLang)

        {
            System.Object               oChannel;
            OmneChannel                 oOmneChannel;
            System.String               rType;
            System.String               sChannel;
            System.String               sTime;

            // The channel name and the time are both read before the lookup, so an unknown channel
            // fails with error 7 before the time is parsed.
            sChannel      = OMPage.getParam( oReadNM, OMMetaDef.MNM_OMNECHANNEL_NAME);              
            // MNM_TM_EXEC_FREQUENCY carries the recovery frequency, in seconds.
            sTime         = OMPage.getParam( oReadNM, OMMetaDef.MNM_TM_EXEC_FREQUENCY);              

            rType    = sChannel + ":OmneChannel";
            oChannel = oVerse.OMfetchObject(rType); if(oChannel == null) { 
                throw OMErrors.OMcreate(7,this,
                    "change_channel_init_recover_frequency");}

                    try 
                    {
                        oOmneChannel = (OmneChannel) oChannel;
                    }
                    catch (InvalidCastException) 
                    {
                        throw OMErrors.OMcreate(6,this,
                        "change_channel_init_recover_frequency");
                    }

            double dTime;
            long lTime;
            try
            {
                dTime = System.Convert.ToDouble(sTime);
                // The cast drops any fraction of a millisecond: 0.0004 seconds gives 0.4 and then
                // 0.
                lTime = (long)(dTime * 1000d);

            }
            catch (System.FormatException)
            {
                throw OMErrors.OMcreate(6,this,"change_channel_init_recover_frequency");
            }
            catch (System.OverflowException)
            {
                throw OMErrors.OMcreate(6,this,"change_channel_init_recover_frequency");
            }
            // The new value reaches the devices at once if the channel is open, otherwise as each
            // one is opened.
            oOmneChannel.setInitRecoverFreq(lTime);
        }
    }

    /**************************************************************/

    public class display_channel_rates : OmneChannelPage
    {
        /// <summary>
        /// Admin command that reports the channel's per-second rates since its meters were last
        /// reset, as text in the reply.
        /// </summary>
        public display_channel_rates()
        {
            OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
        }

        public override void OMrunPage(OMNEVerse oVerse, string sDeviceName,
                                       OMNM   oReadNM, OMMessage  oWriteMsg, string sLang)
	    {
                System.Object            oChannel;
                OmneChannel              oOmneChannel;
                System.String            rType;
                System.String            sChannel;
                string                   sRate;
                // Width each rate is right-adjusted to.
                int                      iWidth     = 12;  
                System.String            sColumn;

                sChannel      = OMPage.getParam( oReadNM, OMMetaDef.MNM_OMNECHANNEL_NAME);              

                rType = sChannel + ":OmneChannel";
                oChannel = oVerse.OMfetchObject(rType);
                if(oChannel == null) {
                    throw OMErrors.OMcreate(7,this,"display_channel_rates");
                }

                try {

                    oOmneChannel = (OmneChannel) oChannel;

                }
                catch (InvalidCastException) {
                    throw OMErrors.OMcreate(6,this,"display_channel_rates");
                }

            OmneChannelMeters oMeters;
                oMeters       = oOmneChannel.getMeters();
                OMNM oMNM     = new OMNM();
                StringBuilder data = new StringBuilder();
                double dRate;
                double elapsedSeconds;

                // Seconds since the meters were last reset; every rate below divides a counter by
                // it.
                elapsedSeconds = oOmneChannel.PRO_oMeters.OMelapsedSinceReset();

                // Zero elapsed time would divide by zero, so it becomes 1E-8 seconds; zero
                // counters then show 0.00, and nonzero ones show very large rates.
                if (elapsedSeconds == 0)
                {
                    elapsedSeconds = 1E-8;
                }

        System.DateTime oSetTime = oMeters.OMgetResetTime();
        string sTime  = OMMisc.OMgetFmtTime(oSetTime,1);
        string sDate = OMMisc.OMgetFmtTime(oSetTime,3);
        data.Append("             Rates start time : " + sDate 
                        + " " + sTime + " (" + 
                        OMMisc.OMfmtDbl(elapsedSeconds,2) +
                        " seconds ago)\n\n");

        /******************************************************/
        /******************   Read rate counters          ******/
        /******************************************************/

        dRate   = oOmneChannel.PRO_oMeters.OMgetLogicalReads()/elapsedSeconds;
        // Each rate is a long counter divided by the double seconds, formatted with two decimals
        // and right-adjusted to 12 characters. Example: 1200 buffers over 60 seconds gives 20.00.
        sRate  = OMMisc.OMfmtDbl(dRate,2);
        sColumn = OMMisc.OMrightAdjust(sRate,iWidth);
            data.Append("             Buffers read/sec : "+sColumn+"\n");

        dRate   = oOmneChannel.PRO_oMeters.getMsgsRcvd()/elapsedSeconds;
        sRate  = OMMisc.OMfmtDbl(dRate,2);
        sColumn = OMMisc.OMrightAdjust(sRate,iWidth);
            data.Append("            Messages read/sec : "+sColumn+"\n");

        dRate   = oOmneChannel.PRO_oMeters.OMgetBytesRecv()/elapsedSeconds;
        sRate  = OMMisc.OMfmtDbl(dRate,2);
        sColumn = OMMisc.OMrightAdjust(sRate,iWidth);
            data.Append("               Bytes read/sec : "+sColumn+"\n");

            data.Append("\n");

        dRate   = oOmneChannel.PRO_oMeters.getRqsRcvd()/elapsedSeconds;
        sRate  = OMMisc.OMfmtDbl(dRate,2);
        sColumn = OMMisc.OMrightAdjust(sRate,iWidth);
            data.Append("            Requests read/sec : "+sColumn+"\n");

        dRate   = oOmneChannel.PRO_oMeters.getImplicitRqsRcvd()/elapsedSeconds;
        sRate  = OMMisc.OMfmtDbl(dRate,2);
        sColumn = OMMisc.OMrightAdjust(sRate,iWidth);
            data.Append("   Implicit requests read/sec : "+sColumn+"\n");

        dRate   = oOmneChannel.PRO_oMeters.getRpsRcvd()/elapsedSeconds;
        sRate  = OMMisc.OMfmtDbl(dRate,2);
        sColumn = OMMisc.OMrightAdjust(sRate,iWidth);
            data.Append("           Responses read/sec : "+sColumn+"\n");

        dRate   = oOmneChannel.PRO_oMeters.getElseRcvd()/elapsedSeconds;
        sRate  = OMMisc.OMfmtDbl(dRate,2);
        sColumn = OMMisc.OMrightAdjust(sRate,iWidth);
           data.Append("\n");
            data.Append("       Data messages read/sec : "+sColumn+"\n");

        dRate   = oOmneChannel.PRO_oMeters.getEmptyRcvd()/elapsedSeconds;
        sRate  = OMMisc.OMfmtDbl(dRate,2);
        sColumn = OMMisc.OMrightAdjust(sRate,iWidth);
            data.Append("      Empty messages read/sec : "+sColumn+"\n");

            data.Append("\n");

        /******************************************************/
        /******************   Write rate counters         ******/
        /******************************************************/

        dRate   = oOmneChannel.PRO_oMeters.OMgetLogicalWrites()/elapsedSeconds;
        // Write rates come from the counters countWrite and measure keep, so a broadcast write
        // counts once however many devices took it.
        sRate  = OMMisc.OMfmtDbl(dRate,2);
        sColumn = OMMisc.OMrightAdjust(sRate,iWidth);
            data.Append("          Buffers written/sec : "+sColumn+"\n");

        dRate   = oOmneChannel.PRO_oMeters.getMsgsSent()/elapsedSeconds;
        sRate  = OMMisc.OMfmtDbl(dRate,2);
        sColumn = OMMisc.OMrightAdjust(sRate,iWidth);
            data.Append("         Messages written/sec : "+sColumn+"\n");

        dRate   = oOmneChannel.PRO_oMeters.OMgetBytesSent()/elapsedSeconds;
        sRate  = OMMisc.OMfmtDbl(dRate,2);
        sColumn = OMMisc.OMrightAdjust(sRate,iWidth);
            data.Append("            Bytes written/sec : "+sColumn+"\n");

            data.Append("\n");

        dRate   = oOmneChannel.PRO_oMeters.getRqsSent()/elapsedSeconds;
        sRate  = OMMisc.OMfmtDbl(dRate,2);
        sColumn = OMMisc.OMrightAdjust(sRate,iWidth);
            data.Append("         Requests written/sec : "+sColumn+"\n");

        dRate   = oOmneChannel.PRO_oMeters.getImplicitRqsSent()/elapsedSeconds;
        sRate  = OMMisc.OMfmtDbl(dRate,2);
        sColumn = OMMisc.OMrightAdjust(sRate,iWidth);
            data.Append("Implicit requests written/sec : "+sColumn+"\n");

        dRate   = oOmneChannel.PRO_oMeters.getRpsSent()/elapsedSeconds;
        sRate  = OMMisc.OMfmtDbl(dRate,2);
        sColumn = OMMisc.OMrightAdjust(sRate,iWidth);
            data.Append("        Responses written/sec : "+sColumn+"\n");

            data.Append("\n");

        dRate   = oOmneChannel.PRO_oMeters.getElseSent()/elapsedSeconds;
        sRate  = OMMisc.OMfmtDbl(dRate,2);
        sColumn = OMMisc.OMrightAdjust(sRate,iWidth);
           data.Append("    Data messages written/sec : "+sColumn+"\n");

        dRate   = oOmneChannel.PRO_oMeters.getEmptySent()/elapsedSeconds;
        sRate  = OMMisc.OMfmtDbl(dRate,2);
        sColumn = OMMisc.OMrightAdjust(sRate,iWidth);
            data.Append("   Empty messages written/sec : "+sColumn+"\n");

                // The whole report goes as the data of field 20008 in one new message appended to
                // the reply.
                oMNM.OMaddData(20008, data.ToString());
                oWriteMsg.OMappendMsg(oMNM.OMwriteMsg());
     }
}

    /**************************************************************/

    public class add_channel_transport : OmneChannelPage
    {
        /// <summary>
        /// Admin command that adds a device to the named channel.
        /// </summary>
        public add_channel_transport()
        {
            OMsetHelp("MNM_OMNECHANNEL_NAME 1 data " +
                      "MNM_DEVICE_NAME 1 data\n");
        }

        public override void OMrunPage(OMNEVerse oVerse, string sDeviceName,
                                        OMNM  oReadNM, OMMessage  oWriteMsg, string sLang)
        {
            System.Object               oChannel;
            OmneChannel                 oOmneChannel;
            System.String               rType;
            System.String               sChannel;
            System.String               sName;

            sChannel = OMPage.getParam(oReadNM, OMMetaDef.MNM_OMNECHANNEL_NAME);            
            // MNM_DEVICE_NAME carries the device name of the transport to add.
            sName    = OMPage.getParam(oReadNM, OMMetaDef.MNM_DEVICE_NAME);              

            rType    = sChannel + ":OmneChannel";
            oChannel = oVerse.OMfetchObject(rType);
            if(oChannel == null) 
            {
                throw OMErrors.OMcreate(7,this,"add_channel_transport");
            }
            
            try 
                    {
                        oOmneChannel = (OmneChannel) oChannel;
                    }
                    catch (InvalidCastException) 
                    {
                        throw OMErrors.OMcreate(6,this,"add_channel_transport");
                    }

             // On an open channel the device is opened at once, with the open messages and the
             // current settings.
             oOmneChannel.addDevice(sName);            
        }
    }
    
    /**************************************************************/

    public class unset_input_clone : OmneChannelPage
    {
        /// <summary>
        /// Admin command that stops copying the named channel's input to its input clone.
        /// </summary>
        public unset_input_clone()
        {
            OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
        }

        public override void OMrunPage(OMNEVerse oVerse, string sDeviceName,
                                        OMNM oReadNM, OMMessage  oWriteMsg, string sLang)

        {
            System.Object               oChannel;
            OmneChannel                 oOmneChannel;
            System.String               rType;
            System.String               sChannel;

            sChannel      = OMPage.getParam( oReadNM, OMMetaDef.MNM_OMNECHANNEL_NAME);              

            rType = sChannel + ":OmneChannel";
            oChannel = oVerse.OMfetchObject(rType);
            if(oChannel == null) {
                throw OMErrors.OMcreate(7,this,"unset_input_clone");
            }

            try {

                oOmneChannel = (OmneChannel) oChannel;

            }
            catch (InvalidCastException) {
                throw OMErrors.OMcreate(6,this,"unset_input_clone");
            }

                    
        oOmneChannel.unsetInputClone();
        }
    }

    /**************************************************************/

    public class set_heartbeat_request : OmneChannelPage

    {
        /// <summary>
        /// Admin command that sets the request sent in each heartbeat message.
        /// </summary>
        public set_heartbeat_request():base()
        {
            OMsetHelp("MNM_OMNECHANNEL_NAME 1 data " +
                      "MNM_REQUEST 1 data\n");
        }

        public override void OMrunPage(OMNEVerse oVerse, string sDeviceName,
                                        OMNM oReadNM, OMMessage  oWriteMsg, string sLang)

        {
            System.Object               oChannel;
            OmneChannel                 oOmneChannel;
            System.String               rType;
            System.String               sChannel;
            System.String               sRequest;

            sChannel = OMPage.getParam(oReadNM,OMMetaDef.MNM_OMNECHANNEL_NAME);            
            sRequest =     OMPage.getParam(oReadNM,OMMetaDef.MNM_REQUEST,1);            

            rType = sChannel + ":OmneChannel";
            oChannel = oVerse.OMfetchObject(rType);
            if(oChannel == null) {
                throw OMErrors.OMcreate(7,this,
                "set_heartbeat_request");
            }

            try {

                oOmneChannel = (OmneChannel)oChannel;

            }
            catch (InvalidCastException) {
                throw OMErrors.OMcreate(6,this,
                "set_heartbeat_request");
            }
            // Takes effect with the next heartbeat tick.
            oOmneChannel.setHeartbeatRq(sRequest);
          }
    }

    /*==============================================================================*/
    /*                       <<< P R O T E C T E D   C L A S S >>>                  */
    /*==============================================================================*/

    public class omnechannel_stream_callback : OMStdStreamCB
    {
        /* ---------------------------------------------------------------------- */

        private OMNM PRI_oNM;

        /* ---------------------------------------------------------------------- */

        public omnechannel_stream_callback()
        {
            // Each openDevice makes a new callback, so each device has its own OMNM2, reused for
            // every buffer read on that device.
            this.PRI_oNM = new OMNM2();
        }

        /* ---------------------------------------------------------------------- */

        public override void OMcall(string sDevice, OMMessage oMsg, System.Object oContext)
        {
            int iFlowControl;
            int iMsgLen;

            bool bMore;
            long lMsgLen;

            OmneChannel oChannel;

            // The context is the channel, as openDevice passes it.
            oChannel = (OmneChannel)oContext;
            
            // The input clone gets the raw buffer before anything is counted; a failed copy is
            // ignored and reading goes on.
            if (oChannel.PRO_sInputClone != null)
            {
                try
                {
                    this.PRO_oVerse.OMsendMessage(oChannel.PRO_sInputClone, oMsg);
                }
                catch (OMException )
                {
                }
            }
            // The last-receipt time feeds the heartbeat's quiet check; it is updated even for an
            // empty buffer, but not while PRO_bQueued is set.
            if (!oChannel.PRO_bQueued)
                oChannel.PRO_oLastMsgRcpt = DateTime.Now;

            // A zero-length buffer resets the reused parser instead of loading it, and still
            // counts below as one logical read of 0 bytes.
            if ((iMsgLen = oMsg.OMgetMsgLen()) > 0)
                PRI_oNM.OMsetMsg(oMsg);
            else
                PRI_oNM.OMreset();


            // Read-side metering mirrors countWrite: one logical read per buffer, its bytes, and
            // the largest buffer.
            oChannel.PRO_oMeters.OMincLogicalReads();
            oChannel.PRO_oMeters.OMincBytesRecv(iMsgLen);

            if (iMsgLen > oChannel.PRO_oMeters.OMgetLargestLogicalRcvd())
            {
                oChannel.PRO_oMeters.OMsetLargestLogicalRcvd(iMsgLen);
            }

            /* ------------------------------------------------------------------- */

            bool bFound = PRI_oNM.OMfirst();     while (bFound)
            {
                // The classification below matches measure on the write side, so read and write
                // counts compare class by class.
                oChannel.PRO_oMeters.incMsgsRcvd();

                if (PRI_oNM.OMgetFieldCount(32767) > 0)
                    oChannel.PRO_oMeters.incRpsRcvd();

                else if (PRI_oNM.OMgetFieldCount(OMMetaDef.MNM_REQUEST) > 0)
                {
                    if (PRI_oNM.OMgetDataItem(OMMetaDef.MNM_REQUEST, 0) != null)
                        oChannel.PRO_oMeters.incRqsRcvd();

                    else
                        oChannel.PRO_oMeters.incImplicitRqsRcvd();
                }
                else
                {
                    oChannel.PRO_oMeters.incElseRcvd();
                    if (PRI_oNM.OMgetNumberOfFields() == 0)
                        oChannel.PRO_oMeters.incEmptyRcvd();
                }

                lMsgLen = PRI_oNM.OMgetCurMsgLen();

                if (lMsgLen > oChannel.PRO_oMeters.getLargestMsgRcvd())
                    oChannel.PRO_oMeters.setLargestMsgRcvd(lMsgLen);
            
                // PRO_bMore is written for each message before the callback runs, so the callback
                // can read it from the channel.
                oChannel.PRO_bMore = bMore = PRI_oNM.OMmore();
                iFlowControl = oChannel.PRO_iFlowControl;

                // With flow control 1, input is turned on again for all devices once the queue
                // meters show nothing queued but unconsumed and the channel is not suspended.
                // Example: 5000 bytes queued and 5000 consumed gives 0 and enables input; 4000
                // consumed does not.
                if (iFlowControl == 1)
                {
                    lock (oChannel.PRO_oMsgStoreLock)
                    {
                        if (   ((oChannel.PRO_oQueueMeters.OMgetBytesQueued()
                               - oChannel.PRO_oQueueMeters.OMgetBytesConsumed()) == 0)
                            && !oChannel.PRO_bSuspended)
                        {
                            oChannel.enableInput();
                        }
                    }
                }

                // The OMNMCallback receives the reused parser object itself, not a copy; walking
                // is disabled around the call and enabled again before OMnext.
                PRI_oNM.OMdisableWalk();
                try
                {
                    oChannel.PRO_oNmCB.OMcall(sDevice, PRI_oNM, oChannel.PRO_oContext);
                }
                catch (Exception E)
                {
                    // An exception from the callback is logged and the loop goes on with the next
                    // message, so one failing message does not drop the rest of the buffer.
                    OMMisc.OMlog(this + "(" + Thread.CurrentThread + ") Exception : " + E);
                }
                PRI_oNM.OMenableWalk();

                bFound = PRI_oNM.OMnext();
            }
        }
    }

    /*==============================================================================*/
    /*                       <<< P R O T E C T E D   C L A S S >>>                  */
    /*==============================================================================*/

    public class omnechannel_heartbeat_timer_callback : OMStdTimerCB
    {
        /* ---------------------------------------------------------------------- */

        private const int APPROX_TRANSIT_TIME = 1000;   /* 1 second */

        /* ---------------------------------------------------------------------- */

        public omnechannel_heartbeat_timer_callback()
        {
        }

        /* ---------------------------------------------------------------------- */

        public override void OMcall(string sTimerName, System.Object oContext)
        {


            // Runs every half heartbeat interval. It skips the tick when another thread holds the
            // channel lock or the channel is not open, reports the channel as quiet once no buffer
            // has been read for a whole interval, and sends a heartbeat request once the quiet
            // time reaches half the interval less APPROX_TRANSIT_TIME.
            OmneChannel oChannel;
       
            oChannel = (OmneChannel)oContext;

            // getLock(false) does not wait, so a tick that finds the lock taken is lost rather
            // than delayed.
            if (!oChannel.getLock(false))
                return;



        // The lock is released on this path too, since the finally block below covers only the
        // try.
        if(oChannel.getStatus() != 1)
	{
         oChannel.putLock();
	 return;
	}  

            DateTime oTime;        
            OMNM oNM;

            oTime = System.DateTime.Now;            

            long lTime;     

            TimeSpan difference = oTime.Subtract(oChannel.PRO_oLastMsgRcpt);

            // Quiet time in whole milliseconds since the last buffer read; sending heartbeats does
            // not reset it, only input does.
            lTime = (long)difference.TotalMilliseconds;

            /* ---------------------------------------------------------------------- */
            long lTimeToWait = oChannel.PRO_lHeartBeatInterval / 2;
            // Matches the timer period set by enableHeartbeat: half the interval, at least 1.
            if (lTimeToWait == 0)
                lTimeToWait = 1;

            try
            {
 // Example with a 10000 ms interval: the listener hears of the quiet channel once 10000 ms pass
 // without input, and again on every later tick until input arrives.
 if (lTime >= oChannel.PRO_lHeartBeatInterval )
                {        
                    if (oChannel.PRO_oHeartBeatListener != null)
                    {
                        oChannel.PRO_oHeartBeatListener.quietChannel(lTime, oChannel, oChannel.PRO_oContext);
                    }
                }


                // Example: with a 10000 ms interval the threshold is 5000 - 1000 = 4000 ms of
                // quiet, so a request goes out on the first tick after that; with an interval of
                // 2000 ms or less the threshold is 0 or below and a request goes out on every
                // tick.
                if (lTime >= lTimeToWait - APPROX_TRANSIT_TIME)
                {
                    oNM = new OMNM();
                    // The configured request string is sent as the MNM_REQUEST data; the heartbeat
                    // passes through sendMsg, so throttling may hold it and broadcast sends it to
                    // every device.
                    oNM.OMaddData(OMMetaDef.MNM_REQUEST, oChannel.PRO_sHeartBeatRq);

                    oChannel.sendMsg(oNM);
            }
            }
            catch (Exception E)
            {
                // A failed send, including error 7 when no device takes it, is logged and the tick
                // ends.
                OMMisc.OMlog(this + "(" + sTimerName + ") Exception : " + E);
            }
            finally
            {
                // Released in finally so a failed tick does not leave the channel locked.
                oChannel.putLock();
            }
        }
    }

    /**************************************************************/

    public class disable_channel_heartbeat : OmneChannelPage
    {
        /// <summary>
        /// Admin command that cancels the named channel's heartbeat timer and sets its interval to
        /// 0.
        /// </summary>
        public disable_channel_heartbeat()
        {
            OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
        }

        public override void OMrunPage(OMNEVerse oVerse, string sDeviceName,
                                        OMNM oReadNM, OMMessage  oWriteMsg, string sLang)

        {
            System.Object               oChannel;
            OmneChannel                 oOmneChannel;                
            System.String               rType;
           System.String                sChannel;

            sChannel = OMPage.getParam(oReadNM,OMMetaDef.MNM_OMNECHANNEL_NAME);            

            rType = sChannel + ":OmneChannel";
            oChannel = oVerse.OMfetchObject(rType);
            if(oChannel == null) {
                throw OMErrors.OMcreate(7,this,
                "disable_channel_heartbeat");
            }

            try {

                oOmneChannel = (OmneChannel) oChannel;

            }
            catch (InvalidCastException) {
                throw OMErrors.OMcreate(6,this,
                "disable_channel_heartbeat");
            }
            oOmneChannel.disableHeartbeat();
        }
    }

    /**************************************************************/

    public class open_channel : OmneChannelPage
    {
        /// <summary>
        /// Admin command that opens the named channel's devices; a device that fails to open stops
        /// the rest, as described at openChannel.
        /// </summary>
        public open_channel()
        {
            OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
        }

        public override void OMrunPage(OMNEVerse oVerse, string sDeviceName,
                                        OMNM oReadNM, OMMessage  oWriteMsg, string sLang)

        {
            System.Object               oChannel;
            OmneChannel                 oOmneChannel;
            System.String               rType;
            System.String               sChannel;

            sChannel = OMPage.getParam(oReadNM,OMMetaDef.MNM_OMNECHANNEL_NAME);            

            rType = sChannel + ":OmneChannel";
            oChannel = oVerse.OMfetchObject(rType);
            if(oChannel == null) {
                 throw OMErrors.OMcreate(7,this,
                 "open_channel");
            }

            try {

                oOmneChannel = (OmneChannel)oChannel;

            }
            catch (InvalidCastException) {
                throw OMErrors.OMcreate(6,this,
                 "open_channel");

            }
            // Calling it on an open channel opens every device again and sets the metrics timer
            // again.
            oOmneChannel.openChannel();
        }
    }




}
