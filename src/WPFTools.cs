/*
 * Finds elements of one WPF tree by screen point, by keyboard focus or by predicate, and reports
 * screen rectangles. The point and focus searches pick a starting object and then share
 * FindSelfOrAncestor, which climbs through GetParent and stops at the root. FindElement instead
 * walks the visual tree depth first. Each candidate is wrapped by WPFVisual.Create before the
 * match function sees it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Framework tools over a WPF visual tree. Points and rectangles are in screen coordinates.
    /// </summary>
    internal class WPFTools : IFrameworkTools
    {
        /// <summary>
        /// Bounds every search: climbs stop here and tree walks start here.
        /// </summary>
        private readonly Visual _root;
        private readonly IntPtr _toolsWindow;

        /// <param name="root">The root visual of the HwndSource that owns hWnd.</param>
        /// <param name="hWnd">The window handle that these tools were made for.</param>
        public WPFTools(Visual root, IntPtr hWnd)
        {
            _root = root;
            _toolsWindow = hWnd;
        }

        public IntPtr ToolsWindow => _toolsWindow;

        public static IVisual CreateVisualFromRaw(object elem)
        {
            // Objects that are not a UIElement reach Create as null.
            return WPFVisual.Create(elem as UIElement);
        }

        /// <summary>
        /// Hit tests for the deepest element under the point, then takes the first of it and its
        /// ancestors that the match function accepts.
        /// </summary>
        public IVisual FindElementFromPoint(Point pt, Func<IVisual, bool> matchFunc)
        {
            var rootElement = _root as UIElement;
            // PointFromScreen throws for a visual with no PresentationSource, so an unattached
            // root answers null instead.
            if (rootElement == null || PresentationSource.FromVisual(rootElement) == null)
            {
                return null;
            }

            // InputHitTest answers the topmost hit-testable input element at the root-relative
            // point, or null, which makes the climb return null at once.
            var hit = rootElement.InputHitTest(rootElement.PointFromScreen(pt)) as DependencyObject;
            return FindSelfOrAncestor(hit, matchFunc);
        }

        /// <summary>
        /// Starts from the keyboard focus, which must be inside this tree.
        /// </summary>
        public IVisual FindElementFromFocus(Func<IVisual, bool> matchFunc)
        {
            // The focused element belongs to the whole thread and may sit in another window, so it
            // is checked against this root first.
            var focused = Keyboard.FocusedElement as DependencyObject;
            if (focused == null || !IsInTree(focused))
            {
                return null;
            }
            return FindSelfOrAncestor(focused, matchFunc);
        }

        /// <summary>
        /// Depth first from the root; the first element that the match function accepts.
        /// </summary>
        public IVisual FindElement(Func<IVisual, bool> matchFunc)
        {
            return FindInTree(_root, matchFunc);
        }

        public Rect? GetTopmostWindowPosition(IVisual element)
        {
            var wpfElement = (element as WPFVisual)?.WPFElement;
            if (wpfElement == null)
            {
                return null;
            }

            // Null when the element is not inside a Window, such as content hosted directly in an
            // HwndSource.
            Window window = Window.GetWindow(wpfElement);
            return window == null ? null : GetScreenRect(window);
        }

        public Rect? GetElementPosition(IVisual element)
        {
            var wpfElement = (element as WPFVisual)?.WPFElement;
            return wpfElement == null ? null : GetScreenRect(wpfElement);
        }

        private static Rect? GetScreenRect(UIElement element)
        {
            if (PresentationSource.FromVisual(element) == null)
            {
                return null;
            }

            Point topLeft = element.PointToScreen(new Point(0, 0));
            // Mapping both corners through PointToScreen carries any transforms above the element.
            // A 100 by 40 element whose top-left lands at (200,300) gives Rect(200,300,100,40).
            Point bottomRight = element.PointToScreen(new Point(element.RenderSize.Width, element.RenderSize.Height));
            return new Rect(topLeft, bottomRight);
        }

        private IVisual FindSelfOrAncestor(DependencyObject start, Func<IVisual, bool> matchFunc)
        {
            for (DependencyObject d = start; d != null; d = GetParent(d))
            {
                // Objects that are not a UIElement are passed over but still climbed through.
                if (d is UIElement uiElement)
                {
                    IVisual visual = WPFVisual.Create(uiElement);
                    if (matchFunc(visual))
                    {
                        return visual;
                    }
                }
                // Checked after the test, so the root itself may match but its parents are never
                // offered.
                if (d == _root)
                {
                    break;
                }
            }
            return null;
        }

        private bool IsInTree(DependencyObject element)
        {
            for (DependencyObject d = element; d != null; d = GetParent(d))
            {
                if (d == _root)
                {
                    return true;
                }
            }
            return false;
        }

        private static DependencyObject GetParent(DependencyObject d)
        {
            // VisualTreeHelper.GetParent throws for objects that are neither Visual nor Visual3D,
            // such as a ContentElement, so those climb their logical parent.
            return d is Visual || d is Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
        }

        private static IVisual FindInTree(DependencyObject d, Func<IVisual, bool> matchFunc)
        {
            if (d is UIElement uiElement)
            {
                IVisual visual = WPFVisual.Create(uiElement);
                if (matchFunc(visual))
                {
                    return visual;
                }
            }

            // Only visual children are visited, in index order, so the first match in preorder
            // wins and logical-only children are skipped.
            int count = VisualTreeHelper.GetChildrenCount(d);
            for (int i = 0; i < count; i++)
            {
                IVisual found = FindInTree(VisualTreeHelper.GetChild(d, i), matchFunc);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
