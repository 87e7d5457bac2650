/*
 * Builds the manager's combined view of client status and task status and saves both under the
 * "manager" bucket. Generate first reconciles the stored client statuses with the given bucket
 * list. It stamps each client with the newest timestamp file in its folder, then drops clients
 * whose id lacks the "client" prefix or whose last update is over 28 days old. The remaining
 * statuses are enriched in a fixed chain: NTERMS gives the terminal number, TERMINAL maps that
 * number to a store, and STORE maps the store to its long name, while CONNECTION is saved on its
 * own. Finally it builds a task status list per client, filling gaps with "No Status Reported".
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using DalteVik.VelmeDex;
using DalteVik.BusinessObject;
using DalteVik.Helper;
using System.IO.Compression;



using DalteVik.Storage;


namespace DalteVik.Task
{
    internal class GenerateMasterStatus
    {
        internal bool Generate(List<string> clientBuckets, StorageManager sm)
        {
            try
            {
                // A null or empty bucket list returns false before any collection is loaded or
                // saved, so nothing is written.
                if (clientBuckets == null || clientBuckets.Count == 0)
                    return false;

                #region Build boClientStatusCollection and boTaskStatusManagerCollection

                // Build boClientStatusCollection and boTaskStatusManagerCollection

                boClientStatusCollection bsmc = new boClientStatusCollection();
                // The stored client statuses are changed in place by every step below and saved
                // once, after all enrichment.
                bsmc.Load("manager", "manager");

                // Under a debugger, every stored client id is appended to the caller's
                // clientBuckets list, so a dev run refreshes all stored clients. This changes the
                // list the caller passed in, and every later loop, including the task status loop,
                // sees the added ids.
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    List<boClientStatus> activeClientStatuses = bsmc.GetAll();
                    foreach (boClientStatus activeClientStatus in activeClientStatuses)
                    {
                        if (!clientBuckets.Contains(activeClientStatus.ClientId))
                            clientBuckets.Add(activeClientStatus.ClientId);
                    }
                }
                else
                {
                    // Outside a debugger, stored statuses for clients that no longer have a bucket
                    // are removed, so only bucketed clients carry on.
                    List<boClientStatus> activeClientStatuses = bsmc.GetAll();
                    foreach (boClientStatus activeClientStatus in activeClientStatuses)
                    {
                        if (!clientBuckets.Contains(activeClientStatus.ClientId))
                            bsmc.Remove(activeClientStatus.ClientId);
                    }
                }

                foreach (string clientBucketName in clientBuckets)
                {

                    string clientId = clientBucketName;

                    boClientStatus bsm = new boClientStatus();
                    // Each client's own status is loaded under its client id. It is passed to bsmc
                    // only if the load leaves a non-empty ClientId.
                    bsm.Load("manager", clientId);


                    // Find the latest timestamp
                    string managerBucketPath = Path.Combine(PathHelper.GetProductSubFolderPath("manager"), clientId);
                    DateTime latestUpdateTimestamp = DateTime.MinValue;
                    // Only top-level files named like ~timestamp.~X are read and the newest parsed
                    // time wins. With no such file, the loaded ClientUpdateTimestamp is kept.
                    string[] timestampFiles = Directory.GetFiles(managerBucketPath, "~timestamp.~*", SearchOption.TopDirectoryOnly);
                    foreach (string filespec in timestampFiles)
                    {
                        string filename = Path.GetFileName(filespec);
                        if (!string.IsNullOrEmpty(filename) && filename.StartsWith("~timestamp.~", StringComparison.OrdinalIgnoreCase))
                        {
                            // Splitting on '~' gives an empty first field, then "timestamp.", then
                            // the time text, so for "~timestamp.~X" ar[2] is "X". Any further '~'
                            // in the name cuts the text there.
                            string[] ar = filename.Split('~');

                            DateTime dt = PathHelper.ParseTimeStamp(ar[2]);
                            if (dt > latestUpdateTimestamp)
                                latestUpdateTimestamp = dt;
                        }
                    }
                    if (latestUpdateTimestamp != DateTime.MinValue)
                        bsm.ClientUpdateTimestamp = latestUpdateTimestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");

                    if (!string.IsNullOrEmpty(bsm.ClientId))
                        bsmc.Add(bsm.ClientId, bsm);
                }
                // remove old clients
                List<boClientStatus> clientStatuses = bsmc.GetAll();
                // Prunes the merged set. Entries whose InstanceId lacks the "client" prefix are
                // removed, entries with an unreadable timestamp are kept but shown as "Unknown",
                // and entries older than 28 days are removed.
                for (int i = 0; i < clientStatuses.Count; i++)
                {
                    if (!clientStatuses[i].BusinessObjectDetail.InstanceId.StartsWith("client"))
                    {
                        bsmc.Remove(clientStatuses[i].BusinessObjectDetail.InstanceId);
                        continue;
                    }
                    DateTime dt = DateTime.MinValue;
                    bool valid = DateTime.TryParse(clientStatuses[i].ClientUpdateTimestamp, out dt);
                    // MinValue and MaxValue count as unreadable too. Such an entry stays with the
                    // text "Unknown" and skips the age check.
                    if (!valid || dt == DateTime.MinValue || dt == DateTime.MaxValue)
                    {
                        clientStatuses[i].ClientUpdateTimestamp = "Unknown";
                        continue;
                    }
                    // Age is measured against local now, matching the local-time text written
                    // above. For example, a client last seen 30 days ago gives TotalDays 30 > 28
                    // and is dropped, while one seen exactly 28 days ago stays.
                    if (DateTime.Now.Subtract(dt).TotalDays > 28)
                    {
                        // The client has not synced in the last 28 Days
                        bsmc.Remove(clientStatuses[i].BusinessObjectDetail.InstanceId);
                        // The bucket is deleted through the StorageManager only when the client is
                        // in clientBuckets; otherwise the stale status is just removed from the
                        // collection.
                        if (clientBuckets.Contains(clientStatuses[i].ClientId))
                            sm.DeleteBucket(clientStatuses[i].ClientId);

                    }
                }

                // Add the latest NT Files
                string nTermsFile = Path.Combine(PathHelper.GetProductSubFolderPath("manager"), "manager\\NTERMS");
                // Without the NTERMS file, the Nta fields keep whatever values were loaded.
                if (File.Exists(nTermsFile))
                {
                    clientStatuses = bsmc.GetAll();
                    string[] lines = File.ReadAllLines(nTermsFile);
                    List<boNTermsEntry> nTerms = new List<boNTermsEntry>();
                    foreach (string line in lines)
                    {
                        string nTerm = line;
                        boNTermsEntry bne = boNTermsEntry.ParseNTermsRecord(nTerm);
                        // Only entries that parse and are active are candidates for matching.
                        if (bne != null && bne.IsActive)
                            nTerms.Add(bne);
                    }
                    foreach (boClientStatus bsm in clientStatuses)
                    {
                        bool found = false;
                        boNTermsEntry foundBne = null;
                        // Each client takes the first matching entry in file order.
                        foreach (boNTermsEntry bne in nTerms)
                        {
                            // Entries under either fixed address prefix are matched by last octet,
                            // compared as numbers against EagleClientDhcpTerminal. For example, an
                            // entry ending in .5 matches a client whose value is "5" or "05", and
                            // the terminal shown is that octet text.
                            if (bne.IP_Address.StartsWith("777.777.777.") || bne.IP_Address.StartsWith("888.888.888."))
                            {
                                string[] ar1 = bne.IP_Address.Split('.');
                                int lastOctet = 0;
                                int clientLastOctet = 0;
                                int.TryParse(ar1[3], out lastOctet);
                                int.TryParse(bsm.EagleClientDhcpTerminal, out clientLastOctet);

                                if (lastOctet == clientLastOctet)
                                {
                                    bsm.NtaE4wTerminal = ar1[3];
                                    found = true;
                                }
                            }
                            else
                            {
                                if ((" " + bsm.IPAddresses + " ").Contains(" " + bne.IP_Address + " "))
                                {
                                    bsm.NtaE4wTerminal = bne.E4W_Terminal.ToString();
                                    found = true;
                                }
                            }
                            if (found)
                            {
                                foundBne = bne;
                                break;
                            }
                        }
                        if (found && foundBne != null)
                        {
                            // Removing the matched entry stops a later client from claiming it.
                            // Each NTERMS entry thus maps to at most one client: the first one in
                            // GetAll order that matches.
                            nTerms.Remove(foundBne);

                            // Terminal types without a case here leave NtaType empty.
                            switch (foundBne.TerminalType)
                            {
                                case boNTermsEntry.TerminalTypeEnum.E4W:
                                    bsm.NtaType = "E4W";
                                    break;
                                case boNTermsEntry.TerminalTypeEnum.E4W_DHCP:
                                    bsm.NtaType = "E4W DHCP";
                                    break;
                                case boNTermsEntry.TerminalTypeEnum.E4W_ThinClient:
                                    bsm.NtaType = "E4W Thin Client";
                                    break;
                                case boNTermsEntry.TerminalTypeEnum.MobileDevice:
                                    bsm.NtaType = "Eagle RF/Mobile";
                                    break;
                                case boNTermsEntry.TerminalTypeEnum.AccessPoint:
                                    bsm.NtaType = "Access Point";
                                    break;
                                default:
                                    bsm.NtaType = string.Empty;
                                    break;
                            }
                            bsm.NtaComment = foundBne.Comment;
                            string na = string.Empty;
                            // Only positive terminal numbers are kept, separated by spaces: {3, 0,
                            // 7} gives "3 7".
                            foreach (int t in foundBne.NA_Terminals)
                            {
                                if (t > 0)
                                {
                                    na = na + t.ToString() + " ";
                                }
                            }
                            bsm.NtaNaTerminals = na.Trim();
                            bsmc.Add(bsm.ClientId, bsm);
                        }
                        else
                        {
                            // A client with no match has all four Nta fields cleared, so loaded
                            // values are not carried into the saved status.
                            bsm.NtaType = string.Empty;
                            bsm.NtaComment = string.Empty;
                            bsm.NtaE4wTerminal = string.Empty;
                            bsm.NtaNaTerminals = string.Empty;
                            bsmc.Add(bsm.ClientId, bsm);
                        }
                    }
                }

                // Add store name
                string terminalFile = Path.Combine(PathHelper.GetProductSubFolderPath("manager"), "manager\\TERMINAL");
                // Store mapping reads the NtaE4wTerminal set in the NTERMS step, so it must run
                // after it. Lines with fewer than 32 pipe fields are skipped; field 0 is the
                // terminal and field 3 the store.
                if (File.Exists(terminalFile))
                {
                    clientStatuses = bsmc.GetAll();
                    string[] lines = File.ReadAllLines(terminalFile);

                    foreach (string line in lines)
                    {
                        string term = line;
                        string[] ar = term.Split('|');
                        if (ar.Length >= 32)
                        {
                            foreach (boClientStatus bsm in clientStatuses)
                            {
                                if (ar[0] == bsm.NtaE4wTerminal)
                                {
                                    bsm.EagleStore = ar[3];
                                    bsmc.Add(bsm.ClientId, bsm);
                                }
                            }
                        }
                    }
                }

                // Connection
                boConnectionCollection connectionCollection = new boConnectionCollection("034D2B40-1981-4071-8949-0EA7017D1775");
                string connectionsFile = Path.Combine(PathHelper.GetProductSubFolderPath("manager"), "manager\\CONNECTION");
                // Connections are rebuilt into a new collection, keyed by field 0 of each line
                // with at least 12 pipe fields, and saved. If the CONNECTION file is missing, the
                // stored collection is deleted instead, so the saved state follows the file.
                if (File.Exists(connectionsFile))
                {
                    string[] lines = File.ReadAllLines(connectionsFile);
                    foreach (string line in lines)
                    {
                        string[] ar = line.Split('|');
                        if (ar.Length >= 12)
                        {
                            boConnection c = boConnection.ParsBeakion(ar);
                            if (c != null)
                                connectionCollection.Add(ar[0], c);
                        }
                    }
                    connectionCollection.Save("manager", "manager");
                }
                else
                {
                    connectionCollection.Delete("manager", "manager");
                }

                // Add store long name
                string storeFile = Path.Combine(PathHelper.GetProductSubFolderPath("manager"), "manager\\STORE");
                // Long names key on the EagleStore set in the TERMINAL step, so this must run
                // after it. In a line with at least 12 fields, field 0 is the store and field 1
                // its long name.
                if (File.Exists(storeFile))
                {
                    clientStatuses = bsmc.GetAll();
                    string[] lines = File.ReadAllLines(storeFile);

                    foreach (string line in lines)
                    {
                        string s = line;
                        string[] ar = s.Split('|');
                        if (ar.Length >= 12)
                        {
                            foreach (boClientStatus bsm in clientStatuses)
                            {
                                if (ar[0] == bsm.EagleStore)
                                {
                                    bsm.EagleStoreNameLong = ar[1];
                                    bsmc.Add(bsm.ClientId, bsm);
                                }
                            }
                        }
                    }
                }

                // Client statuses are saved before task statuses are built. An exception after
                // this point leaves them saved while the task status is not, and Generate returns
                // false.
                bsmc.Save("manager", "manager");
                #endregion

                #region Load the TaskStatusManager from the status directory
                boTaskDetailCollection taskListCollection = new boTaskDetailCollection();
                // The manager's task list defines which tasks every client is expected to report.
                taskListCollection.Load("manager", "manager");

                boTaskStatusManagerCollection tsmc = new boTaskStatusManagerCollection();

                // Only under a debugger are previously saved task statuses loaded first. Otherwise
                // the result holds only the clients handled in the loop below.
                if (System.Diagnostics.Debugger.IsAttached)
                    // Look for status in dev environment
                    tsmc.Load("manager", "manager");

                foreach (string clientBucketName in clientBuckets)
                {

                    string clientId = clientBucketName;

                    // Load each tasklist and see if they have all the tasks.
                    boTaskStatusCollection tsc = new boTaskStatusCollection();
                    // A client with a stored task status list gets one "No Status Reported" entry
                    // for each manager task it lacks. Tasks it reports that the manager doesn't
                    // list are kept.
                    if (tsc.Load("manager", clientId))
                    {
                        // Add tasks at the manager that are not present at the client.
                        List<boTaskDetail> taskDetails = taskListCollection.GetAll();
                        foreach (boTaskDetail taskDetail in taskDetails)
                        {
                            if (!tsc.Contains(taskDetail.TaskId))
                            {
                                boTaskStatus ts = new boTaskStatus();
                                ts.ClientId = clientId;
                                ts.TaskId = taskDetail.TaskId;
                                ts.Status = "No Status Reported";
                                tsc.Add(ts.TaskId, ts);
                            }
                        }
                        tsmc.Add(clientId, tsc);
                    }
                    else if (bsmc.Contains(clientId))
                    {
                        // A known client that has not reported any task status.
                        if (Debugger.IsAttached && tsmc.Contains(clientId))
                            // Keep the status loaded for the manager in the dev environment
                            continue;

                        // A client without a stored list, but still in the client status
                        // collection after pruning, gets "No Status Reported" for every manager
                        // task. A bucket that is in neither gets no entry.
                        List<boTaskDetail> taskDetails = taskListCollection.GetAll();
                        foreach (boTaskDetail taskDetail in taskDetails)
                        {
                            boTaskStatus ts = new boTaskStatus();
                            ts.ClientId = clientId;
                            ts.TaskId = taskDetail.TaskId;
                            ts.Status = "No Status Reported";
                            tsc.Add(ts.TaskId, ts);
                        }
                        tsmc.Add(clientId, tsc);
                    }
                }

                // Saves the assembled per-client task statuses under the manager bucket.
                tsmc.Save("manager", "manager");
                #endregion

                return true;
            }
            catch (Exception e)
            {
                // Any exception is logged and turned into false; saves made before it are not
                // undone.
                EagleLog.Write(e.ToString());
                return false;
            }
        }
    }
}
