/*
 * Bit flags that combine with OR: each named value is its own bit, and None is zero.
 */
using System;

namespace UiPath.WebAppDotNetHook.Messaging.BrowserRequests
{
    [Flags]
    enum MetadataFlags
    {
        None = 0x0,
        NeedsPositionData = 0x1,
        MayTriggerPageRedirect = 0x2
    }
}
