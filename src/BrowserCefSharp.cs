/*
 * Wraps a CefSharp ChromiumWebBrowser control held by an IVisual and drives it through reflection
 * on the raw element. Script execution flows from ExecuteScript to EvaluateScriptAsync to
 * EvaluateScriptAsyncWrapper.Evaluate, which returns a Task object. That task is awaited with a
 * timeout, and GetResultFromTask unpacks its response into a RequestResultRaw. Loading state,
 * title and address are read through lazily looked-up PropertyInfo objects and
 * ChromiumShared.GetBrowserProperty. Every reflection handle is built from
 * VisualElement.RawElement on first use and then reused.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using static UiPath.WebAppDotNetHook.ChromiumShared;

namespace UiPath.WebAppDotNetHook
{
    class BrowserCefSharp : IBrowser
    {
        // javascript property names
        const string IsLoadingPropertyName = "IsLoading";
        const string TitlePropertyName = "Title";
        const string AddressPropertyName = "Address";
        /// <summary>
        /// This is a lower bound for script timeouts, because ExecuteScript never waits less than
        /// these 10 seconds.
        /// </summary>
        readonly TimeSpan _defaultScriptTimeout = new TimeSpan(0, 0, 10);
        /// <summary>
        /// Result is read twice: once from the Task returned by the eval call, and again from the
        /// response object inside it.
        /// </summary>
        const string ResultPropertyName = "Result";
        const string JavascriptResponseSuccessPropertyName = "Success";
        const string JavascriptResponseMessagePropertyName = "Message";

        readonly IVisual _visualElement;
        readonly IntPtr _browserWnd;
        readonly string _id;
        /// <summary>
        /// Each Lazy defers reflection until first access and then caches the outcome, including a
        /// null. If EvaluateScriptAsyncWrapper.Create returns null once, EvalWrapper stays null for
        /// the life of this object.
        /// </summary>
        Lazy<EvaluateScriptAsyncWrapper> _evalWrapper;
        Lazy<PropertyInfo> _isLoadingPropertyInfo;
        Lazy<PropertyInfo> _titlePropertyInfo;
        Lazy<PropertyInfo> _urlPropertyInfo;
        EvaluateScriptAsyncWrapper EvalWrapper => _evalWrapper.Value;
        PropertyInfo IsLoadingPropertyInfo => _isLoadingPropertyInfo.Value;
        PropertyInfo TitlePropertyInfo => _titlePropertyInfo.Value;
        PropertyInfo URLPropertyInfo => _urlPropertyInfo.Value;

        public BrowserCefSharp(IVisual v, string id)
        {
            WebAppLogger.Info("BrowserCefSharp constructor");
            // The lambdas read VisualElement only when first evaluated, which happens after
            // _visualElement is assigned below, so building the Lazy objects before that
            // assignment works.
            _evalWrapper = new Lazy<EvaluateScriptAsyncWrapper>(() => EvaluateScriptAsyncWrapper.Create(VisualElement.RawElement));
            _isLoadingPropertyInfo = new Lazy<PropertyInfo>(() => VisualElement.RawElement.GetType().GetProperty(IsLoadingPropertyName));
            _titlePropertyInfo = new Lazy<PropertyInfo>(() => VisualElement.RawElement.GetType().GetProperty(TitlePropertyName));
            _urlPropertyInfo = new Lazy<PropertyInfo>(() => VisualElement.RawElement.GetType().GetProperty(AddressPropertyName));
            _id = id;
            _visualElement = v;
            // This looks for a child window whose class name starts with Chrome_WidgetWin_ under
            // the element's handle. If none is found, the element's own handle is kept.
            _browserWnd = ChromiumShared.GetBrowserWindow(VisualElement.GetElementHWnd());

            // Opening dev tools here forces the script wrapper to be created during construction
            // instead of on the first script call.
            if (DebugVars.s_ShouldOpenDevTools.Value)
            {
                OpenDevTools();
            }
        }

        public string Id => _id;
        public IVisual VisualElement => _visualElement;

        public IntPtr BrowserWindow => _browserWnd;

        /// <summary>
        /// Runs a script in the browser's main frame and returns its value in a RequestResultRaw.
        /// Exceptions raised inside the try block are turned into result codes instead of
        /// propagating.
        /// </summary>
        public async Task<RequestResultRaw> ExecuteScript(string script, TimeSpan? timeoutOpt=null)
        {
            using (new PerfCounter("BrowserCefSharp.ExecuteScript"))
            {
                if (script == null)
                {
                    WebAppLogger.Error("ExecuteScript failed - invalid input script.");
                    return ErrorRaw(RequestResultCode.ScriptToExecuteIsInvalid);
                }

                var timeout = _defaultScriptTimeout;

                if (timeoutOpt != null)
                {
                    var userTimeout = timeoutOpt.Value;
                    // The effective timeout is the larger of the default and the caller's value. A
                    // caller passing 3 seconds gets 10, and a caller passing 30 seconds gets 30.
                    timeout = (timeout.CompareTo(userTimeout) > 0 ? timeout : userTimeout);
                }

                try
                {
                    // The same timeout is passed to the script call itself and, below, to the wait
                    // on the task it returns.
                    var code = EvaluateScriptAsync(script, timeout, out var evalResult);

                    if (code != RequestResultCode.Success)
                    {
                        WebAppLogger.Error("ExecuteScript failed - eval method failed.");
                        return ErrorRaw(code);
                    }

                    if (evalResult == null)
                    {
                        WebAppLogger.Error("ExecuteScript failed - eval method returned null.");
                        return ErrorRaw(RequestResultCode.ScriptEvalMethodFailed);
                    }

                    // The eval method is invoked by reflection and returns object. Only a Task can
                    // be awaited here, and GetResultFromTask can only unpack one that exposes a
                    // Result property.
                    if (!(evalResult is Task evalResultTask))
                    {
                        WebAppLogger.Error("ExecuteScript failed - eval method result is not a task.");
                        return ErrorRaw(RequestResultCode.ScriptEvalResultIsNotATask);
                    }

                    await CSharpTools.RunWithTimeout(evalResultTask, timeout);

                    WebAppLogger.Info("BrowserCefSharp.EvaluateScriptAsync eval request completed.");

                    // Extraction can succeed while success is false. That case is reported as
                    // ScriptExecutionFailed, with the response's message logged.
                    if (!GetResultFromTask(evalResultTask, out var success, out var result, out var errorMessage))
                    {
                        WebAppLogger.Error("ExecuteScript failed - could not extract result from task.");
                        return ErrorRaw(RequestResultCode.CouldNotExtractScriptResultFromTask);
                    }

                    if (!success)
                    {
                        WebAppLogger.Error("ExecuteScript failed - script execution failed. Error message is:" + errorMessage);
                        return ErrorRaw(RequestResultCode.ScriptExecutionFailed);
                    }

                    return new RequestResultRaw(RequestResultCode.Success, result);
                }
                catch (TaskCanceledException tce)
                {
                    WebAppLogger.Error($"ExecuteScript Catch(TaskCanceledException). {tce}");
                    if (!tce.CancellationToken.IsCancellationRequested)
                    {
                        return ErrorRaw(RequestResultCode.ScriptEvalTimeout);
                    }
                }
                catch (TimeoutException te)
                {
                    WebAppLogger.Error($"ExecuteScript Catch(TimeoutException). {te}");
                    return ErrorRaw(RequestResultCode.ScriptEvalTimeout);
                }
                catch (Exception e)
                {
                    // Any other exception, including a TargetInvocationException from invoking the
                    // eval method by reflection, ends in Fail.
                    WebAppLogger.Error($"ExecuteScript Catch(Exception). {e}");
                }
                return ErrorRaw(RequestResultCode.Fail);
            }
        }

        static RequestResultRaw ErrorRaw(RequestResultCode code)
        {
            return new RequestResultRaw(code);
        }

        /// <summary>
        /// Unpacks a task by reflection: it reads the task's Result to get the response object,
        /// then reads that object's Result, Success and Message. It returns false when a property
        /// is missing, the response is null, Success is not a bool, or Message is neither null nor
        /// a string. Reading Result on an unfinished Task&lt;T&gt; blocks, so ExecuteScript awaits
        /// the task first.
        /// </summary>
        static bool GetResultFromTask(Task t, out bool success, out object result, out string errorMessage)
        {
            success = false;
            result = null;
            errorMessage = "";
            var resultProperty = t.GetType().GetProperty(ResultPropertyName);

            if (resultProperty == null)
            {
                return false;
            }

            var responseObject = resultProperty.GetValue(t);
            if (responseObject == null)
            {
                return false;
            }

            var responseType = responseObject.GetType();
            // The response's Result property carries the script's return value.
            var responseResultProperty = responseType.GetProperty(ResultPropertyName);
            var successProperty = responseType.GetProperty(JavascriptResponseSuccessPropertyName);
            var errorProperty = responseType.GetProperty(JavascriptResponseMessagePropertyName);

            if (responseResultProperty == null || successProperty == null || errorProperty == null)
            {
                return false;
            }

            var responseResultObject = responseResultProperty.GetValue(responseObject);
            var successObject = successProperty.GetValue(responseObject);
            var errorObject = errorProperty.GetValue(responseObject);

            if (successObject is bool && (errorObject == null || errorObject is string))
            {
                success = (bool)successObject;
                result = responseResultObject;
                // A null Message leaves errorMessage null, not the empty string assigned above.
                errorMessage = errorObject as string;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Currently there is no IVisual or IVisualDef that represents a browser (many browsers libraries have their own siuite of widgets) so it makes sense
        /// to handle the logic here.
        /// </summary>
        public RequestResultCode IsLoading(out bool isLoading)
        {
            return GetBrowserProperty(IsLoadingPropertyInfo, out isLoading);
        }

        public RequestResultCode GetTitle(out string title)
        {
            return GetBrowserProperty(TitlePropertyInfo, out title);
        }

        public RequestResultCode GetURL(out string url)
        {
            return GetBrowserProperty(URLPropertyInfo, out url);
        }

        /// <summary>
        /// ChromiumShared.GetBrowserProperty returns BrowserPropertyMissingPropertyInfo when the
        /// lazy lookup found no such property, and BrowserPropertyIncorrectValueType when the value
        /// is not a T. outValue stays default(T) on every failure.
        /// </summary>
        RequestResultCode GetBrowserProperty<T>(PropertyInfo pInfo, out T outValue)
        {
            return ChromiumShared.GetBrowserProperty(VisualElement.RawElement, pInfo, out outValue);
        }

        /// <summary>
        /// This only checks that the wrapper exists. If Evaluate returns null because there is no
        /// main frame, the result is still Success with a null evalResult, which ExecuteScript
        /// turns into ScriptEvalMethodFailed.
        /// </summary>
        RequestResultCode EvaluateScriptAsync(string script, TimeSpan timeout, out object evalResult)
        {
            evalResult = null;

            if (EvalWrapper == null)
            {
                WebAppLogger.Error("BrowserCefSharp.EvaluateScriptAsync failed - EvalWrapper invalid.");
                return RequestResultCode.ScriptEvalMethodNotFound;
            }

            evalResult = EvalWrapper.Evaluate(script, timeout);
            return RequestResultCode.Success;
        }

        const string GetHostMethodName = "GetHost";
        const string ShowDevToolsMethodName = "ShowDevTools";

        /// <summary>
        /// Calls CefBrowser.GetHost(), then the first ShowDevTools method found by name on the
        /// host, passing null, 0 and 0 but only if that method has exactly three parameters. Every
        /// exception is swallowed, so nothing here can abort the constructor that calls it.
        /// </summary>
        void OpenDevTools()
        {
            try
            {
                if (EvalWrapper == null)
                {
                    WebAppLogger.Error("BrowserCefSharp.OpenDevTools - null EvalWrapper.");
                    return;
                }

                // GetMethod accepts GetHost only when it has no parameters.
                var getHostMethod = ChromiumShared.GetMethod(EvalWrapper.CefBrowser, GetHostMethodName);
                if (getHostMethod == null)
                {
                    WebAppLogger.Error("BrowserCefSharp.OpenDevTools - null getHostMethod.");
                    return;
                }

                var cefBrowserHost = getHostMethod.Invoke(EvalWrapper.CefBrowser, new object[] { });
                if (cefBrowserHost == null)
                {
                    WebAppLogger.Error("BrowserCefSharp.OpenDevTools - null cefBrowserHost.");
                    return;
                }

                var showDevToolsMethod = ChromiumShared.GetMethodWithMinimumParameters(cefBrowserHost, ShowDevToolsMethodName, null);
                if (showDevToolsMethod == null)
                {
                    WebAppLogger.Error("BrowserCefSharp.OpenDevTools - null showDevToolsMethod.");
                    return;
                }

                var p = showDevToolsMethod.GetParameters();
                if (p.Length != 3)
                {
                    WebAppLogger.Error("BrowserCefSharp.OpenDevTools - null showDevToolsMethod parameters don't match.");
                    return;
                }

                showDevToolsMethod.Invoke(cefBrowserHost, new object[] {null, 0, 0});
            }
            catch
            {

            }
        }

        /// <summary>
        /// Activity and focus are delegated directly to the wrapped visual element.
        /// </summary>
        public bool IsActive()
        {
            return VisualElement.IsActive();
        }

        public bool SetFocus()
        {
            return VisualElement.SetFocus();
        }
    }
}
