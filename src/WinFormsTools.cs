using System;
using System.Windows;
using System.Windows.Forms;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Framework tools over a WinForms control tree. Points and rectangles are in screen
    /// coordinates.
    /// </summary>
    internal class WinFormsTools : IFrameworkTools
    {
        private readonly Control _root;
        private readonly IntPtr _toolsWindow;

        /// <param name="root">The control that owns hWnd; its tree is the one searched.</param>
        /// <param name="hWnd">The window handle that these tools were made for.</param>
        public WinFormsTools(Control root, IntPtr hWnd)
        {
            _root = root;
            _toolsWindow = hWnd;
        }

        public IntPtr ToolsWindow => _toolsWindow;

        public static IVisual CreateVisualFromRaw(object elem)
        {
            return WinFormsVisual.Create(elem as Control);
        }

        /// <summary>
        /// True only when the control and each of its parents are visible.
        /// </summary>
        public static bool IsVisibleManual(Control control)
        {
            for (Control c = control; c != null; c = c.Parent)
            {
                if (!c.Visible)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Takes the deepest visible control under the point, then the first of it and its
        /// ancestors that the match function accepts.
        /// </summary>
        public IVisual FindElementFromPoint(Point pt, Func<IVisual, bool> matchFunc)
        {
            var screenPoint = new System.Drawing.Point((int)pt.X, (int)pt.Y);
            if (!IsVisibleManual(_root) || !_root.RectangleToScreen(_root.ClientRectangle).Contains(screenPoint))
            {
                return null;
            }

            Control deepest = _root;
            Control child;
            while ((child = deepest.GetChildAtPoint(deepest.PointToClient(screenPoint), GetChildAtPointSkip.Invisible)) != null)
            {
                deepest = child;
            }

            return FindSelfOrAncestor(deepest, matchFunc);
        }

        /// <summary>
        /// Follows the controls that contain the focus down to the focused one, then takes the
        /// first of it and its ancestors that the match function accepts.
        /// </summary>
        public IVisual FindElementFromFocus(Func<IVisual, bool> matchFunc)
        {
            if (!_root.ContainsFocus)
            {
                return null;
            }

            Control focused = _root;
            bool descended = true;
            while (descended)
            {
                descended = false;
                foreach (Control child in focused.Controls)
                {
                    if (child.ContainsFocus)
                    {
                        focused = child;
                        descended = true;
                        break;
                    }
                }
            }

            return FindSelfOrAncestor(focused, matchFunc);
        }

        /// <summary>
        /// Depth first from the root; the first control that the match function accepts.
        /// </summary>
        public IVisual FindElement(Func<IVisual, bool> matchFunc)
        {
            return FindInTree(_root, matchFunc);
        }

        public Rect? GetTopmostWindowPosition(IVisual element)
        {
            Control topLevel = (element as WinFormsVisual)?.WinFormsControl.TopLevelControl;
            if (topLevel == null)
            {
                return null;
            }

            // A top-level control's bounds are already in screen coordinates.
            return ToRect(topLevel.Bounds);
        }

        public Rect? GetElementPosition(IVisual element)
        {
            Control control = (element as WinFormsVisual)?.WinFormsControl;
            if (control == null)
            {
                return null;
            }

            return ToRect(control.RectangleToScreen(control.ClientRectangle));
        }

        private IVisual FindSelfOrAncestor(Control control, Func<IVisual, bool> matchFunc)
        {
            for (Control c = control; c != null; c = c.Parent)
            {
                IVisual visual = WinFormsVisual.Create(c);
                if (matchFunc(visual))
                {
                    return visual;
                }
                if (c == _root)
                {
                    break;
                }
            }
            return null;
        }

        private static IVisual FindInTree(Control control, Func<IVisual, bool> matchFunc)
        {
            IVisual visual = WinFormsVisual.Create(control);
            if (matchFunc(visual))
            {
                return visual;
            }

            foreach (Control child in control.Controls)
            {
                IVisual found = FindInTree(child, matchFunc);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static Rect ToRect(System.Drawing.Rectangle r)
        {
            return new Rect(r.X, r.Y, r.Width, r.Height);
        }
    }
}
