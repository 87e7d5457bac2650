/*
 * Works out where the tool keeps its data and which version it reports, and reads service answers
 * for a negative result. GetProductDataPath builds on GetProductBasePath and creates each folder
 * if it is missing, so the log writer can append files without checking first. HasError is what
 * decides whether a repeat run goes on.
 */
namespace DalteVik.CSOATest {
    using System;
    using System.IO;
    using System.Reflection;
    using System.Xml;

    public class CSOAHelper
    {
		
        public static string GetVersion()
        {
            var version = Assembly.GetAssembly(typeof(CSOAService)).GetName().Version;
            return string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
        }

        public static string GetProductDataPath()
        {
            // If the base path comes back empty, Path.Combine gives the relative path Data, so the
            // folder is created under the current working directory.
            var dataFolder = Path.Combine(GetProductBasePath(), "Data");
            if (!Directory.Exists(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);

            }
            return dataFolder;

        }

        public static string GetProductBasePath()
        {

            string OutputPath ="";
            try{
                // If an exception is thrown before this assignment, the empty string is returned.
                // If only creating the folder fails, the path is still returned even though the
                // folder was not created.
                OutputPath= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), GetCompanyName(), GetProductName());
                if (!Directory.Exists(OutputPath))
                {
                    Directory.CreateDirectory(OutputPath);
                }
            }catch (Exception e){
                Console.WriteLine("CSOA: {0}", e.Message);
            }
            return OutputPath;
        }

        public static string GetCompanyName()
        {
            return "Brironix";
        }

        public static string GetProductName()
        {
            return "eConnect";
        }
		
		// This method checks the response we get from CSOA and extracts error message if found
        public static bool HasError(string response, out string errorMessage)
        {
            bool returnValue = true;
            errorMessage = "";
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(response);
                XmlNodeList messageNodeList = doc.SelectNodes("//R[@I='N']/M");//To find negative response
                if (messageNodeList.Count > 0)
                {

                    errorMessage = messageNodeList.Item(0).InnerText;
					
                }
                else
                {
                    returnValue = false;
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine("CSOA : {0}", ex.Message);
                errorMessage = response;
            }
            return returnValue;
        }
    }


}
