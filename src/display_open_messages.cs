/*
 * Operator command that copies each message a named channel sends on open into the reply, in list
 * order. The lookup follows the other channel pages: a missing object raises error 7 and a
 * non-channel object raises error 6.
 */
using System;
using System.Collections;
using prideren = com.prideren;
using OMCB = com.prideren.omne.callbacks;
using OM = com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
	public class display_open_messages: OmneChannelPage 
	{
		public display_open_messages ()
		{
			OMsetHelp ("MNM_OMNECHANNEL_NAME 1 data\n");
		}

		public override void OMrunPage (OM.OMNEVerse oVerse, string sDeviceName, OM.OMNM oReadNM,
		    OM.OMMessage oWriteMsg, string sLang)
		{
			object oChObj;
			OmneChannel oChannel;
			
			string sChannel = OM.OMPage.getParam (oReadNM, OM.OMMetaDef.MNM_OMNECHANNEL_NAME);
			
			oChObj = oVerse.OMfetchObject (sChannel + ":OmneChannel");
			if (oChObj == null)
				throw OM.OMErrors.OMcreate (7, this, "display_open_messages");
			try {
				oChannel = (OmneChannel)oChObj;
			}
			
			catch (InvalidCastException e) {
				throw OM.OMErrors.OMcreate (6, this, "display_open_messages");
			}

			// Elements are cast to OM.OMMessage one by one. An empty list leaves the reply
			// untouched.
			IList oMsgs = oChannel.getOpenMsgList ();
			for (int i = 0, sz = oMsgs.Count; i < sz; i++) {
				oWriteMsg.OMappendMsg ((OM.OMMessage)oMsgs[i]);
			}
		}
	}
}
