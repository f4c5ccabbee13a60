using prideren = com.prideren;
using OMCB = com.prideren.omne.callbacks;
using OM = com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{


	/// <summary>
	/// This interface is used to notify listener that a channel has
	/// been quiet.
	/// </summary>
	public interface HeartbeatListener {

		/// <summary>
		/// lQuietTime, the milliseconds since the last message was received, is passed
		/// with the channel and the listener's context object.
		/// </summary>
		void quietChannel (long lQuietTime, OmneChannel oChannel, object oContext);

	}
}
