using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using static UiPath.WebAppDotNetHook.ChromiumShared;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// This type wraps the CefSharp.Browser.CefBrowserWpf.EvaluateScriptAsync method. This type is a part of the CEF C# library
    /// so the signature can change from version to version. This type is an abstraction layer that is responsible with determining
    /// the correct function to call at runtime and with calling it.
    /// Some version notes: 
    ///      - EvaluateScriptAsync has only 1 function. Version 43 has 2 parameters, versions 55-84 have 4 parameters
    /// and versions 85-103 have 5 parameters.
    ///      - The main frame is read from the MainFrame property of the CefBrowser.
    /// </summary>
    class EvaluateScriptAsyncWrapper
    {
        // common to all libraries public names
        const string ScriptEvaluatorFuncName = "EvaluateScriptAsync";
        const string GetBrowserFuncName = "GetBrowser";
        const string MainFramePropertyName = "MainFrame";

        // There are several different version of the EvaluateScriptAsync function in the different libraries.
        // Actually there is typically only one, but each supports several different versions of its parameter signatures.
        // Those different signatures are all saved here.
        static EvaluateFuncVersion[] EvaluateFuncVersions = new[]
        {
            new EvaluateFuncVersion(
                "EvaluateScriptAsync43-53", 
                new Type[]{ typeof(string), typeof(TimeSpan?) }, 
                new object[] { "", new TimeSpan() }, 
                1),
            new EvaluateFuncVersion(
                "EvaluateScriptAsync55-84", 
                new Type[]{ typeof(string), typeof(string), typeof(int), typeof(TimeSpan?) }, 
                new object[] { "", "", 0, new TimeSpan() }, 
                3),
            new EvaluateFuncVersion(
                "EvaluateScriptAsync85-103", 
                new Type[]{ typeof(string), typeof(string), typeof(int), typeof(TimeSpan?), typeof(bool) }, 
                new object[] { "", "", 0, new TimeSpan(), false }, 
                3)
        };

        /// <summary>
        /// Only a first parameter of type string is required when searching; the exact shape is
        /// then checked against EvaluateFuncVersions.
        /// </summary>
        static Type[] EvaluatorMinimumTypes = new Type[] { typeof(string) };

        const int ScriptParameterIndex = 0;

        /// <summary>
        /// Basic data type, holds the basic properties of an EvaluateScriptAsync func.
        /// </summary>
        struct EvaluateFuncVersion
        {
            public string Name { get; set; } // a name to identify the version we're using
            public Type[] ParameterTypes { get; set; } // the types of the parameters of the function, including the parameters with default values
            public object[] DefaultParameters { get; set; } // we use default values for all the parameters - signature can change but default values only rised new versions
            public int TimeoutIndex { get; set; } // the index of the duration parameter.

            public EvaluateFuncVersion(string name, Type[] parameterTypes, object[] defaultParameters, int timeoutIndex)
            {
                Name = name;
                ParameterTypes = parameterTypes;
                DefaultParameters = defaultParameters;
                TimeoutIndex = timeoutIndex;
            }

            /// <summary>
            /// Parameter types must be identical, so for example a TimeSpan parameter will not
            /// match TimeSpan?.
            /// </summary>
            public bool Matches(MethodInfo method)
            {
                var parameters = method.GetParameters();
                if (parameters.Length != ParameterTypes.Length)
                {
                    return false;
                }

                for (int i = 0; i < ParameterTypes.Length; i++)
                {
                    if (ParameterTypes[i] != parameters[i].ParameterType)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Object initializer.
        /// </summary>
        /// <param name="widget">A visual element, must have a GetBrowser method</param>
        /// <returns></returns>
        public static EvaluateScriptAsyncWrapper Create(object widget)
        {
            using (new PerfCounter("EvaluateScriptAsyncWrapper.Create"))
            {
                if (widget == null)
                {
                    WebAppLogger.Error("EvaluateScriptAsyncWrapper.Create failed: null widget.");
                    return null;
                }

                // get the cef browser object.
                var getBrowserFunc = ChromiumShared.GetMethod(widget, GetBrowserFuncName);
                if (getBrowserFunc == null)
                {
                    WebAppLogger.Error("EvaluateScriptAsyncWrapper.Create failed: could not find GetBrowser method.");
                    return null;
                }
                var cefBrowser = getBrowserFunc.Invoke(widget, new object[] { });
                if (cefBrowser == null)
                {
                    WebAppLogger.Error("EvaluateScriptAsyncWrapper.Create failed: cefBrowser null.");
                    return null;
                }

                // get a handle to the mainframe property info of the cefBrowser object
                var mainFramePropertyInfo = cefBrowser.GetType().GetProperty(MainFramePropertyName);
                if (mainFramePropertyInfo == null)
                {
                    WebAppLogger.Error("EvaluateScriptAsyncWrapper.Create failed: mainFrameProperty null.");
                    return null;
                }

                // get a handle to the mainframe object
                var mainFrameResult = ChromiumShared.GetBrowserProperty(cefBrowser, mainFramePropertyInfo, out object mainFrame);
                if (mainFrameResult != RequestResultCode.Success)
                {
                    WebAppLogger.Error("EvaluateScriptAsyncWrapper.Create failed: could not get mainFrame.");
                    return null;
                }

                // now the tricky part, looking for an attribute on a wrapper object. This might break
                // with future versions of CEF library(?). time will tell.
                var mainFrameFunc = ChromiumShared.GetMethodWithMinimumParameters(mainFrame, ScriptEvaluatorFuncName, EvaluatorMinimumTypes);
                if (mainFrameFunc == null)
                {
                    WebAppLogger.Error("EvaluateScriptAsyncWrapper.Create failed: could not get basic evaluate func.");
                    return null;
                }

                // try to identify which version off the evaluate function we're calling.
                EvaluateFuncVersion? funcVersionOpt = null;
                foreach (var funcVersion in EvaluateFuncVersions)
                {
                    if (funcVersion.Matches(mainFrameFunc))
                    {
                        WebAppLogger.Info("EvaluateScriptAsyncWrapper.Create matched evaluateFuncVersion=" + funcVersion.Name);
                        funcVersionOpt = funcVersion;
                        break;
                    }
                }

                if (!funcVersionOpt.HasValue)
                {
                    WebAppLogger.Error("EvaluateScriptAsyncWrapper.Create failed: no evaluate func version matched.");
                    return null;
                } else
                {
                    // create the evaluate wrapper
                    var funcVersion = funcVersionOpt.Value;
                    // The MainFrame property info is stored rather than the frame itself, so every
                    // Evaluate reads the current main frame.
                    return new EvaluateScriptAsyncWrapper(cefBrowser, mainFramePropertyInfo, mainFrameFunc, funcVersion.DefaultParameters, funcVersion.TimeoutIndex);
                }
            }
        }

        public object CefBrowser { get; set; }

        /// <summary>
        /// CefBrowserWpf::get_MainFrame property info
        /// </summary>
        PropertyInfo CefMainFramePropertyInfo { get; set; }

        /// <summary>
        /// CefBrowserWpf::EvaluateScriptAsync method.
        /// </summary>
        MethodInfo EvalMethod { get; set; }

        /// <summary>
        /// Default parameters that we pass to the method.
        /// </summary>
        object[] EvalMethodDefaultParameters { get; set; }

        /// <summary>
        /// The index of the "duration" parameter in the method call.
        /// </summary>
        int TimeoutParameterIndex { get; set; }

        /// <summary>
        /// Private initializer. Instances are obtained through the Create method.
        /// </summary>
        private EvaluateScriptAsyncWrapper(object cefBrowser, PropertyInfo mainFrameProperty, MethodInfo evalMethod, object[] defaultParameters, int timeoutParameterIndex)
        {
            CefBrowser = cefBrowser;
            CefMainFramePropertyInfo = mainFrameProperty;
            EvalMethod = evalMethod;
            EvalMethodDefaultParameters = defaultParameters;
            TimeoutParameterIndex = timeoutParameterIndex;
        }

        /// <summary>
        /// Evaluates a JS script. The result of this method is a Task.
        /// </summary>
        /// <param name="script"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public object Evaluate(string script, TimeSpan timeout)
        {
            // get a handle to the main frame
            object mainFrame = GetMainFrame();
            if (mainFrame == null)
            {
                WebAppLogger.Error("EvaluateScriptAsyncWrapper.Evaluate failed - could not get main frame.");
                return null;
            }

            // update the parameters for the evaluate func for this particular eval request.
            // we use the default parameters for all the rest.
            var parametersForThisCall = (EvalMethodDefaultParameters.Clone() as object[]);
            parametersForThisCall[ScriptParameterIndex] = script;
            parametersForThisCall[TimeoutParameterIndex] = timeout;

            WebAppLogger.Info("EvaluateScriptAsyncWrapper.Evaluate submitting eval request");
            return EvalMethod.Invoke(mainFrame, parametersForThisCall);
        }

        /// <summary>
        /// Extracts the main frame for this browser.
        /// </summary>
        /// <returns></returns>
        object GetMainFrame()
        {
            var result = ChromiumShared.GetBrowserProperty(CefBrowser, CefMainFramePropertyInfo, out object mainFrame);
            if (result != RequestResultCode.Success)
            {
                WebAppLogger.Error("EvaluateScriptAsyncWrapper.GetMainFrame failed - get main frame failed.");
                return null;
            }

            return mainFrame;
        }
    }
}
