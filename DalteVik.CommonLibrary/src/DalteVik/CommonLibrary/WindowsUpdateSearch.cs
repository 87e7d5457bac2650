/*
 * Runs a Windows Update check on a background task and stores the result in a client's
 * update-status business object, logging only when the key fields change. SearchAsync loads the
 * record, marks it as checking and saves it. It then queries WindowsUpdateStatus, copies counts
 * and a text listing when a search was done, and picks one status code through a priority chain.
 * That code is mapped to display text and the record is saved again. Static fields shared by every
 * call hold a lock, a first-run flag and the last logged summary. PretendWindowsUpdate reads a
 * configured expiry time to decide whether callers should report a pretend status, and clears that
 * setting once the time has passed.
 */
using System;
using System.Threading.Tasks;

using DalteVik.BusinessObject;
using DalteVik.Helper;
using System.Collections.Generic;

namespace DalteVik.CommonLibrary
{
    public class WindowsUpdateSearch
    {
        /// <summary>
        /// Static lock shared by every call and every client, so checks in this process run one at
        /// a time. Overlapping calls wait on it inside their own tasks and are not dropped.
        /// </summary>
        private static object mutex = new Object();
        /// <summary>
        /// Stays true until the first check that returns non-null status data, and that check's
        /// code is forced to CheckingUpdates. Because the field is static, the flag covers all
        /// clients, not one.
        /// </summary>
        private static bool FirstRun = true;
        /// <summary>
        /// Holds the summary string from the last logged check. It starts empty and the summary
        /// always contains a non-empty status code, so the first completed check always writes a
        /// log entry.
        /// </summary>
        private static string LastCheckStatus = "";

        /// <summary>
        /// Returns at once and does the work on a TPL task. Exceptions are caught and logged inside
        /// the task, so the caller never sees them. When pretend is true, the stored code becomes
        /// Pretending whatever the check finds.
        /// </summary>
        public static void SearchAsync(string ClientId, bool pretend)
        {
            Task.Factory.StartNew(() => // A new thread is spawned by TPL
            {
                try
                {
                    lock (mutex)
                    {
                        // The record is flagged as checking and saved before the query runs, so
                        // readers of the stored record see a check in progress while it runs.
                        boWindowsUpdateStatus boStatus = new boWindowsUpdateStatus();
                        boStatus.Load("client", ClientId);
                        boStatus.CheckingUpdates = true.ToString();
                        boStatus.Save("client", ClientId);
                        // A null result leads to the else branch, which only clears the checking
                        // flag.
                        WindowsUpdateStatus wus = WindowsUpdateStatus.CheckWindowsUpdate();

                        if (wus != null)
                        {
                            // Rolled up update status
                            DateTime Now = DateTime.Now;
                            boStatus.UpdateServiceEnabled = wus.ServiceRunning.ToString();
                            boStatus.AutomaticUpgradeEnabled = wus.AutomaticUpgradeConfigured.ToString();
                            // Counts, update time and description are replaced only when a search
                            // was done. Otherwise these fields keep whatever Load put in them.
                            if (wus.isUpdated)
                            {
                                boStatus.TotalUpdates = wus.totalUpdates.ToString();
                                boStatus.MandatoryUpdates = wus.mandatoryUpdates.Count.ToString();
                                boStatus.OptionalUpdates = wus.optionalUpdates.Count.ToString();
                                boStatus.HiddenUpdates = wus.hiddenUpdates.Count.ToString();
                                boStatus.RebootRequiringUpdates = wus.countRequiresReboot.ToString();
                                boStatus.EulaAcceptedUpdates = wus.countEulaAccepted.ToString();
                                boStatus.DownloadedUpdates = wus.countDownloaded.ToString();
                                boStatus.BetaVersionUpdates = wus.countBeta.ToString();
                                boStatus.InstalledUpdates = wus.countInstalled.ToString();
                                boStatus.UpdateTime = Now.ToString();

                                // Builds one line per update, downloaded ones first. For example,
                                // a mandatory update named X adds "[Important] X\n".
                                string updDesc = "";
                                foreach (string upd in wus.downloadedUpdates)
                                {
                                    updDesc = updDesc + string.Format("<Ready to Install> {0}\n", upd);
                                }
                                foreach (string upd in wus.mandatoryUpdates)
                                {
                                    updDesc = updDesc + string.Format("[Important] {0}\n", upd);
                                }
                                foreach (string upd in wus.optionalUpdates)
                                {
                                    updDesc = updDesc + string.Format("[Optional] {0}\n", upd);
                                }
                                foreach (string upd in wus.hiddenUpdates)
                                {
                                    updDesc = updDesc + string.Format("[Hidden] {0}\n", upd);
                                }
                                boStatus.UpdateDescription = updDesc;
                            }
                            boStatus.PendingReboot = wus.PendingReboot.ToString();
                            boStatus.MsiInstallationInProgress = wus.msiIsRunning.ToString();
                            boStatus.CheckingUpdates = false.ToString();

                            // Determine status code and description to show in lump tooltip
                            boWindowsUpdateStatus.WindowsUpdateStatusCode statusCode = boWindowsUpdateStatus.WindowsUpdateStatusCode.CheckingUpdates;
                            if (boStatus.StatusCode != boWindowsUpdateStatus.WindowsUpdateStatusCode.CheckingUpdates.ToString())
                                statusCode = boWindowsUpdateStatus.WindowsUpdateStatusCode.Out_of_Date;

                            // The first matching test wins. A stopped service or unset automatic
                            // upgrade beats an exception, which beats a pending reboot, then a
                            // running MSI install, then downloaded updates, then available ones,
                            // and otherwise Uptodate. Example: service running and configured, no
                            // exception, reboot or MSI, countDownloaded 0 and two optional updates
                            // gives UpdatesAvailable.
                            if (!wus.ServiceRunning || !wus.AutomaticUpgradeConfigured)
                                statusCode = boWindowsUpdateStatus.WindowsUpdateStatusCode.Disabled;
                            else if (wus.UpdateException)
                                statusCode = boWindowsUpdateStatus.WindowsUpdateStatusCode.WinUpdException;
                            else if (wus.PendingReboot)
                                statusCode = boWindowsUpdateStatus.WindowsUpdateStatusCode.RebootRequired;
                            else if (wus.msiIsRunning)
                                statusCode = boWindowsUpdateStatus.WindowsUpdateStatusCode.InstallingUpdates;
                            else if (wus.countDownloaded > 0)
                                statusCode = boWindowsUpdateStatus.WindowsUpdateStatusCode.WaitingToInstall;
                            else if (wus.mandatoryUpdates.Count + wus.optionalUpdates.Count + wus.hiddenUpdates.Count > 0)
                                statusCode = boWindowsUpdateStatus.WindowsUpdateStatusCode.UpdatesAvailable;
                            else statusCode = boWindowsUpdateStatus.WindowsUpdateStatusCode.Uptodate;

                            // This count includes downloaded updates. For example, 0 gives "No
                            // Windows Updates", 1 gives "1 Update" and 3 gives "3 Updates".
                            int count = wus.downloadedUpdates.Count + wus.mandatoryUpdates.Count + wus.optionalUpdates.Count + wus.hiddenUpdates.Count;
                            string statusDisplay = string.Format("{0} Update{1}", 
                                (count == 0) ? "No Windows" : count.ToString(), 
                                (count == 1) ? "" : "s");
                            // Maps each code to its tooltip text. Only the UpdatesAvailable entry
                            // depends on this check's counts.
                            Dictionary<boWindowsUpdateStatus.WindowsUpdateStatusCode, string> updateStatusCode =
                                new Dictionary<boWindowsUpdateStatus.WindowsUpdateStatusCode, string>
                                {   // We must have an entry in this map for every enumeration in WindowsUpdateStatusCode
                                    { boWindowsUpdateStatus.WindowsUpdateStatusCode.CheckingUpdates, "Checking..." },
                                    { boWindowsUpdateStatus.WindowsUpdateStatusCode.WinUpdException, "WinUpd Exception" },
                                    { boWindowsUpdateStatus.WindowsUpdateStatusCode.WaitingToInstall, "Waiting to Install" },
                                    { boWindowsUpdateStatus.WindowsUpdateStatusCode.Uptodate, "Up-to-date" },
                                    { boWindowsUpdateStatus.WindowsUpdateStatusCode.Out_of_Date, "Looking for Updates" },
                                    { boWindowsUpdateStatus.WindowsUpdateStatusCode.UpdatesAvailable, statusDisplay },
                                    { boWindowsUpdateStatus.WindowsUpdateStatusCode.InstallingUpdates, "Installing..." },
                                    { boWindowsUpdateStatus.WindowsUpdateStatusCode.RebootRequired, "Reboot Required" },
                                    { boWindowsUpdateStatus.WindowsUpdateStatusCode.Disabled, "Disabled" },
                                    { boWindowsUpdateStatus.WindowsUpdateStatusCode.Pretending, "Pretending" },
                                };

                            // Don't allow any changes on first run
                            if (!updateStatusCode.ContainsKey(statusCode) || FirstRun == true)
                            {
                                // A code absent from the map, or any code on the first completed
                                // check, is turned into CheckingUpdates, so the lookup below
                                // cannot throw. Clearing FirstRun here means only one check is
                                // held back.
                                statusCode = boWindowsUpdateStatus.WindowsUpdateStatusCode.CheckingUpdates;
                                FirstRun = false;
                            }

                            if (pretend)
                            {
                                // Applied after the first-run reset, so pretending overrides that
                                // reset as well.
                                statusCode = boWindowsUpdateStatus.WindowsUpdateStatusCode.Pretending;
                            }

                            // Final status code
                            boStatus.StatusCode = statusCode.ToString();
                            boStatus.StatusDescription = updateStatusCode[statusCode];

                            // Save and log changes
                            boStatus.Save("client", ClientId);

                            // Only these four fields decide whether a log entry is written;
                            // changes to other counts or to the description are not logged.
                            // Example: Uptodate, 0 downloaded, no MSI and no reboot give
                            // "Uptodate0FalseFalse".
                            string check = string.Format("{0}{1}{2}{3}", boStatus.StatusCode, boStatus.DownloadedUpdates, boStatus.MsiInstallationInProgress, boStatus.PendingReboot);
                            if (LastCheckStatus != check)
                            {
                                // The word "Search" appears only when this check actually searched
                                // for updates.
                                string logdesc = string.Format("Windows update status check executed with {0} status = {1}({2}) Downloaded={3} Installing={4} PendingReboot={5} ",
                                    wus.isUpdated ? "Search" : "", boStatus.StatusDescription, boStatus.StatusCode,
                                    boStatus.DownloadedUpdates, boStatus.MsiInstallationInProgress, boStatus.PendingReboot);
                                EagleLog.Write(logdesc, EagleLog.LogEntryType.Information);
                                // Updated only after the entry is written, so an unchanged summary
                                // stays silent on later checks.
                                LastCheckStatus = check;
                            }
                        }
                        else
                        {
                            // Clears the checking flag so the record does not stay marked as
                            // checking. The other fields, FirstRun and LastCheckStatus are left
                            // unchanged.
                            boStatus.CheckingUpdates = false.ToString();
                            boStatus.Save("client", ClientId);
                        }
                    }	// mutex
                }
                catch (Exception ex)
                {
                    // Any failure, including in Load or Save, ends up here. If it happens after
                    // the first save, the stored CheckingUpdates value may remain "True".
                    EagleLog.Write(ex);
                }
            });
        }

        /// <summary>
        /// Returns true while the configured expiry time has not yet passed. The expire flag is
        /// true only on the call that finds the time has passed and clears the settings.
        /// </summary>
        public static bool PretendWindowsUpdate(out bool expire)
        {
            bool pretend = false;
            expire = false;
            DateTime ExpiresOn = DateTime.MinValue;
            EagleConfiguration config = new EagleConfiguration();
            // An unset value falls back to DateTime.MinValue. An unparsable value makes TryParse
            // set ExpiresOn to MinValue. Either way the method returns false with expire false.
            DateTime.TryParse(config.Get3appsValue("eConnect", "PretendExpiryDateTime", DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss")), out ExpiresOn);
            if (ExpiresOn > DateTime.MinValue)
            {
                // The comparison is inclusive, so a call at exactly the expiry time still
                // pretends.
                if (DateTime.Now <= ExpiresOn)
                {
                    pretend = true;
                }
                else
                {
                    // Turn-off any special processing
                    config.Write3appsValue("eConnect", "SpecialProcessingHours", "0");

                    // Clear the expiry date
                    config.Write3appsValue("eConnect", "PretendExpiryDateTime", DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss"));
                    // Later calls read MinValue, so they return false without setting expire
                    // again.
                    expire = true;
                }
            }
            return pretend;
        }
    }
}
