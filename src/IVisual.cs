/*
 * Wraps a framework UI element with activation, focus and window-handle access.
 */
using System;

namespace UiPath.WebAppDotNetHook
{
    interface IVisual
    {
        object RawElement { get; }

        bool IsActive();
        bool SetFocus();
        IntPtr GetElementHWnd();
    }
}
