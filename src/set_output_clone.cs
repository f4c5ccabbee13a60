/*
 * Operator command that makes a named channel clone the messages it sends to a named device. The
 * channel is looked up and cast as in the other pages, raising error 7 when it is missing and
 * error 6 on a wrong type.
 */
using System;
using prideren = com.prideren;
using OMCB = com.prideren.omne.callbacks;
using OM = com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
	/// <summary>
	/// Requests that the named channel clone the messages it sends
	/// to a specified device.
	/// </summary>
	public class set_output_clone: OmneChannelPage 
	{
		public set_output_clone ()
		{
			OMsetHelp("MNM_OMNECHANNEL_NAME 1 data MNM_DEVICE_NAME 1 data\n");

		}


		public override void OMrunPage (OM.OMNEVerse oVerse, string sDeviceName, OM.OMNM oReadNM,
		    OM.OMMessage oWriteMsg, string sLang)
		{
			object oChObj;
			OmneChannel oChannel;
			
			string sChannel = OM.OMPage.getParam (oReadNM, OM.OMMetaDef.MNM_OMNECHANNEL_NAME);
			// The device name goes to setOutputClone as read, with no lookup or check here.
			string sDevice = OM.OMPage.getParam (oReadNM, OM.OMMetaDef.MNM_DEVICE_NAME);
			
			oChObj = oVerse.OMfetchObject (sChannel + ":OmneChannel");
			if (oChObj == null)
				throw OM.OMErrors.OMcreate (7, this, "set_output_clone");
			try {
				oChannel = (OmneChannel)oChObj;
			}
			
			catch (InvalidCastException e) {
				throw OM.OMErrors.OMcreate (6, this, "set_output_clone");
			}
			
			// No reply is appended; success is silent.
			oChannel.setOutputClone (sDevice);
		}
	}
}
