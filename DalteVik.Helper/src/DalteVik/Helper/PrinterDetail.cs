/*
 * Copies one printer's management-object properties into plain fields through the constructor,
 * turning each value into a string and the flags into booleans, then formats them for reports
 * through ToString. ObjectToString sits under every constructor read, so missing values become
 * empty strings, never null. ToString reads only the properties, so values changed later through
 * the setters show up in the report.
 */
using System;
using System.Text;
using System.Management;

namespace DalteVik.Helper
{
    public class PrinterDetail
    {
        /// <summary>
        /// Each field backs the property of matching name. The setters do no checks, but the
        /// constructor never stores a null string.
        /// </summary>
        private string _szName;
        private bool _bDefault;
        private bool _bHidden;
        private bool _bLocal;
        private string _szLocation;
        private string _szPortName;
        private string _szServerName;
        private bool _bShared;
        private string _szSystemName;
        private string _szShareName;
        private string _szCaption;
        private string _szDescription;
        private string _szDriverName;
        private string _szDeviceID;
        private bool _bNetwork;

        public string Name { get { return _szName; } set { _szName = value; } }

        public bool Default { get { return _bDefault; } set { _bDefault = value; } }

        public bool Hidden { get { return _bHidden; } set { _bHidden = value; } }

        public bool Local { get { return _bLocal; } set { _bLocal = value; } }

        public string Location { get { return _szLocation; } set { _szLocation = value; } }

        public string PortName { get { return _szPortName; } set { _szPortName = value; } }

        public string ServerName { get { return _szServerName; } set { _szServerName = value; } }

        public bool Shared { get { return _bShared; } set { _bShared = value; } }

        public string SystemName { get { return _szSystemName; } set { _szSystemName = value; } }

        public string ShareName { get { return _szShareName; } set { _szShareName = value; } }

        public string Caption { get { return _szCaption; } set { _szCaption = value; } }

        public string Description { get { return _szDescription; } set { _szDescription = value; } }

        public string DriverName { get { return _szDriverName; } set { _szDriverName = value; } }

        public string DeviceID { get { return _szDeviceID; } set { _szDeviceID = value; } }

        public bool Network { get { return _bNetwork; } set { _bNetwork = value; } }

        public override string ToString()
        {
            // Lines are tab-indented and end with CRLF. Name, Device ID and Driver Name are always
            // written, even when empty, as "\tName: \r\n".
            StringBuilder szPrinterDetail = new StringBuilder();
            szPrinterDetail.AppendFormat("\t{0}: {1}\r\n", "Name", Name);
            szPrinterDetail.AppendFormat("\t{0}: {1}\r\n", "Device ID", DeviceID);
            szPrinterDetail.AppendFormat("\t{0}: {1}\r\n", "Driver Name", DriverName);

            // Optional text lines are skipped when null or empty, so a printer with no location
            // gets no Location line at all.
            if (!string.IsNullOrEmpty(Caption))
                szPrinterDetail.AppendFormat("\t{0}: {1}\r\n", "Caption", Caption);

            if (!string.IsNullOrEmpty(Description))
                szPrinterDetail.AppendFormat("\t{0}: {1}\r\n", "Description", Description);

            if (!string.IsNullOrEmpty(Location))
                szPrinterDetail.AppendFormat("\t{0}: {1}\r\n", "Location", Location);

            // The five flags share one line, each printed as True or False, and only the Shared
            // entry closes it with CRLF. A local default printer gives "Default: True, Hidden:
            // False, Local: True, Network: False, Shared: False".
            szPrinterDetail.AppendFormat("\t{0}: {1}", "Default", Default);
            szPrinterDetail.AppendFormat(", {0}: {1}", "Hidden", Hidden);
            szPrinterDetail.AppendFormat(", {0}: {1}", "Local", Local);
            szPrinterDetail.AppendFormat(", {0}: {1}", "Network", Network);
            szPrinterDetail.AppendFormat(", {0}: {1}\r\n", "Shared", Shared);
            szPrinterDetail.AppendFormat("\t{0}: {1}\r\n", "System Name", SystemName);
            szPrinterDetail.AppendFormat("\t{0}: {1}\r\n", "Port Name", PortName);

            // Server Name is written only for network printers and Share Name only for shared
            // ones, whatever those strings hold.
            if(Network)
            {
                szPrinterDetail.AppendFormat("\t{0}: {1}\r\n", "Server Name", ServerName);
            }

            if (Shared)
            {
                szPrinterDetail.AppendFormat("\t{0}: {1}\r\n", "Share Name", ShareName);
            }

            return szPrinterDetail.ToString();
        }

        /// <summary>
        /// The five flags go through Boolean.Parse on their string form. A bool value becomes True
        /// or False and parses back, but a null flag becomes an empty string, which makes
        /// Boolean.Parse throw FormatException.
        /// </summary>
        public PrinterDetail(ManagementObject printer)
        {
            Name = ObjectToString(printer["Name"]);
            Default = Boolean.Parse(ObjectToString(printer["Default"]));
            Hidden = Boolean.Parse(ObjectToString(printer["Hidden"]));
            Local = Boolean.Parse(ObjectToString(printer["Local"]));
            Location = ObjectToString(printer["Location"]);
            PortName = ObjectToString(printer["PortName"]);
            ServerName = ObjectToString(printer["ServerName"]);
            Shared = Boolean.Parse(ObjectToString(printer["Shared"]));
            SystemName = ObjectToString(printer["SystemName"]);
            ShareName = ObjectToString(printer["ShareName"]);
            Caption = ObjectToString(printer["Caption"]);
            Description = ObjectToString(printer["Description"]);
            DriverName = ObjectToString(printer["DriverName"]);
            DeviceID = ObjectToString(printer["DeviceID"]);
            Network = Boolean.Parse(ObjectToString(printer["Network"]));
        }

        /// <summary>
        /// Null, or a value whose ToString gives null or empty, yields string.Empty. Anything else
        /// yields its ToString, which is called twice on that path.
        /// </summary>
        private string ObjectToString(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            if(string.IsNullOrEmpty(value.ToString()))
            {
                return string.Empty;
            }

            return value.ToString();

        }

    }
}
