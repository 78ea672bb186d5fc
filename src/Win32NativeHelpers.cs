/*
 * Wraps Win32 window enumeration and parent walks. EnumWindows and EnumChildWindows callbacks
 * reach managed state through a GCHandle passed as lParam. GetProcessTopLevelWindows passes a
 * result object that its callback fills with windows owned by a process id. VisitChildWindows
 * passes the caller's delegate, which its callback unwraps and calls for each child. Each handle
 * is freed as soon as enumeration returns, which works because both enumerations call back
 * synchronously.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace UiPath.WebAppDotNetHook
{
    internal static class Win32NativeHelpers
    {
        private class GetTopLevelWindowsResult
        {
            public List<IntPtr> HWnds { get; set; } = new List<IntPtr>();
            public uint TargetPID { get; set; }

        }

        /// <summary>
        /// Returns every top-level window whose owning process id equals pid, or an empty list when
        /// none match.
        /// </summary>
        public static List<IntPtr> GetProcessTopLevelWindows(uint pid)
        {
            var result = new GetTopLevelWindowsResult();
            result.TargetPID = pid;
            var resultHandle = GCHandle.Alloc(result);
            Win32Native.EnumWindows(GetProcessTopLevelWindowsProc, GCHandle.ToIntPtr(resultHandle));
            resultHandle.Free();
            return result.HWnds;
        }

        /// <summary>
        /// Walks up the GetParent chain starting from hWnd's parent, so hWnd itself never counts.
        /// For child C under P under T, IsAncestor(C, T) is true on the second step, while
        /// IsAncestor(T, T) is false. The walk stops at a zero parent or after 200 steps.
        /// </summary>
        public static bool IsAncestor(IntPtr hWnd, IntPtr ancestorHWnd)
        {
            const int MAX_ITERATIONS = 200; // in case there is a circular chain of dialogs that somehow form a cycle

            var noParent = IntPtr.Zero;
            var parentHWnd = Win32Native.GetParent(hWnd);
            int iterations = 0;
            // NOTE - top level HWnds have a parent desktop HWnd, which on different HWnds/operating systems can be a zero or a special desktop handle
            for (; iterations < MAX_ITERATIONS  && parentHWnd != noParent ; parentHWnd = Win32Native.GetParent(parentHWnd), iterations++)
            {
                if (parentHWnd == ancestorHWnd)
                {
                    return true;
                }
            }
            if (iterations >=  MAX_ITERATIONS)
            {
                WebAppLogger.Warning("IsAncestor hit the iteration limit of " + MAX_ITERATIONS);
            }
            return false;
        }

        public static void VisitChildWindows(IntPtr hWnd, Func<IntPtr, bool> visitFunc)
        {
            if (visitFunc == null)
            {
                return;
            }
            var functorHandle = GCHandle.Alloc(visitFunc);
            Win32Native.EnumWindowsProc p = VisitChildWindowsProc; // need a static member delegate or else it gets garbage collected by CLR
            Win32Native.EnumChildWindows(hWnd, p, GCHandle.ToIntPtr(functorHandle));
            functorHandle.Free();
        }

        /// <summary>
        /// Uses a 256-character buffer, and Win32 truncates longer class names to fit. Returns null
        /// when GetClassName reports failure by returning 0.
        /// </summary>
        public static string GetClassName(IntPtr hWnd)
        {
            StringBuilder sb = new StringBuilder(256);
            if (Win32Native.GetClassName(hWnd, sb, sb.Capacity) == 0)
            {
                return null;
            }
            return sb.ToString();
        }

        static bool VisitChildWindowsProc(IntPtr hWnd, IntPtr lParam)
        {
            var userParams = GCHandle.FromIntPtr(lParam);
            var visitFunc = userParams.Target as Func<IntPtr, bool>;
            // The delegate's return value goes back to EnumChildWindows, so returning false stops
            // the enumeration early.
            return visitFunc(hWnd);
        }

        static bool GetProcessTopLevelWindowsProc(IntPtr hWnd, IntPtr lParam)
        {
            var resultHandle = GCHandle.FromIntPtr(lParam);
            var result = resultHandle.Target as GetTopLevelWindowsResult;
            uint hWndPID;
            _ = Win32Native.GetWindowThreadProcessId(hWnd, out hWndPID);
            if (hWndPID == result.TargetPID)
            {
                result.HWnds.Add(hWnd);
            }
            // Always returns true so that every top-level window is visited.
            return true;
        }
    }
}
