/*
 * Finds the settings file and reads or writes its values through IniHelper. Get3appsPath resolves
 * the file once and caches the path in a static field, and every read and write goes through it.
 * GetCSOAHostPort adds a numeric default on top of Get3appsValue. CSOA_LICENSE is a static slot
 * that the license helper fills with the raw key.
 */
namespace DalteVik.CSOATest {
    using DalteVik.Helper;
    using System;
    using System.IO;

    public class EagleConfiguration {
        /// <summary>
        /// Stays null until LicenseHelperCSOA stores a key through its CSOALicense setter.
        /// </summary>
        public static string CSOA_LICENSE;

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

			// Get the Windows system folder
			string SystemFolder = Environment.GetFolderPath(Environment.SpecialFolder.System);
			// Get the parent folder of the Windows system folder,	
			// which is where 3appsfwd.ini should reside.
			DirectoryInfo SystemFolderInfo = new DirectoryInfo(SystemFolder);
			// The Windows folder is taken to be the parent of the System folder.
			SystemFolder = SystemFolderInfo.Parent.FullName;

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
    }
}
