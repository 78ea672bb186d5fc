/*
 * Wraps a WinForms Control as an IVisual, exposing it as the raw object for reflection and
 * answering active-state, focus and window-handle queries. Create returns null for null input.
 * IsActive requires the control to be enabled and visible according to
 * WinFormsTools.IsVisibleManual.
 */
using System;
using System.Windows.Forms;

namespace UiPath.WebAppDotNetHook
{
    internal class WinFormsVisual : IVisual
    {
        private Control _winFormsControl;

        public static WinFormsVisual Create(Control c)
        {
            if (c == null)
            {
                return null;
            }
            return new WinFormsVisual(c);
        }

        private WinFormsVisual(Control c)
        {
            _winFormsControl = c;
        }

        public Control WinFormsControl { get => _winFormsControl; }

        public object RawElement { get => WinFormsControl; }

        public bool IsActive()
        {
            return WinFormsControl.Enabled && WinFormsTools.IsVisibleManual(WinFormsControl);
        }

        public bool SetFocus()
        {
            return WinFormsControl.Focus();
        }

        /// <summary>
        /// Reading Control.Handle creates the native window if it does not exist yet, so this call
        /// can have that side effect.
        /// </summary>
        public IntPtr GetElementHWnd()
        {
            return WinFormsControl.Handle;
        }
    }
}
