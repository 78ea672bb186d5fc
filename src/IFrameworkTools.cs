/*
 * Framework-neutral element lookup by point, focus or predicate, plus screen rectangles for an
 * element and its topmost window, returned as nullable values.
 */
using System;
using System.Windows;

namespace UiPath.WebAppDotNetHook
{
    interface IFrameworkTools
    {
        IntPtr ToolsWindow { get; }

        IVisual FindElementFromPoint(Point pt, Func<IVisual, bool> matchFunc);
        IVisual FindElementFromFocus(Func<IVisual, bool> matchFunc);
        IVisual FindElement(Func<IVisual, bool> matchFunc);

        Rect? GetTopmostWindowPosition(IVisual element);
        Rect? GetElementPosition(IVisual element);
    }
}
