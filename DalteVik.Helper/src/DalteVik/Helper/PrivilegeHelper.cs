/*
 * Enables a named privilege in a process's access token through P/Invoke into advapi32 and
 * kernel32, and separately opens a directory's ACL to everyone. SetPrivilegeByProcess opens the
 * token of a given process handle with query and adjust rights and passes it to
 * SetPrivilegeByToken. SetPrivilegeByToken looks the privilege name up as a LUID and enables it
 * with AdjustTokenPrivileges. Both methods report failure as false, whether a Win32 call returns
 * false or an exception is thrown. GrantFullFileAccessToEveryone does not use the token code: it
 * adds an allow rule for the world SID to a directory's access control list.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;


namespace DalteVik.Helper
{
    public class PrivilegeHelper
    {

        /// <summary>
        /// Pack = 1 lays out a TOKEN_PRIVILEGES holding exactly one LUID_AND_ATTRIBUTES entry, in
        /// 16 bytes with no padding: the 4-byte count, the 8-byte LUID, then the 4-byte attribute
        /// flags.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        /// <summary>
        /// Attribute value placed in TokPriv1Luid.Attr to turn the privilege on.
        /// </summary>
        internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
        /// <summary>
        /// Access rights OR-ed together when the token is opened; the adjust right is what
        /// AdjustTokenPrivileges needs.
        /// </summary>
        internal const int TOKEN_QUERY = 0x00000008;
        internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        /// <summary>
        /// Privilege names a caller can pass as the privilege name argument.
        /// </summary>
        internal const String SE_DEBUG_NAME = "SeDebugPrivilege";
        internal const String SE_ASSIGNPRIMARYTOKEN_NAME = "SeAssignPrimaryTokenPrivilege";

        internal const String SE_TIME_ZONE_NAMETEXT = "SeTimeZonePrivilege";

        /// <summary>
        /// SetLastError = true on these imports lets a caller read the Win32 error with
        /// Marshal.GetLastWin32Error after a false return.
        /// </summary>
        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall,
           ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        /// <summary>
        /// Returns the pseudo-handle of the current process, which a caller can pass to
        /// SetPrivilegeByProcess; the pseudo-handle needs no closing.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        /// <summary>
        /// A null host makes the lookup run on the local system; the LUID is written through pluid.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool LookupPrivilegeValue(string host, string name,
            ref long pluid);

        /// <summary>
        /// Set a privilege by process. 
        /// </summary>
        /// <param name="process">Target process.</param>
        /// <param name="priviligeName">Privilege name.</param>
        /// <returns>Success or fail.</returns>
        public static bool SetPrivilegeByProcess(IntPtr process, string priviligeName)
        {
            // An exception, such as a failure to load or marshal a native call, becomes a false
            // result.
            try
            {
                //  Obtain own process token with requested access.
                //  TOKEN_QUERY | TOKEN_ADJUST_PRIVILEGES
                IntPtr hToken = IntPtr.Zero;

                // On success the token handle is written into hToken; on failure hToken stays
                // IntPtr.Zero and the method returns false at once.
                bool result = OpenProcessToken(process,
                               TOKEN_QUERY |
                               TOKEN_ADJUST_PRIVILEGES, ref hToken);
                if (!result)
                {
                    return result;
                }

                // The token is changed in place, so the enabled privilege applies to the process
                // that owns it.
                result = SetPrivilegeByToken(hToken, priviligeName);
                return result;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Set priviledge by the token
        /// </summary>
        /// <param name="token">obtained from OpenProcessToken</param>
        /// <param name="privilegeName">The privilege which want to set</param>
        /// <returns></returns>
        public static bool SetPrivilegeByToken(IntPtr token, string privilegeName)
        {
            try
            {
                // One entry with the enabled attribute; Luid starts at 0 and is filled in by the
                // lookup below.
                TokPriv1Luid tp = new TokPriv1Luid();
                tp.Count = 1;
                tp.Luid = 0;
                tp.Attr = SE_PRIVILEGE_ENABLED;

                //  Retrieve the privilege unique id
                bool result = LookupPrivilegeValue(null, privilegeName, ref tp.Luid);

                // An unknown privilege name fails here, before the token is touched.
                if (!result)
                {
                    return result;
                }

                //  Enable the privilege.            	
                result = AdjustTokenPrivileges(token, false, ref tp, 0,
                                IntPtr.Zero, IntPtr.Zero);

                // The result is the raw return of AdjustTokenPrivileges, called with disall false
                // so that only tp is applied, and with a zero length and null pointers so that no
                // previous state is returned.
                return result;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Adds a FullControl allow rule for the world SID to the directory at fullPath.
        /// ContainerInherit and ObjectInherit together with NoPropagateInherit make the rule apply
        /// to the directory itself and its direct subfolders and files, but not to anything deeper.
        /// </summary>
        public static  bool GrantFullFileAccessToEveryone(string fullPath)
        {
            // Retrieve DirectorySecurity for the existing directory
            DirectoryInfo dInfo = new DirectoryInfo(fullPath);

            // Reading the ACL is outside the try, so a missing path or a denied read throws to the
            // caller instead of returning.
            DirectorySecurity dSecurity =dInfo.GetAccessControl();
            // Add the FileSystemAccessRule.
            dSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow));
            // Set the new access settings.
            try
            {
                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception)
            {
                // Failing to grant full FS access shouldn't stop things.
            }
            // True here only means the rule was built and added; it does not show that
            // SetAccessControl succeeded.
            return true;
        }
    }
}
