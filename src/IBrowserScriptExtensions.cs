/*
 * Runs JSON requests as injected JavaScript inside a browser. Handle first builds the input JSON,
 * adding window position data when the request asks for it. It then makes sure the utility scripts
 * are present in the page, injecting one large setup script if a version-keyed check says they are
 * missing. Only after that does it build the wrapper text and pass it to RequestRepeater. The
 * wrapper and setup scripts are built once per process and shared by every browser.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using UiPath.ManagedDotNetHook;
using UiPath.SharedResources.Browser;

namespace UiPath.WebAppDotNetHook
{
    static class IBrowserScriptExtensions
    {
        /// <summary>
        /// The two early exits return ScriptBrowserPositionDataFailed or UtilityScriptsSetupFailed
        /// with no data; otherwise the result comes from RequestRepeater.
        /// </summary>
        public static async Task<RequestResultRaw> Handle(this IBrowser browser, IScriptInputs scriptInputs)
        {
            using (new PerfCounter("IBrowserScriptExtensions.Handle"))
            {
                // Position data is merged into scriptInputs itself through AddAdditionalInputs
                // before InputJson is read, so the same inputs object carries the extra fields
                // afterward.
                string fullInputJson = GenerateScriptInputs(scriptInputs, browser);
                if (fullInputJson == null)
                {
                    return Error(RequestResultCode.ScriptBrowserPositionDataFailed, "");
                }
                // Setup must succeed before the request script runs, because the request wrapper
                // uses functions that the setup script defines in the page.
                if (await SetupUtilityScripts(browser) != RequestResultCode.Success)
                {
                    return Error(RequestResultCode.UtilityScriptsSetupFailed, "utility scripts setup failed.");
                }
                GenerateScriptToInjectWithoutInputs(
                    out string scriptToInjectBeforeInputs,
                    out string scriptToInjectAfterInputs);

                return await RequestRepeater.ExecuteScript(browser,
                    scriptToInjectBeforeInputs,
                    scriptToInjectAfterInputs,
                    fullInputJson,
                    scriptInputs.Timeout);
            }
        }

        public static async Task<RequestResult> CallScript(this IBrowser browser, string scriptName, string requestJson, bool needsPositionData = false)
        {
            // The JSON is wrapped in BaseScriptInputs with a null second argument, and the raw
            // result is then converted to a RequestResult.
            RequestResultRaw result = await browser.Handle(new BaseScriptInputs(requestJson, null, needsPositionData));
            return new RequestResult(result);
        }

        /// <summary>
        /// Returns null, after logging, when framework tools or either rectangle can't be found.
        /// Example: topmost window at (100,50) and browser element at (130,90) sized 800x600 give
        /// origin (100,50), offsets (30,40) and size 800x600. Every cast to int truncates, so 130.7
        /// becomes 130.
        /// </summary>
        public static BrowserPositionData GetBrowserPositionData(this IBrowser browser)
        {
            IFrameworkTools tools = FrameworkToolsFactory.CreateTools(browser.BrowserWindow);
            if (tools == null)
            {
                WebAppLogger.Error("GetBrowserPositionData failed - no position getter.");
                return null;
            }

            Rect? positionOfBrowser = tools.GetElementPosition(browser.VisualElement);
            if (positionOfBrowser == null)
            {
                WebAppLogger.Error("GetBrowserPositionData failed - could not get embedded browser position.");
                return null;
            }

            Rect positionDataOfBrowser = positionOfBrowser.Value;
            Rect? positionOfTopmostWindow = tools.GetTopmostWindowPosition(browser.VisualElement);
            if (positionOfTopmostWindow == null)
            {
                WebAppLogger.Error("GetBrowserPositionData failed - could not get topmost window position.");
                return null;
            }

            Rect topmostWindowPosition = positionOfTopmostWindow.Value;
            int topLeftX = (int)topmostWindowPosition.Left;
            int topLeftY = (int)topmostWindowPosition.Top;

            // The offsets are relative to the topmost window, not to the screen.
            int offsetX = (int)positionDataOfBrowser.Left - topLeftX;
            int offsetY = (int)positionDataOfBrowser.Top - topLeftY;

            return new BrowserPositionData(
                topLeftX, topLeftY,
                offsetX, offsetY,
                (int)positionDataOfBrowser.Width, (int)positionDataOfBrowser.Height);
        }   
        
        #region private

        /// <summary>
        /// Both arguments must be JavaScript object expressions. The result copies each enumerable
        /// property of input2 onto input1, so same-named keys take input2's value: {a:1,b:2}
        /// combined with {b:3} gives {a:1,b:3}.
        /// </summary>
        public static string CombineInputs(string input1, string input2)
        {
            return "(function() {\nvar input1 = " + input1 + ";\nvar additionalInput = " + input2 + ";\nfor (var attrname in additionalInput) { input1[attrname] = additionalInput[attrname]; }\nreturn input1;\n})()";
        }

        static void GenerateScriptToInjectWithoutInputs(out string scriptBeforeInputs, out string scriptAfterInputs)
        {
            string injectedScriptBefore = CodeGenScripts.InjectedScriptTriggerBeforeInputs;
            string injectedScriptAfter = CodeGenScripts.InjectedScriptTriggerAfterInputs;

            WrapInjected(injectedScriptBefore, injectedScriptAfter,
                out scriptBeforeInputs, out scriptAfterInputs);
        }

        /// <summary>
        /// When NeedsPositionData is false, InputJson is returned unchanged; null signals failure
        /// to Handle.
        /// </summary>
        static string GenerateScriptInputs(IScriptInputs input, IBrowser browser)
        {
            if (input.NeedsPositionData)
            {
                WebAppLogger.Info("ScriptRequestHandler.Handle - needs position data");
                BrowserPositionData browserPosition = GetBrowserPositionData(browser);
                if (browserPosition == null)
                {
                    WebAppLogger.Error("GenerateScriptInputs - could not get browser position data");
                    return null;
                }
                if (!AddBrowserPositionDataToInputs(input, browserPosition))
                {
                    WebAppLogger.Error("GenerateScriptInputs - could not add browser position data to input");
                    return null;
                }
            }
            return input.InputJson;
        }

        static bool AddBrowserPositionDataToInputs(IScriptInputs input, BrowserPositionData browserPosition)
        {
            if (browserPosition == null) return false;

            // Only the window origin and render offsets are sent, with zoom fixed at 1; width and
            // height from the position data are not included.
            var positionDataObject = new
            {
                windowTopmostX = browserPosition.TopmostWindowLeft,
                windowTopmostY = browserPosition.TopmostWindowTop,
                widthRenderOffsetX = browserPosition.RenderOffsetX,
                heightRenderOffsetY = browserPosition.RenderOffsetY,
                zoom = 1
            };

            var jobject = JObject.FromObject(positionDataObject);
            return input.AddAdditionalInputs(jobject);
        }

        /// <summary>
        /// Each name is looked up through ScriptStorage_Old.GetScript and appended to the mega
        /// script in this order, after the tracing toggle.
        /// </summary>
        static readonly List<string> _utilitySetupScripts = new List<string>()
        {
            "PageWorldMain",
            "FindSelectorsMultiInject",
            "FromPointMultiInject",
            "GetAttrForElementsMultiInject",
            "GetValueForElementsMultiInject",
            "TaskMiningFromPointMultiInject",
            "TaskMiningFromFocusMultiInject",
            "ExtractMetadataMultiInject",
            "ExtractDataMultiInject",
            "IsSamplePartOfANewColumnMultiInject"
        };

        /// <summary>
        /// Fetched once and embedded by both WrapUtility and WrapInjected.
        /// </summary>
        static Lazy<string> _wrapScript = new Lazy<string>(() => ScriptStorage_Old.GetScript("WrapWidget"));
        static string WrapScript => _wrapScript.Value;

        /// <summary>
        /// Built only on the first setup of any browser. Content scripts come first, then injected
        /// scripts; the tracing toggle and the setup scripts go last, after the native proxy
        /// hoisting code.
        /// </summary>
        static Lazy<string> _utilityMegaScript = new Lazy<string>(() => {
            WebAppLogger.Info("Generating utility mega script.");

            string baseScripts = "";
            foreach (var script in ScriptStorage_Old.s_contentScripts)
            {
                baseScripts += script.Contents + "\n";
            }
            foreach (var script in ScriptStorage_Old.s_injectedScripts)
            {
                baseScripts += script.Contents + "\n";
            }

            string additionalScripts = CodeGenScripts.ShouldEnableTracingScript + "\n";
            foreach (var script in _utilitySetupScripts)
            {
                additionalScripts += ScriptStorage_Old.GetScript(script) + "\n";
            }
            
            return WrapUtility(baseScripts, additionalScripts);
        });

        static string UtilityMegaScript => _utilityMegaScript.Value;

        /// <summary>
        /// Returns the failed status of the loaded check, Success when the scripts are already
        /// present, or otherwise the status of running the mega script.
        /// </summary>
        static async Task<RequestResultCode> SetupUtilityScripts(this IBrowser browser)
        {
            using (new PerfCounter("IBrowserScriptExtensions.SetupUtilityScripts"))
            {
                RequestResultRaw jsonResult = await browser.AreUtilityScriptsLoaded();
                if (jsonResult.Status != RequestResultCode.Success)
                {
                    WebAppLogger.Error("ScriptRequestHandler.SetupUtilityScripts - scripts loaded check failed.");
                    return jsonResult.Status;
                }

                // Only a boxed bool true skips injection; false, null or any other data type makes
                // the full setup script run again.
                if (jsonResult.Data is bool alreadyLoaded && alreadyLoaded)
                {
                    WebAppLogger.Info("ScriptRequestHandler.SetupUtilityScripts - scripts already loaded");
                    return RequestResultCode.Success;
                }

                WebAppLogger.Info("SetupContentScripts - setting up tools scripts for browser " + browser.Id);

                var setupResult = await browser.ExecuteScript(UtilityMegaScript);
                if (setupResult.Status != RequestResultCode.Success)
                {
                    WebAppLogger.Error($"SetupContentScripts failed - failed to execute the setup script. Error: {setupResult.Status}");
                }

                WebAppLogger.Info("SetupContentScripts - setup done for browser " + browser.Id);
                return setupResult.Status;
            }
        }

        static async Task<RequestResultRaw> AreUtilityScriptsLoaded(this IBrowser browser)
        {
            string script = CodeGenScripts.TestUtilityScriptsLoaded;
            // The wrapper declares the version variable first, so the test expression can find the
            // version-keyed global.
            script = WrapGenericScript(script);
            return await browser.ExecuteScript(script);
        }

        /// <summary>
        /// Logs the code and details, and returns a result that holds only the status code.
        /// </summary>
        static RequestResultRaw Error(RequestResultCode code, string errorMsg)
        {
            WebAppLogger.Error("IBrowserScriptExtensions.Handle error=" + code.ToString() + " details:" + errorMsg);
            return new RequestResultRaw(code);
        }

        /// <summary>
        /// Everything sits inside one immediately invoked function, so the var declarations stay
        /// local to this run.
        /// </summary>
        static string WrapUtility(string script, string setupScript)
        {
            string wrappedScript = "(function() {\n" +
                CodeGenScripts.WrapInputs + "\n" +
                WrapScript + "\n";

            // it is important that the scripts setup before the native proxy hoisting runs because it depends on some of these scripts
            wrappedScript +=
                "WrapUtilitySetupBefore();\n" +
                script +
                "\n";

            // this needs to happen after scripts were initialized
            wrappedScript += CodeGenScripts.HtmlNativeProxyInputs + "\n" +
                "GetGlobalContext().InitNativeProxies(g_uipath_htmlNativeProxyOption);\n" +
                ScriptStorage_Old.GetScript("HTMLNativeProxyHoisting") + "\n";

            // The tracing toggle and the setup scripts run last, after the proxies are
            // initialised.
            wrappedScript += setupScript + "\n" +
                
                "})()";

            return wrappedScript;
        }

        /// <summary>
        /// fullBefore stops open at the start of the ExecuteRequest call; fullAfter closes it and
        /// returns finalResult from the function. This path calls WrapInjectedSetup instead of
        /// WrapUtilitySetupBefore and also runs the hoisting script.
        /// </summary>
        static void WrapInjected(string triggerBefore, string triggerAfter, out string fullBefore, out string fullAfter)
        {
            fullBefore = "(function() {\n" +
                CodeGenScripts.WrapInputs + "\n" +
                WrapScript + "\n" +
                "WrapInjectedSetup();\n" +
                ScriptStorage_Old.GetScript("HTMLNativeProxyHoisting") + "\n" +
                "var finalResult = " + triggerBefore;

            // triggerAfter already ends in ";", so the joined text has an empty statement, which
            // JavaScript accepts.
            fullAfter = triggerAfter + ";\nreturn finalResult; })()";
        }

        /// <summary>
        /// The script must be a single expression, because it is assigned straight to a var.
        /// </summary>
        static string WrapGenericScript(string script)
        {
            return "(function() {\n" +
                CodeGenScripts.WrapInputs + "\n" +
                "var result = " + script + ";\nreturn result; })()";
        }
        #endregion
    }
}
