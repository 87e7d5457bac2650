/*
 * Keeps client status values as strings in the inherited Parameters store, each under the integer
 * code of a member of the nested Parameter enum. Every property casts its enum member to int and
 * passes that key to Parameters.Get or Parameters.Set, so the enum numbering is the only link
 * between a property and its stored value. LogicalProcessorCount alone converts between text and a
 * number. Load fetches a string through the base class and hands it to FromString. FromString
 * parses it, refuses a null result or a Type other than this object's, and otherwise passes it to
 * LoadInternal.
 */
using System;
using System.Collections.Generic;

namespace DalteVik.BusinessObject
{
    /// <summary>
    /// Declares no fields of its own. All state that the properties read or write lives in the
    /// Parameters store inherited from BaseBusinessObject, which is given this class as its type
    /// argument.
    /// </summary>
    public class boClientStatus : BaseBusinessObject<boClientStatus>
    {
        /// <summary>
        /// Keys for the Parameters store, cast to int at every use. Renumbering a member changes
        /// which stored value its property reads, and giving two members one number would make
        /// their properties share a value, so a number should stay fixed once used. GetParameters
        /// sorts by these numbers, not by the order the members are declared in.
        /// </summary>
        public enum Parameter
        {
            /// <summary>
            /// No property uses zero. Each key from 1 to 151 is read and written by one property in
            /// this class.
            /// </summary>
            Invalid = 0,
            /// <summary>
            /// The properties below are not declared in enum order, so find a key's property by
            /// searching for its member name. The exception is key 5, IpAddress, which is reached
            /// through the property IPAddresses.
            /// </summary>
            ClientId = 1,
            ClientDescription = 2,
            ClientMachineName = 3,
            ClientUpdateTimestamp = 4,
            IpAddress = 5,
            OperatingSystem = 6,
            OperatingSystemRevision = 7,
            EagleClientType = 8,
            EagleInstallPath = 9,
            EagleClientOfflineTerminal = 10,
            EagleClientPco = 11,
            EagleClientInstallDateTime = 12,
            EagleClientOfflineDateTime = 13,
            BeakVersion = 14,
            EagleClientDhcpTerminal = 15,
            EagleClientTerminal = 16,
            ZetupPco = 17,
            ZetupDateTime = 18,
            SystemDriveFreeSpace = 19,
            TimeSinceLastReboot = 20,
            /// <summary>
            /// The only key whose property is an int. The text in the store is parsed on read and
            /// written with ToString.
            /// </summary>
            DotNetFrameworkVersion = 21,
            OperatingSystemArchitecture = 22,
            SecureAccessVersion = 23,
            SecureAccessDateTime = 24,
            NtaType = 25,
            NtaComment = 26,
            NtaE4wTerminal = 27,
            NtaNaTerminals = 28,
            /// <summary>
            /// Keys 40 to 113 are in alphabetical order of member name, from Barcode1_Port to
            /// Sound_ShortName. A new device entry therefore cannot be slotted in among them
            /// without renumbering, so it has to take a new number after the highest one. Numbered
            /// devices such as Barcode1 and Barcode2 own separate keys, so moving code from one
            /// slot to the other means changing both the enum member and the property it reads.
            /// </summary>
            EagleStore = 29,
            EagleStoreNameLong = 30,
            TotalPhysicalMemory = 31,
            LogicalProcessorCount = 32,
            EagleOfflineMasterPath = 33,
            LaserCatOcxVersion = 34,
            LaserCatOcxDateTime = 35,
            CompassVersion = 36,
            CompassInstallDateTime = 37,
            WebCatVersion = 38,
            WebCatInstallDateTime = 39,
            Barcode1_Port = 40,
            Barcode1_ShortName = 41,
            Barcode2_Port = 42,
            Barcode2_ShortName = 43,
            CashDrawer1_HidDeviceName = 44,
            CashDrawer1_IpAddress = 45,
            CashDrawer1_IpPort = 46,
            /// <summary>
            /// DebitPad keys run from 58 to 82 here and resume at 114 to 116, so the DebitPad_
            /// members are not one contiguous block.
            /// </summary>
            CashDrawer1_Port = 47,
            CashDrawer1_ShortName = 48,
            CashDrawer2_HidDeviceName = 49,
            CashDrawer2_IpAddress = 50,
            CashDrawer2_IpPort = 51,
            CashDrawer2_Port = 52,
            CashDrawer2_ShortName = 53,
            Configuration_Level = 54,
            Configuration_PacLogging = 55,
            CustomerDisplay_Port = 56,
            CustomerDisplay_ShortName = 57,
            DebitPad_ApplicationVersion = 58,
            DebitPad_ConsumerDisplay = 59,
            DebitPad_DeviceId = 60,
            DebitPad_DigitizerVersion = 61,
            DebitPad_EftlVersion = 62,
            DebitPad_EftpVersion = 63,
            DebitPad_EmvEnabled = 64,
            DebitPad_FlashSize = 65,
            DebitPad_IdleScreenFileName = 66,
            DebitPad_LogoFileName = 67,
            DebitPad_Logos = 68,
            DebitPad_ManufactureId = 69,
            DebitPad_OsVersion = 70,
            DebitPad_P2peEnabled = 71,
            DebitPad_ParameterLevel = 72,
            DebitPad_PinPadOriginalProtocol = 73,
            DebitPad_Port = 74,
            DebitPad_RamSize = 75,
            DebitPad_SecurityModuleVersion = 76,
            DebitPad_SerialNumber = 77,
            DebitPad_ShortName = 78,
            DebitPad_SkipDeviceIdCheck = 79,
            DebitPad_SkipVersionCheck = 80,
            DebitPad_Smid = 81,
            DebitPad_TossDuplicateBalanceMsgs = 82,
            Handheld_Port = 83,
            Handheld_ShortName = 84,
            Interface_CmdPort = 85,
            Interface_DataPort = 86,
            Interface_PacMultipleSelects = 87,
            Interface_PacYCableOption = 88,
            Interface_ShortName = 89,
            Magstripe_Port = 90,
            Magstripe_ShortName = 91,
            ReceiptPrinter_LptPort = 92,
            ReceiptPrinter_MscoomFlowSim = 93,
            ReceiptPrinter_Port = 94,
            ReceiptPrinter_ReceiptTrace = 95,
            ReceiptPrinter_ShortName = 96,
            ReceiptPrinter_SigSuppress = 97,
            ReceiptPrinter_TcpRecMon = 98,
            ReceiptPrinter_TcpRecMonHost = 99,
            ReceiptPrinter_TcpRecMonPort = 100,
            Scale_Port = 101,
            Scale_ShortName = 102,
            /// <summary>
            /// Only the number decides where these entries appear in GetParameters output, and 114
            /// sorts straight after Sound_ShortName at 113.
            /// </summary>
            Signature1_IfTermsAndCondHipaaName = 103,
            Signature1_IfTermsAndCondLongHipaa = 104,
            Signature1_IfTermsAndCondLongPickup = 105,
            Signature1_Port = 106,
            /// <summary>
            /// Keys 118 to 124 hold the Compass settings. The IP and port entries are text, so a
            /// port such as "8080" is never checked as a number here.
            /// </summary>
            Signature1_ShortName = 107,
            Signature2_IfTermsAndCondHipaaName = 108,
            Signature2_IfTermsAndCondLongHipaa = 109,
            Signature2_IfTermsAndCondLongPickup = 110,
            Signature2_Port = 111,
            Signature2_ShortName = 112,
            Sound_ShortName = 113,
            DebitPad_ISC250UpdateStatus = 114,
            /// <summary>
            /// Keys 126 to 133 hold counts and dates as plain strings, so a caller comparing
            /// WindowsUpdatesImportant numerically must parse it first.
            /// </summary>
            DebitPad_ManufactureDate = 115,
            DebitPad_UniqueId = 116,
            PEDSVersion = 117,
            CompassSchedulerConfigured = 118,
            CompassProfileIP = 119,
            CompassProfilePort = 120,
            CompassProfileDatabase = 121,
            CompassDataIP = 122,
            /// <summary>
            /// Keys 134 to 136 use the spelling Dowload and 137 uses Download, so a search for
            /// Download alone finds only DownloadTime.
            /// </summary>
            CompassDataPort = 123,
            CompassDataDatabase = 124,
            CatVersion = 125,
            WindowsUpdateState = 126,
            /// <summary>
            /// Keys 138 to 142 hold the thin-client and override entries, each read and written as
            /// raw text.
            /// </summary>
            WindowsUpdateDescription = 127,
            WindowsUpdateCheckDate = 128,
            WindowsUpdatesImportant = 129,
            WindowsUpdatesRecommended = 130,
            WindowsUpdatesOptional = 131,
            /// <summary>
            /// Keys 143 to 146 are strings, and this class does no date or time parsing on the
            /// pretend date or on the schedule entries.
            /// </summary>
            WindowsUpdatesHidden = 132,
            WindowsUpdatesDownloaded = 133,
            DowloadedFileName = 134,
            DowloadCompleteTime = 135,
            /// <summary>
            /// Keys 147 to 150 hold the Eagle server TCP/IP address, port, compression and
            /// encryption as strings. EagleServerTCPIPPort is not converted to a number.
            /// </summary>
            DowloadedFileSize = 136,
            DownloadTime = 137,
            ThinClientTerminalServer = 138,
            DirectoryFor3ThinIni = 139,
            /// <summary>
            /// This is the highest key in use, so the next new member would take 152.
            /// </summary>
            OverrideRemoteSession = 140,
            OverrideUser = 141,
            HelpFileInCloud = 142,
            WindowsUpdatePretendDateTime = 143,
            ScheduleReboot = 144,
            ScheduleOfflineIncremental = 145,
            ScheduleOfflineFullRefresh = 146,
            EagleServerTCPIPAddress = 147,
            EagleServerTCPIPPort = 148,
            EagleServerTCPIPCompression = 149,
            EagleServerTCPIPEncryption = 150,
            TakeoverSchedulerTasks = 151,
        };

        /// <summary>
        /// Passes BusinessObjectType.ClientStatus, the number 1 and a display name to the base
        /// class. FromString compares a parsed document's Type with this object's Type, so a
        /// document whose Type value differs is refused even if its text parses.
        /// </summary>
        public boClientStatus() : base(BusinessObjectType.ClientStatus, 1, "Client Status")
        {
        }

        /// <summary>
        /// Returns the SortedDictionary produced by Parameters.GetCopyOfDictionary, keyed by the
        /// Parameter numbers. A SortedDictionary enumerates in ascending key order, so ClientId (1)
        /// comes before ClientDescription (2), and DebitPad_UniqueId (116) comes after
        /// Sound_ShortName (113), whatever order the values were set in.
        /// </summary>
        public System.Collections.Generic.SortedDictionary<int, string> GetParameters()
        {
            System.Collections.Generic.SortedDictionary<int, string> _dictionary = Parameters.GetCopyOfDictionary();
            return _dictionary;
        }

        /// <summary>
        /// Returns the store's GetLastIdRetrieved result unchanged. Nothing else in this class
        /// reads it.
        /// </summary>
        public int GetLastIdRetrieved()
        {
            return Parameters.GetLastIdRetrieved();
        }

        /// <summary>
        /// The getter returns whatever the store gives for the key, and the setter passes the value
        /// on untouched, as do the other string properties. Nothing here trims, validates or
        /// converts the text, so the caller's exact string is what the store receives.
        /// </summary>
        public string ClientId
        {
            get {
                return Parameters.Get((int)Parameter.ClientId);
            }
            set {
                Parameters.Set((int)Parameter.ClientId,value);
              }
        }

        public string ClientDescription
        {
            get {
                return Parameters.Get((int)Parameter.ClientDescription);
            }
            set {
                Parameters.Set((int)Parameter.ClientDescription,value);
              }
        }

        public string ClientMachineName
        {
            get {
                return Parameters.Get((int)Parameter.ClientMachineName);
            }
            set {
                Parameters.Set((int)Parameter.ClientMachineName,value);
              }
        }

        /// <summary>
        /// Key 14. BeakVersion, PEDSVersion (117) and CatVersion (125) hold version text as given,
        /// and this class compares no versions.
        /// </summary>
        public string BeakVersion
        {
            get {
                return Parameters.Get((int)Parameter.BeakVersion);
            }
            set {
                Parameters.Set((int)Parameter.BeakVersion,value);
              }
        }

        /// <summary>
        /// Key 117. It is declared beside BeakVersion, but its number follows the DebitPad block at
        /// 114 to 116.
        /// </summary>
        public string PEDSVersion
        {
            get {
                return Parameters.Get((int)Parameter.PEDSVersion);
            }
            set {
                Parameters.Set((int)Parameter.PEDSVersion,value);
              }
        }

        /// <summary>
        /// Key 17. It pairs by name with ZetupDateTime at key 18, whose property is declared much
        /// further down.
        /// </summary>
        public string ZetupPco
        {
            get {
                return Parameters.Get((int)Parameter.ZetupPco);
            }
            set {
                Parameters.Set((int)Parameter.ZetupPco,value);
              }
        }

        /// <summary>
        /// Key 4, kept as a string rather than a DateTime. No parsing or formatting happens here,
        /// so the text format is whatever the writer supplied, and readers must parse it
        /// themselves.
        /// </summary>
        public string ClientUpdateTimestamp
        {
            get {
                return Parameters.Get((int)Parameter.ClientUpdateTimestamp);
            }
            set {
                Parameters.Set((int)Parameter.ClientUpdateTimestamp,value);
              }
        }

        /// <summary>
        /// Reads and writes key 5, Parameter.IpAddress. The property name differs from the member
        /// in spelling and plurality, and this class does not split or join the text.
        /// </summary>
        public string IPAddresses
        {
            get {
                return Parameters.Get((int)Parameter.IpAddress);
            }
            set {
                Parameters.Set((int)Parameter.IpAddress,value);
              }
        }

        public string OperatingSystem
        {
            get {
                return Parameters.Get((int)Parameter.OperatingSystem);
            }
            set {
                Parameters.Set((int)Parameter.OperatingSystem,value);
              }
        }

        public string OperatingSystemRevision
        {
            get {
                return Parameters.Get((int)Parameter.OperatingSystemRevision);
            }
            set {
                Parameters.Set((int)Parameter.OperatingSystemRevision,value);
              }
        }

        /// <summary>
        /// Key 22 sits well apart from OperatingSystem (6) and OperatingSystemRevision (7), so the
        /// three do not sort together in GetParameters output.
        /// </summary>
        public string OperatingSystemArchitecture
        {
            get {
                return Parameters.Get((int)Parameter.OperatingSystemArchitecture);
            }
            set {
                Parameters.Set((int)Parameter.OperatingSystemArchitecture,value);
              }
        }

        /// <summary>
        /// Keys 8 to 16, apart from 14 (BeakVersion), hold the Eagle client and install entries, so
        /// key 14 interrupts them in GetParameters output.
        /// </summary>
        public string EagleClientType
        {
            get {
                return Parameters.Get((int)Parameter.EagleClientType);
            }
            set {
                Parameters.Set((int)Parameter.EagleClientType,value);
              }
        }

        public string EagleInstallPath
        {
            get {
                return Parameters.Get((int)Parameter.EagleInstallPath);
            }
            set {
                Parameters.Set((int)Parameter.EagleInstallPath,value);
              }
        }

        public string EagleClientOfflineTerminal
        {
            get {
                return Parameters.Get((int)Parameter.EagleClientOfflineTerminal);
            }
            set {
                Parameters.Set((int)Parameter.EagleClientOfflineTerminal,value);
              }
        }

        public string EagleClientPco
        {
            get {
                return Parameters.Get((int)Parameter.EagleClientPco);
            }
            set {
                Parameters.Set((int)Parameter.EagleClientPco,value);
              }
        }

        /// <summary>
        /// Key 12. Like the other date-time entries at 13, 18, 24, 35, 37 and 39, it is text, so
        /// sorting or comparing dates means parsing first.
        /// </summary>
        public string EagleClientInstallDateTime
        {
            get {
                return Parameters.Get((int)Parameter.EagleClientInstallDateTime);
            }
            set {
                Parameters.Set((int)Parameter.EagleClientInstallDateTime,value);
              }
        }

        public string EagleClientOfflineDateTime
        {
            get {
                return Parameters.Get((int)Parameter.EagleClientOfflineDateTime);
            }
            set {
                Parameters.Set((int)Parameter.EagleClientOfflineDateTime,value);
              }
        }

        /// <summary>
        /// Key 15. Together with EagleClientTerminal (16) and EagleClientOfflineTerminal (10) this
        /// makes three separate terminal entries, each set on its own.
        /// </summary>
        public string EagleClientDhcpTerminal
        {
            get {
                return Parameters.Get((int)Parameter.EagleClientDhcpTerminal);
            }
            set {
                Parameters.Set((int)Parameter.EagleClientDhcpTerminal,value);
              }
        }

        public string EagleClientTerminal
        {
            get {
                return Parameters.Get((int)Parameter.EagleClientTerminal);
            }
            set {
                Parameters.Set((int)Parameter.EagleClientTerminal,value);
              }
        }

        /// <summary>
        /// Key 36. Its install date is key 37, but the CompassInstallDateTime property is declared
        /// after the WebCat pair, and the Compass connection settings are keys 118 to 124.
        /// </summary>
        public string CompassVersion
        {
            get {
                return Parameters.Get((int)Parameter.CompassVersion);
            }
            set {
                Parameters.Set((int)Parameter.CompassVersion,value);
              }
        }

        public string CompassSchedulerConfigured
        {
            get {
                return Parameters.Get((int)Parameter.CompassSchedulerConfigured);
            }
            set {
                Parameters.Set((int)Parameter.CompassSchedulerConfigured,value);
              }
        }

        public string CompassProfileIP
        {
            get {
                return Parameters.Get((int)Parameter.CompassProfileIP);
            }
            set {
                Parameters.Set((int)Parameter.CompassProfileIP,value);
              }
        }

        public string CompassProfilePort
        {
            get {
                return Parameters.Get((int)Parameter.CompassProfilePort);
            }
            set {
                Parameters.Set((int)Parameter.CompassProfilePort,value);
              }
        }

        public string CompassProfileDatabase
        {
            get {
                return Parameters.Get((int)Parameter.CompassProfileDatabase);
            }
            set {
                Parameters.Set((int)Parameter.CompassProfileDatabase,value);
              }
        }

        public string CompassDataIP
        {
            get {
                return Parameters.Get((int)Parameter.CompassDataIP);
            }
            set {
                Parameters.Set((int)Parameter.CompassDataIP,value);
              }
        }

        public string CompassDataPort
        {
            get {
                return Parameters.Get((int)Parameter.CompassDataPort);
            }
            set {
                Parameters.Set((int)Parameter.CompassDataPort,value);
              }
        }

        public string CompassDataDatabase
        {
            get {
                return Parameters.Get((int)Parameter.CompassDataDatabase);
            }
            set {
                Parameters.Set((int)Parameter.CompassDataDatabase,value);
              }
        }

        public string WebCatVersion
        {
            get {
                return Parameters.Get((int)Parameter.WebCatVersion);
            }
            set {
                Parameters.Set((int)Parameter.WebCatVersion,value);
              }
        }

        public string WebCatInstallDateTime
        {
            get {
                return Parameters.Get((int)Parameter.WebCatInstallDateTime);
            }
            set {
                Parameters.Set((int)Parameter.WebCatInstallDateTime,value);
              }
        }

        public string CompassInstallDateTime
        {
            get {
                return Parameters.Get((int)Parameter.CompassInstallDateTime);
            }
            set {
                Parameters.Set((int)Parameter.CompassInstallDateTime,value);
              }
        }

        public string ZetupDateTime
        {
            get {
                return Parameters.Get((int)Parameter.ZetupDateTime);
            }
            set {
                Parameters.Set((int)Parameter.ZetupDateTime,value);
              }
        }

        /// <summary>
        /// Key 19. A size is kept as text with no unit conversion here, so the unit is whatever the
        /// writer used.
        /// </summary>
        public string SystemDriveFreeSpace
        {
            get {
                return Parameters.Get((int)Parameter.SystemDriveFreeSpace);
            }
            set {
                Parameters.Set((int)Parameter.SystemDriveFreeSpace,value);
              }
        }

        /// <summary>
        /// Key 20. The duration is stored as text, not as a TimeSpan, so any arithmetic on it needs
        /// parsing by the caller.
        /// </summary>
        public string TimeSinceLastReboot
        {
            get {
                return Parameters.Get((int)Parameter.TimeSinceLastReboot);
            }
            set {
                Parameters.Set((int)Parameter.TimeSinceLastReboot,value);
              }
        }

        public string DotNetFrameworkVersion
        {
            get {
                return Parameters.Get((int)Parameter.DotNetFrameworkVersion);
            }
            set {
                Parameters.Set((int)Parameter.DotNetFrameworkVersion,value);
              }
        }

        public string SecureAccessVersion
        {
            get {
                return Parameters.Get((int)Parameter.SecureAccessVersion);
            }
            set {
                Parameters.Set((int)Parameter.SecureAccessVersion,value);
              }
        }

        public string SecureAccessDateTime
        {
            get {
                return Parameters.Get((int)Parameter.SecureAccessDateTime);
            }
            set {
                Parameters.Set((int)Parameter.SecureAccessDateTime,value);
              }
        }

        /// <summary>
        /// Keys 25 to 28 cover the Nta entries. NtaNaTerminals is a single string despite its
        /// plural name, and this class does not split it.
        /// </summary>
        public string NtaType
        {
            get {
                return Parameters.Get((int)Parameter.NtaType);
            }
            set {
                Parameters.Set((int)Parameter.NtaType,value);
              }
        }

        public string NtaComment
        {
            get {
                return Parameters.Get((int)Parameter.NtaComment);
            }
            set {
                Parameters.Set((int)Parameter.NtaComment,value);
              }
        }

        public string NtaE4wTerminal
        {
            get {
                return Parameters.Get((int)Parameter.NtaE4wTerminal);
            }
            set {
                Parameters.Set((int)Parameter.NtaE4wTerminal,value);
              }
        }

        public string NtaNaTerminals
        {
            get {
                return Parameters.Get((int)Parameter.NtaNaTerminals);
            }
            set {
                Parameters.Set((int)Parameter.NtaNaTerminals,value);
              }
        }

        public string EagleStore
        {
            get {
                return Parameters.Get((int)Parameter.EagleStore);
            }
            set {
                Parameters.Set((int)Parameter.EagleStore,value);
              }
        }

        public string EagleStoreNameLong
        {
            get {
                return Parameters.Get((int)Parameter.EagleStoreNameLong);
            }
            set {
                Parameters.Set((int)Parameter.EagleStoreNameLong,value);
              }
        }

        /// <summary>
        /// Key 31 stays a string while its neighbour LogicalProcessorCount (32) is an int. Changing
        /// this one to a number would change the type callers see and how empty values read.
        /// </summary>
        public string TotalPhysicalMemory
        {
            get {
                return Parameters.Get((int)Parameter.TotalPhysicalMemory);
            }
            set {
                Parameters.Set((int)Parameter.TotalPhysicalMemory,value);
              }
        }

        /// <summary>
        /// Key 32, converted at this boundary: the store keeps text and the property exposes an
        /// int.
        /// </summary>
        public int LogicalProcessorCount
        {
            get {
                // int.TryParse writes 0 to value when parsing fails, so a missing, empty or
                // non-numeric entry reads as 0. For example, "8" gives 8 and "eight" gives 0. " 4
                // " gives 4 because default integer parsing allows surrounding whitespace, and
                // "99999999999" gives 0 because it overflows an int.
                int value=0;
                int.TryParse(Parameters.Get((int)Parameter.LogicalProcessorCount), out value);
                return value;
            }
            set {
                // Writes the number's ToString text, so 4 is stored as "4". A negative value is
                // stored as well, because nothing here rejects it.
                Parameters.Set((int)Parameter.LogicalProcessorCount, value.ToString());
              }
        }

        /// <summary>
        /// Key 33. The path is stored as given, with no check that it exists or is well formed.
        /// </summary>
        public string EagleOfflineMasterPath
        {
            get {
                return Parameters.Get((int)Parameter.EagleOfflineMasterPath);
            }
            set {
                Parameters.Set((int)Parameter.EagleOfflineMasterPath,value);
              }
        }

        /// <summary>
        /// Key 125, declared here among the properties for keys 33 to 35 rather than near its own
        /// number.
        /// </summary>
        public string CatVersion
        {
            get {
                return Parameters.Get((int)Parameter.CatVersion);
            }
            set {
                Parameters.Set((int)Parameter.CatVersion,value);
              }
        }
        
        public string LaserCatOcxVersion
        {
            get {
                return Parameters.Get((int)Parameter.LaserCatOcxVersion);
            }
            set {
                Parameters.Set((int)Parameter.LaserCatOcxVersion,value);
              }
        }

        public string LaserCatOcxDateTime
        {
            get {
                return Parameters.Get((int)Parameter.LaserCatOcxDateTime);
            }
            set {
                Parameters.Set((int)Parameter.LaserCatOcxDateTime,value);
              }
        }

        /// <summary>
        /// Keys 40 and 41. Port and ShortName are separate entries, so a device slot can hold a
        /// port without a name or the reverse; this class does not require both.
        /// </summary>
        public string Barcode1_Port
        {
            get {
                return Parameters.Get((int)Parameter.Barcode1_Port);
            }
            set {
                Parameters.Set((int)Parameter.Barcode1_Port,value);
              }
        }

        public string Barcode1_ShortName
        {
            get {
                return Parameters.Get((int)Parameter.Barcode1_ShortName);
            }
            set {
                Parameters.Set((int)Parameter.Barcode1_ShortName,value);
              }
        }

        /// <summary>
        /// Keys 42 and 43 form the second barcode slot, independent of slot 1.
        /// </summary>
        public string Barcode2_Port
        {
            get {
                return Parameters.Get((int)Parameter.Barcode2_Port);
            }
            set {
                Parameters.Set((int)Parameter.Barcode2_Port,value);
              }
        }

        public string Barcode2_ShortName
        {
            get {
                return Parameters.Get((int)Parameter.Barcode2_ShortName);
            }
            set {
                Parameters.Set((int)Parameter.Barcode2_ShortName,value);
              }
        }

        /// <summary>
        /// Keys 44 to 48 hold five entries for the first cash drawer: HID device name, IP address,
        /// IP port, port and short name. Both IpPort and Port exist, and this class does not decide
        /// which one applies.
        /// </summary>
        public string CashDrawer1_HidDeviceName
        {
            get {
                return Parameters.Get((int)Parameter.CashDrawer1_HidDeviceName);
            }
            set {
                Parameters.Set((int)Parameter.CashDrawer1_HidDeviceName,value);
              }
        }

        public string CashDrawer1_IpAddress
        {
            get {
                return Parameters.Get((int)Parameter.CashDrawer1_IpAddress);
            }
            set {
                Parameters.Set((int)Parameter.CashDrawer1_IpAddress,value);
              }
        }

        public string CashDrawer1_IpPort
        {
            get {
                return Parameters.Get((int)Parameter.CashDrawer1_IpPort);
            }
            set {
                Parameters.Set((int)Parameter.CashDrawer1_IpPort,value);
              }
        }

        public string CashDrawer1_Port
        {
            get {
                return Parameters.Get((int)Parameter.CashDrawer1_Port);
            }
            set {
                Parameters.Set((int)Parameter.CashDrawer1_Port,value);
              }
        }

        public string CashDrawer1_ShortName
        {
            get {
                return Parameters.Get((int)Parameter.CashDrawer1_ShortName);
            }
            set {
                Parameters.Set((int)Parameter.CashDrawer1_ShortName,value);
              }
        }

        /// <summary>
        /// Keys 49 to 53 repeat the cash drawer 1 layout in the same order, offset by 5. For
        /// example, CashDrawer1_IpPort is 46 and CashDrawer2_IpPort is 51.
        /// </summary>
        public string CashDrawer2_HidDeviceName
        {
            get {
                return Parameters.Get((int)Parameter.CashDrawer2_HidDeviceName);
            }
            set {
                Parameters.Set((int)Parameter.CashDrawer2_HidDeviceName,value);
              }
        }

        public string CashDrawer2_IpAddress
        {
            get {
                return Parameters.Get((int)Parameter.CashDrawer2_IpAddress);
            }
            set {
                Parameters.Set((int)Parameter.CashDrawer2_IpAddress,value);
              }
        }

        public string CashDrawer2_IpPort
        {
            get {
                return Parameters.Get((int)Parameter.CashDrawer2_IpPort);
            }
            set {
                Parameters.Set((int)Parameter.CashDrawer2_IpPort,value);
              }
        }

        public string CashDrawer2_Port
        {
            get {
                return Parameters.Get((int)Parameter.CashDrawer2_Port);
            }
            set {
                Parameters.Set((int)Parameter.CashDrawer2_Port,value);
              }
        }

        public string CashDrawer2_ShortName
        {
            get {
                return Parameters.Get((int)Parameter.CashDrawer2_ShortName);
            }
            set {
                Parameters.Set((int)Parameter.CashDrawer2_ShortName,value);
              }
        }

        /// <summary>
        /// Keys 54 and 55 are both plain text, and no level or logging flag is interpreted here.
        /// </summary>
        public string Configuration_Level
        {
            get {
                return Parameters.Get((int)Parameter.Configuration_Level);
            }
            set {
                Parameters.Set((int)Parameter.Configuration_Level,value);
              }
        }

        public string Configuration_PacLogging
        {
            get {
                return Parameters.Get((int)Parameter.Configuration_PacLogging);
            }
            set {
                Parameters.Set((int)Parameter.Configuration_PacLogging,value);
              }
        }

        public string CustomerDisplay_Port
        {
            get {
                return Parameters.Get((int)Parameter.CustomerDisplay_Port);
            }
            set {
                Parameters.Set((int)Parameter.CustomerDisplay_Port,value);
              }
        }

        public string CustomerDisplay_ShortName
        {
            get {
                return Parameters.Get((int)Parameter.CustomerDisplay_ShortName);
            }
            set {
                Parameters.Set((int)Parameter.CustomerDisplay_ShortName,value);
              }
        }

        /// <summary>
        /// This is the first of the DebitPad keys 58 to 82. They are alphabetical by suffix, and
        /// the properties follow the same order.
        /// </summary>
        public string DebitPad_ApplicationVersion
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_ApplicationVersion);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_ApplicationVersion,value);
              }
        }

        public string DebitPad_ConsumerDisplay
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_ConsumerDisplay);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_ConsumerDisplay,value);
              }
        }

        public string DebitPad_DeviceId
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_DeviceId);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_DeviceId,value);
              }
        }
        public string DebitPad_DigitizerVersion
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_DigitizerVersion);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_DigitizerVersion,value);
              }
        }

        public string DebitPad_EftlVersion
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_EftlVersion);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_EftlVersion,value);
              }
        }

        public string DebitPad_EftpVersion
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_EftpVersion);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_EftpVersion,value);
              }
        }

        /// <summary>
        /// Key 64. Flag-like entries such as this one, DebitPad_P2peEnabled (71) and the two
        /// Skip...Check entries (79, 80) are strings, not bools, so a caller must decide which text
        /// counts as true.
        /// </summary>
        public string DebitPad_EmvEnabled
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_EmvEnabled);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_EmvEnabled,value);
              }
        }

        /// <summary>
        /// Key 65. This and DebitPad_RamSize (75) hold sizes as text, with no unit handling here.
        /// </summary>
        public string DebitPad_FlashSize
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_FlashSize);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_FlashSize,value);
              }
        }

        public string DebitPad_IdleScreenFileName
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_IdleScreenFileName);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_IdleScreenFileName,value);
              }
        }

        public string DebitPad_LogoFileName
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_LogoFileName);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_LogoFileName,value);
              }
        }

        /// <summary>
        /// Key 68 is one string, separate from DebitPad_LogoFileName (67), and this class does not
        /// split it into a list.
        /// </summary>
        public string DebitPad_Logos
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_Logos);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_Logos,value);
              }
        }

        public string DebitPad_ManufactureId
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_ManufactureId);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_ManufactureId,value);
              }
        }

        public string DebitPad_OsVersion
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_OsVersion);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_OsVersion,value);
              }
        }

        public string DebitPad_P2peEnabled
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_P2peEnabled);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_P2peEnabled,value);
              }
        }

        public string DebitPad_ParameterLevel
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_ParameterLevel);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_ParameterLevel,value);
              }
        }

        public string DebitPad_PinPadOriginalProtocol
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_PinPadOriginalProtocol);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_PinPadOriginalProtocol,value);
              }
        }

        public string DebitPad_Port
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_Port);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_Port,value);
              }
        }

        public string DebitPad_RamSize
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_RamSize);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_RamSize,value);
              }
        }

        public string DebitPad_SecurityModuleVersion
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_SecurityModuleVersion);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_SecurityModuleVersion,value);
              }
        }

        /// <summary>
        /// Key 77. DebitPad_DeviceId (60), DebitPad_ManufactureId (69), DebitPad_Smid (81) and
        /// DebitPad_UniqueId (116) are separate identifier entries. This class does not compare
        /// them or derive one from another.
        /// </summary>
        public string DebitPad_SerialNumber
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_SerialNumber);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_SerialNumber,value);
              }
        }

        public string DebitPad_ShortName
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_ShortName);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_ShortName,value);
              }
        }

        public string DebitPad_SkipDeviceIdCheck
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_SkipDeviceIdCheck);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_SkipDeviceIdCheck,value);
              }
        }

        public string DebitPad_SkipVersionCheck
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_SkipVersionCheck);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_SkipVersionCheck,value);
              }
        }

        public string DebitPad_Smid
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_Smid);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_Smid,value);
              }
        }

        public string DebitPad_TossDuplicateBalanceMsgs
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_TossDuplicateBalanceMsgs);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_TossDuplicateBalanceMsgs,value);
              }
        }

        public string DebitPad_ISC250UpdateStatus
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_ISC250UpdateStatus);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_ISC250UpdateStatus,value);
              }
        }

        /// <summary>
        /// Key 115, a date kept as text like the other date entries.
        /// </summary>
        public string DebitPad_ManufactureDate
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_ManufactureDate);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_ManufactureDate,value);
              }
        }

        public string DebitPad_UniqueId
        {
            get {
                return Parameters.Get((int)Parameter.DebitPad_UniqueId);
            }
            set {
                Parameters.Set((int)Parameter.DebitPad_UniqueId,value);
              }
        }

        public string Handheld_Port
        {
            get {
                return Parameters.Get((int)Parameter.Handheld_Port);
            }
            set {
                Parameters.Set((int)Parameter.Handheld_Port,value);
              }
        }

        public string Handheld_ShortName
        {
            get {
                return Parameters.Get((int)Parameter.Handheld_ShortName);
            }
            set {
                Parameters.Set((int)Parameter.Handheld_ShortName,value);
              }
        }

        /// <summary>
        /// Keys 85 to 89. The command port and data port are two separate entries, and the two Pac
        /// entries (87, 88) are text options with no interpretation here.
        /// </summary>
        public string Interface_CmdPort
        {
            get {
                return Parameters.Get((int)Parameter.Interface_CmdPort);
            }
            set {
                Parameters.Set((int)Parameter.Interface_CmdPort,value);
              }
        }

        public string Interface_DataPort
        {
            get {
                return Parameters.Get((int)Parameter.Interface_DataPort);
            }
            set {
                Parameters.Set((int)Parameter.Interface_DataPort,value);
              }
        }

        public string Interface_PacMultipleSelects
        {
            get {
                return Parameters.Get((int)Parameter.Interface_PacMultipleSelects);
            }
            set {
                Parameters.Set((int)Parameter.Interface_PacMultipleSelects,value);
              }
        }

        public string Interface_PacYCableOption
        {
            get {
                return Parameters.Get((int)Parameter.Interface_PacYCableOption);
            }
            set {
                Parameters.Set((int)Parameter.Interface_PacYCableOption,value);
              }
        }

        public string Interface_ShortName
        {
            get {
                return Parameters.Get((int)Parameter.Interface_ShortName);
            }
            set {
                Parameters.Set((int)Parameter.Interface_ShortName,value);
              }
        }

        public string Magstripe_Port
        {
            get {
                return Parameters.Get((int)Parameter.Magstripe_Port);
            }
            set {
                Parameters.Set((int)Parameter.Magstripe_Port,value);
              }
        }

        public string Magstripe_ShortName
        {
            get {
                return Parameters.Get((int)Parameter.Magstripe_ShortName);
            }
            set {
                Parameters.Set((int)Parameter.Magstripe_ShortName,value);
              }
        }

        /// <summary>
        /// Keys 92 to 100. The receipt printer has both LptPort (92) and Port (94), and the
        /// TcpRecMon group adds its own host and port at 99 and 100. This class keeps all three
        /// port values apart.
        /// </summary>
        public string ReceiptPrinter_LptPort
        {
            get {
                return Parameters.Get((int)Parameter.ReceiptPrinter_LptPort);
            }
            set {
                Parameters.Set((int)Parameter.ReceiptPrinter_LptPort,value);
              }
        }

        public string ReceiptPrinter_MscoomFlowSim
        {
            get {
                return Parameters.Get((int)Parameter.ReceiptPrinter_MscoomFlowSim);
            }
            set {
                Parameters.Set((int)Parameter.ReceiptPrinter_MscoomFlowSim,value);
              }
        }

        public string ReceiptPrinter_Port
        {
            get {
                return Parameters.Get((int)Parameter.ReceiptPrinter_Port);
            }
            set {
                Parameters.Set((int)Parameter.ReceiptPrinter_Port,value);
              }
        }

        public string ReceiptPrinter_ReceiptTrace
        {
            get {
                return Parameters.Get((int)Parameter.ReceiptPrinter_ReceiptTrace);
            }
            set {
                Parameters.Set((int)Parameter.ReceiptPrinter_ReceiptTrace,value);
              }
        }

        public string ReceiptPrinter_ShortName
        {
            get {
                return Parameters.Get((int)Parameter.ReceiptPrinter_ShortName);
            }
            set {
                Parameters.Set((int)Parameter.ReceiptPrinter_ShortName,value);
              }
        }

        public string ReceiptPrinter_SigSuppress
        {
            get {
                return Parameters.Get((int)Parameter.ReceiptPrinter_SigSuppress);
            }
            set {
                Parameters.Set((int)Parameter.ReceiptPrinter_SigSuppress,value);
              }
        }

        public string ReceiptPrinter_TcpRecMon
        {
            get {
                return Parameters.Get((int)Parameter.ReceiptPrinter_TcpRecMon);
            }
            set {
                Parameters.Set((int)Parameter.ReceiptPrinter_TcpRecMon,value);
              }
        }

        public string ReceiptPrinter_TcpRecMonHost
        {
            get {
                return Parameters.Get((int)Parameter.ReceiptPrinter_TcpRecMonHost);
            }
            set {
                Parameters.Set((int)Parameter.ReceiptPrinter_TcpRecMonHost,value);
              }
        }

        public string ReceiptPrinter_TcpRecMonPort
        {
            get {
                return Parameters.Get((int)Parameter.ReceiptPrinter_TcpRecMonPort);
            }
            set {
                Parameters.Set((int)Parameter.ReceiptPrinter_TcpRecMonPort,value);
              }
        }

        public string Scale_Port
        {
            get {
                return Parameters.Get((int)Parameter.Scale_Port);
            }
            set {
                Parameters.Set((int)Parameter.Scale_Port,value);
              }
        }

        public string Scale_ShortName
        {
            get {
                return Parameters.Get((int)Parameter.Scale_ShortName);
            }
            set {
                Parameters.Set((int)Parameter.Scale_ShortName,value);
              }
        }

        /// <summary>
        /// Keys 103 to 107 belong to signature slot 1. Slot 2, at keys 108 to 112, repeats the
        /// layout offset by 5; for example, Signature1_Port is 106 and Signature2_Port is 111.
        /// </summary>
        public string Signature1_IfTermsAndCondHipaaName
        {
            get {
                return Parameters.Get((int)Parameter.Signature1_IfTermsAndCondHipaaName);
            }
            set {
                Parameters.Set((int)Parameter.Signature1_IfTermsAndCondHipaaName,value);
              }
        }

        public string Signature1_IfTermsAndCondLongHipaa
        {
            get {
                return Parameters.Get((int)Parameter.Signature1_IfTermsAndCondLongHipaa);
            }
            set {
                Parameters.Set((int)Parameter.Signature1_IfTermsAndCondLongHipaa,value);
              }
        }

        public string Signature1_IfTermsAndCondLongPickup
        {
            get {
                return Parameters.Get((int)Parameter.Signature1_IfTermsAndCondLongPickup);
            }
            set {
                Parameters.Set((int)Parameter.Signature1_IfTermsAndCondLongPickup,value);
              }
        }

        public string Signature1_Port
        {
            get {
                return Parameters.Get((int)Parameter.Signature1_Port);
            }
            set {
                Parameters.Set((int)Parameter.Signature1_Port,value);
              }
        }

        public string Signature1_ShortName
        {
            get {
                return Parameters.Get((int)Parameter.Signature1_ShortName);
            }
            set {
                Parameters.Set((int)Parameter.Signature1_ShortName,value);
              }
        }

        public string Signature2_IfTermsAndCondHipaaName
        {
            get {
                return Parameters.Get((int)Parameter.Signature2_IfTermsAndCondHipaaName);
            }
            set {
                Parameters.Set((int)Parameter.Signature2_IfTermsAndCondHipaaName,value);
              }
        }

        public string Signature2_IfTermsAndCondLongHipaa
        {
            get {
                return Parameters.Get((int)Parameter.Signature2_IfTermsAndCondLongHipaa);
            }
            set {
                Parameters.Set((int)Parameter.Signature2_IfTermsAndCondLongHipaa,value);
              }
        }

        public string Signature2_IfTermsAndCondLongPickup
        {
            get {
                return Parameters.Get((int)Parameter.Signature2_IfTermsAndCondLongPickup);
            }
            set {
                Parameters.Set((int)Parameter.Signature2_IfTermsAndCondLongPickup,value);
              }
        }

        public string Signature2_Port
        {
            get {
                return Parameters.Get((int)Parameter.Signature2_Port);
            }
            set {
                Parameters.Set((int)Parameter.Signature2_Port,value);
              }
        }

        public string Signature2_ShortName
        {
            get {
                return Parameters.Get((int)Parameter.Signature2_ShortName);
            }
            set {
                Parameters.Set((int)Parameter.Signature2_ShortName,value);
              }
        }

        /// <summary>
        /// Key 113 is the last of the device block. Sound has a short name entry but no port entry.
        /// </summary>
        public string Sound_ShortName
        {
            get {
                return Parameters.Get((int)Parameter.Sound_ShortName);
            }
            set {
                Parameters.Set((int)Parameter.Sound_ShortName,value);
              }
        }


        /// <summary>
        /// Key 126 starts the Windows update entries at 126 to 133. State and description are
        /// separate strings, set independently.
        /// </summary>
        public string WindowsUpdateState
        {
            get {
                return Parameters.Get((int)Parameter.WindowsUpdateState);
            }
            set {
                Parameters.Set((int)Parameter.WindowsUpdateState,value);
              }
        }


        public string WindowsUpdateDescription
        {
            get {
                return Parameters.Get((int)Parameter.WindowsUpdateDescription);
            }
            set {
                Parameters.Set((int)Parameter.WindowsUpdateDescription,value);
              }
        }


        /// <summary>
        /// Key 128 holds date text as the writer formatted it. Compare it with
        /// WindowsUpdatePretendDateTime (143) only after parsing both.
        /// </summary>
        public string WindowsUpdateCheckDate
        {
            get {
                return Parameters.Get((int)Parameter.WindowsUpdateCheckDate);
            }
            set {
                Parameters.Set((int)Parameter.WindowsUpdateCheckDate,value);
              }
        }


        /// <summary>
        /// Keys 129 to 133 hold one string each for the important, recommended, optional, hidden
        /// and downloaded entries, and no sum or count is derived here.
        /// </summary>
        public string WindowsUpdatesImportant
        {
            get {
                return Parameters.Get((int)Parameter.WindowsUpdatesImportant);
            }
            set {
                Parameters.Set((int)Parameter.WindowsUpdatesImportant,value);
              }
        }


        public string WindowsUpdatesRecommended
        {
            get {
                return Parameters.Get((int)Parameter.WindowsUpdatesRecommended);
            }
            set {
                Parameters.Set((int)Parameter.WindowsUpdatesRecommended,value);
              }
        }


        public string WindowsUpdatesOptional
        {
            get {
                return Parameters.Get((int)Parameter.WindowsUpdatesOptional);
            }
            set {
                Parameters.Set((int)Parameter.WindowsUpdatesOptional,value);
              }
        }


        public string WindowsUpdatesHidden
        {
            get {
                return Parameters.Get((int)Parameter.WindowsUpdatesHidden);
            }
            set {
                Parameters.Set((int)Parameter.WindowsUpdatesHidden,value);
              }
        }


        public string WindowsUpdatesDownloaded
        {
            get {
                return Parameters.Get((int)Parameter.WindowsUpdatesDownloaded);
            }
            set {
                Parameters.Set((int)Parameter.WindowsUpdatesDownloaded,value);
              }
        }


        /// <summary>
        /// Keys 134 to 137 keep file name, completion time, size and download time as separate
        /// texts. A size such as "1048576" must be parsed by the caller.
        /// </summary>
        public string DowloadedFileName
        {
            get {
                return Parameters.Get((int)Parameter.DowloadedFileName);
            }
            set {
                Parameters.Set((int)Parameter.DowloadedFileName,value);
              }
        }


        public string DowloadCompleteTime
        {
            get {
                return Parameters.Get((int)Parameter.DowloadCompleteTime);
            }
            set {
                Parameters.Set((int)Parameter.DowloadCompleteTime,value);
              }
        }


        public string DowloadedFileSize
        {
            get {
                return Parameters.Get((int)Parameter.DowloadedFileSize);
            }
            set {
                Parameters.Set((int)Parameter.DowloadedFileSize,value);
              }
        }


        public string DownloadTime
        {
            get {
                return Parameters.Get((int)Parameter.DownloadTime);
            }
            set {
                Parameters.Set((int)Parameter.DownloadTime,value);
              }
        }


        /// <summary>
        /// Key 138. The thin-client entries at 138 and 139 are independent text values.
        /// </summary>
        public string ThinClientTerminalServer
        {
            get {
                return Parameters.Get((int)Parameter.ThinClientTerminalServer);
            }
            set {
                Parameters.Set((int)Parameter.ThinClientTerminalServer,value);
              }
        }


        public string DirectoryFor3ThinIni
        {
            get {
                return Parameters.Get((int)Parameter.DirectoryFor3ThinIni);
            }
            set {
                Parameters.Set((int)Parameter.DirectoryFor3ThinIni,value);
              }
        }


        /// <summary>
        /// Keys 140 and 141. Each override is its own string, so setting OverrideUser leaves
        /// OverrideRemoteSession as it was.
        /// </summary>
        public string OverrideRemoteSession
        {
            get {
                return Parameters.Get((int)Parameter.OverrideRemoteSession);
            }
            set {
                Parameters.Set((int)Parameter.OverrideRemoteSession,value);
              }
        }

        public string OverrideUser
        {
            get {
                return Parameters.Get((int)Parameter.OverrideUser);
            }
            set {
                Parameters.Set((int)Parameter.OverrideUser,value);
              }
        }

        /// <summary>
        /// Key 142 is stored as text rather than a bool, so the caller decides which value means
        /// on.
        /// </summary>
        public string HelpFileInCloud
        {
            get {
                return Parameters.Get((int)Parameter.HelpFileInCloud);
            }
            set {
                Parameters.Set((int)Parameter.HelpFileInCloud,value);
              }
        }

        /// <summary>
        /// Key 143 is a date-time kept as text. It is declared with the schedule entries rather
        /// than with the Windows update block at 126 to 133.
        /// </summary>
        public string WindowsUpdatePretendDateTime
        {
            get {
                return Parameters.Get((int)Parameter.WindowsUpdatePretendDateTime);
            }
            set {
                Parameters.Set((int)Parameter.WindowsUpdatePretendDateTime,value);
              }
        }

        /// <summary>
        /// Keys 144 to 146 hold one string per schedule, and this class does not parse or validate
        /// them as times.
        /// </summary>
        public string ScheduleReboot
        {
            get {
                return Parameters.Get((int)Parameter.ScheduleReboot);
            }
            set {
                Parameters.Set((int)Parameter.ScheduleReboot,value);
              }
        }

        public string ScheduleOfflineIncremental
        {
            get {
                return Parameters.Get((int)Parameter.ScheduleOfflineIncremental);
            }
            set {
                Parameters.Set((int)Parameter.ScheduleOfflineIncremental,value);
              }
        }

        public string ScheduleOfflineFullRefresh
        {
            get {
                return Parameters.Get((int)Parameter.ScheduleOfflineFullRefresh);
            }
            set {
                Parameters.Set((int)Parameter.ScheduleOfflineFullRefresh,value);
              }
        }

        /// <summary>
        /// Keys 147 to 150 are read and written separately, so changing the address does not reset
        /// the port, compression or encryption entries.
        /// </summary>
        public string EagleServerTCPIPAddress
        {
            get {
                return Parameters.Get((int)Parameter.EagleServerTCPIPAddress);
            }
            set {
                Parameters.Set((int)Parameter.EagleServerTCPIPAddress,value);
              }
        }

        public string EagleServerTCPIPPort
        {
            get {
                return Parameters.Get((int)Parameter.EagleServerTCPIPPort);
            }
            set {
                Parameters.Set((int)Parameter.EagleServerTCPIPPort,value);
              }
        }

        public string EagleServerTCPIPCompression
        {
            get {
                return Parameters.Get((int)Parameter.EagleServerTCPIPCompression);
            }
            set {
                Parameters.Set((int)Parameter.EagleServerTCPIPCompression,value);
              }
        }

        public string EagleServerTCPIPEncryption
        {
            get {
                return Parameters.Get((int)Parameter.EagleServerTCPIPEncryption);
            }
            set {
                Parameters.Set((int)Parameter.EagleServerTCPIPEncryption,value);
              }
        }

        /// <summary>
        /// Key 151, the highest in use.
        /// </summary>
        public string TakeoverSchedulerTasks
        {
            get {
                return Parameters.Get((int)Parameter.TakeoverSchedulerTasks);
            }
            set {
                Parameters.Set((int)Parameter.TakeoverSchedulerTasks,value);
              }
        }
        /// <summary>
        /// Returns false without touching current values when FromString rejects the fetched text.
        /// This works because FromString calls LoadInternal only after both of its checks pass.
        /// </summary>
        public bool Load(string DataFolder, string BucketId)
        {
            return FromString(base.Load(DataFolder, BucketId));
        }
        /// <summary>
        /// Delegates directly to the base class with the same DataFolder and BucketId pair that
        /// Load takes.
        /// </summary>
        public bool Save(string DataFolder, string BucketId)
        {
            return base.Save(DataFolder,BucketId);
        }
        /// <summary>
        /// Parses the XML into an InternalBusinessObject. It accepts the result only when it is
        /// non-null and its Type equals this object's Type as an int. Only then does it reach
        /// LoadInternal, so a false return leaves this object's values as they were.
        /// </summary>
        public bool FromString(string BusinessObjectXml)
        {
            DalteVik.BusinessObject.InternalBusinessObject RetVal = DalteVik.BusinessObject.InternalBusinessObject.FromString(BusinessObjectXml);

            // The null check comes first, so the || short-circuit keeps the Type comparison from
            // running on a null result.
            if (RetVal == null || RetVal.Type != (int)Type)
            {
                return false;
            }
            // Reached only after both checks pass, so LoadInternal never receives a null object or
            // one of another type.
            LoadInternal(RetVal);
            return true;
        }
    }
}
