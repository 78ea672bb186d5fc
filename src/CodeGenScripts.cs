/*
 * Supplies fixed JavaScript fragments that the browser-script code wraps around its requests, each
 * built once on first access through Lazy and then reused. WrapInputs declares the version
 * variable that TestUtilityScriptsLoaded reads, so the loaded check matches only scripts set up by
 * this same product version.
 */
using System;

namespace UiPath.WebAppDotNetHook
{
    static class CodeGenScripts
    {
        static readonly String HTMLUseNativeProxyOption = "UIPATH_USE_HTML_NATIVE_PROXY";

        public static string ShouldEnableTracingScript => _shouldEnableTracingScript.Value;
        /// <summary>
        /// The flag is read once, on first access, so changing DebugVars.s_EnableScriptTracing
        /// later does not change the emitted script.
        /// </summary>
        static Lazy<string> _shouldEnableTracingScript = new Lazy<string>(() =>
        {
            return DebugVars.s_EnableScriptTracing
                ? "\n(function() { GetGlobalContext().g_traceEnabled = N_TRUE; })()\n"
                : "\n(function() { GetGlobalContext().g_traceEnabled = N_FALSE; })()\n";
        });

        public static string TestUtilityScriptsLoaded => _testUtilityScriptsLoaded.Value;
        static Lazy<string> _testUtilityScriptsLoaded = new Lazy<string>(() =>
        {
            // With a version of "1_2" this looks for window['g_uipath_webWidget_sharp_1_2'], and
            // it needs WrapInputs to have been declared before it runs.
            return "(function() {return (typeof window !== 'undefined') && (typeof g_uipath_webWidgetScriptsVersion !== 'undefined') && (typeof window['g_uipath_webWidget_' + g_uipath_webWidgetScriptsVersion] !== 'undefined');})()";
        });

        public static string WrapInputs => _wrapInputs.Value;
        static Lazy<string> _wrapInputs = new Lazy<string>(() =>
        {
            return "\nvar g_uipath_webWidgetScriptsVersion='sharp_" + Product.Version + "';\n";
        });

        static Lazy<string> _htmlNativeProxyInputs = new Lazy<string>(() => {
            // The environment variable is read once, so later changes to it do not reach the
            // script.
            var option = CSharpTools.GetEnvironmentVariable(HTMLUseNativeProxyOption);
            return "\nvar g_uipath_htmlNativeProxyOption='" + option + "';\n";
        });
        public static string HtmlNativeProxyInputs => _htmlNativeProxyInputs.Value;

        public static string InjectedScriptTriggerBeforeInputs => _injectedScriptTriggerBeforeInputs.Value;
        /// <summary>
        /// This half and the one below it are unbalanced on their own; the input JSON is placed
        /// between them to form ExecuteRequest(&lt;inputs&gt;, true).
        /// </summary>
        static Lazy<string> _injectedScriptTriggerBeforeInputs = new Lazy<string>(() => "\nExecuteRequest(");

        public static string InjectedScriptTriggerAfterInputs => _injectedScriptTriggerAfterInputs.Value;
        static Lazy<string> _injectedScriptTriggerAfterInputs = new Lazy<string>(() => ", true);");
    }
}
