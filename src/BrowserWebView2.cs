/*
 * Drives a WebView2-style browser control entirely through reflection. It finds an
 * ExecuteScriptAsync method on the raw UI element and the CoreWebView2 object behind it, then uses
 * them to run scripts and read the title and URL. The reflection lookups are all Lazy and run on
 * first use. ExecuteScript submits the script through EvaluateScriptAsync, races the returned
 * Task<string> against a timeout with CSharpTools.RunWithTimeout, and parses the JSON result in
 * GetResultFromTask, turning each failure into a RequestResultCode. The constructor resolves the
 * browser window handle from the element's HWND and opens dev tools when the debug switch is set.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UiPath.WebAppDotNetHook
{
    internal class BrowserWebView2 : IBrowser
    {
        private const string ScriptEvaluatorFuncName = "ExecuteScriptAsync";
        private const string OpenDevToolsFuncName = "OpenDevToolsWindow";
        private const string CoreWebView2PropertyName = "CoreWebView2";
        private const string TitlePropertyName = "DocumentTitle";
        private const string AddressPropertyName = "Source";
        /// <summary>
        /// The evaluator must take at least this many parameters, the first being the script
        /// string. Parameters beyond it must be optional so their defaults can fill the call.
        /// </summary>
        private const int ScriptEvaluatorMinParameters = 1;

        private readonly IVisual _visualElement;
        private readonly IntPtr _browserWnd;
        private readonly string _id;

        /// <summary>
        /// These Lazy instances use the default thread-safe mode, so each factory runs at most once
        /// per instance. A null result, for example a method that was not found, is cached too and
        /// is not looked up again for this browser.
        /// </summary>
        private Lazy<MethodInfo> _evalMethod;
        private Lazy<MethodInfo> _openDevToolsMethod;
        private Lazy<object[]> _evalMethodDefaultParameters;
        private Lazy<PropertyInfo> _titlePropertyInfo;
        private Lazy<PropertyInfo> _urlPropertyInfo;
        private Lazy<object> _coreWebView2;
        /// <summary>
        /// Also acts as the lower bound for script timeouts, because ExecuteScript uses the larger
        /// of this and any caller-supplied value.
        /// </summary>
        readonly TimeSpan _defaultScriptTimeout = new TimeSpan(0, 0, 10);

        private MethodInfo EvalMethod { get => _evalMethod.Value; }
        private MethodInfo OpenDevToolsMethod { get => _openDevToolsMethod.Value; }
        private object[] EvalMethodDefaultParameters { get => _evalMethodDefaultParameters.Value; }

        private PropertyInfo TitlePropertyInfo { get => _titlePropertyInfo.Value; }
        private PropertyInfo URLPropertyInfo { get => _urlPropertyInfo.Value; }
        private object CoreWebView2 { get => _coreWebView2.Value; }
        ///////////////////////////////////////////////////////////////////////
        public BrowserWebView2(IVisual v, string id)
        {
            WebAppLogger.Info("BrowserWebView2 constructor");
            // lazy initialization in the eval query thread to avoid
            // major performance slowdown from;
            // - expensive reflection operations
            // - process matching waits
            _evalMethod = new Lazy<MethodInfo>(GetScriptEvaluator);
            _openDevToolsMethod = new Lazy<MethodInfo>(GetOpenDevToolsMethod);
            _evalMethodDefaultParameters = new Lazy<object[]>(GetScriptEvaluatorDefaultParameters);
            _coreWebView2 = new Lazy<object>(GetCoreWebView2);
            // Reading either property lookup first forces the CoreWebView2 lazy. When CoreWebView2
            // is null, the PropertyInfo is null as well.
            _titlePropertyInfo = 
                new Lazy<PropertyInfo>(() => {
                    return CoreWebView2?.GetType()?.GetProperty(TitlePropertyName);
                });
            _urlPropertyInfo =
                new Lazy<PropertyInfo>(() => {
                    return CoreWebView2?.GetType()?.GetProperty(AddressPropertyName);
                });
            _id = id;

            _visualElement = v;
            // VisualElement reads _visualElement, so the assignment above must come before this
            // call.
            _browserWnd = ChromiumShared.GetBrowserWindow(VisualElement.GetElementHWnd());
            // OpenDevTools reads OpenDevToolsMethod and CoreWebView2, so when the switch is on,
            // those lazies are evaluated here in the constructor rather than later on the eval
            // thread.
            if (DebugVars.s_ShouldOpenDevTools.Value)
            {
                OpenDevTools();
            }
        }

        // Interface implementation
        public String Id { get => _id; }

        public IVisual VisualElement { get => _visualElement; }

        public IntPtr BrowserWindow { get => _browserWnd; }

        /// <summary>
        /// Returns Success with the parsed JSON value, or an error code: invalid script, missing
        /// eval method or defaults, null or non-Task result, timeout, script failure, or Fail for
        /// anything else.
        /// </summary>
        public async Task<RequestResultRaw> ExecuteScript(string script, TimeSpan? timeoutOpt = null)
        {
            using var counter = new PerfCounter("BrowserWebView2.ExecuteScript");
            if (script == null)
            {
                WebAppLogger.Error("ExecuteScript failed - invalid input script.");
                return ErrorRaw(RequestResultCode.ScriptToExecuteIsInvalid);
            }

            // Set effective timeout
            TimeSpan effectiveTimeout = _defaultScriptTimeout;
            // Only a longer timeout takes effect: with the 10s default, a request for 3s still
            // waits 10s, while a request for 30s waits 30s.
            if (timeoutOpt != null)
            {
                var customTimeout = timeoutOpt.Value;
                // NOTE - min timeout limit get configured in js
                effectiveTimeout = (effectiveTimeout.CompareTo(customTimeout) > 0) ? effectiveTimeout : customTimeout;
            }

            try
            {
                // -------------------------------------------
                // Evaluate script
                // -------------------------------------------
                object result;
                // Submitting only starts the script; result receives whatever the reflected method
                // returned, normally a running Task.
                var submitCode = EvaluateScriptAsync(script, effectiveTimeout, out result);
                if (submitCode != RequestResultCode.Success)
                {
                    WebAppLogger.Error("ExecuteScript failed - eval method failed.");
                    return ErrorRaw(submitCode);
                }
                if (result == null)
                {
                    WebAppLogger.Error("ExecuteScript failed - eval method returned null.");
                    return ErrorRaw(RequestResultCode.ScriptEvalMethodFailed);
                }
                // If the found method's return value is not a Task<string>, the call is reported
                // as ScriptEvalResultIsNotATask rather than awaited.
                var evalResultTask = result as Task<string>;
                if (evalResultTask == null)
                {
                    WebAppLogger.Error("ExecuteScript failed - eval method result is not a Task<string>.");
                    return ErrorRaw(RequestResultCode.ScriptEvalResultIsNotATask);
                }

                // We can't cancel a Task once started so let's make one with a timeout
                await CSharpTools.RunWithTimeout(evalResultTask, effectiveTimeout);
                // Reaching this line means the task finished inside the timeout. RunWithTimeout
                // awaited it, so a faulted or cancelled task has already thrown into the catch
                // blocks below.
                WebAppLogger.Info("BrowserWebView2.EvaluateScriptAsync eval request completed.");

                bool evalSuccess;
                object parsedResult;
                string evalErrorStr;
                // Turns the completed task's string into a parsed JSON object. A JSON parse
                // failure is reported here as ScriptExecutionFailed.
                GetResultFromTask(evalResultTask, out evalSuccess, out parsedResult, out evalErrorStr);
                if (!evalSuccess)
                {
                    WebAppLogger.Error("ExecuteScript failed - script execution failed. Error message is:" + evalErrorStr);
                    return ErrorRaw(RequestResultCode.ScriptExecutionFailed);
                }

                // Script execution success
                return new RequestResultRaw(RequestResultCode.Success, parsedResult);
            }
            catch (TaskCanceledException tcanceled)
            {
                WebAppLogger.Error(string.Format("ExecuteScript Catch(TaskCanceledException). {0}", tcanceled));
                // A cancellation whose token was not requested is treated as a timeout. Otherwise
                // control falls through to the generic Fail result.
                var token = tcanceled.CancellationToken;
                if (!token.IsCancellationRequested)
                {
                    // this is a timeout
                    return ErrorRaw(RequestResultCode.ScriptEvalTimeout);
                }
            }
            catch (TimeoutException tEx)
            {
                // Thrown by RunWithTimeout when the delay wins the race. The script task itself is
                // not stopped and may still complete in the browser.
                WebAppLogger.Error(string.Format("ExecuteScript Catch(TimeoutException). {0}", tEx));
                return ErrorRaw(RequestResultCode.ScriptEvalTimeout);
            }
            catch (Exception ex)
            {
                // Any other exception ends in Fail. This includes errors raised inside the
                // reflected method, which Invoke wraps in TargetInvocationException.
                WebAppLogger.Error(string.Format("ExecuteScript Catch(Exception). {0}", ex));
            }
            // fallback
            return ErrorRaw(RequestResultCode.Fail);
        }


        public bool IsActive()
        {
            return VisualElement.IsActive();
        }

        public bool SetFocus()
        {
            return VisualElement.SetFocus();
        }

        /// <summary>
        /// Always reports that loading state is unavailable. FindBrowserWithAttributesHandler
        /// reacts to a non-Success code by falling back to a readystate script.
        /// </summary>
        public RequestResultCode IsLoading(out bool isLoading)
        {
            isLoading = false;
            return RequestResultCode.BrowserPropertyMissingPropertyInfo;
        }

        /// <summary>
        /// Title and URL are read from the CoreWebView2 object using the lazily resolved
        /// PropertyInfo, not from the raw element.
        /// </summary>
        public RequestResultCode GetTitle(out string title)
        {
            return ChromiumShared.GetBrowserProperty(CoreWebView2, TitlePropertyInfo, out title);
        }

        public RequestResultCode GetURL(out string url)
        {
            return ChromiumShared.GetBrowserProperty(CoreWebView2, URLPropertyInfo, out url);
        }

        // -------------------------------------------------------------
        // Private methods
        // -------------------------------------------------------------
        RequestResultCode GetBrowserProperty<T>(PropertyInfo pInfo, out T outValue)
        {
            // Reads the property from the raw element; title and URL are read from CoreWebView2.
            return ChromiumShared.GetBrowserProperty(VisualElement.RawElement, pInfo, out outValue);
        }

        /// <summary>
        /// Returns null when the element type has no CoreWebView2 property or reading it does not
        /// return Success. Because the Lazy caches that null, the lookup is not retried for this
        /// instance.
        /// </summary>
        private object GetCoreWebView2()
        {
            // Get CoreWebView2 field
            var pi = VisualElement.RawElement.GetType().GetProperty(CoreWebView2PropertyName);
            if (pi == null)
            {
                return null;
            }

            // Get CoreWebView2 value
            object result;
            var sc = GetBrowserProperty(pi, out result);
            if (sc != RequestResultCode.Success)
            {
                return null;
            }

            return result;
        }

        static private RequestResultRaw ErrorRaw(RequestResultCode code)
        {
            return new RequestResultRaw(code);
        }

        /// <summary>
        /// Reads t.Result first, which does not block because the task has already completed. A
        /// non-null string is parsed with JsonTools.JsonTo, and a parse failure stops there. A null
        /// string leaves result null and can still end in success. After that, a stored exception
        /// or cancellation marks failure.
        /// </summary>
        static private void GetResultFromTask(Task<string> t, out bool success, out object result, out string errorMessage)
        {
            result = null;
            if (t.Result != null)
            {
                if (!JsonTools.JsonTo(t.Result, out result))
                {
                    success = false;
                    errorMessage = "GetResultFromTask: Failed to parse result json.";
                    return;
                }
            }

            success = false;
            errorMessage = "";
            if (t.Exception != null)
            {
                success = false;
                errorMessage = t.Exception.ToString();
                return;
            }

            if (t.IsCanceled)
            {
                success = false;
                errorMessage = "GetResultFromTask: Task was cancelled with no exception.";
                return;
            }

            success = true;
            return;
        }

        /// <summary>
        /// Returns the first public method named ExecuteScriptAsync that takes a string first and
        /// whose later parameters ChromiumShared.AreParametersOptional accepts, or null if none
        /// does. GetMethods has no guaranteed order, so when several overloads qualify, the one
        /// chosen is not fixed.
        /// </summary>
        private MethodInfo GetScriptEvaluator()
        {
            using var counter = new PerfCounter("BrowserWebView2.GetScriptEvaluator");
            var matches = VisualElement.RawElement.GetType().GetMethods();
            foreach (var match in matches)
            {
                if (match.Name != ScriptEvaluatorFuncName)
                {
                    continue;
                }
                var parameters = match.GetParameters();
                if (parameters.Length < ScriptEvaluatorMinParameters)
                {
                    continue;
                }
                if (parameters[0].ParameterType != typeof(string))
                {
                    continue;
                }
                if (!ChromiumShared.AreParametersOptional(parameters, ScriptEvaluatorMinParameters))
                {
                    continue;
                }
                // We found a match
                return match;
            }

            // match not found
            return null;
        }

        /// <summary>
        /// Returns null when CoreWebView2 is missing or reflection throws, for instance
        /// AmbiguousMatchException when several overloads share the name.
        /// </summary>
        private MethodInfo GetOpenDevToolsMethod()
        {
            try
            {
                if (CoreWebView2 == null)
                {
                    return null;
                }
                return CoreWebView2.GetType().GetMethod(OpenDevToolsFuncName);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Builds a template argument array with slot 0 reserved for the script and each later slot
        /// holding that parameter's declared default. For (string script, int n = 5) the template
        /// is [null, 5]. Returns null when the eval method is missing.
        /// </summary>
        private object[] GetScriptEvaluatorDefaultParameters()
        {
            using var counter = new PerfCounter("BrowserWebView2.GetScriptEvaluatorDefaultParameters");
            if (EvalMethod == null)
            {
                return null;
            }
            var parameters = EvalMethod.GetParameters();
            if (parameters.Length < 1)
            {
                WebAppLogger.Error( "GetScriptEvaluatorDefaultParameters failed - found eval method has fewer parameters than expected.");
                return null;
            }
            object[] result = new object[parameters.Length];
            // Set script to null, to be overridden in the eval call for a given script.
            result[0] = null;
            for (int i = 1; i < parameters.Length; i++)
            {
                result[i] = parameters[i].DefaultValue;
            }
            return result;
        }

        private RequestResultCode EvaluateScriptAsync(string script, TimeSpan timeout, out object evalResult)
        {
            evalResult = null;
            if (EvalMethod == null)
            {
                WebAppLogger.Error( "EvaluateScriptAsync failed - eval method not found.");
                return RequestResultCode.ScriptEvalMethodNotFound;
            }
            if (EvalMethodDefaultParameters == null)
            {
                WebAppLogger.Error( "EvaluateScriptAsync failed - eval method default parameters not found.");
                return RequestResultCode.ScriptEvalMethodNoDefaultParameters;
            }

            // Build the eval call parameters
            object[] effectiveParameters = EvalMethodDefaultParameters.Clone() as object[];
            // The template is cloned first, so each call writes its script into its own array.
            // Writing into the cached template would let concurrent calls overwrite each other's
            // script.
            effectiveParameters[0] = script;

            // Eval
            WebAppLogger.Info("BrowserWebView2.EvaluateScriptAsync submitting eval request");
            // Invoke runs synchronously and only starts the asynchronous evaluation. Exceptions
            // thrown by the target method arrive wrapped and are handled by ExecuteScript's catch
            // blocks.
            evalResult = EvalMethod.Invoke(VisualElement.RawElement, effectiveParameters);

            return RequestResultCode.Success;
        }

        /// <summary>
        /// Best effort: a missing method or any invocation error is swallowed, so opening dev tools
        /// never fails the constructor.
        /// </summary>
        private void OpenDevTools()
        {
            try
            {
                if (OpenDevToolsMethod == null)
                {
                    return;
                }
                OpenDevToolsMethod.Invoke(CoreWebView2, new object[] { });
            }
            catch
            {
            }
        }
    }
}
