/*
 * Manages one LSA policy handle and uses it to list, grant and revoke account rights on the local
 * machine or a named one. The constructor opens the handle with full policy access, and every
 * other method depends on it. Calls therefore only work between a successful construction and
 * Dispose, after which the handle is zero. Grant and revoke first turn the account name into a SID
 * through a private lookup, then pass that SID with a one-element rights array built by the same
 * string helper. Each failing LSA status is mapped the same way: access denied and the low-memory
 * codes become their .NET exceptions, and all others become a Win32Exception.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.Permissions;

namespace DalteVik.Helper
{
    /// <summary>
    /// Wrapper class for all the LSA unmanaged code.
    /// </summary>
    public sealed class LsaWrapper : IDisposable
    {

        #region Public Constructors

        /// <summary>
        /// Opens up the LSA policy handle on the local system
        /// </summary>
        public LsaWrapper()
            : this(null)
        {
        }

        /// <summary>
        /// Opens up the LSA policy handle on the specified system
        /// </summary>
        /// <param name="systemName">Name of the system to open the policy handle on</param>
        public LsaWrapper(string systemName)
        {
            // All pointer fields are zero, so the block carries no name, root or descriptor; only
            // Length is set, to the marshaled size of the struct.
            LSA_OBJECT_ATTRIBUTES objectAttributes;
            objectAttributes.RootDirectory = IntPtr.Zero;
            objectAttributes.ObjectName = IntPtr.Zero;
            objectAttributes.Attributes = 0;
            objectAttributes.SecurityDescriptor = IntPtr.Zero;
            objectAttributes.SecurityQualityOfService = IntPtr.Zero;
            objectAttributes.Length = Marshal.SizeOf(typeof(LSA_OBJECT_ATTRIBUTES));

            lsaHandle = IntPtr.Zero;
            LSA_UNICODE_STRING[] system = null;
            uint accessMask;

            // A null name leaves the system array null, which opens the policy on the local
            // machine; any other name is wrapped as a one-element counted string.
            if (systemName != null)
            {
                system = new LSA_UNICODE_STRING[1];
                system[0] = InitLsaString(systemName);
            }
            accessMask = (uint)Access.POLICY_ALL_ACCESS;

            // Status 0 means success, and the handle is then kept for all later calls. Access
            // denied becomes UnauthorizedAccessException and the two memory codes become
            // OutOfMemoryException. Any other code is converted from NTSTATUS to a Win32 error
            // code for Win32Exception.
            uint ret = Win32Sec.LsaOpenPolicy(system, ref objectAttributes, (int)accessMask, out lsaHandle);
            if (ret == 0)
                return;
            if (ret == STATUS_ACCESS_DENIED)
            {
                throw new UnauthorizedAccessException();
            }
            if (ret == STATUS_INSUFFICIENT_RESOURCES || ret == STATUS_NO_MEMORY)
            {
                throw new OutOfMemoryException();
            }
            throw new Win32Exception(Win32Sec.LsaNtStatusToWinError((int)ret));
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Enumerates the users that have the specified privilege
        /// </summary>
        /// <param name="privilege">Privilege's name where the users need to be enumerated</param>
        /// <returns>An array of string users having the specified privilege</returns>
        public string[] GetUsersWithPrivilege(string privilege)
        {
            LSA_UNICODE_STRING[] privileges = new LSA_UNICODE_STRING[1];
            privileges[0] = InitLsaString(privilege);

            IntPtr buffer;
            int entriesRead;
            uint ret = Win32Sec.LsaEnumerateAccountsWithUserRight(lsaHandle, privileges, out buffer, out entriesRead);
            // STATUS_NO_MORE_ENTRIES is not treated as an error; with zero entries read it leads
            // to the empty array below.
            if (ret != 0 && ret != STATUS_NO_MORE_ENTRIES)
            {
                if (ret == STATUS_ACCESS_DENIED)
                {
                    throw new UnauthorizedAccessException();
                }
                else if (ret == STATUS_INSUFFICIENT_RESOURCES || ret == STATUS_NO_MEMORY)
                {
                    throw new OutOfMemoryException();
                }
                else
                {
                    throw new Win32Exception(Win32Sec.LsaNtStatusToWinError((int)ret));
                }
            }
            // When no account holds the right, an empty array is returned before any SID lookup is
            // made.
            if (entriesRead == 0)
                return (new string[0]);

            LSA_ENUMERATION_INFORMATION[] lsaInfo = new LSA_ENUMERATION_INFORMATION[entriesRead];
            // The returned buffer is a contiguous array of LSA_ENUMERATION_INFORMATION records,
            // each holding one SID pointer. The loop steps by the marshaled record size: in a
            // 64-bit process that is 8 bytes, so entry 2 is read at buffer + 16.
            long elemOffset = buffer.ToInt64();
            for (int i = 0; i < entriesRead; i++, elemOffset += Marshal.SizeOf(typeof(LSA_ENUMERATION_INFORMATION)))
            {
                lsaInfo[i] = (LSA_ENUMERATION_INFORMATION)Marshal.PtrToStructure(
                    new IntPtr(elemOffset), typeof(LSA_ENUMERATION_INFORMATION));
            }

            IntPtr pRefDomains;
            IntPtr pNames;
            // Because each record is a single SID pointer, the raw buffer already is an array of
            // SIDs and is passed directly to LsaLookupSids for name translation.
            ret = Win32Sec.LsaLookupSids(lsaHandle, lsaInfo.Length, buffer, out pRefDomains, out pNames);

            // Some SIDs not mapped, e.g. of a deleted account, is a partial success, not a failure.
            if (ret != 0 && ret != STATUS_SOME_NOT_MAPPED)
            {
                if (ret == STATUS_ACCESS_DENIED)
                {
                    throw new UnauthorizedAccessException();
                }
                else if (ret == STATUS_INSUFFICIENT_RESOURCES || ret == STATUS_NO_MEMORY)
                {
                    throw new OutOfMemoryException();
                }
                else
                {
                    throw new Win32Exception(Win32Sec.LsaNtStatusToWinError((int)ret));
                }
            }

            // The names come back in the same order as the SIDs, so users[i] belongs to SID i.
            string[] users = new string[entriesRead];
            LSA_TRANSLATED_NAME[] lsaNames = new LSA_TRANSLATED_NAME[entriesRead];
            elemOffset = pNames.ToInt64();
            for (int i = 0; i < entriesRead; i++, elemOffset += Marshal.SizeOf(typeof(LSA_TRANSLATED_NAME)))
            {
                lsaNames[i] = (LSA_TRANSLATED_NAME)Marshal.PtrToStructure(new IntPtr(elemOffset), typeof(LSA_TRANSLATED_NAME));
                LSA_UNICODE_STRING name = lsaNames[i].Name;
                // Name.Length counts bytes, so halving it gives characters; for example, 10 bytes
                // give a 5-character name. Only the account name is kept, without the domain that
                // DomainIndex refers to.
                users[i] = name.Buffer.Substring(0, name.Length / 2);
            }

            // All three LSA buffers are freed only after every name has been copied into managed
            // strings.
            Win32Sec.LsaFreeMemory(buffer);
            Win32Sec.LsaFreeMemory(pRefDomains);
            Win32Sec.LsaFreeMemory(pNames);
            return users;
        }

        /// <summary>
        /// Add the specified privileges to an existing account
        /// </summary>
        /// <param name="account">Account to which privileges need to be granted</param>
        /// <param name="privilege">Privilege to grant</param>
        public void AddPrivileges(string account, string privilege)
        {
            // The SID returned here lives in LSA-allocated lookup memory, so tSids and tDomains
            // are freed only after LsaAddAccountRights has used it.
            IntPtr tSids = IntPtr.Zero;
            IntPtr tDomains = IntPtr.Zero;
            IntPtr pSid = this.GetSIDInformation(account, out tSids, out tDomains);

            LSA_UNICODE_STRING[] privileges = new LSA_UNICODE_STRING[1];
            privileges[0] = InitLsaString(privilege);

            // Grants one right per call; the trailing 1 is the element count of the privileges
            // array.
            uint ret = Win32Sec.LsaAddAccountRights(lsaHandle, pSid, privileges, 1);
            Win32Sec.LsaFreeMemory(tSids);
            Win32Sec.LsaFreeMemory(tDomains);
            if (ret == 0)
            {
                // Success is reported on the console only when WriteToConsole has been set to
                // true.
                if (this._writeToConsole)
                {
                    Console.WriteLine("Added: {0} to {1} successfully.", account, privilege);
                }
            }
            else
            {
                if (ret == STATUS_ACCESS_DENIED)
                {
                    throw new UnauthorizedAccessException();
                }
                else if (ret == STATUS_INSUFFICIENT_RESOURCES || ret == STATUS_NO_MEMORY)
                {
                    throw new OutOfMemoryException();
                }
                else
                {
                    throw new Win32Exception(Win32Sec.LsaNtStatusToWinError((int)ret));
                }
            }
        }

        /// <summary>
        /// Removes the specified privileges from an existing account
        /// </summary>
        /// <param name="account">Account from which privileges need to be removed</param>
        /// <param name="privilege">Privilege to remove</param>
        public void RemovePrivileges(string account, string privilege)
        {
            // As in AddPrivileges, the lookup buffers stay allocated until the SID has been passed
            // to LsaRemoveAccountRights.
            IntPtr tSids = IntPtr.Zero;
            IntPtr tDomains = IntPtr.Zero;
            IntPtr pSid = this.GetSIDInformation(account, out tSids, out tDomains);

            LSA_UNICODE_STRING[] privileges = new LSA_UNICODE_STRING[1];
            privileges[0] = InitLsaString(privilege);

            // Passing false keeps the account's other rights, so only the listed right is removed.
            uint ret = Win32Sec.LsaRemoveAccountRights(lsaHandle, pSid, false, privileges, 1);
            Win32Sec.LsaFreeMemory(tSids);
            Win32Sec.LsaFreeMemory(tDomains);
            // STATUS_OBJECT_NAME_NOT_FOUND is accepted along with 0, so that status also prints
            // the success message and does not throw.
            if ((ret == 0) || (ret == STATUS_OBJECT_NAME_NOT_FOUND))
            {
                if (this._writeToConsole)
                {
                    Console.WriteLine("Removed: {0} from {1} successfully.", account, privilege);
                }
            }
            else
            {
                if (ret == STATUS_ACCESS_DENIED)
                {
                    throw new UnauthorizedAccessException();
                }
                else if (ret == STATUS_INSUFFICIENT_RESOURCES || ret == STATUS_NO_MEMORY)
                {
                    throw new OutOfMemoryException();
                }
                else
                {
                    throw new Win32Exception(Win32Sec.LsaNtStatusToWinError((int)ret));
                }
            }
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Closes the LSA policy handle
        /// </summary>
        public void Dispose()
        {
            // Zeroing the handle after LsaClose makes any later Dispose call skip the close,
            // including the one made from the finalizer.
            if (lsaHandle != IntPtr.Zero)
            {
                Win32Sec.LsaClose(lsaHandle);
                lsaHandle = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the handle when Dispose was never called; after Dispose, SuppressFinalize stops
        /// this from running.
        /// </summary>
        ~LsaWrapper()
        {
            Dispose();
        }
        #endregion

        #region Private/Internal Methods

        /// <summary>
        /// Looks up one account name and returns the SID pointer from the first translated entry.
        /// The caller owns tSids and tDomains and must free both with LsaFreeMemory after using the
        /// SID. A non-zero status throws Win32Exception with the converted error code.
        /// </summary>
        private IntPtr GetSIDInformation(string account, out IntPtr tSids, out IntPtr tDomains)
        {
            LSA_UNICODE_STRING[] names = new LSA_UNICODE_STRING[1];
            tSids = IntPtr.Zero;
            tDomains = IntPtr.Zero;
            names[0] = InitLsaString(account);
            LSA_TRANSLATED_SID2 lts2 = new LSA_TRANSLATED_SID2();
            lts2.Sid = IntPtr.Zero;

            int ret = Win32Sec.LsaLookupNames2(lsaHandle, 0x80000000, 1, names, ref tDomains, ref tSids);
            if (ret != 0)
                throw new Win32Exception(Win32Sec.LsaNtStatusToWinError(ret));

            // Only one name was passed, so only the first LSA_TRANSLATED_SID2 in tSids is read.
            lts2 = (LSA_TRANSLATED_SID2)Marshal.PtrToStructure(tSids, typeof(LSA_TRANSLATED_SID2));
            return lts2.Sid;
        }

        /// <summary>
        /// Builds a counted UTF-16 string in which Length is the byte count and MaximumLength adds
        /// room for one more character. For "SeServiceLogonRight" (19 characters), Length is 38 and
        /// MaximumLength is 40. The 0x7ffe limit keeps both within a ushort: 0x7ffe characters give
        /// 0xfffc bytes, and adding 2 gives 0xfffe.
        /// </summary>
        private static LSA_UNICODE_STRING InitLsaString(string s)
        {
            // Unicode strings are max 32KB
            if (s.Length > 0x7ffe)
                throw new ArgumentException("String too long");
            LSA_UNICODE_STRING lus = new LSA_UNICODE_STRING();
            lus.Buffer = s;
            lus.Length = (ushort)(s.Length * sizeof(char));
            lus.MaximumLength = (ushort)(lus.Length + sizeof(char));
            return lus;
        }
        #endregion

        #region Handshake Variables
        /// <summary>
        /// Off by default and set only through WriteToConsole, which has no getter.
        /// </summary>
        bool _writeToConsole = false;
        /// <summary>
        /// Write to console
        /// </summary>
        public bool WriteToConsole
        {
            set
            {
                _writeToConsole = value;
            }
        }
        /// <summary>
        /// Policy handle opened by the constructor and used by every LSA call; it is zero once
        /// Dispose has run.
        /// </summary>
        IntPtr lsaHandle;
        enum Access : int
        {
            POLICY_READ = 0x20006,
            POLICY_ALL_ACCESS = 0x00F0FFF,
            POLICY_EXECUTE = 0X20801,
            POLICY_WRITE = 0X207F8
        }
        /// <summary>
        /// NTSTATUS values, compared against the uint results of the LSA calls.
        /// </summary>
        private const uint STATUS_ACCESS_DENIED = 0xc0000022;
        private const uint STATUS_INSUFFICIENT_RESOURCES = 0xc000009a;
        private const uint STATUS_NO_MEMORY = 0xc0000017;
        private const uint STATUS_NO_MORE_ENTRIES = 0x8000001a;
        private const uint STATUS_NO_SUCH_PRIVILEGE = 0xc0000060;
        private const uint STATUS_OBJECT_NAME_NOT_FOUND = 0xc0000034;
        private const uint STATUS_SOME_NOT_MAPPED = 0x00000107;
        private struct LSA_REFERENCED_DOMAIN_LIST
        {
            internal uint Entries;
            internal LSA_TRUST_INFORMATION Domains;
        }
        /// <summary>
        /// Field order and types follow the native layouts, because these structs are read out of
        /// LSA memory with Marshal.PtrToStructure.
        /// </summary>
        private struct LSA_TRANSLATED_NAME
        {
            internal SidNameUse Use;
            internal LSA_UNICODE_STRING Name;
            internal int DomainIndex;
        }
        private struct LSA_TRANSLATED_SID2
        {
            internal SidNameUse Use;
            internal IntPtr Sid;
            internal int DomainIndex;
            uint Flags;
        }
        /// <summary>
        /// Numbering starts at 1, so the following members take the values 2 through 9.
        /// </summary>
        enum SidNameUse : int
        {
            User = 1,
            Group,
            Domain,
            Alias,
            KnownGroup,
            DeletedAccount,
            Invalid,
            Unknown,
            Computer
        }
        private struct LSA_TRUST_INFORMATION
        {
            internal LSA_UNICODE_STRING Name;
            internal IntPtr Sid;
        }
        private struct LSA_ENUMERATION_INFORMATION
        {
            internal IntPtr PSid;
        }
        private struct LSA_SID
        {
            internal uint Sid;
        }
        #endregion

    }
}
