/*
 * Timer callback that logs two name/value records for one channel on each tick. oNM holds
 * per-interval counts and oNMNet holds per-second rates. The object keeps a snapshot of the
 * previous meters and the previous tick time. Each count is the live meter minus the snapshot, and
 * each rate is that count divided by the elapsed seconds. After both records are logged, the
 * snapshot and the tick time are replaced, so the next call measures only the new interval.
 * Because this state lives in the instance, sharing one instance between channels would mix their
 * snapshots.
 */
using System;
using prideren = com.prideren;
using OMCB = com.prideren.omne.callbacks;
using OM = com.prideren.omne.om;
using OMMETA = com.prideren.omne.om.OMMetaDef;

namespace com.prideren.omne.omnechannel
{
	/// <summary>
	/// Implements cyclic emitting of metrics.  The object handles formatting
	/// of network messages and logging these.  The
	/// metrics data come from <seealso cref="OmneChannelMeters" /> object
	/// </summary>
	public class omnechannel_metrics_timer_callback: OMCB.OMStdTimerCB 
	{
		/// <summary>
		/// Meters as they stood at the last tick. It starts as a default-constructed object, which
		/// the first call subtracts from the live totals.
		/// </summary>
		protected OmneChannelMeters PRO_oPrevMeters;
		/// <summary>
		/// Start time of the current interval. It is set on the first call before anything reads
		/// it.
		/// </summary>
		protected DateTime PRO_oLastTick;
		/// <summary>
		/// True until the first OMcall, which measures its interval from meter creation rather than
		/// from a previous tick.
		/// </summary>
		protected bool PRO_bFirstTime;
		
		public omnechannel_metrics_timer_callback ()
		{
			PRO_oPrevMeters = new OmneChannelMeters ();
			PRO_bFirstTime = true;
		}

		public override void OMcall (string sTimerName, object oContext)
		
		{
			OmneChannel oChannel = (OmneChannel) oContext;
			DateTime oNow;
			DateTime oEpoch;
			
			long lValue;
			double dValue;
			
			double dSecsSinceLastMeasurement;
			
			OM.OMNM oNM;
			OM.OMNM oNMNet;
			
			// The first tick has no previous tick, so the interval is the meters' elapsed time
			// since creation.
			if (PRO_bFirstTime) {
				oNow = DateTime.Now;
				PRO_bFirstTime = false;
				dSecsSinceLastMeasurement = 
				    oChannel.PRO_oMeters.OMelapsedSinceCreation ();
				PRO_oLastTick = DateTime.Now;
			}
			else {
				oNow = DateTime.Now;
				TimeSpan oSpan = oNow.Subtract (PRO_oLastTick);
				// Example: ticks 30.25 s apart give 30250 ms, which is an interval of 30.25 s.
				dSecsSinceLastMeasurement = oSpan.TotalMilliseconds / 1000.0;
			}
			// A zero interval is replaced by a tiny positive value, so the rates below stay finite
			// instead of becoming infinite or NaN.
			if (dSecsSinceLastMeasurement == 0)
				dSecsSinceLastMeasurement = 0.00000001;
			
			oNM = new OM.OMNM ();
			oNMNet = new OM.OMNM ();
			
			// Both records start with the same identifying fields, so the count record and the
			// rate record of one tick can be matched in the log.
			oNM.OMaddData (30003, oChannel.PRO_oVerse.OMgetUniqueName ());
			oNMNet.OMaddData (30003, oChannel.PRO_oVerse.OMgetUniqueName ());
			
			oNM.OMaddData (OMMETA.MNM_OMNECHANNEL_NAME, oChannel.PRO_sChannel);
			oNMNet.OMaddData (OMMETA.MNM_OMNECHANNEL_NAME, oChannel.PRO_sChannel);
			
			oNM.OMaddData (10123, OM.OMMisc.OMgetProcCategory ());
			oNMNet.OMaddData (10123, OM.OMMisc.OMgetProcCategory ());
			
			// The interval is formatted to two decimals.
			oNM.OMaddData (31227, OM.OMMisc.OMfmtDbl (dSecsSinceLastMeasurement, 2));
			
			oNMNet.OMaddData (31227, OM.OMMisc.OMfmtDbl (dSecsSinceLastMeasurement, 2));
			
			// Seconds since the Unix epoch at the start of the interval. PRO_oLastTick is
			// converted to UTC before subtracting. On the first call this is the time just
			// recorded; on later calls it is the previous tick, not now.
			oEpoch = new DateTime (1970, 1, 1, 0, 0, 0);
			long lEpochSecs = (long)(PRO_oLastTick.ToUniversalTime 
			    ().Subtract (oEpoch).TotalMilliseconds / 1000.0);
			oNM.OMaddData (31222, System.Convert.ToString (lEpochSecs));
			oNMNet.OMaddData (31222, System.Convert.ToString (lEpochSecs));
			// Pending input and output are current values, not differences, and they go only into
			// oNM. An OMException while reading either is logged as 0 so the tick still completes.
			try {
				lValue = oChannel.getPendingInput ();
			}
			catch (OM.OMException e) {
				lValue = 0;
			}
			
			oNM.OMaddData (31210, System.Convert.ToString (lValue));
			
			try {
				lValue = oChannel.getPendingOutput ();
			}
			
			catch (OM.OMException e) {
				lValue = 0;
			}
			oNM.OMaddData (31211, System.Convert.ToString (lValue));
			
			// Every metric below follows this pattern: live counter minus snapshot gives the
			// interval count for oNM, and count divided by seconds gives a two-decimal rate for
			// oNMNet under its own tag. Example: 600 reads over 30 s logs 600 and 20.00. A counter
			// lower than its snapshot yields a negative value.
			lValue = oChannel.PRO_oMeters.OMgetLogicalReads () - PRO_oPrevMeters.OMgetLogicalReads ();
			    
			dValue = lValue / dSecsSinceLastMeasurement;
			    
			oNM.OMaddData (60113, System.Convert.ToString (lValue));
			    
			oNMNet.OMaddData (60213, OM.OMMisc.OMfmtDbl (dValue, 2));
			    
			lValue = oChannel.PRO_oMeters.getMsgsRcvd () - PRO_oPrevMeters.getMsgsRcvd ();
			    
			dValue = lValue / dSecsSinceLastMeasurement;
			    
			oNM.OMaddData (60100, System.Convert.ToString (lValue));
			    
			oNMNet.OMaddData (60200, OM.OMMisc.OMfmtDbl (dValue, 2));
			    
			lValue = oChannel.PRO_oMeters.OMgetBytesRecv () - PRO_oPrevMeters.OMgetBytesRecv ();
			    
			dValue = lValue / dSecsSinceLastMeasurement;
			    
			oNM.OMaddData (60114, System.Convert.ToString (lValue));
			    
			oNMNet.OMaddData (60214, OM.OMMisc.OMfmtDbl (dValue, 2));
			    
			lValue = oChannel.PRO_oMeters.getRqsRcvd () - PRO_oPrevMeters.getRqsRcvd ();
			    
			dValue = lValue / dSecsSinceLastMeasurement;
			    
			oNM.OMaddData (60104, System.Convert.ToString (lValue));
			    
			oNMNet.OMaddData (60204, OM.OMMisc.OMfmtDbl (dValue, 2));
			    
			lValue = oChannel.PRO_oMeters.getImplicitRqsRcvd () - PRO_oPrevMeters.getImplicitRqsRcvd ();
			    
			dValue = lValue / dSecsSinceLastMeasurement;
			    
			oNM.OMaddData (60107, System.Convert.ToString (lValue));
			    
			oNMNet.OMaddData (60207, OM.OMMisc.OMfmtDbl (dValue, 2));
			    
			lValue = oChannel.PRO_oMeters.getRpsRcvd () - PRO_oPrevMeters.getRpsRcvd ();
			    
			dValue = lValue / dSecsSinceLastMeasurement;
			    
			oNM.OMaddData (60101, System.Convert.ToString (lValue));
			    
			oNMNet.OMaddData (60201, OM.OMMisc.OMfmtDbl (dValue, 2));
			    
			lValue = oChannel.PRO_oMeters.getElseRcvd () - PRO_oPrevMeters.getElseRcvd ();
			
			dValue = lValue / dSecsSinceLastMeasurement;
			    
			oNM.OMaddData (60108, System.Convert.ToString (lValue));
			oNMNet.OMaddData (60208, OM.OMMisc.OMfmtDbl (dValue, 2));
			lValue = oChannel.PRO_oMeters.getEmptyRcvd () - PRO_oPrevMeters.getEmptyRcvd ();
			
			dValue = lValue / dSecsSinceLastMeasurement;
			oNM.OMaddData (60119, System.Convert.ToString (lValue));
			oNMNet.OMaddData (60217, OM.OMMisc.OMfmtDbl (dValue, 2));

			// SENT MESSAGES ON CHANNEL
			lValue = oChannel.PRO_oMeters.OMgetLogicalWrites () - PRO_oPrevMeters.OMgetLogicalWrites ();
			dValue = lValue / dSecsSinceLastMeasurement;
			oNM.OMaddData (60300, System.Convert.ToString (lValue));
			oNMNet.OMaddData (60400, OM.OMMisc.OMfmtDbl (dValue, 2));
			lValue = oChannel.PRO_oMeters.getMsgsSent () - PRO_oPrevMeters.getMsgsSent ();
			dValue = lValue / dSecsSinceLastMeasurement;
			oNM.OMaddData (60301, System.Convert.ToString (lValue));
			oNMNet.OMaddData (60401, OM.OMMisc.OMfmtDbl (dValue, 2));
			lValue = oChannel.PRO_oMeters.OMgetBytesSent () - PRO_oPrevMeters.OMgetBytesSent ();
			dValue = lValue / dSecsSinceLastMeasurement;
			oNM.OMaddData (60314, System.Convert.ToString (lValue));
			oNMNet.OMaddData (60412, OM.OMMisc.OMfmtDbl (dValue, 2));
			lValue = oChannel.PRO_oMeters.getRqsSent () - PRO_oPrevMeters.getRqsSent ();
			dValue = lValue / dSecsSinceLastMeasurement;
			oNM.OMaddData (60311, System.Convert.ToString (lValue));
			oNMNet.OMaddData (60409, OM.OMMisc.OMfmtDbl (dValue, 2));
			lValue = oChannel.PRO_oMeters.getImplicitRqsSent () - PRO_oPrevMeters.getImplicitRqsSent ();
			dValue = lValue / dSecsSinceLastMeasurement;
			oNM.OMaddData (60122, System.Convert.ToString (lValue));
			oNMNet.OMaddData (60415, OM.OMMisc.OMfmtDbl (dValue, 2));
			lValue = oChannel.PRO_oMeters.getRpsSent () - PRO_oPrevMeters.getRpsSent ();
			dValue = lValue / dSecsSinceLastMeasurement;
			oNM.OMaddData (60308, System.Convert.ToString (lValue));
			oNMNet.OMaddData (60406, OM.OMMisc.OMfmtDbl (dValue, 2));
			lValue = oChannel.PRO_oMeters.getElseSent () - PRO_oPrevMeters.getElseSent ();
			dValue = lValue / dSecsSinceLastMeasurement;
			oNM.OMaddData (60316, System.Convert.ToString (lValue));
			oNMNet.OMaddData (60414, OM.OMMisc.OMfmtDbl (dValue, 2));
			lValue = oChannel.PRO_oMeters.getEmptySent () - PRO_oPrevMeters.getEmptySent ();
			dValue = lValue / dSecsSinceLastMeasurement;
			oNM.OMaddData (60315, System.Convert.ToString (lValue));
			oNMNet.OMaddData (60413, OM.OMMisc.OMfmtDbl (dValue, 2));
			// Both records are logged before the snapshot is replaced. If anything above throws,
			// the old snapshot and tick time remain, and the next tick covers both intervals.
			OM.OMMisc.OMlogNet (oNM);
			OM.OMMisc.OMlogNet (oNMNet);
			// N.B.  copy constructor
			PRO_oPrevMeters = new OmneChannelMeters (oChannel.PRO_oMeters);
			// oNow, taken before the meters were read, becomes the start of the next interval.
			PRO_oLastTick = oNow;
		}
	}
}
