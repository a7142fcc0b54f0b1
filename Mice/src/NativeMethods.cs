using System;
using System.Runtime.InteropServices;

namespace Mice
{
    /// <summary>
    /// The window-message and console calls of the single-instance start: a second instance
    /// broadcasts RENNOVIA_SHOWME (bring the window up) or RENNOVIA_OPEN (WParam names a file in
    /// the open-files folder) to the running one. Where user32/kernel32 do not exist (Mono on
    /// Linux) the calls do nothing and the two messages get -1, which no window ever receives.
    /// </summary>
    internal static class NativeMethods
    {
        public const int HWND_BROADCAST = 0xffff;

        public static readonly int RENNOVIA_SHOWME = RegisterMessage("RENNOVIA_SHOWME");
        public static readonly int RENNOVIA_OPEN = RegisterMessage("RENNOVIA_OPEN");

        public enum ShowWindowCommands : uint
        {
            Restore = 9
        }

        [DllImport("user32", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Unicode)]
        private static extern int NativeRegisterWindowMessage(string message);

        [DllImport("user32", EntryPoint = "PostMessage")]
        private static extern bool NativePostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32", EntryPoint = "SendMessage")]
        private static extern IntPtr NativeSendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32", EntryPoint = "ShowWindow")]
        private static extern bool NativeShowWindow(IntPtr hWnd, uint nCmdShow);

        [DllImport("kernel32", EntryPoint = "AllocConsole")]
        private static extern bool NativeAllocConsole();

        private static int RegisterMessage(string name)
        {
            try
            {
                return NativeRegisterWindowMessage(name);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return -1;
            }
        }

        private static T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return default(T);
            }
        }

        public static bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            return Call(() => NativePostMessage(hWnd, msg, wParam, lParam));
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam)
        {
            return Call(() => NativeSendMessage(hWnd, msg, (IntPtr)wParam, (IntPtr)lParam));
        }

        public static bool ShowWindow(IntPtr hWnd, uint nCmdShow)
        {
            return Call(() => NativeShowWindow(hWnd, nCmdShow));
        }

        /// <summary>
        /// Gives a GUI-subsystem process a console for command-line mode; false if it already has
        /// one or the platform has none to give.
        /// </summary>
        public static bool AllocConsole()
        {
            return Call(() => NativeAllocConsole());
        }
    }
}
