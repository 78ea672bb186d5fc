/*
 * Declares the native calls for walking top-level and child windows, for reading a window's
 * parent, class name and owning thread and process, and for reading the current process and native
 * thread ids.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// The user32 and kernel32 functions that the window walks use.
    /// </summary>
    internal static class Win32Native
    {
        /// <summary>
        /// Returning false stops the enumeration.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        /// <summary>
        /// CharSet.Auto selects GetClassNameW. nMaxCount is the builder's capacity, and the result
        /// is the count of characters copied, or zero on failure.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentProcessId();

        /// <summary>
        /// Mapped to a distinct managed name. The value is the native id, comparable with what
        /// GetWindowThreadProcessId returns, unlike Thread.ManagedThreadId.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
        public static extern uint GetCurrentWin32ThreadId();
    }
}
