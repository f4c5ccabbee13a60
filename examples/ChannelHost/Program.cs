/*
 * Hosts one OmneChannel from a console: the first argument names the channel, each later one
 * becomes a device, and once the channel is open each line from standard input runs as a command
 * until input ends or a line reads "quit". Every command runs under the channel's lock, which a
 * finally block releases, so a failing command only prints an error. Any word other than recv,
 * send, openmsg, closemsg and close is run as an admin page class of that name, and each message
 * of its reply is printed on its own line. Program itself is handed to the channel as its
 * callbacks, which only print what they receive.
 */
using System;
using System.Collections.Generic;
using com.prideren.omne.om;
using com.prideren.omne.omnechannel;

namespace ChannelHost
{
    /// <summary>
    /// Does the host's part for one channel: creates the runtime and the channel with the devices
    /// named on the command line, opens it, and runs the commands typed on standard input.
    /// </summary>
    public class Program : OMNMCallback, OMOpenCloseCallback, HeartbeatListener
    {
        public static int Main(string[] aArgs)
        {
            // Fewer than two arguments means no device was named, so the usage goes to standard
            // error and the exit code is 2.
            if (aArgs.Length < 2)
            {
                Console.Error.WriteLine("usage: ChannelHost <channel> <device> [<device>...]");
                return 2;
            }
            OMNEVerse oVerse = new OMNEVerse("ChannelHost");
            Program oHost = new Program();
            // The same Program instance fills all three callback arguments, and the context
            // argument is null.
            OmneChannel oChannel = new OmneChannel(oVerse, aArgs[0], oHost, oHost, oHost, null);
            for (int i = 1; i < aArgs.Length; i++)
                oChannel.addDevice(aArgs[i]);
            oChannel.openChannel();

            string sLine;
            // The loop ends at end of input, when ReadLine gives null, or on a line that is "quit"
            // once trimmed, so " quit " also stops it; the exit code is then 0 whatever the
            // commands did.
            while ((sLine = Console.ReadLine()) != null && sLine.Trim() != "quit")
            {
                // Holding the channel lock keeps a command from running alongside the channel's
                // timer callbacks, which skip their work while the lock is held, as the user timer
                // test shows.
                oChannel.getLock(true);
                try
                {
                    // RemoveEmptyEntries makes runs of spaces act as one separator, and a blank
                    // line gives no words, which run ignores.
                    run(oVerse, oChannel, sLine.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                }
                catch (OMException E)
                {
                    // OMException is caught before Exception because it derives from it, and only
                    // it carries a code to print; a missing argument word or a field number that
                    // is not an integer lands in the second handler.
                    Console.WriteLine("error " + E.OMgetCode() + ": " + E.Message);
                }
                catch (Exception E)
                {
                    Console.WriteLine("error: " + E.Message);
                }
                finally
                {
                    oChannel.putLock();
                }
            }
            return 0;
        }

        private static void run(OMNEVerse oVerse, OmneChannel oChannel, string[] aWords)
        {
            if (aWords.Length == 0)
                return;
            switch (aWords[0])
            {
                case "recv":
                    // "recv <device> <buffer>": the words after the device are joined again with
                    // single spaces and cut at "|", so "recv devA 0=ping | 7=data" hands devA one
                    // buffer holding two messages.
                    oVerse.OMreceive(aWords[1], buffer(string.Join(" ", aWords, 2, aWords.Length - 2)));
                    return;
                case "send":
                    oChannel.sendMsg(message(aWords[1..]));
                    return;
                case "openmsg":
                    oChannel.addOpenMsg(message(aWords[1..]));
                    return;
                case "closemsg":
                    oChannel.addCloseMsg(message(aWords[1..]));
                    return;
                case "close":
                    oVerse.OMcloseDevice(aWords[1]);
                    return;
            }
            // Any other command is looked up by its exact, case-sensitive name in the channel's
            // namespace, in the assembly that holds OmneChannelPage; GetType gives null when there
            // is no such class.
            Type oType = typeof(OmneChannelPage).Assembly.GetType("com.prideren.omne.omnechannel." + aWords[0]);
            // IsSubclassOf is false for OmneChannelPage itself, so the abstract base is reported
            // as unknown instead of failing in CreateInstance.
            if (oType == null || !oType.IsSubclassOf(typeof(OmneChannelPage)))
            {
                Console.WriteLine("unknown command: " + aWords[0]);
                return;
            }
            // CreateInstance needs a public parameterless constructor; without one it throws, and
            // Main prints the error.
            OMPage oPage = (OMPage)Activator.CreateInstance(oType);
            OMMessage oReply = new OMMessage();
            // The page gets "console" as its device and writes its reply into oReply, which may
            // hold several concatenated messages.
            oPage.OMrunPage(oVerse, "console", request(oPage, aWords), oReply, "english");

            OMNM oNM = new OMNM();
            oNM.OMsetMsg(oReply);
            if (!oNM.OMfirst())
                Console.WriteLine("ok");
            for (bool bMore = oNM.OMfirst(); bMore; bMore = oNM.OMnext())
                Console.WriteLine(oNM.OMgetFieldCount(20008) > 0 ? oNM.OMgetDataItem(20008, 0) : oNM.ToString());
        }

        /// <summary>
        /// The request of an admin command: field 0 holds the command name, and each argument goes
        /// to the field that the command's help names ("&lt;OMMetaDef name&gt; 1 data"), in order.
        /// </summary>
        public static OMNM request(OMPage oPage, string[] aWords)
        {
            OMNM oNM = new OMNM();
            // A null separator array splits on any whitespace, so the help is read as groups of
            // three words, and only the first word of each group, a field name of OMMetaDef, is
            // used.
            string[] aHelp = oPage.OMgetHelp().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

            oNM.OMaddData(OMMetaDef.MNM_REQUEST, aWords[0]);
            // The loop stops when either the help groups or the arguments run out: extra arguments
            // are dropped, and missing ones leave their fields out. For example, help
            // "MNM_OMNECHANNEL_NAME 1 data MNM_DEVICE_NAME 1 data" with the words "page ch" gives
            // MNM_REQUEST=page and MNM_OMNECHANNEL_NAME=ch only.
            for (int i = 0; i * 3 < aHelp.Length && i + 1 < aWords.Length; i++)
                oNM.OMaddData((int)typeof(OMMetaDef).GetField(aHelp[i * 3]).GetValue(null), aWords[i + 1]);
            return oNM;
        }

        /// <summary>A buffer of the messages apart by "|".</summary>
        public static OMMessage buffer(string sBuffer)
        {
            OMMessage oBuffer = new OMMessage();
            // Each part is encoded on its own and appended, so the buffer keeps the parts in
            // order; an empty part, such as the one after a trailing "|", still adds a message
            // with no fields.
            foreach (string sPart in sBuffer.Split('|'))
                oBuffer.OMappendMsg(message(sPart.Split(' ', StringSplitOptions.RemoveEmptyEntries)).OMwriteMsg());
            return oBuffer;
        }

        /// <summary>A message from "field=value" words; a field given without "=value" gets a null item.</summary>
        public static OMNM message(IEnumerable<string> aFields)
        {
            OMNM oNM = new OMNM();
            foreach (string sField in aFields)
            {
                // Only the first "=" splits, so "5=a=b" gives field 5 the item "a=b", while a bare
                // "0" adds a null item to field 0.
                int iEq = sField.IndexOf('=');
                oNM.OMaddData(int.Parse(iEq < 0 ? sField : sField.Substring(0, iEq)),
                              iEq < 0 ? null : sField.Substring(iEq + 1));
            }
            return oNM;
        }

        public void OMcall(string sDevice, OMNM oNM, object oContext)
        {
            Console.WriteLine("received on " + sDevice + ": " + oNM);
        }

        public void OMcall(string sDevice, object oContext)
        {
            Console.WriteLine(sDevice + " starts closing");
        }

        public void quietChannel(long lQuietTime, OmneChannel oChannel, object oContext)
        {
            Console.WriteLine("channel quiet for " + lQuietTime + " ms");
        }
    }
}
