/*
 * Close-start callback for a channel. It flushes the channel's buffered close messages to the
 * device, then queues a destroy request, updating the channel meters for both writes. A registered
 * user close-start callback runs between the two, receiving the channel's own context. Finally the
 * caller is notified with CHANNEL_TYPE_TP_CL and CHANNEL_OP_WRITE.
 */
using prideren = com.prideren;
using OMCB = com.prideren.omne.callbacks;
using OM = com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
	/// <summary>
	/// Called when a channel starts closing.  Sends the buffered close
	/// messages and a destroy request to the device and updates the
	/// channel meters.
	/// </summary>
	public class omnechannel_start_close_callback: OMCB.OMStdOpenCloseCB 
	{

		public override void OMcall (string sDevice, object oContext)
		{
			OmneChannel oChannel = (OmneChannel) oContext;
			// Scratch meters used only to measure the destroy request, so its counts can be added
			// separately.
			OmneChannelMeters oMeters = new OmneChannelMeters ();
			
			// An empty close buffer sends nothing and leaves the write counters alone. Otherwise
			// the buffer goes out as one message, counts as one logical write, and may raise the
			// largest-sent size.
			if (oChannel.PRO_oCloseBuffer.OMgetCurLen () > 0) {
				PRO_oVerse.OMsendMessage (sDevice, new OM.OMMessage (oChannel.PRO_oCloseBuffer));
				oChannel.PRO_oMeters.OMincLogicalWrites ();
				if (oChannel.PRO_oCloseBuffer.OMgetCurLen () > oChannel.PRO_oMeters.OMgetLargestLogicalSent ())
					oChannel.PRO_oMeters.OMsetLargestLogicalSent (oChannel.PRO_oCloseBuffer.OMgetCurLen ());
			}
			// Close meters are merged even when nothing was sent, and the close count grows on
			// every call.
			oChannel.PRO_oMeters.accumulate (oChannel.PRO_oCloseMeters);
			oChannel.PRO_lTpCloseCount++;
			
			if (oChannel.PRO_oStrtClsCB != null) {
				oChannel.PRO_oStrtClsCB.OMcall (sDevice, oChannel.PRO_oContext);
			}
			OM.OMMessage oCloseMsg = OM.OMMisc.OMcreateDestroyRequest ();
			PRO_oVerse.OMqueueMessage (sDevice, oCloseMsg);
			
			// count this message also
			oChannel.measure (oCloseMsg, oMeters);
			oChannel.PRO_oMeters.accumulate (oMeters);
			oChannel.PRO_oMeters.OMincLogicalWrites ();
			// The largest-sent size only ever grows, and it is checked against each message.
			if (oCloseMsg.OMgetMsgLen () > oChannel.PRO_oMeters.OMgetLargestLogicalSent ())
				oChannel.PRO_oMeters.OMsetLargestLogicalSent (oCloseMsg.OMgetMsgLen ());
			oChannel.notifyCaller (sDevice, OmneChannel.CHANNEL_TYPE_TP_CL, OmneChannel.CHANNEL_OP_WRITE);
		}
	}
}
