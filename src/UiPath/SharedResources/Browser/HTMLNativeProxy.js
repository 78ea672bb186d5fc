// Keeps the HTML native proxy option (UIPATH_USE_HTML_NATIVE_PROXY) that the library passes in.
GetGlobalContext().InitNativeProxies = function (option) {
    GetGlobalContext().htmlNativeProxyOption = option;
};
