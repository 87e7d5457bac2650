/*
 * Coordinates separate processes through named Windows event objects. Each Signal method opens or
 * creates a manual-reset event by name, sets it and releases its handle. Each ListenFor method
 * keeps a handle to the same event open and starts a BackgroundWorker that waits on it.
 * Install-start and install-end signals drive Lock and Unlock on one shared EagleMutex, the
 * shutdown signal ends the application once, and the tray, console-display and debug-restart
 * signals raise static events. Names under Global\ are machine-wide, while names under Local\ are
 * visible only inside the current session.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Security.AccessControl;
using System.Security.Principal;

namespace DalteVik.Helper
{
    public class SignalHelper
    {
        /// <summary>
        /// Each process that signals or listens must use exactly the same name, because the kernel
        /// object is found by its name alone.
        /// </summary>
        private const string EventEagleInstallStart = @"Global\Beak-EagleInstallStart-C75D08C4-9710-4066-B96A-A0A767D388AA";
        private const string EventEagleInstallEnd = @"Global\Beak-EagleInstallEnd-C75D08C4-9710-4066-B96A-A0A767D388AA";
        private const string EventTrayStart = @"Global\Beak-TrayStart-C75D08C4-9710-4066-B96A-A0A767D388AA";
        private const string EventShutdown = @"Global\Beak-Shutdown-C75D08C4-9710-4066-B96A-A0A767D388AA";
        private const string EventConsoleDisplay = @"Local\eConsole-Display-C75D08C4-9710-4066-B96A-A0A767D388AA";
        private const string EventDebugServiceRestart = @"Local\eConsole-DebugServiceRestart-8CE05E45-5541-4587-B72B-2C39AABE85F0";
        /// <summary>
        /// Only SignalEagleInstallStart and SignalEagleInstallEnd change this flag, so it reflects
        /// what this process signalled, not what other processes signalled.
        /// </summary>
        private static bool _eagleInstallInProcess = false;
        /// <summary>
        /// A single instance is shared by both install listeners: a start signal leads to Lock and
        /// an end signal leads to Unlock.
        /// </summary>
        private static EagleMutex _eagleMutex = new EagleMutex();

        /// <summary>
        /// Each handle and worker pair is filled by its ListenFor method and kept in a static
        /// field, so the named event stays open while the worker waits on it.
        /// </summary>
        private static EventWaitHandle _ewhEagleInstallStart;
        private static BackgroundWorker _bwEagleInstallStart;

        private static EventWaitHandle _ewhEagleInstallEnd;
        private static BackgroundWorker _bwEagleInstallEnd;

        private static EventWaitHandle _ewhTrayStart;
        private static BackgroundWorker _bwTrayStart;
        /// <summary>
        /// The event is raised on the worker thread with a null sender and null arguments, so a
        /// handler that touches controls must marshal to the UI thread itself.
        /// </summary>
        public static event EventHandler TrayStarted;

        private static EventWaitHandle _ewhShutdown;
        private static BackgroundWorker _bwShutdown;

        private static EventWaitHandle _ewhConsoleDisplay;
        private static BackgroundWorker _bwConsoleDisplay;
        public static event EventHandler ConsoleDisplay;

        private static EventWaitHandle _ewhDebugServiceRestart;
        private static BackgroundWorker _bwDebugServiceRestart;
        public static event EventHandler DebugServiceRestart;

        public static void SignalEagleInstallStart()
        {
            bool createdNew;
            // If an event with this name already exists, it is opened instead, and the initial
            // state and access rule passed here do not apply; createdNew is ignored.
            EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset, EventEagleInstallStart, out createdNew, AllowEverybodyFullControl());
            handle.Set();
            // Closing right after Set depends on a listener already holding a handle; if none
            // exists, this was the last handle and the event, with its signal, is destroyed.
            handle.Close();
            _eagleInstallInProcess = true;
        }

        public static void ListenForEagleInstallStart()
        {
            bool createdNew;
            _ewhEagleInstallStart = new EventWaitHandle(false, EventResetMode.ManualReset, EventEagleInstallStart, out createdNew, AllowEverybodyFullControl());
            _bwEagleInstallStart = new BackgroundWorker();
            _bwEagleInstallStart.DoWork += new DoWorkEventHandler(_bwEagleInstallStart_DoWork);
            _bwEagleInstallStart.RunWorkerAsync();
        }

        private static void _bwEagleInstallStart_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Name = "SignalHelper.EagleInstallStart";
            while (true)
            {
                _ewhEagleInstallStart.WaitOne();
                // A manual-reset event stays signalled after WaitOne returns, so without this
                // Reset the loop would wake again at once and call Lock over and over.
                _ewhEagleInstallStart.Reset();
                // Two start signals with no end signal between them lead to two Lock calls.
                _eagleMutex.Lock();
            }
        }

        public static void SignalEagleInstallEnd()
        {
            bool createdNew;
            EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset, EventEagleInstallEnd, out createdNew, AllowEverybodyFullControl());
            handle.Set();
            handle.Close();
            _eagleInstallInProcess = false;
        }

        public static void ListenForEagleInstallEnd()
        {
            bool createdNew;
            _ewhEagleInstallEnd = new EventWaitHandle(false, EventResetMode.ManualReset, EventEagleInstallEnd, out createdNew, AllowEverybodyFullControl());
            _bwEagleInstallEnd = new BackgroundWorker();
            _bwEagleInstallEnd.DoWork += new DoWorkEventHandler(_bwEagleInstallEnd_DoWork);
            _bwEagleInstallEnd.RunWorkerAsync();
        }

        private static void _bwEagleInstallEnd_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Name = "SignalHelper.EagleInstallEnd";
            while (true)
            {
                _ewhEagleInstallEnd.WaitOne();
                _ewhEagleInstallEnd.Reset();
                // Each end signal that wakes this worker leads to one Unlock call, matching a Lock
                // made by the start listener.
                _eagleMutex.Unlock();
            }
        }

        public static void SignalTrayStart()
        {
            bool createdNew;
            EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset, EventTrayStart, out createdNew, AllowEverybodyFullControl());
            handle.Set();
            handle.Close();
        }

        public static void ListenForTrayStart()
        {
            bool createdNew;
            _ewhTrayStart = new EventWaitHandle(false, EventResetMode.ManualReset, EventTrayStart, out createdNew, AllowEverybodyFullControl());
            _bwTrayStart = new BackgroundWorker();
            _bwTrayStart.DoWork += new DoWorkEventHandler(_bwTrayStart_DoWork);
            _bwTrayStart.RunWorkerAsync();
        }

        private static void _bwTrayStart_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Name = "SignalHelper.TrayStart";
            while (true)
            {
                _ewhTrayStart.WaitOne();
                _ewhTrayStart.Reset();
                // TrayStarted is raised only while this process has an install marked in progress;
                // otherwise the tray signal is used up by the Reset and nothing follows.
                if (_eagleInstallInProcess)
                {
                    // Setting the install-start event again makes every listener on it, including
                    // one in this process, call Lock once more.
                    SignalEagleInstallStart();
                    RaiseTrayStarted();
                }
            }
        }

        private static void RaiseTrayStarted()
        {
            // Copying the delegate first means that a handler removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            EventHandler ev = TrayStarted;
            if (ev != null)
            {
                ev(null, null);
            }
        }

        public static void SignalShutdown()
        {
            bool createdNew;
            EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset, EventShutdown, out createdNew, AllowEverybodyFullControl());
            handle.Set();
            handle.Close();
        }

        public static void ListenForShutdown()
        {
            bool createdNew;
            _ewhShutdown = new EventWaitHandle(false, EventResetMode.ManualReset, EventShutdown, out createdNew, AllowEverybodyFullControl());
            _bwShutdown = new BackgroundWorker();
            _bwShutdown.DoWork += new DoWorkEventHandler(_bwShutdown_DoWork);
            _bwShutdown.RunWorkerAsync();
        }

        private static void _bwShutdown_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Name = "SignalHelper.Shutdown";
            // Unlike the other listeners there is no loop or Reset, so this worker waits once and
            // ends after asking the application to exit.
            _ewhShutdown.WaitOne();
            _ewhShutdown.Close();
            // Application.Exit runs on the worker thread and asks all running message loops to
            // close.
            Application.Exit();
        }

        public static void SignalConsoleDisplay()
        {
            bool createdNew;
            EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset, EventConsoleDisplay, out createdNew, AllowEverybodyFullControl());
            handle.Set();
            handle.Close();
        }

        public static void ListenForConsoleDisplay()
        {
            bool createdNew;
            _ewhConsoleDisplay = new EventWaitHandle(false, EventResetMode.ManualReset, EventConsoleDisplay, out createdNew, AllowEverybodyFullControl());
            _bwConsoleDisplay = new BackgroundWorker();
            _bwConsoleDisplay.DoWork += new DoWorkEventHandler(_bwConsoleDisplay_DoWork);
            _bwConsoleDisplay.RunWorkerAsync();
        }

        private static void _bwConsoleDisplay_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Name = "SignalHelper.ConsoleDisplay";
            while (true)
            {
                _ewhConsoleDisplay.WaitOne();
                _ewhConsoleDisplay.Reset();
                RaiseConsoleDisplay();
            }
        }

        private static void RaiseConsoleDisplay()
        {
            EventHandler ev = ConsoleDisplay;
            if (ev != null)
            {
                ev(null, null);
            }
        }

        public static void SignalDebugServiceRestart()
        {
            bool createdNew;
            EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset, EventDebugServiceRestart, out createdNew, AllowEverybodyFullControl());
            handle.Set();
            handle.Close();
        }

        public static void ListenForDebugServiceRestart()
        {
            bool createdNew;
            _ewhDebugServiceRestart = new EventWaitHandle(false, EventResetMode.ManualReset, EventDebugServiceRestart, out createdNew, AllowEverybodyFullControl());
            _bwDebugServiceRestart = new BackgroundWorker();
            _bwDebugServiceRestart.DoWork += new DoWorkEventHandler(_bwDebugServiceRestart_DoWork);
            _bwDebugServiceRestart.RunWorkerAsync();
        }

        private static void _bwDebugServiceRestart_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Name = "SignalHelper.DebugServiceRestart";
            while (true)
            {
                _ewhDebugServiceRestart.WaitOne();
                _ewhDebugServiceRestart.Reset();
                RaiseDebugServiceRestart();
            }
        }

        private static void RaiseDebugServiceRestart()
        {
            EventHandler ev = DebugServiceRestart;
            if (ev != null)
            {
                ev(null, null);
            }
        }

        private static EventWaitHandleSecurity AllowEverybodyFullControl()
        {
            EventWaitHandleSecurity result = new EventWaitHandleSecurity();
            // WorldSid is the Everyone group; granting it full control lets processes running
            // under other accounts open and set the same named event.
            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            EventWaitHandleAccessRule rule = new EventWaitHandleAccessRule(sid, System.Security.AccessControl.EventWaitHandleRights.FullControl, AccessControlType.Allow);
            result.AddAccessRule(rule);
            return result;
        }

    }
}
