using System;
using OMCB = com.prideren.omne.callbacks;
using OM = com.prideren.omne.om;
using OMMETA = com.prideren.omne.om.OMMetaDef;

namespace com.prideren.omne.omnechannel
{
	/// <summary>
	/// Admin command that sets the recovery interval of a channel.
	/// </summary>
	public class change_channel_recover_frequency: OmneChannelPage 
	{
		/// <summary>
		/// c'tor
		/// </summary>
		public change_channel_recover_frequency()
		{
			OMsetHelp("MNM_OMNECHANNEL_NAME" + 
			    " 1 data " + "MNM_TM_EXEC_FREQUENCY" + " 1 data\n");
		}

		/// <summary>
		/// Changes the frequency at which recovery is attempted on the
		/// named channel.  Command takes an OmneChannel object name and
		/// new frequency in seconds.  The frequency is converted to millis
		/// and then OmneChannel.setRecoverFreq is invoked.
		/// <seealso cref="OmneChannel.setRecoverFreq" />
		/// </summary>
		public override void OMrunPage(OM.OMNEVerse oVerse, string sDeviceName, OM.OMNM oReadNM,
		    OM.OMMessage oWriteMsg, string sLang)
		{
			object oChObj;
			OmneChannel oChannel;
			
			string sChannel = OM.OMPage.getParam(oReadNM, OMMETA.MNM_OMNECHANNEL_NAME);
			string sRecoverFreq = OM.OMPage.getParam(oReadNM, OMMETA.MNM_TM_EXEC_FREQUENCY);
			
			// A missing channel raises error 7 and a non-channel object raises error 6.
			oChObj = oVerse.OMfetchObject(sChannel + ":OmneChannel");
			if (oChObj == null)
				throw OM.OMErrors.OMcreate(7, this, "change_channel_recover_frequency");
			try {
				oChannel = (OmneChannel)oChObj;
			}
			catch (InvalidCastException e) {
				throw OM.OMErrors.OMcreate(6, this, "change_channel_recover_frequency");
			}
			
			double dRecoverFreq;
			long lRecoverFreq;
			try {
				dRecoverFreq = System.Convert.ToDouble(sRecoverFreq);
				// Seconds are converted to milliseconds with truncation. For example, "2.25" gives
				// 2250. A non-numeric value raises error 6.
				lRecoverFreq = (long)(dRecoverFreq * 1000);
			}
			catch (FormatException e) {
				throw OM.OMErrors.OMcreate(6, this, "change_channel_recover_frequency");
			}
			catch (OverflowException e) {
				throw OM.OMErrors.OMcreate(6, this, "change_channel_recover_frequency");
			}
			
			oChannel.setRecoverFreq (lRecoverFreq);
		}
	}
}
