/*
 * Reads identification data from a debit pad over a serial port and stores it as keys in the
 * Devices section of the configuration file. GetPinPadConfig first calls
 * IsCorrectDeviceTypeConnected, which checks the configured device's file-system level in the
 * device XML and also fills the serial-settings fields that the port setup then uses. It then
 * sends a reset command followed by three query commands. readSerial collects each query's reply
 * and hands it to one of the Parse methods, which fill the captured-value fields.
 * WritePinPadInfoTo3Apps finally passes those fields to WriteIniValue, where an empty value
 * removes its key; Scan creates a fresh instance for each attempt, so this state does not carry
 * over between attempts.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Ports;
using System.Xml;

namespace DalteVik.Task
{
    class PinPadConfig
    {
        /// <summary>
        /// Keys written under the Devices section, one per captured value plus the capture time;
        /// each pairs with the field passed beside it in WritePinPadInfoTo3Apps.
        /// </summary>
        private const string smAPPLICATIONVERSION = "DebitPad|ApplicationVersion";
        private const string smDEVICEID = "DebitPad|DeviceId";
        private const string smDIGITIZERVERSION = "DebitPad|DigitizerVersion";
        private const string smEFTLVERSION = "DebitPad|EftlVersion";
        private const string smEFTPVERSION = "DebitPad|EftpVersion";
        private const string smFLASHSIZE = "DebitPad|FlashSize";
        private const string smMANUFACTUREID = "DebitPad|ManufactureId";
        private const string smOSVERSION = "DebitPad|OsVersion";
        private const string smRAMSIZE = "DebitPad|RamSize";
        private const string smSECURITYMODULEVERSION = "DebitPad|SecurityModuleVersion";
        private const string smSERIALNUMBER = "DebitPad|SerialNumber";
        private const string smSMID = "DebitPad|Smid";
        private const string smDEV_MINER_DATETIME = "DebitPad|DevMinerDateTime";
        private const string sgSYSINI_DEVICES = "Devices";
        private const string smUniqueId = "DebitPad|UniqueId";
        private const string smManufactureDate = "DebitPad|ManufactureDate";

        /// <summary>
        /// Captured values start empty and stay empty when a reply does not supply them;
        /// WriteIniValue turns an empty value into a deletion of its key, so an unparsed value
        /// clears the stored entry rather than keeping the old one.
        /// </summary>
        private string sgDEVMINERManufactureId = "";
        private string sgDEVMINERDeviceId = "";
        private string sgDEVMINERSerialNumber = "";
        private string sgdevMINERRamSize = "";
        private string smIbmEftFlashSize = "";
        private string sgDEVMINERDigitizerVersion = "";
        private string sgDEVMINERSecurityModuleVersion = "";
        private string sgDEVMINEROsVersion = "";
        private string sgDEVMINERApplicationVersion = "";
        private string sgDEVMINEREftlVersion = "";
        private string sgDEVMINEREftpVersion = "";
        private string sgDEVMINERSmid = "";
        private string sgManufactureDate = "";
        private string sgUniqueId = "";

        /// <summary>
        /// Serial settings as raw text from the device XML, set by IsCorrectDeviceTypeConnected and
        /// null until it runs; GetPinPadConfig converts them into SerialPort arguments.
        /// </summary>
        private string baudRate;
        private string parity;
        private string dataBits;
        private string stopBits;
        private string handshake;

        /// <summary>
        /// Task name, id and action are used only to label log lines.
        /// </summary>
        private string sTaskName;
        private string sTaskID;
        private string sAction;

        private PinPadConfig()
        {

        }

        public PinPadConfig(string taskName, string taskID, string action)
        {
            sTaskName = taskName;
            sTaskID = taskID;
            sAction = action;
        }

        /// <summary>
        /// Returns true both when the data was read and written and when the configured device is
        /// not a pin pad or the check cannot be made, so the retry loop in Scan ends in either
        /// case. False means the port, parity, stop-bits, first-parse or write step failed; an
        /// exception during the serial exchange is logged and also gives false.
        /// </summary>
        public bool GetPinPadConfig()
        {
            bool Result = false;
            DalteVik.Helper.EagleConfiguration oConfig = new Helper.EagleConfiguration();
            bool correctDeviceConfigured = false;
            try
            {
                // make sure a debitpad device type configured.
                string sShortName = oConfig.Get3appsValue(sgSYSINI_DEVICES, "DebitPad|ShortName", "");
                string sDataDirectory = oConfig.Get3appsValue("Directories", "Data", "");
                // Both values are needed to locate the device XML; if either is empty the check is
                // skipped and the device counts as not configured.
                if ((!string.IsNullOrEmpty(sShortName)) & (!string.IsNullOrEmpty(sDataDirectory)))
                {
                    correctDeviceConfigured = IsCorrectDeviceTypeConnected(sShortName, sDataDirectory);
                }
            }
            catch (Exception)
            {
                // Any failure while reading configuration is handled the same way as a wrong
                // device type.
                correctDeviceConfigured = false;
            }

            // the device is not the expected type, like we found an E3 once upon a time.
            if (!correctDeviceConfigured)
            {
                // True rather than false, so the caller does not retry for a device this task does
                // not handle.
                return true;
            }

            // A missing port name fails this attempt, and the caller retries after its wait.
            string sSerialPort = oConfig.Get3appsValue(sgSYSINI_DEVICES, "DebitPad|z.com.port|s.com.port", "");
            if (string.IsNullOrEmpty(sSerialPort))
            {
                Helper.EagleLog.Write(string.Format("{0}, Task: {1}, Action : {2}, Failed, no port configured.", sTaskName, sTaskID, sAction), Helper.EagleLog.LogEntryType.Debug);
                return false;
            }

            Parity comParity;
            // Parity text is matched without regard to case through ToUpper, so "even" becomes
            // Parity.Even; any other name fails the attempt before the port is created.
            switch (parity.ToUpper())
            {
                case "EVEN":
                    comParity = Parity.Even;
                    break;
                case "MARK":
                    comParity = Parity.Mark;
                    break;
                case "NONE":
                    comParity = Parity.None;
                    break;
                case "ODD":
                    comParity = Parity.Odd;
                    break;
                case "SPACE":
                    comParity = Parity.Space;
                    break;
                default:
                    Helper.EagleLog.Write(string.Format("{0}, Task: {1}, Action : {2}, Failed, bad parity configured.", sTaskName, sTaskID, sAction), Helper.EagleLog.LogEntryType.Debug);
                    return false;
            }

            StopBits comStop;
            // Stop-bit text must match exactly, with "15" meaning one and a half and "N" meaning
            // none; unlike parity there is no case folding.
            switch (stopBits)
            {
                case "N":
                    comStop = StopBits.None;
                    break;
                case "1":
                    comStop = StopBits.One;
                    break;
                case "2":
                    comStop = StopBits.Two;
                    break;
                case "15":
                    comStop = StopBits.OnePointFive;
                    break;
                default:
                    Helper.EagleLog.Write(string.Format("{0}, Task: {1}, Action : {2}, Failed, bad stopBits configured.", sTaskName, sTaskID, sAction), Helper.EagleLog.LogEntryType.Debug);
                    return false;
            }

            // open communication port
            SerialPort comPort = new SerialPort(sSerialPort, int.Parse(baudRate), comParity, int.Parse(dataBits), comStop);
            // DTR is held low, and the 6000 ms ReadTimeout is what ends each readSerial call once
            // the pad stays silent that long. The int.Parse calls just above sit outside any try,
            // so non-numeric baud or data-bits text throws out of this method to the caller.
            comPort.DtrEnable = false;
            comPort.ReadTimeout = 6000;

            // The finally closes the port on every exit from this block, including the early
            // returns after a failed parse or write.
            try
            {
                // attempt to talk to pad
                string response = "";
                comPort.Open();

                // send escape to ensure in a good state
                System.Text.StringBuilder sb = new StringBuilder();
                // Every command uses the same frame: STX, the command text, ETX, then one trailing
                // character sent as given.
                sb.Append('\u0002');
                sb.Append("00.0000");
                sb.Append('\u0003');
                sb.Append('-');
                comPort.Write(sb.ToString());
                // Any reply to this command is not read here, so it stays in the port's input
                // buffer and becomes part of the text the next readSerial returns.
                System.Threading.Thread.Sleep(505);

                // now perform our work...
                sb.Clear();
                sb.Append('\u0002');
                sb.Append("07.");
                sb.Append('\u0003');
                sb.Append('*');
                comPort.Write(sb.ToString());
                // readSerial appends to the string it is given, which is why response is cleared
                // before each later command.
                response = readSerial(comPort, response);
                // Only the first reply is required; if it cannot be parsed, nothing is written and
                // the attempt fails.
                if (!ParseFirstResponse(response))
                {
                    Helper.EagleLog.Write(string.Format("{0}, Task: {1}, Action : {2}, Failed to parse first response.", sTaskName, sTaskID, sAction), Helper.EagleLog.LogEntryType.Debug);
                    return false;
                }

                response = "";
                sb.Clear();
                sb.Append('\u0002');
                sb.Append("29.00000810");
                sb.Append('\u0003');
                sb.Append('/');
                comPort.Write(sb.ToString());
                response = readSerial(comPort, response);
                // The result is ignored: on a mismatch the Smid stays empty and its key is later
                // deleted.
                ParseSecondResponse(response);

                response = "";
                sb.Clear();
                sb.Append('\u0002');
                sb.Append("08.");
                sb.Append('\u0003');
                sb.Append('%');
                comPort.Write(sb.ToString());
                response = readSerial(comPort, response);
                // Also ignored; manufacture date and unique id stay empty when the reply has too
                // few fields.
                ParseThirdResponse(response);

                if (!WritePinPadInfoTo3Apps())
                {
                    Helper.EagleLog.Write(string.Format("{0}, Task: {1}, Action : {2}, Failed to write information.", sTaskName, sTaskID, sAction), Helper.EagleLog.LogEntryType.Debug);
                    return false;
                }

                Result = true;
            }
            catch (Exception e)
            {
                Helper.EagleLog.Write(string.Format("{0}, Task: {1}, Action : {2}, Exception : {3}", sTaskName, sTaskID, sAction, e.ToString()), Helper.EagleLog.LogEntryType.Exception);
            }
            finally
            {
                comPort.Close();
            }

            return Result;
        }

        /// <summary>
        /// Picks a device XML file in configDir, finds the device whose s.id equals shortName,
        /// copies its serial settings into the fields and returns true only for file-system levels
        /// 5 to 7. A missing node or attribute raises an exception that is logged and gives false,
        /// possibly with some serial fields already set.
        /// </summary>
        private bool IsCorrectDeviceTypeConnected(string shortName, string configDir)
        {
            bool bMatchedPinPad = false;
            try
            {
                // Used when no file whose name holds a number between "3devc" and ".xml" is found.
                string highestLevelFilename = "3devcfg.xml";
                // Names are sorted as text in descending order, and the first one whose middle
                // part parses as an integer is chosen. Example: 3devcfg.xml, 3devc02.xml and
                // 3devc01.xml sort in that order; "fg" fails to parse and is passed over by the
                // empty catch, so 3devc02.xml is used. Because the order is textual, 3devc9.xml
                // would come before 3devc10.xml.
                foreach (FileInfo devicefile in (new DirectoryInfo(configDir)).EnumerateFiles("3devc*.xml").OrderByDescending(o => o.Name))
                {
                    try
                    {
                        // check if the prefix is in format 3devc(nn): where nn is a level number
                        int intlevel = Int32.Parse(devicefile.Name.Replace("3devc", "").Replace(".xml", ""));

                        highestLevelFilename = devicefile.Name;

                        // we just need the the first one to have a cleaner code, 
                        // however we kept the kept the pre-sort flow for better future-proofing
                        break;
                    }
                    catch { }
                }

                string devicexml = Path.Combine(configDir, highestLevelFilename);
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the file are not
                // fetched while loading.
                xmldoc.XmlResolver = null;
                xmldoc.Load(devicexml);

                // shortName is placed inside single quotes in the XPath; if no device matches,
                // SelectSingleNode returns null and the next line throws into the catch.
                XmlNode selectedXMLNode = xmldoc.SelectSingleNode("/r.devices/y.device[@s.id='" + shortName + "']");

                // The device's first child carries the level, and that child's first child carries
                // the serial attributes; position, not element name, decides which nodes are read.
                XmlNode firstLevel = selectedXMLNode.ChildNodes.Item(0);

                string levelfilesystem = firstLevel.Attributes.GetNamedItem("l.file.system.level").Value.ToString();

                XmlNode secondLevel = firstLevel.ChildNodes.Item(0);
                // These fields are set before the level is checked, so they hold the XML values
                // even when the device is then rejected.
                baudRate = secondLevel.Attributes.GetNamedItem("s.baud").Value.ToString();
                parity = secondLevel.Attributes.GetNamedItem("s.parity").Value.ToString();
                dataBits = secondLevel.Attributes.GetNamedItem("s.data.bits").Value.ToString();
                stopBits = secondLevel.Attributes.GetNamedItem("s.stop.bits").Value.ToString();
                handshake = secondLevel.Attributes.GetNamedItem("s.handshake").Value.ToString();

                int levelnumber = 0;
                // A level that is not an integer leaves the result false without raising an error.
                if (Int32.TryParse(levelfilesystem, out levelnumber))
                {
                    // level of 5, 6 or 7 configured is a debit pad
                    if ((levelnumber > 4) & (levelnumber < 8))
                            bMatchedPinPad = true;
                }
            }
            catch (Exception e)
            {
                Helper.EagleLog.Write(e);
            }

            return bMatchedPinPad;
        }

        /// <summary>
        /// WriteIniValue logs and absorbs its own failures, so one key failing to write does not
        /// stop the keys after it, and this catch only sees failures that escape those calls.
        /// </summary>
        private bool WritePinPadInfoTo3Apps()
        {
            bool Result = false;

            try
            {
                // update all of the Devices values                                            
                WriteIniValue(smAPPLICATIONVERSION, sgDEVMINERApplicationVersion);
                WriteIniValue(smDEVICEID, sgDEVMINERDeviceId);
                WriteIniValue(smDIGITIZERVERSION, sgDEVMINERDigitizerVersion);
                WriteIniValue(smEFTLVERSION, sgDEVMINEREftlVersion);
                WriteIniValue(smEFTPVERSION, sgDEVMINEREftpVersion);
                WriteIniValue(smFLASHSIZE, smIbmEftFlashSize);
                WriteIniValue(smMANUFACTUREID, sgDEVMINERManufactureId);
                WriteIniValue(smOSVERSION, sgDEVMINEROsVersion);
                WriteIniValue(smRAMSIZE, sgdevMINERRamSize);
                WriteIniValue(smSECURITYMODULEVERSION, sgDEVMINERSecurityModuleVersion);
                WriteIniValue(smSERIALNUMBER, sgDEVMINERSerialNumber);
                WriteIniValue(smSMID, sgDEVMINERSmid);
                // The capture time uses the current culture's short date and time formats; like
                // any other value, it is left untouched when the formatted text equals the stored
                // one.
                WriteIniValue(smDEV_MINER_DATETIME, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
                WriteIniValue(smManufactureDate, sgManufactureDate);
                WriteIniValue(smUniqueId, sgUniqueId);

                Result = true;
            }
            catch (Exception e)
            {
                Helper.EagleLog.Write(string.Format("{0}, Task: {1}, Action : {2}, Exception : {3}", sTaskName, sTaskID, sAction, e.ToString()), Helper.EagleLog.LogEntryType.Exception);
            }

            return (Result);
        }

        /// <summary>
        /// Each call builds its own configuration object to find the INI path. An empty value
        /// deletes the key, a current value that compares equal (case-sensitive) skips the write,
        /// and anything else overwrites it. Example: stored "1.2" with new "1.2" writes nothing,
        /// new "1.3" replaces it, and new "" removes the key.
        /// </summary>
        private void WriteIniValue(string sVariable, string sValue)
        {
            try
            {
                string sCurrentValue = "";
                DalteVik.Helper.EagleConfiguration oConfig = new Helper.EagleConfiguration();

                if (sVariable.Length < 1) return;

                if (sValue.Length < 1)
                {
                    DalteVik.Helper.IniHelper.DeleteIniFileString(oConfig.Get3appsPath(), sgSYSINI_DEVICES, sVariable);
                    return;
                }

                sCurrentValue = DalteVik.Helper.IniHelper.GetIniFileString(oConfig.Get3appsPath(), sgSYSINI_DEVICES, sVariable, "");
                if (string.Compare(sCurrentValue, sValue) == 0) return;
                DalteVik.Helper.IniHelper.WriteIniFileString(oConfig.Get3appsPath(), sgSYSINI_DEVICES, sVariable, sValue);
            }
            catch (Exception e)
            {
                Helper.EagleLog.Write(string.Format("{0}, Task: {1}, Action : {2}, Exception : {3}", sTaskName, sTaskID, sAction, e.ToString()), Helper.EagleLog.LogEntryType.Exception);
            }
        }




        private bool ParseFirstResponse(string sBuffer)
        {
            bool bResult = false;
            try
            {
                // Now parse it
                char[] chars = new char[1];
                chars[0] = '\u0003';
                string[] splitit;
                splitit = sBuffer.Split(chars);
                string sbuffer = splitit[3];
                string strTemp = sbuffer.Substring(sbuffer.IndexOf("07.") + 3);

                char[] separator = new char[1];
                separator[0] = '\u001C';
                string[] subitems = strTemp.Split(separator);

                if (subitems.Count() > 10)
                {
                    sgDEVMINERManufactureId = subitems[0];
                    sgDEVMINERDeviceId = subitems[1];
                    sgDEVMINERSerialNumber = subitems[2];
                    sgdevMINERRamSize = subitems[3];
                    smIbmEftFlashSize = subitems[4];
                    sgDEVMINERDigitizerVersion = subitems[5];
                    sgDEVMINERSecurityModuleVersion = subitems[6];
                    sgDEVMINEROsVersion = subitems[7];
                    sgDEVMINERApplicationVersion = subitems[8];
                    sgDEVMINEREftlVersion = subitems[9];
                    // TrimEnd removes any trailing ETX from the last field.
                    sgDEVMINEREftpVersion = subitems[10].TrimEnd(chars);
                    bResult = true;
                }
            }
            catch (Exception e)
            {
                Helper.EagleLog.Write(string.Format("{0}, Task: {1}, Action : {2}, Exception : {3}", sTaskName, sTaskID, sAction, e.ToString()), Helper.EagleLog.LogEntryType.Exception);
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Characters 1 to 11 of the reply must equal the marker, and the text after the marker up
        /// to the first newline becomes the Smid. Example: "x29.20000810ABC\nyy" gives "ABC". A
        /// reply shorter than twelve characters throws on Substring, is logged and gives false.
        /// </summary>
        private bool ParseSecondResponse(string buffer)
        {
            bool bResult = false;
            try
            {
                if (buffer.Substring(1, 11) == "29.20000810")
                {
                    char[] chars = new char[1];
                    chars[0] = '\n';

                    string[] comma = buffer.Split(chars);
                    sgDEVMINERSmid = comma[0].Substring(comma[0].IndexOf("29.20000810") + 11);

                    bResult = true;
                }
            }
            catch (Exception e)
            {
                Helper.EagleLog.Write(string.Format("{0}, Task: {1}, Action : {2}, Exception : {3}", sTaskName, sTaskID, sAction, e.ToString()), Helper.EagleLog.LogEntryType.Exception);
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Takes the text before the first ETX, splits what follows "08." on FS, and reads field 16
        /// as the manufacture date and field 22 as the unique id, each only when present. Example:
        /// with 20 fields the date is set and the unique id stays empty. The offset of "08." is
        /// found in the whole reply and applied to that first piece, which is the same offset when
        /// the marker comes before the first ETX. The method returns true even when neither field
        /// exists.
        /// </summary>
        private bool ParseThirdResponse(string sBuffer)
        {
            bool bResult = false;
            try
            {
                // Now parse it
                char[] chars = new char[1];
                chars[0] = '\u0003';
                string[] splitit;
                splitit = sBuffer.Split(chars);
                string sbuffer = splitit[0];
                string strTemp = sbuffer.Substring(sBuffer.IndexOf("08.") + 3);

                char[] separator = new char[1];
                separator[0] = '\u001C';
                string[] subitems = strTemp.Split(separator);

                if (subitems.Count() > 16)
                {
                    sgManufactureDate = subitems[16];
                }
                if (subitems.Count() > 22)
                {
                    sgUniqueId = subitems[22];
                }
                bResult = true;
            }
            catch (Exception e)
            {
                Helper.EagleLog.Write(string.Format("{0}, Task: {1}, Action : {2}, Exception : {3}", sTaskName, sTaskID, sAction, e.ToString()), Helper.EagleLog.LogEntryType.Exception);
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Reads one byte at a time until ReadByte times out; with the 6000 ms ReadTimeout that
        /// means six seconds of silence, so the timeout is the normal way out. The byte read before
        /// the loop is not appended, so the returned text starts with the second byte received, and
        /// each later byte becomes one char. Other exceptions are logged and whatever text has been
        /// gathered is returned.
        /// </summary>
        private string readSerial(SerialPort port, string sBuffer)
        {
            string strBuffer = sBuffer;

            try
            {
                int r = port.ReadByte();
                while (r != -1)
                {
                    r = port.ReadByte();
                    strBuffer += (char)(r);
                }
            }
            catch (TimeoutException)
            {
                // this is expected
            }
            catch (Exception e)
            {
                Helper.EagleLog.Write(string.Format("{0}, Task: {1}, Action : {2}, Exception : {3}", sTaskName, sTaskID, sAction, e.ToString()), Helper.EagleLog.LogEntryType.Exception);
            }

            return strBuffer;
        }
    }
}
