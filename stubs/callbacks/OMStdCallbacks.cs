// Stand-in of the framework's standard callback bases: the runtime sets PRO_oVerse when it registers one.
using com.prideren.omne.om;

namespace com.prideren.omne.callbacks
{
    public abstract class OMStdTimerCB : OMTimerCallback
    {
        protected internal OMNEVerse PRO_oVerse;

        public abstract void OMcall(string sName, object oContext);
    }

    public abstract class OMStdOpenCloseCB : OMOpenCloseCallback
    {
        protected internal OMNEVerse PRO_oVerse;

        public abstract void OMcall(string sDevice, object oContext);
    }

    public abstract class OMStdStreamCB
    {
        protected internal OMNEVerse PRO_oVerse;

        public abstract void OMcall(string sDevice, OMMessage oMsg, object oContext);
    }
}
