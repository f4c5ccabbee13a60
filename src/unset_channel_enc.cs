using System;
using prideren = com.prideren;
using OMCB = com.prideren.omne.callbacks;
using OM = com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
	/// <summary>
	/// Turns off encryption on the named channel.
	/// This call has one parameter.
	/// 1. MNM_OMNECHANNEL_NAME with the name of the channel.
	/// </summary>
	public class unset_channel_enc: OmneChannelPage 
	{
		public unset_channel_enc ()
		{
			OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
		}


		public override void OMrunPage (OM.OMNEVerse oVerse, string sDeviceName, OM.OMNM oReadNM,
		    OM.OMMessage oWriteMsg, string sLang)
		{
			object oChObj;
			OmneChannel oChannel;
			
			string sChannel = OM.OMPage.getParam (oReadNM, OM.OMMetaDef.MNM_OMNECHANNEL_NAME);
			
			oChObj = oVerse.OMfetchObject (sChannel + ":OmneChannel");
			if (oChObj == null)
				throw OM.OMErrors.OMcreate (7, this, "unset_channel_enc");
			try {
				oChannel = (OmneChannel)oChObj;
			}
			
			catch (InvalidCastException e) {
				throw OM.OMErrors.OMcreate (6, this, "unset_channel_enc");
			}
			
			oChannel.unsetEnc ();
		}
	}
}
