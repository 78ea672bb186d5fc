// Opens every script that the library sends. The global context of this scripts version lives on
// the window; the utility scripts fill it once, and each request runs through it.
function GetGlobalContext() {
    return window['g_uipath_webWidget_' + g_uipath_webWidgetScriptsVersion];
}

// Creates the global context that the utility scripts then fill.
function WrapUtilitySetupBefore() {
    window['g_uipath_webWidget_' + g_uipath_webWidgetScriptsVersion] = { handlers: {} };
}

// A request only uses what the utility scripts left in the global context.
function WrapInjectedSetup() {
}

function ExecuteRequest(input, isTopFrame) {
    return GetGlobalContext().ExecuteRequest(input, isTopFrame);
}
