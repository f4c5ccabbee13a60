using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using com.prideren.omne.om;
using com.prideren.omne.omnechannel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A channel joined as the program joins it: registered in a runtime, opened on its devices, with
/// a handler, start-close callback, heartbeat listener and user callback that record what they get.
/// </summary>
class Rig : OMNMCallback, OMOpenCloseCallback, HeartbeatListener, OMTimerCallback
{
    public readonly OMNEVerse oVerse = new OMNEVerse("test");
    public readonly OmneChannel oChannel;
    public readonly List<string> oSeen = new List<string>();

    public Rig(params string[] aDevices)
    {
        oChannel = new OmneChannel(oVerse, "ch", this, this, this, "ctx");
        foreach (string sDevice in aDevices)
            oChannel.addDevice(sDevice);
        oChannel.openChannel();
    }

    /// <summary>Runs an admin command as the host does: its name, then its arguments in help order.</summary>
    public string Run(string sLine)
    {
        string[] aWords = sLine.Split(' ');
        Type oType = typeof(OmneChannel).Assembly.GetType("com.prideren.omne.omnechannel." + aWords[0]);
        OMPage oPage = (OMPage)Activator.CreateInstance(oType);
        OMMessage oReply = new OMMessage();
        oPage.OMrunPage(oVerse, "admin", ChannelHost.Program.request(oPage, aWords), oReply, "english");
        return Text(oReply);
    }

    public string Dump()
    {
        StringBuilder oBuffer = new StringBuilder();
        oChannel.dump(oBuffer);
        return oBuffer.ToString();
    }

    /// <summary>What the runtime wrote on the device: a line a buffer, its messages apart by " | ".</summary>
    public string Sent(string sDevice)
    {
        return string.Join("\n", oVerse.OMgetSent(sDevice).Select(Text));
    }

    public void Send(string sFields)
    {
        oChannel.sendMsg(Msg(sFields));
    }

    public void Receive(string sDevice, string sBuffer)
    {
        oVerse.OMreceive(sDevice, Buffer(sBuffer));
    }

    public static void OnAnotherThread(Action oAction)
    {
        Thread oThread = new Thread(() => oAction());
        oThread.Start();
        oThread.Join();
    }

    public static OMNM Msg(string sFields)
    {
        return ChannelHost.Program.message(sFields.Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }

    public static OMMessage Buffer(string sBuffer)
    {
        return ChannelHost.Program.buffer(sBuffer);
    }

    /// <summary>What the action logs to standard error.</summary>
    public static string Log(Action oAction)
    {
        StringWriter oLog = new StringWriter();
        TextWriter oStdErr = Console.Error;
        Console.SetError(oLog);
        try
        {
            oAction();
        }
        finally
        {
            Console.SetError(oStdErr);
        }
        return oLog.ToString();
    }

    public static string Text(OMMessage oMsg)
    {
        List<string> oMsgs = new List<string>();
        OMNM oNM = new OMNM();
        oNM.OMsetMsg(oMsg);
        for (bool bMore = oNM.OMfirst(); bMore; bMore = oNM.OMnext())
            oMsgs.Add(oNM.OMgetFieldCount(20008) > 0 ? oNM.OMgetDataItem(20008, 0) : oNM.ToString());
        return string.Join(" | ", oMsgs);
    }

    public void OMcall(string sDevice, OMNM oNM, object oContext)
    {
        oSeen.Add("handler " + sDevice + " " + oNM + " " + oContext);
    }

    public void OMcall(string sDevice, object oContext)
    {
        oSeen.Add("closing " + sDevice + " " + oContext);
    }

    void OMTimerCallback.OMcall(string sName, object oContext)
    {
        oSeen.Add("user " + sName + " " + oContext);
    }

    public void quietChannel(long lQuietTime, OmneChannel oChannel, object oContext)
    {
        oSeen.Add("quiet " + (oChannel == this.oChannel) + " " + oContext);
    }
}
