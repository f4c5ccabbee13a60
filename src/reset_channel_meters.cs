using System;
using System.Text;
using prideren = com.prideren;
using OMCB = com.prideren.omne.callbacks;
using OM = com.prideren.omne.om;
using OMMETA = com.prideren.omne.om.OMMetaDef;

namespace com.prideren.omne.omnechannel
{
	/// <summary>
	/// Resets the meters of the named channel to a known default.  This
	/// does not affect any process performance counts.
	/// 
	/// For English, a response message confirms the reset.
	/// </summary>
	public class reset_channel_meters: OmneChannelPage 
	{
		public reset_channel_meters()
		{
			OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
		}


		public override void OMrunPage (OM.OMNEVerse oVerse, string sDeviceName, OM.OMNM oReadNM,
		    OM.OMMessage oWriteMsg, string sLang)
		{
			object oChObj;
			OmneChannel oChannel;
			
			string sChannel = OM.OMPage.getParam (oReadNM, OM.OMMetaDef.MNM_OMNECHANNEL_NAME);
			
			// A missing channel raises error 7 and a non-channel object raises error 6.
			oChObj = oVerse.OMfetchObject (sChannel + ":OmneChannel");
			if (oChObj == null)
				throw OM.OMErrors.OMcreate (7, this, "reset_channel_meters");
			try {
				oChannel = (OmneChannel)oChObj;
			}
			
			catch (InvalidCastException e) {
				throw OM.OMErrors.OMcreate (6, this, "reset_channel_meters");
			}
			
			oChannel.resetMeters ();
			
			// This is a case-sensitive comparison, so "English" gets no confirmation. A null sLang
			// would throw here, after the reset has already run.
			if (sLang.CompareTo ("english") == 0) {
				OM.OMNM oNM = new OM.OMNM ();
				
				StringBuilder oBuffer = new StringBuilder ();

				oBuffer.Append ("Meters for channel " + sChannel + " have been reset.\n");
				
				oNM.OMaddData (20008, oBuffer.ToString ());
				
				oWriteMsg.OMappendMsg (oNM.OMwriteMsg ());
			}
		}
	}
}
