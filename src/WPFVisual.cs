/*
 * Wraps a WPF UIElement as an IVisual. It exposes the element as the raw object for reflection and
 * answers active-state, focus and window-handle queries. Create returns null for null input, so no
 * instance wraps null.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace UiPath.WebAppDotNetHook
{
    internal class WPFVisual : IVisual
    {
        private UIElement _wpfElement;

        public static WPFVisual Create(UIElement c)
        {
            if (c == null)
            {
                return null;
            }
            return new WPFVisual(c);
        }

        private WPFVisual(UIElement c)
        {
            _wpfElement = c;
        }

        public UIElement WPFElement { get => _wpfElement; }

        public object RawElement { get => WPFElement; }

        public bool IsActive()
        {
            return WPFElement.IsEnabled && WPFElement.IsVisible;
        }

        public bool SetFocus()
        {
            return WPFElement.Focus();
        }

        /// <summary>
        /// A hosted Win32 control answers with its own handle. Any other element answers with the
        /// handle of the HwndSource presenting it, or IntPtr.Zero when it is not connected to one.
        /// </summary>
        public IntPtr GetElementHWnd()
        {
            var hwndHost = WPFElement as HwndHost;
            if (hwndHost != null)
            {
                return hwndHost.Handle;
            }
            var ps = PresentationSource.FromVisual(WPFElement) as HwndSource;
            // An element that is not attached to an HwndSource has no handle.
            return ps != null ? ps.Handle : IntPtr.Zero;
        }
    }
}
