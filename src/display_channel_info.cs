/*
 * Operator command that returns a text dump of a named channel. After the usual lookup and type
 * check, the channel's dump fills a StringBuilder. The text is then stored under tag 20008 in a
 * new name/value message, which is appended to the reply.
 */
using System;
using System.Text;
using prideren = com.prideren;
using OMCB = com.prideren.omne.callbacks;
using OM = com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
	/// <summary>
	/// Message generating routine prints information on the meters,
	/// set commands and state of the channel.
	/// </summary>
	public class display_channel_info: OmneChannelPage 
	{
		public display_channel_info ()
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
				throw OM.OMErrors.OMcreate (7, this, "display_channel_info");
			try {
				oChannel = (OmneChannel)oChObj;
			}
			catch (InvalidCastException e) {
				throw OM.OMErrors.OMcreate (6, this, "display_channel_info");
			}
			
			// A new OMNM is built on each call, so the reply holds only this dump. Nothing is
			// appended when the lookup fails, because the throws come first.
			OM.OMNM oNM = new OM.OMNM ();
			
			StringBuilder oBuffer = new StringBuilder ();
			
			oChannel.dump (oBuffer);
			oNM.OMaddData (20008, oBuffer.ToString ());
			oWriteMsg.OMappendMsg (oNM.OMwriteMsg ());
		}
	}
}
