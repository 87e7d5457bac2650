using DalteVik.Helper;
using System;
using System.Collections.Generic;
using System.Xml;

namespace DalteVik.VelmeDex
{
    public class CSOAServiceTranslator : IDisposable
    {
        /// <summary>
        /// Keys and values hold the whole attribute text including the closing quote and bracket,
        /// so a replacement only matches an exact I="name"&gt; opening tag.
        /// </summary>
        private Dictionary<string, string> availableService = new Dictionary<string, string>();

        public CSOAServiceTranslator()
        {
            availableService.Add(@"I=""KPosCartPriceInquiry"">", @"I=""KPosMobilePriceInquiry"">");
            availableService.Add(@"I=""KPosBeginSubtotal"">", @"I=""KPosMobileBeginSubtotal"">");
            availableService.Add(@"I=""KPosCartItem"">", @"I=""KPosMobileItem"">");
            availableService.Add(@"I=""KPosTotalSubtotal"">", @"I=""KPosMobileTotalSubtotal"">");
        }

        public string TranslateTheRequest(string request)
        {
            try
            {
                // Every returned request, translated or not, is this newline-free text, including
                // the session connect request.
                request = request.Replace("\r\n", "");
                XmlDocument rootDoc = new XmlDocument();
                rootDoc.LoadXml(request);


                // Relative to the document node this matches only a root element named Q; any
                // other root leaves the list empty and falls through to INVALID.
                string xPath = "Q";
                XmlNodeList rootNodes = rootDoc.SelectNodes(xPath);
                foreach (XmlNode node in rootNodes)
                {
                    string serviceName = node.Attributes["I"].Value;
                    // Static, so the value is shared by all instances and overwritten by each
                    // call.
                    RequestName = serviceName;
                    if (serviceName == "SessionConnectEsoa")
                    {
                        return request;
                    }
                    // check whether the custom service is in the list of custom services
                    string replaceThis = "I=\"" + serviceName + "\">";
                    // Example: the licence prefix followed by KPosCartItem becomes KPosCartItem,
                    // is found in the map, and the tag is rewritten to KPosMobileItem.
                    serviceName = serviceName.Replace(EagleConfiguration.CSOA_LICENSE, "");
                    string searchFor = "I=\"" + serviceName + "\">";
                    if (availableService.ContainsKey(searchFor))
                    {
                        string translatedRequest = request.Replace(replaceThis, availableService[searchFor]);
                        return translatedRequest;
                    }
                    else
                    {
                        // Unmapped services still lose the licence prefix in the outgoing request.
                        return request.Replace(replaceThis, searchFor);
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("CSOA: {0}", ex.Message);
                // Also reached after Dispose, because the cleared map throws when it is used.
                return "INVALID";
            }
            return "INVALID";
        }

        public static string GetNodeValue(string response, string attributeValue)
        {
            string xvalue = "";
            try
            {
                XmlDocument xresponse = new XmlDocument();
                xresponse.LoadXml(response);
                string attributeLiteral = attributeValue ?? "";
                // A value such as O'Brien is wrapped in double quotes so that the XPath literal
                // stays well formed.
                attributeLiteral = attributeLiteral.Contains("'") ? "\"" + attributeLiteral + "\"" : "'" + attributeLiteral + "'";
                XmlNodeList fNodes = xresponse.SelectNodes("//R/F[@I=" + attributeLiteral + "]");
                // Zero or several matching fields give an empty string, the same result as a parse
                // failure.
                if (fNodes.Count == 1)
                {
                    xvalue = fNodes.Item(0).InnerText;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("CSOA: {0}", ex.Message);
            }
            return xvalue;
        }

        public static readonly string Terminal = "SESS0003";
        public static readonly string Store = "SESS0004";
        public static readonly string StoreName = "SESS0011";
        public static readonly string SessionConnectEsoa = "SessionConnectEsoa";

        public static bool HasError(string response, out string errorMessage)
        {
            // Starts true so that an unparsable response counts as an error, with the raw response
            // as its message.
            bool errorExist = true;
            errorMessage = "";
            try
            {
                XmlDocument xresponse = new XmlDocument();
                xresponse.LoadXml(response);
                XmlNodeList fNodes = xresponse.SelectNodes("//R[@I='N']/M");

                if (fNodes.Count > 0)
                {
                    errorMessage = fNodes.Item(0).InnerText;
                }
                else
                {
                    errorExist = false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("CSOA : {0}", ex.Message);
                errorMessage = response;
            }
            return errorExist;
        }

        public static string RequestName;

        #region Dispose region

        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    availableService = null;
                }
                disposed = true;
            }
        }

        #endregion
    }
}
