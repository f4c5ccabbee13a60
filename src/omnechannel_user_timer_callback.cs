using System;
using prideren = com.prideren;
using OMCB = com.prideren.omne.callbacks;
using OM = com.prideren.omne.om;
using OMMETA = com.prideren.omne.om.OMMetaDef;

namespace com.prideren.omne.omnechannel
{
	/// <summary>
	/// Implements standard callback OMTimerCallback that is called when user
	/// defined channel timer expires.  The primary function of this class is
	/// to take the lock on a channel and to call the user timer.
	/// </summary>
	public class omnechannel_user_timer_callback: OMCB.OMStdTimerCB 
	{
		/// <summary>
		/// Called when user specified timer expires.
		/// </summary>
		/// <param name="sTimerName"> name of the expired timer.
		/// </param>
		/// <param name="oContext"> context object.  Always as OmneChannel.
		/// </param>
		/// If the channel lock cannot be taken, the expiration is ignored.
		/// If the timer is no longer registered, it is extinguished.
		public override void OMcall (string sTimerName, object oContext)
		
		{
			OmneChannel oChannel = (OmneChannel) oContext;
			if (! oChannel.getLock (false)) {
				// expiration is canceled quietely
				return;
			}
			try {
				// The timer entry is read under the lock, so a timer removed before it was taken
				// is extinguished rather than run.
				TimerPair oPair = (TimerPair) oChannel.PRO_oTimerMap[sTimerName];
				// A timer that fired but is no longer in the map is extinguished, so it does not
				// fire again.
				if (oPair == null) {
					// this timer has expired, but it is no longer
					// registered with the channel.
					oChannel.extinguishTimer (sTimerName);
					return;
				}
				OM.OMTimerCallback oCb = oPair.PRO_oCallback;
				object oUserContext = oPair.PRO_oContext;
				// Any exception from the user callback is swallowed, so a failing user timer never
				// reaches the timer dispatcher.
				oCb.OMcall (sTimerName, oUserContext);
			}
			catch (Exception e) {
				// quietly ignore
			}
			finally {
				// Always releases the lock, including on the early return for an unregistered
				// timer.
				oChannel.putLock ();
			}
		}
	}
}
