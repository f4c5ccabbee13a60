// Stand-in of the framework's helpers, field numbers and errors: only the members OmneChannel calls.
using System;
using System.Diagnostics;
using System.Globalization;

namespace com.prideren.omne.om
{
    public static class OMMetaDef
    {
        public const int MNM_REQUEST = 0;
        public const int MNM_DEVICE_NAME = 10000;
        public const int MNM_TM_EXEC_FREQUENCY = 10012;
        public const int MNM_BUFFER_LOGICAL_MAX_LEN = 10046;
        public const int MNM_OMNECHANNEL_NAME = 23000;
    }

    public class OMException : Exception
    {
        private readonly int PRI_iCode;

        public OMException(int iCode, string sText) : base(sText)
        {
            PRI_iCode = iCode;
        }

        public int OMgetCode()
        {
            return PRI_iCode;
        }
    }

    public static class OMErrors
    {
        public static OMException OMcreate(int iCode, object oSource, string sWhere)
        {
            return new OMException(iCode, sWhere + " (" + oSource.GetType().Name + ")");
        }
    }

    public static class OMMisc
    {
        public static void OMlog(string sLine)
        {
            Console.Error.WriteLine(sLine);
        }

        public static void OMlogNet(OMNM oNM)
        {
            OMlog(oNM.ToString());
        }

        public static string OMgetProcCategory()
        {
            return Process.GetCurrentProcess().ProcessName;
        }

        public static string OMfmtDbl(double dValue, int iDecimals)
        {
            return dValue.ToString("F" + iDecimals, CultureInfo.InvariantCulture);
        }

        /// <summary>Format 1 is the time of day, format 3 the date.</summary>
        public static string OMgetFmtTime(DateTime oTime, int iFormat)
        {
            return oTime.ToString(iFormat == 1 ? "HH:mm:ss" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static string OMrightAdjust(string sText, int iWidth)
        {
            return sText.PadLeft(iWidth);
        }

        public static OMMessage OMcreateDestroyRequest()
        {
            OMNM oNM = new OMNM();
            oNM.OMaddData(OMMetaDef.MNM_REQUEST, "destroy");
            return oNM.OMwriteMsg();
        }
    }
}
