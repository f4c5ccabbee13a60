using System.Text;
using com.prideren.omne.om;
using com.prideren.omne.omnechannel;
using Xunit;

public class CommandTests
{
    [Fact]
    public void open_channel_opens_the_registered_channel()
    {
        OMNEVerse oVerse = new OMNEVerse("test");
        OmneChannel oChannel = new OmneChannel(oVerse, "ch", null, null, null, null);
        oChannel.addDevice("dev1");
        OMNM oRequest = new OMNM();
        oRequest.OMaddData(OMMetaDef.MNM_REQUEST, "open_channel");
        oRequest.OMaddData(OMMetaDef.MNM_OMNECHANNEL_NAME, "ch");

        new open_channel().OMrunPage(oVerse, "admin", oRequest, new OMMessage(), "english");

        Assert.Equal(1, oChannel.getStatus());
        StringBuilder oDump = new StringBuilder();
        oChannel.dump(oDump);
        Assert.Contains("Status : 1", oDump.ToString());
    }
}
