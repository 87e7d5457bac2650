/*
 * Declares the marshaling layouts and advapi32 entry points for the LSA policy API. A handle from
 * LsaOpenPolicy is passed to the enumeration, lookup and rights calls and is released with
 * LsaClose. Buffers that those calls return through out pointers are released with LsaFreeMemory.
 * The LSA calls return NTSTATUS codes, and LsaNtStatusToWinError turns them into Win32 error
 * codes.
 */
using System;
using System.Runtime.InteropServices;

namespace DalteVik.Helper
{
    /// <summary>
    /// A counted UTF-16 string as the LSA functions take and return it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LSA_UNICODE_STRING
    {
        /// <summary>
        /// Length and MaximumLength count bytes, not characters, so a string of n UTF-16 characters
        /// has a Length of 2n.
        /// </summary>
        public ushort Length;
        public ushort MaximumLength;
        /// <summary>
        /// The string reaches native code as a pointer to UTF-16 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Buffer;
    }

    /// <summary>
    /// Field order and widths follow the native layout, so each IntPtr member takes 4 or 8 bytes
    /// depending on process bitness.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LSA_OBJECT_ATTRIBUTES
    {
        public int Length;
        public IntPtr RootDirectory;
        public IntPtr ObjectName;
        public int Attributes;
        public IntPtr SecurityDescriptor;
        public IntPtr SecurityQualityOfService;
    }

    /// <summary>
    /// The advapi32 LSA policy functions that LsaWrapper calls.
    /// </summary>
    internal static class Win32Sec
    {
        /// <summary>
        /// SystemName is an array so that null can be passed, which opens the policy of the local
        /// system.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint LsaOpenPolicy(LSA_UNICODE_STRING[] SystemName, ref LSA_OBJECT_ATTRIBUTES ObjectAttributes, int AccessMask, out IntPtr PolicyHandle);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint LsaEnumerateAccountsWithUserRight(IntPtr PolicyHandle, LSA_UNICODE_STRING[] UserRights, out IntPtr EnumerationBuffer, out int CountReturned);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint LsaLookupSids(IntPtr PolicyHandle, int Count, IntPtr Sids, out IntPtr ReferencedDomains, out IntPtr Names);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int LsaLookupNames2(IntPtr PolicyHandle, uint Flags, uint Count, LSA_UNICODE_STRING[] Names, ref IntPtr ReferencedDomains, ref IntPtr Sids);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint LsaAddAccountRights(IntPtr PolicyHandle, IntPtr AccountSid, LSA_UNICODE_STRING[] UserRights, int CountOfRights);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint LsaRemoveAccountRights(IntPtr PolicyHandle, IntPtr AccountSid, bool AllRights, LSA_UNICODE_STRING[] UserRights, int CountOfRights);

        /// <summary>
        /// Takes the NTSTATUS value returned by the LSA functions above.
        /// </summary>
        [DllImport("advapi32.dll")]
        internal static extern int LsaNtStatusToWinError(int Status);

        [DllImport("advapi32.dll")]
        internal static extern int LsaFreeMemory(IntPtr Buffer);

        [DllImport("advapi32.dll")]
        internal static extern int LsaClose(IntPtr PolicyHandle);
    }
}
