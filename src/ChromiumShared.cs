using System;
using System.Linq;
using System.Reflection;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// This class is used by all Chromium-based browser types.
    /// </summary>
    static class ChromiumShared
    {
        const string ChromeWindowNamePrefix = "Chrome_WidgetWin_";

        /// <summary>
        /// This method tries to determine the windows handles for the window that holds the browser. This is very specific to
        /// electorn based libraries, but they are chromiunm based and effectively identical.
        /// </summary>
        /// <param name="browserWnd"></param>
        public static IntPtr GetBrowserWindow(IntPtr browserWnd)
        {
            var firstHit = true;
            Win32NativeHelpers.VisitChildWindows(browserWnd, (hWnd) =>
            {
                var className = Win32NativeHelpers.GetClassName(hWnd);
                if (className != null && className.StartsWith(ChromeWindowNamePrefix))
                {
                    browserWnd = hWnd;
                    if (firstHit)
                    {
                        firstHit = false;
                        return true;
                    }
                    return false;
                }
                return true;
            });

            return browserWnd;
        }

        /// <summary>
        /// Returns true if all the parameters starting with {indexToStart} are optional.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="indexToStart"></param>
        public static bool AreParametersOptional(ParameterInfo[] parameters, int indexToStart)
        {
            if (parameters.Length <= indexToStart)
            {
                return true;
            }

            for (int i = indexToStart; i < parameters.Length; i++)
            {
                if (!parameters[i].IsOptional)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Generic function for extracting an easily accessible browser property (like Title, Address, Address etc). The "easy"
        /// part is owing to the fact that these properties have been already pre-parsed into javascript by the framework. We can
        /// extract their value types like Boolean, Strings etc, but nothing more complex.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="rawElement">A visual ref</param>
        /// <param name="pInfo">The property info of the browser attribute we need info from</param>
        /// <param name="outValue">The value of the property</param>
        /// <returns></returns>
        public static RequestResultCode GetBrowserProperty<T>(object rawElement, PropertyInfo pInfo, out T outValue)
        {
            outValue = default(T);

            if (pInfo == null)
            {
                WebAppLogger.Warning("ChromiumShared.GetBrowserProperty - could not get property info.");
                return RequestResultCode.BrowserPropertyMissingPropertyInfo;
            }

            try
            {
                var value = pInfo.GetValue(rawElement);

                if (value is T)
                {
                    outValue = (T)value;
                    return RequestResultCode.Success;
                }
                else
                {
                    WebAppLogger.Warning("ChromiumShared.GetBrowserProperty - returned value does not have expected type.");
                    return RequestResultCode.BrowserPropertyIncorrectValueType;
                }
            }
            catch (Exception e)
            {
                WebAppLogger.Error($"ChromiumShared.GetBrowserProperty exception. {e}");
                return RequestResultCode.BrowserPropertyErrorAccessingValue;
            }
        }

        /// <summary>
        /// Extracts a method from an object by its name. The method must have no parameters (generic parameters are okay)
        /// </summary>
        /// <param name="obj">The host object</param>
        /// <param name="methodName">A method name from obj</param>
        public static MethodInfo GetMethod(object obj, string methodName)
        {
            var m = GetMethodWithMinimumParameters(obj, methodName, null);

            if (m == null)
            {
                return null;
            }

            if (m.GetParameters().Length != 0)
            {
                return null;
            }

            return m;
        }

        /// <summary>
        /// Extracts a method from an object by its name. The parameter types are checked to following the rules:
        /// - if the method has less parameters from the above, it's ignored
        /// - if the method has more parameters but the first N match, the method is still accepted
        /// </summary>
        /// <param name="obj">The host object</param>
        /// <param name="methodName">A method name from obj</param>
        /// <param name="parameterTypes">The first N parameters that we want ony. We still accept methods with more parameters.</param>
        public static MethodInfo GetMethodWithMinimumParameters(object obj, string methodName, System.Type[] parameterTypes)
        {
            if (obj == null)
            {
                return null;
            }

            var objType = obj.GetType();

            var methods = objType.GetMethods();
            foreach (var m in methods)
            {
                if (m.Name != methodName)
                {
                    continue;
                }

                // if no parameter checking is needed
                if (parameterTypes == null)
                {
                    return m;
                }

                // check the parameters
                var parameters = m.GetParameters();
                if (parameters.Length < parameterTypes.Length)
                {
                    continue;
                }

                bool matchesTypes = true;
                for (int i = 0; i < parameterTypes.Length; i++)
                {
                    if (parameters[i].ParameterType != parameterTypes[i])
                    {
                        matchesTypes = false;
                        break;
                    }
                }

                if (matchesTypes)
                {
                    return m;
                }
            }

            return null;
        }
    }
}
