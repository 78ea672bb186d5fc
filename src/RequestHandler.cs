/*
 * Routes native messages to handlers by message id and returns each result as a JSON envelope
 * holding a resultCode and a resultJson string. ProcessRawRequest parses the message, runs the
 * browserless handlers, then looks up the browser for all other messages. Mapped browser handlers
 * run next, and ids with no entry fall through to the generic script path. Several handlers
 * delegate to browser.Handle and then reshape or extend its result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using BrowserNative;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Handles Native Messages.
    /// Uses the Command approach where a message serves a clear purpose
    /// </summary>
    class RequestHandler
    {
        /// <summary>
        /// Entries come in two kinds: CallbackRequest runs with no browser, and
        /// CallbackRequestWithBrowser is given the browser found from the message's BrowserId.
        /// </summary>
        Dictionary<ENativeMessage, IRequest> _requestInfos;

        public RequestHandler()
        {
            _requestInfos = new Dictionary<ENativeMessage, IRequest>()
            {
                { ENativeMessage.GetHtmlAttribute    , new CallbackRequestWithBrowser(GetHtmlAttributeHandler.Handle) },
                { ENativeMessage.GetHtmlRectangle    , new CallbackRequestWithBrowser(OnGetHtmlRectangle) },
                { ENativeMessage.FindWebCtrlElements , new CallbackRequestWithBrowser(FindWebCtrlElementsHandler.Handle) },
                { ENativeMessage.IsBrowserTabActive  , new CallbackRequestWithBrowser(OnIsBrowserTabActive) },
                { ENativeMessage.GetHtmlElemById     , new CallbackRequestWithBrowser(OnGetHtmlElemById) },
                { ENativeMessage.FindBrowserWithAttributes, new CallbackRequest(FindBrowserWithAttributesHandler.Handle) },
                { ENativeMessage.FindAllBrowsersWithAttributes, new CallbackRequest(FindAllBrowsersWithAttributesHandler.Handle) },
                { ENativeMessage.SetFocusedHtmlElement, new CallbackRequestWithBrowser(OnSetFocusedHtmlElement) },
                { ENativeMessage.Handshake                              , new CallbackRequest(OnHandshake) },
                { ENativeMessage.IsTabContentAccessible                 , new CallbackRequestWithBrowser(OnIsTabContentAccessible) },
            };
        }
        
        /// <summary>
        /// The browserless check comes before the browser lookup, so Handshake and the browser
        /// search messages work without a valid BrowserId. An id with no entry leaves requestInfo
        /// null and goes to the generic script path. The final error is reached only for a mapped
        /// entry of some other IRequest type.
        /// </summary>
        public async Task<string> ProcessRawRequest(string request)
        {
            InputMessage inputMessage = InputMessage.CreateFrom(request);
            if (inputMessage == null)
            {
                WebAppLogger.Error("ProcessRawRequest failed - could not extract data from message.");
                return ErrorJson(RequestResultCode.InputErrorJsonParse);
            }

            ENativeMessage messageId = inputMessage.BaseView.MessageId;
            WebAppLogger.Info($"ProcessRawRequest - processing request {messageId}");
            
            IRequest requestInfo = null;
            _requestInfos.TryGetValue(messageId, out requestInfo);

            if (requestInfo is CallbackRequest withoutBrowser)
            {
                RequestResultRaw result = await withoutBrowser.HandlerFunc.Invoke(inputMessage);
                return RawResultToJson(result);
            }

            // A missing browser gives CouldNotFindBrowser even for ids that have no mapping.
            WebApp.Instance.FindBrowserFromId(inputMessage.BaseView.BrowserId, out IBrowser browser);
            if (browser == null)
            {
                WebAppLogger.Error("ProcessRawRequest failed - browser with id=" + inputMessage.BaseView.BrowserId + " not found.");
                return ErrorJson(RequestResultCode.CouldNotFindBrowser);
            }
            
            if (requestInfo is CallbackRequestWithBrowser withBrowser)
            {
                RequestResultRaw result = await withBrowser.HandlerFunc.Invoke(browser, inputMessage);
                return RawResultToJson(result);
            }

            // default to executing the generic script on the browser

            if (requestInfo == null)
            {
                RequestResultRaw result = await browser.Handle(inputMessage);
                return RawResultToJson(result);
            }

            return ErrorJson(RequestResultCode.InputErrorMessageIdNotImplemented);
        }

        public Task<RequestResultRaw> OnIsBrowserTabActive(IBrowser browser, InputMessage msg)
        {
            bool result = browser.IsActive();
            Dictionary<string, object> data = new Dictionary<string, object>() { { "result", result } };
            return Task.FromResult(new RequestResultRaw(RequestResultCode.Success, data));
        }

        public async Task<RequestResultRaw> OnIsTabContentAccessible(IBrowser browser, InputMessage msg)
        {
            bool contentAccessible = false;
            // An empty script is used only as a probe: any non-Success status reports result
            // false, while the response status stays Success.
            var checkContentAccessible = await browser.ExecuteScript("");
            if (checkContentAccessible.Status == RequestResultCode.Success)
            {
                contentAccessible = true;
            }

            Dictionary<string, object> data = new Dictionary<string, object>() { { "result", contentAccessible } };
            return new RequestResultRaw(RequestResultCode.Success, data);
        }

        public Task<RequestResultRaw> OnHandshake(InputMessage msg)
        {
            Dictionary<string, object> data = new Dictionary<string, object>() { { "retCode", 1 } };
            return Task.FromResult(new RequestResultRaw(RequestResultCode.Success, data));
        }

        /// <summary>
        /// The script result must be a JSON string whose isDocumentReady is an Int64; anything else
        /// gives ScriptResultDoesNotHaveExpectedFormat.
        /// </summary>
        public async Task<RequestResultRaw> OnGetHtmlElemById(IBrowser browser, InputMessage msg)
        {
            RequestResultRaw result = await browser.Handle(msg);
            if (result.Status != RequestResultCode.Success)
            {
                return Error(result.Status);
            }
            
            // If the loading state can't be read, the browser is treated as not loading.
            RequestResultCode loadingStatus = browser.IsLoading(out bool isLoading);
            if (loadingStatus != RequestResultCode.Success)
            {
                isLoading = false;
            }

            Dictionary<string, object> jsonResult = JsonTools.JsonToDict(result.Data as string);
            if (jsonResult is null 
                || !jsonResult.ContainsKey("isDocumentReady") 
                || !(jsonResult["isDocumentReady"] is Int64)
                )
            {
                WebAppLogger.Error("OnGetHtmlElemById - script result is not a string json or is missing isDocumentReady int property.");
                return Error(RequestResultCode.ScriptResultDoesNotHaveExpectedFormat);
            }

            // Example: isDocumentReady 1 while not loading gives isBrowserReady 1; a loading
            // browser or any other isDocumentReady value gives 0.
            jsonResult["isBrowserReady"] = !isLoading && (Int64)jsonResult["isDocumentReady"] == 1 ? 1 : 0;

            return new RequestResultRaw(result.Status, jsonResult);
        }


        public async Task<RequestResultRaw> OnSetFocusedHtmlElement(IBrowser browser, InputMessage msg)
        {
            // An input without customId stops the method before the browser focus is changed.
            RequestResultCode errorCode = IsTargetingWebCtrl(msg, out bool isWebCtrl);
            if (errorCode != RequestResultCode.Success)
            {
                return Error(errorCode);
            }

            // first set focus to browser
            bool resultFocusSet = browser.SetFocus();
            WebAppLogger.Info($"OnSetFocusedHtmlElement - setting focus to the browser result={resultFocusSet}");

            // For a web control, the script's result replaces the retCode response, so the browser
            // focus result is only logged.
            if (isWebCtrl)
            {
                return await browser.Handle(msg);
            }

            return new RequestResultRaw(RequestResultCode.Success, 
                new Dictionary<string, object>() { { "retCode", resultFocusSet ? 1 : 0 } });
        }

        public async Task<RequestResultRaw> OnGetHtmlRectangle(IBrowser browser, InputMessage msg)
        {
            RequestResultCode errorCode = IsTargetingWebCtrl(msg, out bool isWebCtrl);
            if (errorCode != RequestResultCode.Success)
            {
                return Error(errorCode);
            }

            // Web controls are measured by the page script; any other target gets the render
            // rectangle of the whole browser.
            if (isWebCtrl)
            {
                return await browser.Handle(msg);
            }

            BrowserPositionData webBrowserPositionData = browser.GetBrowserPositionData();
            if (webBrowserPositionData == null)
            {
                WebAppLogger.Error("OnGetHtmlRectangle for widget - could not get browser position data");
                return Error(RequestResultCode.ScriptBrowserPositionDataFailed);
            }

            Rectangle browserRectangle = webBrowserPositionData.GetRenderRect();
            return new RequestResultRaw(RequestResultCode.Success, new Dictionary<string, object>()
            {
                { "retCode", 1 },
                { "left",   browserRectangle.Left },
                { "right",  browserRectangle.Right },
                { "top",    browserRectangle.Top },
                { "bottom", browserRectangle.Bottom }
            });
        }

        /// <summary>
        /// Reports InputErrorJsonParse when the input can't be parsed or has no customId. A
        /// non-empty string counts as a web control; an empty string, null or a non-string value
        /// does not.
        /// </summary>
        RequestResultCode IsTargetingWebCtrl(InputMessage msg, out bool isTargetingWebCtrl)
        {
            isTargetingWebCtrl = false;
            Dictionary<string, object> inputJson = JsonTools.JsonToDict(msg.InputJson);
            if (inputJson == null || !inputJson.ContainsKey("customId"))
            {
                return RequestResultCode.InputErrorJsonParse;
            }

            isTargetingWebCtrl = (inputJson["customId"] as string)?.Length > 0;
            return RequestResultCode.Success;
        }

        string ErrorJson(RequestResultCode code)
        {
            WebAppLogger.Info("ProcessRawRequest - error json returned with code " + code.ToString());
            // Matches the RawResultToJson envelope, with an empty resultJson.
            return $"{{ \"resultCode\" : {(int)code}, \"resultJson\" : \"\"}}";
        }

        RequestResultRaw Error(RequestResultCode code)
        {
            return new RequestResultRaw(code);
        }

        /// <summary>
        /// String data is passed through as is; any other data is serialised first. resultJson is
        /// itself a string, so dictionary data {retCode:1} comes out nested as
        /// {"resultCode":&lt;code&gt;,"resultJson":"{\"retCode\":1}"}.
        /// </summary>
        public string RawResultToJson(RequestResultRaw rawResult)
        {
            bool dataIsString = false;
            string dataValue = "";
            if (rawResult.Data is string)
            {
                dataIsString = true;
                dataValue = (string)rawResult.Data;
            }
            else
            {
                dataIsString = JsonTools.ObjectToJson(rawResult.Data, out dataValue);
            }
            
            bool resultToStringSuccess = JsonTools.ObjectToJson(
                new Dictionary<string, object>()
                {
                    { "resultCode" , (int)rawResult.Status }, { "resultJson", dataValue }
                },
                out string resultJson);

            // If either serialisation fails, the original status is replaced by
            // InvalidScriptResultJson.
            if (!dataIsString || !resultToStringSuccess)
            {
                WebAppLogger.Error("RawResultToJson failed - script result could not be converted to json.");
                return $"{{ \"resultCode\" : {(int)RequestResultCode.InvalidScriptResultJson}, \"resultJson\" : \"\" }}";
            }

            return resultJson;
        }
    }
}
