/*
 * Creates, removes and configures local Windows accounts through the ADSI WinNT provider, binding
 * each time to the local computer's entry and looking accounts up by name under it.
 * GetUserAccountEntry turns a failed lookup into null, so callers treat a missing account as a
 * branch rather than an error. The group methods work on the built-in Administrators group, whose
 * localized name is resolved from its well-known SID before the group is found under the computer
 * entry. Every public method catches exceptions and logs them through EagleLog instead of
 * throwing, and the two group methods also report success as a bool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices;
using System.Security.Principal;
using System.Reflection;

namespace DalteVik.Helper
{
    public static class UserAccountHelper
    {
        /// <summary>
        /// Adds a local user to the target machine.
        /// </summary>
        /// <param name="user">the user id</param>
        /// <param name="password">the password</param>
        /// <param name="description">descriptive info about the user.</param>
        public static void AddLocalUser(string user, string password, string description)
        {
            // Holds the name of the last step started, so the catch block can log which ADSI call
            // failed.
            string step = string.Empty;

            try
            {
                step = "Get DirectoryEntry";
                DirectoryEntry rootEntry = new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer");

                step = "Get User";
                // An existing account is reused rather than replaced, so calling this again for
                // the same name resets its password, description, flags and lock state.
                DirectoryEntry localAccount = GetUserAccountEntry(user, rootEntry);
                if (localAccount == null)
                {
                    step = "Add User";
                    // The new child is not saved until CommitChanges below, and the settings that
                    // follow are applied to it before that commit.
                    localAccount = rootEntry.Children.Add(user, "user");
                }

                step = "Set Password";
                localAccount.Invoke("SetPassword", new object[] { password });

                step = "Set Description";
                localAccount.Invoke("Put", new object[] { "Description", description });

                // Bit values of the ADSI UserFlags property, applied below with bitwise operations
                // rather than assignment, so bits already set on the account and not named here
                // are kept.
                int ADS_UF_DONT_EXPIRE_PASSWD = 0x10000;
                int ADS_UF_ACCOUNTDISABLE = 2;
                int ADS_UF_NORMAL_ACCOUNT = 0x200;
                int ADS_UF_PASSWD_CANT_CHANGE = 64;

                step = "Get User Flags";
                int userFlags = 0;
                // When the property is absent the flags start from zero.
                if (localAccount.Properties.Contains("UserFlags")) { userFlags = (int)localAccount.Properties["UserFlags"].Value; }

                // Clear the disabled bit, then set the other three: starting from 0x2 (disabled
                // only) the steps give 0x0, 0x40, 0x240 and finally 0x10240, an enabled normal
                // account whose password does not expire and cannot be changed by the user.
                userFlags = userFlags & ~ADS_UF_ACCOUNTDISABLE;
                userFlags = userFlags | ADS_UF_PASSWD_CANT_CHANGE;
                userFlags = userFlags | ADS_UF_NORMAL_ACCOUNT;
                userFlags = userFlags | ADS_UF_DONT_EXPIRE_PASSWD;

                step = "Set User Flags";
                localAccount.Invoke("Put", new object[] { "UserFlags", userFlags });

                step = "Get Unlock Account";
                // The lock state is read through InvokeGet and written only when it is true, which
                // clears a lockout on an existing account.
                bool unlockAccount = (bool)localAccount.InvokeGet("IsAccountLocked");
                if (unlockAccount)
                {
                    step = "Set Unlock Account";
                    localAccount.InvokeSet("IsAccountLocked", new object[] { false });
                }
                
                step = "Commit Changes";
                // Saves the changes made above in one call, and for a new account this is also
                // what creates it.
                localAccount.CommitChanges();
                
                step = "Close";
                localAccount.Close();
            }
            catch (Exception ex)
            {
                // Any failure ends the method without rethrowing, and the log line carries the
                // recorded step and the full exception text.
                EagleLog.Write("AddLocalUser, Step: " + step + ", Exception: " + ex.ToString(), EagleLog.LogEntryType.Exception);
            }
        }

        /// <summary>
        /// Removes a local user from the target machine.
        /// </summary>
        /// <param name="user">the user id</param>
        public static void RemoveLocalUser(string user)
        {
            try
            {
                DirectoryEntry rootEntry = new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer");
                // A null result means no such account exists, which this method treats as nothing
                // to remove.
                DirectoryEntry localAccount = GetUserAccountEntry(user, rootEntry);

                if (localAccount == null)
                {
                    return;
                }
                rootEntry.Children.Remove(localAccount);
            }
            catch (Exception ex)
            {
                EagleLog.Write("RemoveLocalUser Exception: " + ex.ToString(), EagleLog.LogEntryType.Exception);
            }
        }

        /// <summary>
        /// Locks down the local account on the system.
        /// </summary>
        /// <param name="user">the account to be locked down</param>
        public static void LockDownLocalUser(string user)
        {
            try
            {
                // The using block disposes the wrapper after the last change, including when one
                // of the calls throws.
                using (var lsaWrapper = new LsaWrapper())
                {
                    // The rights passed deny interactive, remote interactive, service and batch
                    // logon. Network logon is the one kind left open: its deny right is removed
                    // and its allow right added.
                    lsaWrapper.AddPrivileges(user, "SeDenyInteractiveLogonRight");
                    lsaWrapper.AddPrivileges(user, "SeDenyRemoteInteractiveLogonRight");
                    lsaWrapper.AddPrivileges(user, "SeDenyServiceLogonRight");
                    lsaWrapper.AddPrivileges(user, "SeDenyBatchLogonRight");

                    lsaWrapper.RemovePrivileges(user, "SeDenyNetworkLogonRight");
                    lsaWrapper.AddPrivileges(user, "SeNetworkLogonRight");
                }
            }
            catch (Exception ex)
            {
                EagleLog.Write("LockDownLocalUser Exception: " + ex.ToString(), EagleLog.LogEntryType.Exception);
            }
        }

        /// <summary>
        /// Returns true when the account ends up in the local Administrators group, whether it was
        /// already a member or was added now. Returns false when the account or group is missing or
        /// the add fails.
        /// </summary>
        public static bool AddLocalUserToAdministratorsGroup(string user)
        {
            string step = string.Empty;

            try
            {
                step = "Getting Computer Directory Entry";
                DirectoryEntry rootEntry = new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer");

                step = "Getting User Account Entry";
                DirectoryEntry localAccount = GetUserAccountEntry(user, rootEntry);
                if (localAccount == null)
                {
                    EagleLog.Write("AddLocalUserToAdministratorsGroup User Account Not Found: " + user);
                    return false;
                }

                step = "Getting Administrators Group Name";
                // The group is found by its localized name, which GetAdminsGroupName derives from
                // the well-known SID, so the lookup does not depend on the system language.
                string adminsName = GetAdminsGroupName();

                step = "Getting Administrators Group Entry";
                DirectoryEntry adminsGroupEntry = GetAdminsGroupEntry(rootEntry, adminsName);
                if (adminsGroupEntry == null)
                {
                    EagleLog.Write("AddLocalUserToAdministratorsGroup User Group Not Found: " + adminsName);
                    return false;
                }

                step = "Getting Administrators Group Entry Members";
                // Checking membership first avoids calling Add for an account that is already a
                // member.
                if (IsUserInGroup(localAccount, adminsGroupEntry))
                {
                    return true;
                }

                step = "Adding User Entry to the Administrators Group Entry";
                // Add and Remove are ADSI group methods called by reflection, so their COM errors
                // arrive wrapped in a TargetInvocationException and are handled by this inner
                // catch.
                try
                {
                    adminsGroupEntry.Invoke("Add", new object[] { localAccount.Path });
                    adminsGroupEntry.CommitChanges();
                }
                catch (TargetInvocationException ex)
                {
                    // check to see if failure is because user is already member of group.
                    if (ex.InnerException != null && !String.IsNullOrEmpty(ex.InnerException.Message))
                    {
                        // Only an inner message containing this English text counts as already
                        // being a member. Any other failure returns false after logging.
                        if (ex.InnerException.Message.Contains("The specified account name is already a member of the local group."))
                        {
                            return true;
                        }
                    }

                    EagleLog.Write("AddLocalUserToAdministratorsGroup Failed to Add User Account '" + user + "' to User Group '" + adminsName + "'");
                    EagleLog.Write("AddLocalUserToAdministratorsGroup Exception: " + ex.Message, EagleLog.LogEntryType.Exception);
                    if (ex.InnerException != null) { EagleLog.Write("AddLocalUserToAdministratorsGroup Inner Exception: " + ex.InnerException.Message, EagleLog.LogEntryType.Exception); }
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                EagleLog.Write("AddLocalUserToAdministratorsGroup , Step: " + step + " Exception: " + ex.ToString(), EagleLog.LogEntryType.Exception);
                return false;
            }
        }

        /// <summary>
        /// Treats every case with nothing to remove as success: a missing account, a missing group
        /// or an account not in the group all return true. Only a failed removal or an exception
        /// returns false.
        /// </summary>
        public static bool RemoveLocalUserFromAdministratorsGroup(string user)
        {
            string step = string.Empty;

            try
            {
                step = "Getting Computer Directory Entry";
                DirectoryEntry rootEntry = new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer");

                step = "Getting User Account Entry";
                DirectoryEntry localAccount = GetUserAccountEntry(user, rootEntry);
                if (localAccount == null)
                {
                    return true;
                }

                step = "Getting Administrators Group Name";
                string adminsName = GetAdminsGroupName();

                step = "Getting Administrators Group Entry";
                DirectoryEntry adminsGroupEntry = GetAdminsGroupEntry(rootEntry, adminsName);
                if (adminsGroupEntry == null)
                {
                    return true;
                }

                step = "Getting Administrators Group Entry Members";
                if (!IsUserInGroup(localAccount, adminsGroupEntry))
                {
                    return true;
                }

                step = "Removing User Entry from the Administrators Group Entry";
                try
                {
                    adminsGroupEntry.Invoke("Remove", new object[] { localAccount.Path });
                    adminsGroupEntry.CommitChanges();
                }
                catch (TargetInvocationException ex)
                {
                    EagleLog.Write("RemoveLocalUserFromAdministratorsGroup Failed to Remove User Account '" + user + "' from User Group '" + adminsName + "'");
                    EagleLog.Write("RemoveLocalUserFromAdministratorsGroup Exception: " + ex.Message, EagleLog.LogEntryType.Exception);
                    if (ex.InnerException != null) { EagleLog.Write("RemoveLocalUserFromAdministratorsGroup Inner Exception: " + ex.InnerException.Message, EagleLog.LogEntryType.Exception); }
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                EagleLog.Write("RemoveLocalUserFromAdministratorsGroup, Step: " + step + " Exception: " + ex.Message, EagleLog.LogEntryType.Exception);
                return false;
            }
        }

        private static DirectoryEntry GetAdminsGroupEntry(DirectoryEntry de, string adminsName)
        {
            // Unlike GetUserAccountEntry, nothing here catches an exception from Find, so a failed
            // lookup reaches the caller's outer catch and is logged with its step.
            DirectoryEntry ret = de.Children.Find(adminsName, "group");
            return ret;
        }

        private static string GetAdminsGroupName()
        {
            // A null domain is accepted for builtin SIDs, which need no domain to be built.
            SecurityIdentifier adminSID = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            NTAccount adminAccount = (NTAccount)adminSID.Translate(typeof(NTAccount));
            // The domain part, BUILTIN in English, has another name in other languages.
            string ret = adminAccount.Value.Substring(adminAccount.Value.IndexOf('\\') + 1);
            // For "BUILTIN\Administrators" the backslash is at index 7, so "Administrators" is
            // kept. With no backslash, IndexOf gives -1 and the whole value is kept.
            return ret;
        }

        private static DirectoryEntry GetUserAccountEntry(string user, DirectoryEntry de)
        {
            DirectoryEntry ret = null;
            // Find throws when the name is not found, and the empty catch turns that, or any other
            // error from the lookup, into a null result.
            try { ret = de.Children.Find(user, "user"); }
            catch { }
            return ret;
        }

        private static bool IsUserInGroup(DirectoryEntry deUser, DirectoryEntry deGroup)
        {
            // The ADSI members method returns a collection of COM objects, and each is wrapped in
            // a DirectoryEntry so its path can be compared.
            object members = deGroup.Invoke("members", null);
            if (members != null)
            {
                if (members is System.Collections.IEnumerable)
                {
                    foreach (object member in (System.Collections.IEnumerable)members)
                    {
                        if (member != null)
                        {
                            DirectoryEntry de = new DirectoryEntry(member);
                            // Debug.WriteLine is compiled only into debug builds, so this listing
                            // of member names has no effect in release builds.
                            System.Diagnostics.Debug.WriteLine("\t" + de.Name);
                            // Paths are trimmed and lowercased so differences in case or
                            // surrounding spaces do not hide a match. The loop stops at the first
                            // match, and false means no path matched or the collection was empty,
                            // null or not enumerable.
                            if (deUser.Path.Trim().ToLower() == de.Path.Trim().ToLower())
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
