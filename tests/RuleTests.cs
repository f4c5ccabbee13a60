/*
 * These tests check rules beneath the commands. Sending moves on to the next device that is still
 * open. Measuring a buffer fills only the sent-side meters, without counting a write. The meters
 * can be copied, accumulated and reset.
 */
using com.prideren.omne.om;
using com.prideren.omne.omnechannel;
using Xunit;

/// <summary>The rules that the commands and callbacks rest on.</summary>
public class RuleTests
{
    [Fact]
    public void send_goes_to_the_first_device_that_takes_it_and_fails_when_none_does()
    {
        Rig oRig = new Rig("devA", "devB");
        // devA is closed in the runtime but stays in the channel's list, so the send must fall
        // through to devB.
        oRig.oVerse.OMcloseDevice("devA");

        oRig.Send("5=x");
        Assert.Equal("5=x", oRig.Sent("devB"));

        oRig.oVerse.OMcloseDevice("devB");
        // With both devices closed no device takes the message, and sendMsg throws.
        Assert.Throws<OMException>(() => oRig.Send("5=y"));
    }

    [Fact]
    public void measure_counts_the_sent_side_as_the_stream_callback_counts_the_read_side_with_no_write()
    {
        // measure is called directly here, so the channel needs no devices.
        Rig oRig = new Rig();
        OmneChannelMeters oMeters = new OmneChannelMeters();
        OMMessage oBuffer = Rig.Buffer(CallbackTests.EACH_KIND);

        oRig.oChannel.measure(oBuffer, oMeters);

        // Expected: bytes equal the buffer's length; five messages split as one request, one
        // implicit request, one reply, two others and one empty; largest is the written length of
        // "32767=ok 0=x"; and zero logical writes.
        Assert.Equal(new long[] { oBuffer.OMgetMsgLen(), 5, 1, 1, 1, 2, 1, Rig.Msg("32767=ok 0=x").OMwriteMsg().OMgetMsgLen(), 0 },
                     new[] { oMeters.OMgetBytesSent(), oMeters.getMsgsSent(), oMeters.getRqsSent(), oMeters.getImplicitRqsSent(),
                             oMeters.getRpsSent(), oMeters.getElseSent(), oMeters.getEmptySent(), oMeters.getLargestMsgSent(),
                             oMeters.OMgetLogicalWrites() });
    }

    [Fact]
    public void meters_copy_then_accumulate_sums_counts_and_keeps_the_largest_then_reset_clears()
    {
        OmneChannelMeters oMeters = new OmneChannelMeters();
        oMeters.incMsgsRcvd();
        oMeters.OMincBytesRecv(7);
        oMeters.setLargestMsgRcvd(10);
        OmneChannelMeters oOther = new OmneChannelMeters();
        oOther.incMsgsRcvd();
        oOther.setLargestMsgRcvd(4);
        oOther.OMsetLargestLogicalSent(80);

        OmneChannelMeters oCopy = new OmneChannelMeters(oMeters);
        Assert.Equal(new long[] { 1, 7, 10 }, new[] { oCopy.getMsgsRcvd(), oCopy.OMgetBytesRecv(), oCopy.getLargestMsgRcvd() });
        // Counts add up (1 + 1 = 2 read), the received largest keeps the bigger 10 over 4, and the
        // logical-sent largest takes the 80 from oOther.
        oCopy.accumulate(oOther);
        Assert.Equal(new long[] { 2, 7, 10, 80 },
                     new[] { oCopy.getMsgsRcvd(), oCopy.OMgetBytesRecv(), oCopy.getLargestMsgRcvd(), oCopy.OMgetLargestLogicalSent() });
        // reset zeroes the counts and largest values but increases the reset count, here to 1.
        oCopy.reset();
        Assert.Equal(new long[] { 0, 0, 0, 0, 1 },
                     new[] { oCopy.getMsgsRcvd(), oCopy.OMgetBytesRecv(), oCopy.getLargestMsgRcvd(), oCopy.OMgetLargestLogicalSent(), oCopy.OMgetResetCount() });
    }
}
