// Stand-in of the framework's admin page base and callback interfaces: only the members OmneChannel calls.
namespace com.prideren.omne.om
{
    public interface OMTimerCallback
    {
        void OMcall(string sName, object oContext);
    }

    public interface OMNMCallback
    {
        void OMcall(string sDevice, OMNM oNM, object oContext);
    }

    public interface OMOpenCloseCallback
    {
        void OMcall(string sDevice, object oContext);
    }

    public abstract class OMPage
    {
        private string PRI_sHelp = "";

        public void OMsetHelp(string sHelp)
        {
            PRI_sHelp = sHelp;
        }

        public string OMgetHelp()
        {
            return PRI_sHelp;
        }

        public abstract void OMrunPage(OMNEVerse oVerse, string sDeviceName, OMNM oReadNM, OMMessage oWriteMsg, string sLang);

        public static string getParam(OMNM oNM, int iField)
        {
            return oNM.OMgetDataItem(iField, 0);
        }

        public static string getParam(OMNM oNM, int iField, int iItem)
        {
            return oNM.OMgetDataItem(iField, iItem);
        }
    }
}
