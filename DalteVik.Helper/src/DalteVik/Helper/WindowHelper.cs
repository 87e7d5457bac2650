/*
 * Wraps Win32 window, desktop and shell calls. A desktop handle, either the current thread's or
 * one opened with OpenDesktop and DESKTOP_ENUMERATE, can be passed to GetDesktopWindows. The
 * handles it returns can be expanded with GetChildWindows or mapped to their thread and process.
 * Handles from OpenDesktop are released with CloseDesktop, and GetSpecialFolderPath resolves a
 * CSIDL id to a path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace DalteVik.Helper
{
    /// <summary>
    /// The user32, kernel32 and shell32 functions that ProcessKiller and LaserCatHelper call to
    /// walk desktop windows and find special folders.
    /// </summary>
    public static class WindowHelper
    {
        /// <summary>
        /// The index that asks GetUserObjectInformation for an object's name.
        /// </summary>
        public const int UOI_NAME = 2;

        [Flags]
        public enum ACCESS_MASK : uint
        {
            /// <summary>
            /// The access right needed to enumerate the windows of a desktop opened with
            /// OpenDesktop.
            /// </summary>
            DESKTOP_ENUMERATE = 0x0040
        }

        public enum CSIDL
        {
            /// <summary>
            /// Selects the 32-bit system folder for SHGetSpecialFolderPath.
            /// </summary>
            CSIDL_SYSTEMX86 = 0x0029
        }

        delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        public static extern IntPtr GetThreadDesktop(uint dwThreadId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenDesktop(string lpszDesktop, uint dwFlags, bool fInherit, ACCESS_MASK dwDesiredAccess);

        [DllImport("user32.dll")]
        public static extern bool CloseDesktop(IntPtr hDesktop);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(int hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetUserObjectInformation(IntPtr hObj, int nIndex, IntPtr pvInfo, int nLength, ref int lpnLengthNeeded);

        [DllImport("user32.dll")]
        static extern bool EnumDesktopWindows(IntPtr hDesktop, EnumWindowsProc lpfn, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder lpszPath, int nFolder, bool fCreate);

        public static List<IntPtr> GetDesktopWindows(IntPtr hDesktop)
        {
            List<IntPtr> windows = new List<IntPtr>();
            // The callback always returns true, so enumeration covers every top-level window. The
            // call is synchronous, so the list is complete when it returns.
            EnumDesktopWindows(hDesktop, (hWnd, lParam) => { windows.Add(hWnd); return true; }, IntPtr.Zero);
            return windows;
        }

        public static List<IntPtr> GetChildWindows(IntPtr parent)
        {
            List<IntPtr> windows = new List<IntPtr>();
            // Uses the same pattern for all descendants of parent; the list is empty when there
            // are none.
            EnumChildWindows(parent, (hWnd, lParam) => { windows.Add(hWnd); return true; }, IntPtr.Zero);
            return windows;
        }

        public static string GetSpecialFolderPath(CSIDL folder)
        {
            // The buffer holds 260 characters, the MAX_PATH size this call writes into. fCreate is
            // false, so a missing folder is not created.
            StringBuilder path = new StringBuilder(260);
            SHGetSpecialFolderPath(IntPtr.Zero, path, (int)folder, false);
            return path.ToString();
        }
    }
}
