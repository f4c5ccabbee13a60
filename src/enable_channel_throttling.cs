/*
 * Operator command that starts throttling on a named channel. The limit arrives in the
 * MNM_BUFFER_LOGICAL_MAX_LEN field. It is parsed as a whole number and passed unscaled to
 * enableThrottling. The channel is looked up before the limit is parsed, so a missing channel
 * (error 7) takes precedence over a bad limit (error 6).
 */
using System;
using prideren = com.prideren;
using OMCB = com.prideren.omne.callbacks;
using OM = com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
	/// <summary>
	/// Requests that named channel begin throttling.
	/// </summary>
	public class enable_channel_throttling: OmneChannelPage 
	{
		public enable_channel_throttling ()
		{
			OMsetHelp ("MNM_OMNECHANNEL_NAME 1 data " +
			    "MNM_BUFFER_LOGICAL_MAX_LEN 1 data\n");
		}

		
		public override void OMrunPage (OM.OMNEVerse oVerse, string sDeviceName, OM.OMNM oReadNM,
		    OM.OMMessage oWriteMsg, string sLang)
		{
			object oChObj;
			OmneChannel oChannel;
			
			string sChannel = OM.OMPage.getParam (oReadNM, OM.OMMetaDef.MNM_OMNECHANNEL_NAME);
			// Unlike the heartbeat command, this value is not converted from seconds.
			string sThrottle = OM.OMPage.getParam (oReadNM, OM.OMMetaDef.MNM_BUFFER_LOGICAL_MAX_LEN);
			
			oChObj = oVerse.OMfetchObject (sChannel + ":OmneChannel");
			if (oChObj == null)
				throw OM.OMErrors.OMcreate (7, this, "enable_channel_throttling");
			try {
				oChannel = (OmneChannel)oChObj;
			}
			catch (InvalidCastException e) {
				throw OM.OMErrors.OMcreate (6, this, "enable_channel_throttling");
			}
			
			// Convert.ToInt64 on a string accepts only whole numbers, so "10.5" throws
			// FormatException. A value above long.MaxValue throws OverflowException.
			long lThrottle;
			try {
				// A non-numeric or out-of-range limit also raises error 6. Convert.ToInt64 gives 0
				// for null.
				lThrottle = Convert.ToInt64 (sThrottle);
			}
			catch (FormatException e) {
				throw OM.OMErrors.OMcreate (6, this, "enable_channel_throttling");
			}
			catch (OverflowException e) {
				throw OM.OMErrors.OMcreate (6, this, "enable_channel_throttling");
			}
			
			oChannel.enableThrottling (lThrottle);
		}
	}
}
