/*
 * Answers requests for an HTML attribute. When the request targets the browser itself, it reads
 * the page title, URL or ready state straight from the browser; otherwise it falls back to the
 * browser's script handler. Handle validates the input and routes it.
 * GetBrowserAttributeNoInjection does the direct reads, and the widget matcher calls it too.
 * Results are maps holding retCode and attrValue.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UiPath.WebAppDotNetHook
{
    internal static class GetHtmlAttributeHandler
    {
        public static async Task<RequestResultRaw> Handle(IBrowser browser, InputMessage msg)
        {
            // sample json => { messageId : 10, customId : "1.6", attrName : "innerHTML"  }
            // If we are refering the browser directly (customId == "") try not to use any script
            // as that involves changing the user script (eg. set focus on document/html node)
            Dictionary<string, object> inputJsonResult = JsonTools.JsonToDict(msg.InputJson);
            // Both customId and attrName must be present and be strings. Anything else is reported
            // as an input parse error without contacting the browser.
            if (inputJsonResult != null && inputJsonResult.ContainsKey("customId") &&
                inputJsonResult.ContainsKey("attrName") && inputJsonResult["customId"] is string customId &&
                inputJsonResult["attrName"] is string attrName)
            {
                WebAppLogger.Info("GetHtmlAttributeHandler.Handle - getting attribute=" + attrName + " for id=" + customId + ".");
                if (customId.Length == 0)
                {
                    // The name is lowercased here because the direct lookup compares names
                    // exactly.
                    RequestResultRaw localTargetResult = GetBrowserAttributeNoInjection(browser, attrName.ToLower());
                    if (localTargetResult.Status == RequestResultCode.Success)
                    {
                        WebAppLogger.Info("GetHtmlAttributeHandler.Handle - got attribute without injection.");
                        return localTargetResult;
                    }
                }

                // Reached for a non-empty customId, or when the direct read failed, for example
                // while the page is still loading.
                return await browser.Handle(msg);
            }

            return Error(RequestResultCode.InputErrorJsonParse, "could not parse input json.");
        }

        public static RequestResultRaw GetBrowserAttributeNoInjection(IBrowser browser, string attrName)
        {
            RequestResultCode loadingStatus = browser.IsLoading(out bool isLoading);
            if (loadingStatus != RequestResultCode.Success)
            {
                WebAppLogger.Warning("GetHtmlAttributeHandler.GetBrowserAttributeNoInjection - could not get IsLoading property, skipping.");
                return new RequestResultRaw(loadingStatus);
            }

            // Title and URL are read only once loading has finished, and only when the value is
            // non-empty. Otherwise the method falls through to Fail, and Handle then uses the
            // script path.
            if ((attrName == "pagetitle" || attrName == "title") && !isLoading)
            {
                if (browser.GetTitle(out string title) == RequestResultCode.Success && title != "")
                {
                    return Success(title);
                }
            }
            else if (attrName == "url" && !isLoading)
            {
                if (browser.GetURL(out string url) == RequestResultCode.Success && url != "")
                {
                    return Success(url);
                }
            }
            else if (attrName == "readystate")
            {
                // IE native codes: 0,1,2,3,4 (uninitialized, loading, loaded(not stable), stable but not complete, complete)
                // inject codes: -1, 0, 1 (not supported, not complete, complete)
                return Success(isLoading ? "0" : "1");
            }

            // Any other name, or a title or URL that could not be read, ends here. Ready state
            // never does, since it is answered from the loading flag alone.
            return new RequestResultRaw(RequestResultCode.Fail);
        }
        private static RequestResultRaw Error(RequestResultCode code, string errorMsg)
        {
            WebAppLogger.Error("GetHtmlAttributeHandler: returning " + code + " because " + errorMsg);
            return new RequestResultRaw(code, new Dictionary<string, object>
            {
                { "retCode", 0 },
                { "attrValue", "" },
            });
        }

        private static RequestResultRaw Success(string attrValue)
        {
            return new RequestResultRaw(RequestResultCode.Success, new Dictionary<string, object>
            {
                { "retCode", 1 },
                { "attrValue", attrValue },
            });
        }
    }
}
