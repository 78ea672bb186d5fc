/*
 * Numbers every message type that a native browser request can name. Numbering starts at 0 and
 * follows declaration order, and Count is the total. No entry sets an explicit value, so each
 * entry's number is simply its position in the list. The trailing comments copy those positions by
 * hand and have to be kept in step with them.
 */
namespace BrowserNative
{
    public enum ENativeMessage
    {
        /// <summary>
        /// GetVersion is 0 because it is first and nothing overrides the default, and each later
        /// entry is one more than the entry above it.
        /// </summary>
        GetVersion,                         // 0
        GetBrowserHwndForTabId,             // 1
        GetHtmlIndex,                       // 2
        GetHtmlElemById,                    // 3
        GetHtmlRectangle,                   // 4
        GetHtmlValue,                       // 5
        ClickHtmlElem,                      // 6
        WriteTextHtmlElem,                  // 7
        FindBrowserTabs,                    // 8
        FindWebCtrlElements,                // 9
        GetHtmlAttribute,                   // 10
        CheckHtmlElem,                      // 11
        HtmlGetSelectedItems,               // 12
        HtmlSetSelectedItems,               // 13
        GetHtmlFromPoint,                   // 14
        IsHtmlElemValid,                    // 15
        GetHtmlAttributesList,              // 16
        GetSelectorAttributeNames,          // 17
        SetHtmlAttribute,                   // 18
        GetFocusedHtmlElement,              // 19
        SetFocusedHtmlElement,              // 20
        GetTextFromScreenRect,              // 21
        GetRectFromText,                    // 22
        InjectAndRunJs,                     // 23
        GetHtmlAttrValuesList,              // 24
        GetHtmlDevicePixelRatio,            // 25
        IgnoreNextKeystrokeEvent,           // 26
        GetActiveTabId,                     // 27
        Navigate,                           // 28
        ReplaceTabAndNavigate,              // 29
        CloseBrowser,                       // 30
        NavigationCommand,                  // 31
        /// <summary>
        /// Removing or inserting any entry above a line renumbers it. For example, dropping
        /// GetVersion would make Handshake 31 while its trailing comment still reads 32.
        /// </summary>
        Handshake,                          // 32
        GetTabCount,                        // 33
        GetHtmlAncestryInfo,                // 34
        IsBrowserTabActive,                 // 35
        IsHtmlElemDisabled,                 // 36
        IsTabContentAccessible,             // 37
        GetAttributeForElements,            // 38
        GetHtmlValueForElements,            // 39
        ScrollIntoView,                     // 40
        FindBrowserWithAttributes,          // 41
        FindAllBrowsersWithAttributes,      // 42
        ExtractData,                        // 43
        ExtractMetadata,                    // 44
        IsSamplePartOfANewColumn,           // 45
        SimulateEvent,                      // 46
        GetSapFioriAllColLabels,            // 47
        AttachDebugger,                     // 48
        DetachDebugger,                     // 49
        GetBrowserData,                     // 50
        SetBrowserData,                     // 51
        FindSelectors,                      // 52
        SupportsDebugger,                   // 53
        IsHtmlElementVisible,               // 54
        IsHtmlPointVisible,                 // 55
        GetTaskMiningInfoFromPoint,         // 56
        GetTaskMiningInfoFromFocus,         // 57
        TakeScreenShot,                     // 58
        MouseWheelDebugger,                 // 59
        RunJS,                              // 60
        CanLoadDriverInBrowserExtension,    // 61
        GetDriverVersionsEmbeddedInExtension,   // 62
        FindContainer,                      // 63
        Tree_GetNodePath,                   // 64
        Tree_GetAllPaths,                   // 65
        Tree_ExpandPath,                    // 66
        SetSelectedRange,                   // 67
        GetSelectedRange,                   // 68
        StartWebRequestMonitoring,          // 69
        StopWebRequestMonitoring,           // 70
        AnyWebRequestsInFlight,             // 71
        MonitorNativeEvents,                // 72
        GenericRequest,                     // 73
        OpenTab,                            // 74
        /// <summary>
        /// Count comes right after this entry, so it evaluates to 76. That is one past
        /// GetBrowserExtensionId's 75 and equals the number of real messages. Every entry added
        /// above it raises Count by one.
        /// </summary>
        GetBrowserExtensionId,              // 75

        // Add new entries only at this place. Never delete anything. Try to keep the list sorted.
        // (Do not expect those to be executed in order of their numbering, use explicit ordering instead.)
        Count // must be the last one!
    }
}
