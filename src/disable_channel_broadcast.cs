/*
 * Operator command that asks a named channel to stop broadcasting. The channel name is read from
 * the request, and the object registered under that name plus ":OmneChannel" is fetched. A missing
 * object raises error 7 and a non-channel object raises error 6; only then is disableBroadcast
 * called.
 */
using System;
using prideren = com.prideren;
using OMCB = com.prideren.omne.callbacks;
using OM = com.prideren.omne.om;
using OMMETA = com.prideren.omne.om.OMMetaDef;

namespace com.prideren.omne.omnechannel
{
	/// <summary>
	/// Requests that named channel stop
	/// broadcasting and related forms of message replication.
	/// </summary>
	public class disable_channel_broadcast: OmneChannelPage 
	{
		public disable_channel_broadcast ()
		{
			OMsetHelp("MNM_OMNECHANNEL_NAME 1 data\n");
		}

		public override void OMrunPage (OM.OMNEVerse oVerse, string sDeviceName, OM.OMNM oReadNM,
		    OM.OMMessage oWriteMsg, string sLang)
		{
			object oChObj;
			OmneChannel oChannel;
			
			string sChannel = OM.OMPage.getParam (oReadNM, OMMETA.MNM_OMNECHANNEL_NAME);
			
			oChObj = oVerse.OMfetchObject (sChannel + ":OmneChannel");
			if (oChObj == null)
				throw OM.OMErrors.OMcreate (7, this, "disable_channel_broadcast");
			try {
				oChannel = (OmneChannel)oChObj;
			}
			
			catch (InvalidCastException e) {
				throw OM.OMErrors.OMcreate (6, this, "disable_channel_broadcast");
			}
			
			// No reply text is added, so the caller sees success only as the absence of an error.
			oChannel.disableBroadcast ();
		}
	}
}
