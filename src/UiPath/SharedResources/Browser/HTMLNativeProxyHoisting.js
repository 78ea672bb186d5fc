// Brings the HTML native proxy option into the scope of the script that includes this one.
var g_uipath_htmlNativeProxyOption = GetGlobalContext().htmlNativeProxyOption;
