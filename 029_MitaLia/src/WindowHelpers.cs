using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace MitaLia
{
    /// <summary>Brings a window of this program in front of the others.</summary>
    public static class WindowForeground
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public static void BringToFront(Window window)
        {
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
            SetForegroundWindow(new WindowInteropHelper(window).Handle);
        }
    }

    public static class InstallHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        /// <summary>Whether the window in front covers its whole screen (a game, a film, a presentation).</summary>
        public static bool CheckFullScreen()
        {
            IntPtr window = GetForegroundWindow();
            RECT rect;
            if (window == IntPtr.Zero || !GetWindowRect(window, out rect))
                return false;
            System.Drawing.Rectangle screen = System.Windows.Forms.Screen.FromHandle(window).Bounds;
            return rect.Left <= screen.Left && rect.Top <= screen.Top && rect.Right >= screen.Right && rect.Bottom >= screen.Bottom;
        }
    }

    public enum SingleInstanceStatus
    {
        First,
        More,
        DifferentUsersMore
    }

    public static class SingleInstanceUtil
    {
        private static Mutex machineMutex;
        private static Mutex userMutex;

        private static EventWaitHandle cancelEvent;
        private static EventWaitHandle shutdownEvent;

        /// <summary>
        /// First when no other instance runs; More when one runs for this user, DifferentUsersMore
        /// when one runs only for another user. The mutexes stay held while the program runs.
        /// The first instance takes the later ones' "cancel" and "shutdown" commands, which end it.
        /// </summary>
        public static SingleInstanceStatus IsFirstInstance(Application application)
        {
            bool firstOnMachine, firstForUser;
            machineMutex = new Mutex(true, @"Global\MitaLia", out firstOnMachine);
            userMutex = new Mutex(true, @"Local\MitaLia_" + SharedCommon.CurrentUserSID, out firstForUser);
            cancelEvent = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\MitaLia_Cancel");
            shutdownEvent = new EventWaitHandle(false, EventResetMode.AutoReset, @"Global\MitaLia_Shutdown");
            if (firstOnMachine)
                new Thread(() => ListenForCommands(application)) { IsBackground = true }.Start();
            else if (SharedCommon.IsAppCancelled)
                cancelEvent.Set();
            else if (SharedCommon.Shutdown)
                shutdownEvent.Set();
            return firstOnMachine ? SingleInstanceStatus.First : firstForUser ? SingleInstanceStatus.DifferentUsersMore : SingleInstanceStatus.More;
        }

        /// <summary>Waits for a later instance's command; a cancel also stops the wait for Windows Installer, and exits -1.</summary>
        private static void ListenForCommands(Application application)
        {
            if (WaitHandle.WaitAny(new WaitHandle[] { cancelEvent, shutdownEvent }) == 0)
            {
                SharedCommon.IsAppCancelled = true;
                Utils.MsiUtils.CancelCheck();
            }
            application.Dispatcher.BeginInvoke(new Action(application.Shutdown));
        }
    }
}
