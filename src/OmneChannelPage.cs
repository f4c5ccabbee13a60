using com.prideren.omne.om;

namespace com.prideren.omne.omnechannel
{
    /// <summary>
    /// Base of the channel's admin commands. Each command names its channel in
    /// MNM_OMNECHANNEL_NAME and finds it in the runtime under "&lt;name&gt;:OmneChannel".
    /// </summary>
    public abstract class OmneChannelPage : OMPage
    {
    }
}
