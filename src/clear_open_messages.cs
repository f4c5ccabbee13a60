/*
 * Operator command that clears the list of messages a named channel sends on open. It uses the
 * same lookup as the other channel pages: a missing object raises error 7, an object of another
 * type raises error 6, and only a successfully cast OmneChannel reaches clearOpenMsgs.
 */
using System;
using prideren = com.prideren;
using OMCB = com.prideren.omne.callbacks;
using OM = com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
	/// <summary>
	/// Clears the list of messages sent on channel open.
	/// </summary>
	public class clear_open_messages: OmneChannelPage 
	{
		public clear_open_messages ()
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
				throw OM.OMErrors.OMcreate (7, this, "clear_open_messages");
			try {
				oChannel = (OmneChannel)oChObj;
			}
			
			catch (InvalidCastException e) {
				throw OM.OMErrors.OMcreate (6, this, "clear_open_messages");
			}
			
			// Nothing is written to oWriteMsg, so a successful call returns an empty reply.
			oChannel.clearOpenMsgs ();
		}
	}
}
