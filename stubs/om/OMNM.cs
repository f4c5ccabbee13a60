// Stand-in of the framework's OMNM: a message of numbered fields, each holding data items (null kept).
// Encoding: [int32 body length][int32 field count]{[int32 field][int32 item count]{[int32 length | -1][UTF-8]}},
// so that messages can be concatenated in one buffer and walked one by one.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace com.prideren.omne.om
{
    public class OMNM
    {
        private readonly SortedDictionary<int, List<string>> PRI_oFields = new SortedDictionary<int, List<string>>();
        private byte[] PRI_aBuf;
        private int PRI_iPos;
        private int PRI_iCurLen;
        private bool PRI_bWalk = true;

        public void OMaddData(int iField, string sData)
        {
            if (!PRI_oFields.TryGetValue(iField, out List<string> oItems))
                PRI_oFields[iField] = oItems = new List<string>();
            oItems.Add(sData);
        }

        public string OMgetDataItem(int iField, int iItem)
        {
            return PRI_oFields.TryGetValue(iField, out List<string> oItems) && iItem < oItems.Count ? oItems[iItem] : null;
        }

        public int OMgetFieldCount(int iField)
        {
            return PRI_oFields.TryGetValue(iField, out List<string> oItems) ? oItems.Count : 0;
        }

        public int OMgetNumberOfFields()
        {
            return PRI_oFields.Count;
        }

        public OMMessage OMwriteMsg()
        {
            MemoryStream oBody = new MemoryStream();
            BinaryWriter oWriter = new BinaryWriter(oBody);
            oWriter.Write(PRI_oFields.Count);
            foreach (KeyValuePair<int, List<string>> oField in PRI_oFields)
            {
                oWriter.Write(oField.Key);
                oWriter.Write(oField.Value.Count);
                foreach (string sItem in oField.Value)
                {
                    byte[] aItem = sItem == null ? new byte[0] : Encoding.UTF8.GetBytes(sItem);
                    oWriter.Write(sItem == null ? -1 : aItem.Length);
                    oWriter.Write(aItem);
                }
            }
            MemoryStream oMsg = new MemoryStream();
            new BinaryWriter(oMsg).Write((int)oBody.Length);
            oBody.WriteTo(oMsg);
            return new OMMessage(oMsg.ToArray());
        }

        /* ---- walking a buffer of several messages ---- */

        public void OMsetMsg(OMMessage oMsg)
        {
            OMreset();
            PRI_aBuf = oMsg.PRI_aBytes;
        }

        public bool OMfirst()
        {
            return PRI_bWalk && PRI_load(0);
        }

        public bool OMnext()
        {
            return PRI_bWalk && PRI_load(PRI_iPos + PRI_iCurLen);
        }

        public bool OMmore()
        {
            return PRI_aBuf != null && PRI_iPos + PRI_iCurLen < PRI_aBuf.Length;
        }

        public int OMgetCurMsgLen()
        {
            return PRI_iCurLen;
        }

        public void OMreset()
        {
            PRI_oFields.Clear();
            PRI_aBuf = null;
            PRI_iPos = PRI_iCurLen = 0;
        }

        public void OMdisableWalk()
        {
            PRI_bWalk = false;
        }

        public void OMenableWalk()
        {
            PRI_bWalk = true;
        }

        private bool PRI_load(int iPos)
        {
            if (PRI_aBuf == null || iPos >= PRI_aBuf.Length)
                return false;
            BinaryReader oReader = new BinaryReader(new MemoryStream(PRI_aBuf, iPos, PRI_aBuf.Length - iPos));
            PRI_oFields.Clear();
            PRI_iPos = iPos;
            PRI_iCurLen = 4 + oReader.ReadInt32();
            for (int iFields = oReader.ReadInt32(); iFields > 0; iFields--)
            {
                int iField = oReader.ReadInt32();
                PRI_oFields[iField] = new List<string>();
                for (int iItems = oReader.ReadInt32(); iItems > 0; iItems--)
                {
                    int iLen = oReader.ReadInt32();
                    PRI_oFields[iField].Add(iLen < 0 ? null : Encoding.UTF8.GetString(oReader.ReadBytes(iLen)));
                }
            }
            return true;
        }

        /// <summary>The fields as "number=value", a null item as the bare number.</summary>
        public override string ToString()
        {
            StringBuilder oText = new StringBuilder();
            foreach (KeyValuePair<int, List<string>> oField in PRI_oFields)
                foreach (string sItem in oField.Value)
                    oText.Append(oText.Length > 0 ? " " : "").Append(oField.Key).Append(sItem == null ? "" : "=" + sItem);
            return oText.ToString();
        }
    }

    public class OMNM2 : OMNM
    {
    }
}
