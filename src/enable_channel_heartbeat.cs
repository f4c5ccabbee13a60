/*
 * Operator command that starts a heartbeat on a named channel, with the period given in seconds.
 * The channel is looked up first, so a missing channel (error 7) is reported before a bad period.
 * The seconds are parsed as a double and scaled to milliseconds, so fractional periods are
 * accepted.
 */
using System;
using prideren = com.prideren;
using OMCB = com.prideren.omne.callbacks;
using OM = com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
	/// <summary>
	/// Heartbeat started on channel.
	/// </summary>
	public class enable_channel_heartbeat: OmneChannelPage 
	{
		public enable_channel_heartbeat()
		{
			OMsetHelp ("MNM_OMNECHANNEL_NAME 1 data " +
			    "MNM_TM_EXEC_FREQUENCY 1 data\n");
		}

		public override void OMrunPage (OM.OMNEVerse oVerse, string sDeviceName, OM.OMNM oReadNM,
		    OM.OMMessage oWriteMsg, string sLang)
		{
			object oChObj;
			OmneChannel oChannel;
			
			string sChannel = OM.OMPage.getParam (oReadNM, OM.OMMetaDef.MNM_OMNECHANNEL_NAME);
			string sHeartbeatFreq = OM.OMPage.getParam (oReadNM, OM.OMMetaDef.MNM_TM_EXEC_FREQUENCY);
			
			oChObj = oVerse.OMfetchObject (sChannel + ":OmneChannel");
			if (oChObj == null)
				throw OM.OMErrors.OMcreate (7, this, "enable_channel_heartbeat");
			try {
				oChannel = (OmneChannel)oChObj;
			}
			catch (InvalidCastException e) {
				throw OM.OMErrors.OMcreate (6, this, "enable_channel_heartbeat");
			}
			
			double dHeartbeatFreq;
			long lHeartbeatFreq;
			try {
				// A value that is not a number raises error 6.
				dHeartbeatFreq = Convert.ToDouble (sHeartbeatFreq);
				// Example: "2.5" gives 2.5 * 1000 = 2500 ms. The cast to long truncates, so
				// "0.0004" becomes 0 ms.
				lHeartbeatFreq = (long)(dHeartbeatFreq * 1000);
			}
			catch (FormatException e) {
				throw OM.OMErrors.OMcreate (6, this, "enable_channel_heartbeat");
			}
			catch (OverflowException e) {
				throw OM.OMErrors.OMcreate (6, this, "enable_channel_heartbeat");
			}
			
			// The value passed is in milliseconds, not the seconds the operator entered.
			oChannel.enableHeartbeat (lHeartbeatFreq);
		}
	}
}
