/*
 * Builds and sends ESOA requests through the CSOA connection helper, and defines the plain data
 * classes that replies are read into. The user, password and store are read once from the CSOA
 * configuration section when the class is first used, with the public constants as fallbacks, and
 * every call shares them. A session connect request is an XML query whose fields carry the app
 * key, credentials, store, product version and machine details. The mask method swaps the secret
 * values in that text for a placeholder so it can be shown without them. The static client call
 * and the instance server call both use the same private transmit routine, which always sends an
 * EXE request.
 */
using DalteVik.Catapult;
using DalteVik.Helper;
using System;
using System.Security;

namespace DalteVik.VelmeDex
{
    /// <summary>
    /// This class does all the work in setting up zz sql messages, calling the
    ///  lower level 'ZZ Serivce' layer to transmit and accept messages from the
    ///  Catapult side of things (aka 'server'), reconstructing multi-part 
    ///  responses if required (requests always sent in a single part right now),
    ///  and providing application-level logging/tracing.
    /// </summary>
    public class ZZServiceCSOAProvider
    {
        /// <summary>
        /// Fallback values passed to the configuration lookups below.
        /// </summary>
        public static readonly string User = "<CSOA_USER>";
        public static readonly string Password = "<CSOA_PASSWORD>";
        public static readonly string EsoaGUID = "<CSOA_GUID>";
        public static readonly string Store = "1";

        // Need access to configuration which is already present in the 'engine'.
        private static string userName = new EagleConfiguration().Get3appsValue("CSOA", "User", User);
        /// <summary>
        /// Static initializers run once per process, so configuration changes made after first use
        /// are not picked up.
        /// </summary>
        private static string password = new EagleConfiguration().Get3appsValue("CSOA", "Password", Password);
        private static string store = new EagleConfiguration().Get3appsValue("CSOA", "Store", Store);
 
        /// <summary>
        /// Fills the SESS0101 field of the session connect request; it stays empty unless it is set
        /// before GetESOASessionConnect is called.
        /// </summary>
        public static string ApplicationName = "";

        #region Client Side Call

        /// <summary>
        /// Static entry point for client requests; only the response text of the returned object is
        /// filled in.
        /// </summary>
        public static ZZServerResponse ProcessCSOARequest(
            IZZService zzs,
            IZZLog zzLog,
            string request)
        {
            ZZServerResponse zzRes = null;
            zzRes = TransmitToQueueAndProcessResponse(zzs, zzLog, request);
            return zzRes;
        }

        #region ESOA Specific Messages

        /// <summary>
        /// Sends the client request to the queue after transmission completion and processes the respose
        ///  before returning.
        /// </summary>
        /// <param name="zzs"></param>
        /// <param name="zzLog"></param>
        /// <param name="transmission"></param>
        /// <returns></returns>
        private static ZZServerResponse TransmitToQueueAndProcessResponse(
            IZZService zzs,
            IZZLog zzLog,
            string transmission)
        {
         
            string returnData, rawPreamble, detailedResponse;

            // The new object keeps the base defaults, error true and empty error fields, and only
            // response is set; the helper's return value is not checked.
            ZZServerResponse zzRes = new ZZServerResponse();

            // Transmit to Catapult.
            CSOAConnectionHelper.Transmit(zzs, transmission, out returnData, false, AvailableCommands.EXE, out rawPreamble, out detailedResponse);
            // returnData comes from the helper's out parameter; rawPreamble and detailedResponse
            // are not used.
            zzRes.response = returnData;
            return zzRes;
        }

        #endregion

        #endregion

        #region Server Side Call

        /// <summary>
        /// Instance counterpart of ProcessCSOARequest: the preamble text is sent the same way, as
        /// an EXE request.
        /// </summary>
        public ZZServerResponse ProcesssESOAConnection(
            IZZService zzs,
            IZZLog zzLog,
            string connectionPreamble)
        {
            ZZServerResponse zzRes = null;
            // Transmit to Catapult.
            zzRes = TransmitToQueueAndProcessResponse(zzs, zzLog, connectionPreamble);

            // Return the response to the caller.
            return zzRes;
        }

        /// <summary>
        /// Machine name, description and OS name are read at call time, and the product version
        /// fills both SESS0016 and SESS0102.
        /// </summary>
        public static string GetESOASessionConnect()
        {
            // grab then common versions pieces of info to send to server
            var connectionVersion = DalteVik.Helper.PathHelper.GetEConnectProductVersion();
            string computerName = Environment.MachineName;
            String computerDescription = DalteVik.Helper.OperatingSystemHelper.ComputerDescription;
            string operatingSystem = DalteVik.Helper.OperatingSystemHelper.OperatingSystemName;

            // Create the session data to send to the server; the values are escaped as XML text.
            return "<?xml version=\"1.0\"?><Q I=\"SessionConnectEsoa\">"
                                        + "<F I=\"SESS0005\">" + "ESOA" + "</F>"
                                        + "<F I=\"SESS0006\">" + "<CSOA_APP_KEY>" + "</F>"
                                        + "<F I=\"SESS0007\">" + SecurityElement.Escape(userName) + "</F>"
                                        + "<F I=\"SESS0009\">" + SecurityElement.Escape(password) + "</F>"
                                        + "<F I=\"SESS0012\">" + SecurityElement.Escape(store) + "</F>"
                                        + "<F I=\"SESS0016\">" + connectionVersion + "</F> "
                                        + "<F I=\"SESS0101\">" + SecurityElement.Escape(ApplicationName) + "</F>"
                                        + "<F I=\"SESS0102\">" + connectionVersion + "</F>"
                                        + "<F I=\"SESS0111\">" + SecurityElement.Escape(computerName) + "</F>"
                                        + "<F I=\"SESS0112\">" + SecurityElement.Escape(computerDescription) + "</F>"
                                        + "<F I=\"SESS0113\">" + SecurityElement.Escape(operatingSystem) + "</F>"
                                        + "</Q>";
        }

        /// <summary>
        /// Replacements run in order, first the app key, then the user name, then the password, each
        /// as escaped in the request, and each becomes @. Any other place the user name or password
        /// appears in the text, such as inside the computer name, is masked as well.
        /// </summary>
        public static string MaskSessionConnectRequest(string request)
        {
            string response = request;
            return response.Replace("<CSOA_APP_KEY>", "@")
                .Replace(SecurityElement.Escape(userName), "@")
                .Replace(SecurityElement.Escape(password), "@");
        }

        #endregion

    }

    /// <summary>
    /// These are the top level responses that correspond to the server responses
    ///  typically.  The server responses usually include the system response plus
    ///  some extra.  The response extras are in the nested classes below.
    /// </summary>
    public class BaseResponse
    {
        /// <summary>
        /// Defaults to true, so a response counts as failed until something sets it to false.
        /// </summary>
        public bool error = true;
        public string error_message = "";
        public string error_code = "";
    }

    /// <summary>
    /// Each file entry pairs a file name with an action string.
    /// </summary>
    public class DirectoryListPutResponse : BaseResponse
    {
        public File_Entry[] file_entries = null;

        public class File_Entry
        {
            public string file_name = null;
            public string file_action = null;
        }
    }

    /// <summary>
    /// Uses the same Setting_Entry array type as SettingsGetResponse.
    /// </summary>
    public class SendStatusResponse : BaseResponse
    {
        public Setting_Entry[] setting_entries = null;
    }

    public class QueueCompletePostResponse : BaseResponse
    {
    }

    public class QueueAcceptPostResponse : BaseResponse
    {
        public bool cancel_requested = false;
    }

    public class TransferTokenGetResponse : BaseResponse
    {
        public string transfer_token = null;
    }

    public class TransferTokenPutResponse : BaseResponse
    {
    }

    public class QueueRebootingPostResponse : BaseResponse
    {
    }

    /// <summary>
    /// Setting entry returned from the Send Status call.
    /// </summary>
    public class Setting_Entry
    {
        public string setting_id = null;
        public string setting_value = null;
    }
    

    /// <summary>
    /// Return settings from the client settings store.
    /// </summary>
    public class SettingsGetResponse : BaseResponse
    {
        public Setting_Entry[] setting_entries = null;
    }

    public class ProductSetGetResponse : BaseResponse
    {
        public Product_Entry[] product_set = null;

        public class Product_Entry
        {
            public int product_id = 0;
            public string product_description = null;
            public bool on_system = false;
        }
    }

    public class QueueGetResponse : BaseResponse
    {
        public Queue_Entry[] queue_entries = null;

        public class Queue_Entry
        {
            public int queue_sequence = 0;
            public int queue_status = 0;
            /// <summary>
            /// The only field without an initializer, so it starts at DateTime.MinValue.
            /// </summary>
            public DateTime scheduled_datetime;
            public bool cancel_requested = false;
            public string queue_action = null;
            public int product_id = 0;
            public string product_version = null;
            public bool force_action = false;
            public string command = null;
        }
    }

    public class ClientPatchPostResponse : BaseResponse
    {
        public bool cancel_requested = false;
        public int retry_minutes = 0;
        public string protocol = null;
        public string protocol_user = null;
        public string protocol_password = null;
        public string source_directory = null;
        public string source_file_name = null;
        public string file_directory = null;
        public string file_name = null;
        /// <summary>
        /// The size is a long, so sizes above the int range fit.
        /// </summary>
        public long file_size = 0;
        public string file_md5_hash = null;
        public string transfer_token = null;
    }

    public class ECDStationAcquirePostResponse : BaseResponse
    {
        public int queue_sequence = 0;
        public string protocol = null;
        public string protocol_user = null;
        public string protocol_password = null;
        public string source_directory = null;
        public string source_file_name = null;
        public long file_size = 0;
        public string file_md5_hash = null;
        public string transfer_token = null;
    }

    public class FileAquirePostResponse : BaseResponse
    {
        public bool cancel_requested = false;
        public int retry_minutes = 0;
        public string protocol = null;
        public string protocol_user = null;
        public string protocol_password = null;
        public string source_directory = null;
        public string source_file_name = null;
        public string file_directory = null;
        public string file_name = null;
        public long file_size = 0;
        public string file_md5_hash = null;
        public string transfer_token = null;
    }

    /// <summary>
    /// Tells which installer to run, how many minutes to allow before failing, and whether to
    /// reboot or kill before the install and reboot after it.
    /// </summary>
    public class FileInstallPostResponse : BaseResponse
    {
        public bool cancel_requested = false;
        public int retry_minutes = 0;
        public string installer = null;
        public int fail_after_minutes = 0;
        public string file_name = null;
        public string file_md5_hash = null;
        public bool reboot_before = false;
        public bool kill_before = false;
        public bool reboot_after = false;
    }

    public class StationInstallPostResponse : BaseResponse
    {
        public int queue_sequence = 0;
        public int retry_minutes = 0;
        public bool reboot_before = false;
        public bool kill_before = false;
        public string installer = null;
        public bool reboot_after = false;
        public int fail_after_minutes = 0;
        public string file_name = null;
        public string file_md5_hash = null;
    }

    /// <summary>
    /// Returned by the transmit routine above; response holds the reply text and the inherited
    /// error fields keep their defaults.
    /// </summary>
    public class ZZServerResponse : BaseResponse
    {
        public string response;
    }
}
