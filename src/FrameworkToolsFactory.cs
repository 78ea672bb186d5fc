/*
 * Picks a UI framework helper for a native window. It checks which of WPF and WinForms are loaded
 * in the current app domain, then probes the window and its parents. CreateTools climbs the parent
 * chain and keeps the last window that the first-found framework keeps recognizing.
 * CreateVisualFromRaw wraps a raw element, trying WPF first. Framework types are used only in the
 * private helpers, and those run only after the assembly check shows the matching framework is
 * loaded.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace UiPath.WebAppDotNetHook
{
    // WebAppDotNetHook can be loaded on processes with different .net environments (WPF app, WinForms app, or something else).
    // This class checks which frameworks are loaded and creates appropriate wrappers.

    internal class FrameworkToolsFactory
    {
	    // Fields

        private const string WpfAssemblyName = "PresentationCore";
        private const string WinFormsAssemblyName = "System.Windows.Forms";

        // Creation

        [MethodImpl(MethodImplOptions.NoOptimization)]
        public static IFrameworkTools CreateTools(IntPtr hWnd)
        {
            using (new PerfCounter("FrameworkToolsFactory.CreateTools"))
            {
                // The flags come back in the order of the names passed, so index 0 is WPF and
                // index 1 is WinForms.
                bool[] frameworks = CSharpTools.CurrentDomainContainsAssemblies(new[] { WpfAssemblyName, WinFormsAssemblyName });
                if (frameworks == null || frameworks.Length != 2)
                {
                    WebAppLogger.Info("CreateTools - invalid result from CurrentDomainContainsAssemblies.");
                    return null;
                }

                bool hasWpf = frameworks[0];
                bool hasWinForms = frameworks[1];
                if (!hasWpf && !hasWinForms)
                {
                    WebAppLogger.Warning("CreateTools failed - known frameworks are not loaded.");
                    return null;
                }

                IntPtr invalidHandle = IntPtr.Zero;
                const int maxLoopCount = 100;
                IFrameworkTools wpfTools = null;
                IFrameworkTools winFormsTools = null;
                IntPtr h = hWnd;
                int i = 0;
                // The walk stops at the top of the chain, where GetParent returns a zero handle,
                // or after 100 steps.
                for (; i < maxLoopCount && h != invalidHandle; h = Win32Native.GetParent(h), ++i)
                {
                    IFrameworkTools currentWpfTools = hasWpf ? CreateWpf(h) : null;
                    IFrameworkTools currentWinFormTools = hasWinForms ? CreateWinForms(h) : null;
                    // The loop breaks once the framework found so far changes or disappears,
                    // keeping the last level that matched. Example: the start window and its
                    // parent yield WPF tools and the grandparent yields none. The loop stops at
                    // the grandparent and keeps the parent's tools. Levels where nothing is found
                    // before the first match just keep climbing.
                    if ((winFormsTools != null && (currentWpfTools != null || currentWinFormTools == null)) ||
                        (wpfTools != null && (currentWinFormTools != null || currentWpfTools == null)))
                    {
                        break;
                    }

                    wpfTools = currentWpfTools;
                    winFormsTools = currentWinFormTools;
                }

                // i reaches the limit only when all 100 steps ran without a break.
                if (i >= maxLoopCount)
                {
                    WebAppLogger.Warning("CreateTools hit the iteration limit of " + maxLoopCount);
                }

                // When both frameworks recognized the same window, the WPF tools are returned.
                IFrameworkTools finalTools = wpfTools ?? winFormsTools;
                if (finalTools == null)
                {
                    WebAppLogger.Warning("CreateTools failed - no compatible helper available.");
                }

                return finalTools;
            }
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        public static IVisual CreateVisualFromRaw(object elem)
        {
            bool[] frameworks = CSharpTools.CurrentDomainContainsAssemblies(new[] { WpfAssemblyName, WinFormsAssemblyName });
            if (frameworks == null || frameworks.Length != 2)
            {
                WebAppLogger.Info("CreateTools - invalid result from CurrentDomainContainsAssemblies.");
                return null;
            }

            bool hasWpf = frameworks[0];
            bool hasWinForms = frameworks[1];
            if (!hasWpf && !hasWinForms)
            {
                WebAppLogger.Warning("CreateTools failed - known frameworks are not loaded.");
                return null;
            }

            IVisual visual = null;

            // WPF is tried first. WinForms is asked only when WPF is not loaded or yields no
            // visual.
            if (hasWpf)
            {
                visual = CreateWpfVisual(elem);
            }

            if (visual != null)
            {
                return visual;
            }

            if (hasWinForms)
            {
                visual = CreateWinFormsVisual(elem);
            }

            return visual;
        }

        // Private

        private static IFrameworkTools CreateWpf(IntPtr hWnd)
        {
            // HwndSource.FromHwnd returns null for a window that no WPF source in this process
            // owns.
            HwndSource src = HwndSource.FromHwnd(hWnd);
            if (src == null)
            {
                return null;
            }

            WebAppLogger.Info("CreateTools - creating WPFTools.");
            return new WPFTools(src.RootVisual, hWnd);
        }

        private static IFrameworkTools CreateWinForms(IntPtr hWnd)
        {
            // Control.FromChildHandle also finds the owning control when the handle belongs to one
            // of its child windows.
            Control ctrl = Control.FromChildHandle(hWnd);
            if (ctrl == null)
            {
                return null;
            }

            WebAppLogger.Info("CreateTools - creating WinFormsTools.");
            return new WinFormsTools(ctrl, hWnd);
        }

        private static IVisual CreateWpfVisual(object elem)
        {
            return WPFTools.CreateVisualFromRaw(elem);
        }

        private static IVisual CreateWinFormsVisual(object elem)
        {
            return WinFormsTools.CreateVisualFromRaw(elem);
        }
    }
}
