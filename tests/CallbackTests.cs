/*
 * Each test builds a Rig, calls one of the channel's callbacks directly with the name and context
 * the runtime would pass, and checks what the device sent, the entries that the Rig's callbacks
 * appended to oSeen, and the counters in the channel's dump or in the log. Where the channel
 * starts a runtime timer of its own, the test cancels that timer first, so that only the explicit
 * calls tick.
 */
using System;
using System.Linq;
using System.Threading;
using com.prideren.omne.om;
using com.prideren.omne.omnechannel;
using Xunit;

/// <summary>One test a callback, called as the runtime calls it.</summary>
public class CallbackTests
{
    /// <summary>A request, an implicit request, a response that also has field 0, data, an empty message.</summary>
    internal const string EACH_KIND = "0=ping | 0 | 32767=ok 0=x | 7=data | ";

    [Fact]
    public void stream_callback_counts_each_kind_of_message_and_hands_each_to_the_handler()
    {
        Rig oRig = new Rig("devA");
        // The five parts of EACH_KIND arrive as one buffer, so one buffer read is counted even
        // though each of the five messages reaches the handler in order; the last part is empty
        // and shows as nothing between the device name and the context.
        OMMessage oBuffer = Rig.Buffer(EACH_KIND);

        oRig.oVerse.OMreceive("devA", oBuffer);

        // The third message prints as "0=x 32767=ok" because a message's text lists its fields in
        // ascending number order.
        Assert.Equal(new[] { "handler devA 0=ping ctx", "handler devA 0 ctx", "handler devA 0=x 32767=ok ctx",
                             "handler devA 7=data ctx", "handler devA  ctx" }, oRig.oSeen);
        string sDump = oRig.Dump();
        Assert.Contains("Buffers read : 1\n", sDump);
        // With only one buffer read, the bytes read and the largest buffer both equal that
        // buffer's length.
        Assert.Contains("Bytes read : " + oBuffer.OMgetMsgLen() + "\n", sDump);
        Assert.Contains("Largest buffer read : " + oBuffer.OMgetMsgLen() + "\n", sDump);
        Assert.Contains("Messages read : 5\n", sDump);
        Assert.Contains("Requests read : 1\n", sDump);
        Assert.Contains("Implicit requests read : 1\n", sDump);
        Assert.Contains("Responses read : 1\n", sDump);
        Assert.Contains("Data messages read : 2\n", sDump);
        Assert.Contains("Empty messages read : 1\n", sDump);
        // The two-field response is the longest of the five parts, so its own encoded length is
        // the expected largest message.
        Assert.Contains("Largest message read : " + Rig.Msg("32767=ok 0=x").OMwriteMsg().OMgetMsgLen() + "\n", sDump);
    }

    [Fact]
    public void start_close_callback_sends_the_close_buffer_then_the_destroy_request_and_fires_the_user_event_once()
    {
        Rig oRig = new Rig("devA");
        oRig.oChannel.addCloseMsg(Rig.Msg("0=bye"));
        oRig.oChannel.addUserEvent("devA:" + OmneChannel.CHANNEL_TYPE_TP_CL + ":" + OmneChannel.CHANNEL_OP_WRITE, oRig, "ev");

        // Closing the device from the runtime runs the channel's start-close callback, which, as
        // asserted below, sends the registered close message before the destroy request.
        oRig.oVerse.OMcloseDevice("devA");
        // These arguments match the key given to addUserEvent, so this call fires the Rig's user
        // callback with context "ev", and oSeen holds that entry just once.
        oRig.oChannel.notifyCaller("devA", OmneChannel.CHANNEL_TYPE_TP_CL, OmneChannel.CHANNEL_OP_WRITE);

        Assert.Equal("0=bye\n0=destroy", oRig.Sent("devA"));
        Assert.Equal(new[] { "closing devA ctx", "user devA:tp_close:write ev" }, oRig.oSeen);
        Assert.Contains("Buffers written : 2\n", oRig.Dump());
        Assert.Contains("Requests written : 2\n", oRig.Dump());
        Assert.Contains("Transport closes : 1\n", oRig.Dump());
    }

    [Fact]
    public void heartbeat_sends_the_request_after_half_an_interval_less_transit_tells_the_listener_after_a_full_one_and_logs_a_failed_send()
    {
        Rig oRig = new Rig("devA");
        omnechannel_heartbeat_timer_callback oTick = new omnechannel_heartbeat_timer_callback();
        oRig.oChannel.enableHeartbeat(2400);
        // enableHeartbeat starts a runtime timer named "ch:heartbeat"; cancelling it leaves only
        // the ticks made by hand below, and the receive just before the first tick is why that
        // tick sends nothing.
        oRig.oVerse.OMcancelTimer("ch:heartbeat");
        oRig.Receive("devA", "5=x");
        oRig.oSeen.Clear();

        oTick.OMcall("ch:heartbeat", oRig.oChannel);
        Assert.Equal("", oRig.Sent("devA"));
        Thread.Sleep(250);
        oTick.OMcall("ch:heartbeat", oRig.oChannel);
        // After 250 ms, the tick sends a request made of a bare field 0, and the listener is not
        // told anything yet.
        Assert.Equal("0", oRig.Sent("devA"));
        Assert.Empty(oRig.oSeen);

        oRig.oChannel.enableHeartbeat(200);
        oRig.oVerse.OMcancelTimer("ch:heartbeat");
        // With the interval cut to 200 ms, more than 200 ms have passed since the receive, so this
        // tick tells the listener that the channel is quiet.
        oTick.OMcall("ch:heartbeat", oRig.oChannel);
        Assert.Equal(new[] { "quiet True ctx" }, oRig.oSeen);

        oRig.oVerse.OMcloseDevice("devA");
        // Once the device is closed, the heartbeat's send fails, and the callback logs the
        // exception under its timer name instead of letting it escape the tick.
        Assert.Contains("(ch:heartbeat) Exception : ", Rig.Log(() => oTick.OMcall("ch:heartbeat", oRig.oChannel)));
    }

    [Fact]
    public void heartbeat_does_nothing_and_frees_the_lock_while_the_channel_is_not_open()
    {
        Rig oRig = new Rig();
        OmneChannel oChannel = new OmneChannel(oRig.oVerse, "closed", oRig, oRig, oRig, "ctx");
        oChannel.addDevice("devA");

        // The channel was never opened, so the tick must neither call back nor keep the lock; a
        // non-blocking getLock from another thread shows the lock is free.
        new omnechannel_heartbeat_timer_callback().OMcall("closed:heartbeat", oChannel);

        Assert.Empty(oRig.oSeen);
        bool bLocked = false;
        Rig.OnAnotherThread(() => bLocked = oChannel.getLock(false));
        Assert.True(bLocked);
    }

    [Fact]
    public void metrics_timer_logs_the_deltas_since_the_previous_tick()
    {
        Rig oRig = new Rig("devA");
        omnechannel_metrics_timer_callback oTick = new omnechannel_metrics_timer_callback();
        string sLog = Rig.Log(() =>
        {
            oRig.Receive("devA", "5=x");
            oTick.OMcall("ch:metrics", oRig.oChannel);
            oRig.Receive("devA", "5=x | 5=y");
            oTick.OMcall("ch:metrics", oRig.oChannel);
        });

        // The count lines carry field 60100: the first tick logs 1 for the single message and the
        // second logs 2 for the two-message buffer, not the running total of 3, so each tick logs
        // a delta.
        string[] aCounts = sLog.Split('\n').Where(sLine => sLine.Contains(" 60100=")).ToArray();
        Assert.Equal(2, aCounts.Length);
        Assert.Contains(" 23000=ch ", aCounts[0]);
        Assert.Contains(" 60100=1 ", aCounts[0]);
        Assert.Contains(" 60100=2 ", aCounts[1]);
        Assert.Contains(" 60113=1 ", aCounts[1]);
    }

    [Fact]
    public void user_timer_runs_the_user_callback_unless_locked_and_extinguishes_a_removed_timer()
    {
        Rig oRig = new Rig("devA");
        omnechannel_user_timer_callback oTick = new omnechannel_user_timer_callback();
        // The 600000 ms interval keeps the runtime's own timer from firing during the test, so
        // only the direct calls below tick.
        oRig.oChannel.setTimer("t1", 600000, oRig, "uctx");

        oTick.OMcall("t1", oRig.oChannel);
        Assert.Equal(new[] { "user t1 uctx" }, oRig.oSeen);

        oRig.oChannel.getLock(true);
        // While the test thread holds the lock, a tick on another thread skips the user callback,
        // so oSeen still holds one entry after the lock is put back; the asserts right after
        // OnAnotherThread take it to have finished.
        Rig.OnAnotherThread(() => oTick.OMcall("t1", oRig.oChannel));
        oRig.oChannel.putLock();
        Assert.Single(oRig.oSeen);

        // removeTimer leaves the runtime timer in place; the next tick finds the name removed,
        // cancels the runtime timer and does not call the user callback.
        oRig.oChannel.removeTimer("t1");
        Assert.True(oRig.oVerse.OMhasTimer("t1"));
        oTick.OMcall("t1", oRig.oChannel);
        Assert.False(oRig.oVerse.OMhasTimer("t1"));
        Assert.Single(oRig.oSeen);
    }
}
