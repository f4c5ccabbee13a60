/*
 * Each test drives one admin command through OMrunPage against a channel named "ch", which Rig
 * mostly builds and opens. It then checks the effect through what the runtime records as sent on
 * each device, the channel's dump text, its timers, or the reply message. Rig.Run builds the
 * request from the words of the command string, so the words follow the command's argument order.
 * The final theory checks the OMException codes: 7 for an unregistered channel name, and 6 for an
 * object of another type or an argument that fails to parse.
 */
using System.Text;
using System.Threading;
using com.prideren.omne.om;
using com.prideren.omne.omnechannel;
using Xunit;

/// <summary>One test a command, run through OMrunPage against a channel registered in the runtime.</summary>
public class CommandTests
{
    [Fact]
    public void open_channel_opens_each_device_and_sends_the_open_messages_as_one_buffer()
    {
        // The channel is built by hand rather than by Rig, which opens in its constructor, so it
        // is still closed when open_channel runs and the status asserted below comes from the
        // command.
        OMNEVerse oVerse = new OMNEVerse("test");
        // The four nulls fill the places where Rig passes itself three times and the context
        // "ctx".
        OmneChannel oChannel = new OmneChannel(oVerse, "ch", null, null, null, null);
        oChannel.addDevice("devA");
        oChannel.addOpenMsg(Rig.Msg("0=hello"));
        oChannel.addOpenMsg(Rig.Msg("5=x"));
        // The request carries only the command name and the channel name, and open_channel finds
        // the channel in oVerse by that name.
        OMNM oRequest = new OMNM();
        oRequest.OMaddData(OMMetaDef.MNM_REQUEST, "open_channel");
        oRequest.OMaddData(OMMetaDef.MNM_OMNECHANNEL_NAME, "ch");

        new open_channel().OMrunPage(oVerse, "admin", oRequest, new OMMessage(), "english");

        // 1 is the status that the dump shows as "Status : 1" for a channel Rig has opened.
        Assert.Equal(1, oChannel.getStatus());
        // Text joins the messages of one buffer with " | ", and [0] is the first buffer sent on
        // devA, so both open messages went out together.
        Assert.Equal("0=hello | 5=x", Rig.Text(oVerse.OMgetSent("devA")[0]));
        // Opening also starts a timer named after the channel with ":metrics".
        Assert.True(oVerse.OMhasTimer("ch:metrics"));
    }

    [Fact]
    public void add_channel_transport_opens_a_device_added_to_an_open_channel()
    {
        Rig oRig = new Rig("devA");
        oRig.oChannel.addOpenMsg(Rig.Msg("0=hello"));
        // devB joins after the channel is open, yet it still gets the open message; devA got it
        // when Rig opened the channel.
        oRig.Run("add_channel_transport ch devB");
        Assert.Equal("0=hello", oRig.Sent("devB"));
        Assert.Contains("Devices : devA devB", oRig.Dump());
    }

    [Fact]
    public void enable_channel_broadcast_writes_on_every_device()
    {
        Rig oRig = new Rig("devA", "devB");
        oRig.Run("enable_channel_broadcast ch");
        // The message goes out after broadcast is on, so every device gets a copy.
        oRig.Send("5=x");
        Assert.Equal("5=x", oRig.Sent("devA"));
        Assert.Equal("5=x", oRig.Sent("devB"));
    }

    [Fact]
    public void disable_channel_broadcast_writes_on_the_first_device_only()
    {
        Rig oRig = new Rig("devA", "devB");
        oRig.Run("enable_channel_broadcast ch");
        oRig.Run("disable_channel_broadcast ch");
        oRig.Send("5=x");
        Assert.Equal("5=x", oRig.Sent("devA"));
        // An empty string means Sent joined zero buffers, so nothing reached devB.
        Assert.Equal("", oRig.Sent("devB"));
    }

    [Fact]
    public void set_input_clone_copies_each_buffer_read_to_the_clone()
    {
        Rig oRig = new Rig("devA", "devB");
        oRig.Run("set_input_clone ch devB");
        // The buffer arrives on devA, and the clone devB is sent the same two messages as one
        // buffer.
        oRig.Receive("devA", "0=a | 5=b");
        Assert.Equal("0=a | 5=b", oRig.Sent("devB"));
    }

    [Fact]
    public void unset_input_clone_stops_the_copies()
    {
        Rig oRig = new Rig("devA", "devB");
        oRig.Run("set_input_clone ch devB");
        oRig.Run("unset_input_clone ch");
        oRig.Receive("devA", "5=b");
        Assert.Equal("", oRig.Sent("devB"));
        Assert.Contains("Input clone : none", oRig.Dump());
    }

    [Fact]
    public void set_output_clone_copies_each_write_to_the_clone()
    {
        Rig oRig = new Rig("devA");
        // "tap" is opened directly in the runtime and is not one of the channel's devices, yet it
        // can still serve as the output clone.
        oRig.oVerse.OMopenDevice("tap", new omnechannel_stream_callback(), new omnechannel_start_close_callback(), null);
        oRig.Run("set_output_clone ch tap");
        oRig.Send("5=x");
        Assert.Equal("5=x", oRig.Sent("devA"));
        Assert.Equal("5=x", oRig.Sent("tap"));
    }

    [Fact]
    public void enable_channel_throttling_holds_messages_until_the_limit_then_writes_them_as_one_buffer()
    {
        Rig oRig = new Rig("devA");
        // The limit is twice the written length of one such message, so the first send is held and
        // the second fills the limit.
        int iLen = Rig.Msg("5=x").OMwriteMsg().OMgetMsgLen();
        oRig.Run("enable_channel_throttling ch " + (2 * iLen));
        oRig.Send("5=x");
        Assert.Equal("", oRig.Sent("devA"));
        oRig.Send("5=y");
        // Both held messages leave as one buffer, so the meters count one buffer but two messages
        // written.
        Assert.Equal("5=x | 5=y", oRig.Sent("devA"));
        Assert.Contains("Buffers written : 1", oRig.Dump());
        Assert.Contains("Messages written : 2", oRig.Dump());
    }

    [Fact]
    public void disable_channel_throttling_writes_what_is_held()
    {
        Rig oRig = new Rig("devA");
        // 1000 is far above one message's length, so the send stays held until throttling is
        // turned off.
        oRig.Run("enable_channel_throttling ch 1000");
        oRig.Send("5=x");
        oRig.Run("disable_channel_throttling ch");
        Assert.Equal("5=x", oRig.Sent("devA"));
        oRig.Send("5=y");
        // After disabling, each send becomes its own buffer, which Sent shows as a separate line.
        Assert.Equal("5=x\n5=y", oRig.Sent("devA"));
    }

    [Fact]
    public void enable_channel_heartbeat_starts_the_heartbeat_timer()
    {
        Rig oRig = new Rig("devA");
        // The argument is in seconds: 10 × 1000 gives the 10000 ms in the dump.
        oRig.Run("enable_channel_heartbeat ch 10");
        Assert.True(oRig.oVerse.OMhasTimer("ch:heartbeat"));
        Assert.Contains("Heartbeat interval (ms) : 10000", oRig.Dump());
    }

    [Fact]
    public void disable_channel_heartbeat_cancels_the_heartbeat_timer()
    {
        Rig oRig = new Rig("devA");
        oRig.Run("enable_channel_heartbeat ch 10");
        oRig.Run("disable_channel_heartbeat ch");
        Assert.False(oRig.oVerse.OMhasTimer("ch:heartbeat"));
        // Disabling cancels the timer and also sets the interval back to 0.
        Assert.Contains("Heartbeat interval (ms) : 0", oRig.Dump());
    }

    [Fact]
    public void set_heartbeat_request_names_the_request_that_the_heartbeat_sends()
    {
        Rig oRig = new Rig("devA");
        oRig.Run("set_heartbeat_request ch ping");
        // The timer callback is fired by hand with the timer's name and the channel as context,
        // and it sends one message whose field 0 is the request name set above.
        new omnechannel_heartbeat_timer_callback().OMcall("ch:heartbeat", oRig.oChannel);
        Assert.Equal("0=ping", oRig.Sent("devA"));
    }

    [Fact]
    public void change_channel_recover_frequency_sets_it_in_milliseconds()
    {
        Rig oRig = new Rig("devA");
        // 2.25 s × 1000 = 2250 ms, so fractional seconds are accepted.
        oRig.Run("change_channel_recover_frequency ch 2.25");
        Assert.Contains("Recover frequency (ms) : 2250", oRig.Dump());
    }

    [Fact]
    public void change_channel_init_recover_frequency_sets_it_in_milliseconds()
    {
        Rig oRig = new Rig("devA");
        // 1.5 s × 1000 = 1500 ms.
        oRig.Run("change_channel_init_recover_frequency ch 1.5");
        Assert.Contains("Initial recover freq. (ms) : 1500", oRig.Dump());
    }

    [Fact]
    public void resume_channel_input_delivers_what_was_held_while_suspended()
    {
        Rig oRig = new Rig("devA");
        oRig.oChannel.suspendInput();
        oRig.Receive("devA", "5=x");
        // While input is suspended the handler records nothing, and the buffer is counted as
        // pending instead.
        Assert.Empty(oRig.oSeen);
        Assert.True(oRig.oChannel.getPendingInput() > 0);
        oRig.Run("resume_channel_input ch");
        // Resuming delivers through Rig's handler, which records the device, the message and the
        // context "ctx".
        Assert.Equal(new[] { "handler devA 5=x ctx" }, oRig.oSeen);
    }

    [Fact]
    public void unset_channel_enc_turns_encryption_off()
    {
        Rig oRig = new Rig("devA");
        oRig.oChannel.setEnc("key");
        Assert.Contains("Encryption : on", oRig.Dump());
        oRig.Run("unset_channel_enc ch");
        Assert.Contains("Encryption : off", oRig.Dump());
    }

    [Fact]
    public void display_channel_info_replies_with_the_dump()
    {
        Rig oRig = new Rig("devA");
        string sReply = oRig.Run("display_channel_info ch");
        // The reply is the same text as the dump taken at that moment.
        Assert.Equal(oRig.Dump(), sReply);
        Assert.Contains("Status : 1", sReply);
    }

    [Fact]
    public void display_channel_rates_replies_with_rates_since_the_reset()
    {
        Rig oRig = new Rig("devA");
        oRig.Receive("devA", "5=x");
        string sReply = oRig.Run("display_channel_rates ch");
        // Splitting yields 17 pieces, so the reply holds sixteen "/sec :" rate lines.
        Assert.Equal(17, sReply.Split("/sec :").Length);
        // One message has been read since the meters were last reset and none written, so only the
        // read rate is non-zero.
        Assert.DoesNotMatch(@"Messages read/sec : +0\.00", sReply);
        Assert.Matches(@"Messages written/sec : +0\.00", sReply);
    }

    [Fact]
    public void reset_channel_meters_clears_the_meters_and_confirms()
    {
        Rig oRig = new Rig("devA");
        oRig.Receive("devA", "5=x");
        Assert.Equal("Meters for channel ch have been reset.\n", oRig.Run("reset_channel_meters ch"));
        Assert.Contains("Messages read : 0", oRig.Dump());
        // The dump shows how many resets have been made.
        Assert.Contains("(1 resets)", oRig.Dump());
    }

    [Fact]
    public void display_open_messages_replies_with_each_open_message()
    {
        Rig oRig = new Rig("devA");
        oRig.oChannel.addOpenMsg(Rig.Msg("0=a"));
        oRig.oChannel.addOpenMsg(Rig.Msg("5=b 6"));
        Assert.Equal("0=a | 5=b 6", oRig.Run("display_open_messages ch"));
    }

    [Fact]
    public void clear_open_messages_empties_the_list()
    {
        Rig oRig = new Rig("devA");
        oRig.oChannel.addOpenMsg(Rig.Msg("0=a"));
        oRig.Run("clear_open_messages ch");
        // An empty reply means no open messages remain.
        Assert.Equal("", oRig.Run("display_open_messages ch"));
    }

    [Fact]
    public void display_close_messages_replies_with_each_close_message()
    {
        Rig oRig = new Rig("devA");
        oRig.oChannel.addCloseMsg(Rig.Msg("0=bye"));
        oRig.oChannel.addCloseMsg(Rig.Msg("5=z"));
        Assert.Equal("0=bye | 5=z", oRig.Run("display_close_messages ch"));
    }

    [Fact]
    public void clear_close_messages_leaves_only_the_destroy_request_at_close()
    {
        Rig oRig = new Rig("devA");
        oRig.oChannel.addCloseMsg(Rig.Msg("0=bye"));
        oRig.Run("clear_close_messages ch");
        // Closing devA sends the close messages, and with the list cleared only the "0=destroy"
        // request goes out, the single message written.
        oRig.oVerse.OMcloseDevice("devA");
        Assert.Equal("0=destroy", oRig.Sent("devA"));
        Assert.Contains("Messages written : 1", oRig.Dump());
    }

    [Theory]
    [InlineData("open_channel nope", 7)]
    [InlineData("display_channel_rates other", 6)]
    [InlineData("enable_channel_heartbeat ch soon", 6)]
    [InlineData("change_channel_recover_frequency ch often", 6)]
    [InlineData("change_channel_init_recover_frequency ch x", 6)]
    [InlineData("enable_channel_throttling ch 12kb", 6)]
    [InlineData("enable_channel_throttling ch 99999999999999999999", 6)]
    public void errors_unknown_channel_7_other_type_or_bad_number_6(string sCommand, int iCode)
    {
        Rig oRig = new Rig("devA");
        // "other" is then registered, but as a StringBuilder rather than a channel, which is why
        // it gives 6 and not 7.
        oRig.oVerse.OMregisterObject("other:OmneChannel", new StringBuilder());
        // "12kb" does not parse, and the 20-digit number is beyond the range of a long, so both
        // give 6.
        Assert.Equal(iCode, Assert.Throws<OMException>(() => oRig.Run(sCommand)).OMgetCode());
    }
}
