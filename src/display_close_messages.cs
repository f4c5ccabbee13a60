/*
 * Operator command that copies every buffered close message of a named channel into the reply, in
 * list order. A missing channel raises error 7 and an object of another type raises error 6.
 */
using System;
using System.Collections;
using prideren = com.prideren;
using OMCB = com.prideren.omne.callbacks;
using OM = com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
	/// <summary>
	/// Message sub utility which displays the buffered close messages.
	/// </summary>
	public class display_close_messages : OmneChannelPage 
	{
		public display_close_messages()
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
				throw OM.OMErrors.OMcreate (7, this, "display_close_messages");
			try {
				oChannel = (OmneChannel)oChObj;
			}
			
			catch (InvalidCastException e) {
				throw OM.OMErrors.OMcreate (6, this, "display_close_messages");
			}
			
			// Each element is cast to OM.OMMessage as it is appended. An empty list appends
			// nothing and leaves the reply unchanged.
			IList oMsgs = oChannel.getCloseMsgList ();
			
			// The count is read once before the loop starts.
			for (int i = 0, sz = oMsgs.Count; i < sz; i++) {
				oWriteMsg.OMappendMsg ((OM.OMMessage)oMsgs[i]);
			}
		}
	}
}
