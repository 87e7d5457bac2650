/*
 * Finds the settings file and reads or writes its values through IniHelper. Get3appsPath resolves
 * the file once and caches the path in a static field, and every read and write goes through it.
 * GetCSOAHostPort adds a numeric default on top of Get3appsValue. CSOA_LICENSE is a static slot
 * that the license helper fills with the raw key.
 */
namespace DalteVik.Helper {
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class EagleConfiguration {
        /// <summary>
        /// Stays null until LicenseHelperCSOA stores a key through its CSOALicense setter.
        /// </summary>
        public static string CSOA_LICENSE;

        /// <summary>
        /// The CSOA relay's listening port, as the task list last read it from [CSOA] ClientPort.
        /// </summary>
        public static int CSOA_CLIENT_PORT;

        const string _3apps = "3apps.ini";
        const string _3appsfwd = "3appsfwd.ini";



        public bool Write3appsValue(string Section, string Key, string Value) {

            return IniHelper.WriteIniFileString(Get3appsPath(), Section, Key, Value);
        }

        /// <summary>
        /// Shared by all instances. Once it is set, later calls return it without touching the
        /// disk.
        /// </summary>
        static string _3appsPath = null;
		//Find 3apps.ini file location
        public string Get3appsPath() {

			//Check if _3appsPath has already been assigned
			if(!string.IsNullOrEmpty(_3appsPath))
			{
				return _3appsPath;
			}

			// The Windows folder is where 3appsfwd.ini should reside.
			string SystemFolder = Environment.GetEnvironmentVariable("WINDIR");

			bool found = false;

			// First, check if a forwarding file exists in the Windows directory.
			string ForwardFilePath = Path.Combine(SystemFolder, _3appsfwd);
			if (File.Exists(ForwardFilePath)) 
			{
				// If so, attempt to read our custom setting that points to the location
				// of 3apps.ini.
				string CustomDirectory = IniHelper.GetIniFileString(ForwardFilePath, "Forward", "DirectoryFor3apps.ini", "");
				// A missing or empty forward entry fails this check, so the lookup falls through
				// to the Windows folder.
				if (Directory.Exists(CustomDirectory))
				{
					// Make sure the custom directory actually exists, and if so check for the file.
					string CustomFile = Path.Combine(CustomDirectory, _3apps);
					if (File.Exists(CustomFile)) 
					{
						// If the file is found, we're done
						_3appsPath = CustomFile;
						// Pointing SystemFolder at the forwarded folder makes the check below find
						// the same file again, so a forwarded file wins over one in the Windows
						// folder.
						SystemFolder = CustomDirectory;
						found = true;
					}
				}
			}

			// Look for the file in the current folder.
			string DefaultFile = Path.Combine(SystemFolder, _3apps);
			if(File.Exists(DefaultFile))
			{
				// If the file is found, we're done.
				_3appsPath = DefaultFile;
				found = true;
			}

			// If we didn't find a valid file, create a default one in 
			// the default location.
			if(!found)
			{
				// Fallback: the folder is created and the forwarding file is written to point at
				// it. The returned path may name a file that does not exist yet, but it is cached
				// anyway, so later calls skip the search.
				string DefaultFolder = "C:\\3apps\\";
				if(!Directory.Exists(DefaultFolder))
				{
					// Create the default folder
					Directory.CreateDirectory(DefaultFolder);					
				}

				// Point the forwarding file to the default folder.
				IniHelper.WriteIniFileString(ForwardFilePath, "Forward", "DirectoryFor3apps.ini", DefaultFolder);
				
				// Create a reference to the default apps file.
				_3appsPath = Path.Combine(DefaultFolder, _3apps);

				SystemFolder = DefaultFolder;
			}
			return _3appsPath;
        }




        public string Get3appsValue(string Section, string Key, string Default){

            return IniHelper.GetIniFileString(Get3appsPath(), Section, Key, Default);
        }

        /// <summary>
        /// It returns configured port. If not then default 9230
        /// </summary>
        /// <returns></returns>
        public int GetCSOAHostPort()
        {
            string port = null;
            // A value that is not numeric falls back to 9230. Numbers are not range-checked here,
            // and IPEndPoint rejects ports outside 0 to 65535.
            port = Get3appsValue("CSOA", "ClientPort", "9230");
            int value = 0;
            if (int.TryParse(port, out value))
                return value;
            return 9230;
        }

        public bool Delete3AppsValue(string Section, string Key)
        {
            return IniHelper.DeleteIniFileString(Get3appsPath(), Section, Key);
        }

        public List<string> Get3appKeys(string Section)
        {
            return IniHelper.GetKeys(Get3appsPath(), Section);
        }

        /// <summary>
        /// A setting as it stands in 3apps.ini, empty when it is not set.
        /// </summary>
        public static string GetEffectiveValue(string Section, string Key)
        {
            return new EagleConfiguration().Get3appsValue(Section, Key, string.Empty);
        }

        public static string GetEconnectEffectiveValue(string Key)
        {
            return GetEffectiveValue("eConnect", Key);
        }

        /// <summary>
        /// Also tells where the value was read: the settings file, its section and its key.
        /// </summary>
        public static string GetEconnectEffectiveValue(string Key, out string File, out string Section, out string Setting)
        {
            File = new EagleConfiguration().Get3appsPath();
            Section = "eConnect";
            Setting = Key;
            return GetEffectiveValue(Section, Key);
        }

        int Get3appsInt(string Section, string Key, int Default)
        {
            int value;
            return int.TryParse(Get3appsValue(Section, Key, Default.ToString()), out value) ? value : Default;
        }

        /// <summary>
        /// The loopback port of the task service's command channel.
        /// </summary>
        public int GetBeakPort()
        {
            return Get3appsInt("eConnect", "Port", 9231);
        }

        public int GetBeakExceptionLogTimeout()
        {
            return Get3appsInt("eConnect", "ExceptionLogTimeout", 5);
        }

        /// <summary>
        /// Seconds.
        /// </summary>
        public int GetBeakFtpTimeout()
        {
            return Get3appsInt("eConnect", "FTPTIMEOUT", 100);
        }

        public string Get3logFile()
        {
            return Path.Combine(Get3appsValue("Directories", "Triad", "C:\\3apps\\"), "3log.txt");
        }

        public int GetCSOARequests()
        {
            return Get3appsInt("CSOA", "ClientRequest", 0);
        }

        string FtpPrefix(FileTransferFactory.ConnectTo connectTo)
        {
            return connectTo == FileTransferFactory.ConnectTo.Mothership ? "MothershipFTP" : "FTP";
        }

        /// <summary>
        /// The queue server's FTP host defaults to the server's own host.
        /// </summary>
        public string GetFTPHost(FileTransferFactory.ConnectTo connectTo)
        {
            return Get3appsValue("eConnect", FtpPrefix(connectTo) + "Host", GetEagleHost());
        }

        public string GetFtpUserName(FileTransferFactory.ConnectTo connectTo)
        {
            return Get3appsValue("eConnect", FtpPrefix(connectTo) + "User", string.Empty);
        }

        public string GetFtpPassword(FileTransferFactory.ConnectTo connectTo)
        {
            return Get3appsValue("eConnect", FtpPrefix(connectTo) + "Password", string.Empty);
        }

        public string GetEagleHost()
        {
            return Get3appsValue("TCPIP", "HostIP", string.Empty);
        }

        public int GetEaglePort()
        {
            return Get3appsInt("TCPIP", "Port", 0);
        }

        public string GetCompassHost()
        {
            return Get3appsValue("eConnect", "CompassHost", string.Empty);
        }

        public string GetCompassPort()
        {
            return Get3appsValue("eConnect", "CompassPort", string.Empty);
        }

        public string GetDWHost()
        {
            return Get3appsValue("eConnect", "CompassDWHost", string.Empty);
        }

        public string GetDWPort()
        {
            return Get3appsValue("eConnect", "CompassDWPort", string.Empty);
        }

        /// <summary>
        /// A station that takes its terminal number by DHCP has it in DHCPTerminal, any other
        /// in Terminal.
        /// </summary>
        public int GetDhcpTerminal()
        {
            return Get3appsInt("TCPIP", "DHCPTerminal", Get3appsInt("TCPIP", "Terminal", 0));
        }

        public string GetDhcpGuid(int Terminal)
        {
            return Get3appsValue("TCPIP", "DHCPGuid", string.Empty);
        }

        /// <summary>
        /// The CSOA server defaults to the queue server's host.
        /// </summary>
        public string GetEagleConnectHostIP()
        {
            return Get3appsValue("CSOA", "HostIP", GetEagleHost());
        }

        public int GetEagleCSOAPort()
        {
            return Get3appsInt("CSOA", "HostPort", 0);
        }

        public string GetCsoaGuid()
        {
            return Get3appsValue("CSOA", "Guid", string.Empty);
        }
    }
}
