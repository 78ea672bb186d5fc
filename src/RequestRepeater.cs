/*
 * Runs a script in the browser and reruns it while the reply asks to be forwarded to the same
 * frame. Each pass adds frameId 0 to the inputs, wraps them in the given script text, executes,
 * and parses the reply for forwarding requests. A single same-frame request becomes the next
 * pass's input, carrying the previous result along. The loop is bounded by the optional timeout
 * or, without one, by a repeat limit.
 */
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Threading.Tasks;

namespace UiPath.WebAppDotNetHook
{
    internal static class RequestRepeater
    {
        /// <summary>
        /// Used only when no timeout is given.
        /// </summary>
        private const int s_MaxFwdRetryCount = 100;

        // A request is repeated while the result contains a single same-frame forwarding request.
        // Timeout is applied.
        public static async Task<RequestResultRaw> ExecuteScript(IBrowser browser, string scriptBeforeInputs, string scriptAfterInputs, string inputJson, System.TimeSpan? timeoutOpt = null)
        {
            int callFwdCount = 0;
            string inputCopy = inputJson;

            Stopwatch timer = null;
            System.TimeSpan? timeLeft = null;
            if (timeoutOpt != null)
            {
                timer = Stopwatch.StartNew();
                timeLeft = timeoutOpt;
            }

            RequestResultRaw finalResult = new RequestResultRaw(RequestResultCode.Fail);
            bool retry = true;
            while (retry)
            {
                ++callFwdCount;
                // Applied on every pass, including to the forwarded input built below.
                inputCopy = IBrowserScriptExtensions.CombineInputs(inputCopy, "{frameId: 0}");

                string script = scriptBeforeInputs + inputCopy + scriptAfterInputs;
                if (script == null)
                {
                    return Error(RequestResultCode.ScriptToExecuteIsInvalid, "could not create final script to inject.");
                }

                // timeLeft is null without a timeout. With a timeout it shrinks by the time
                // already spent.
                finalResult = await browser.ExecuteScript(script, timeLeft);
                // Failures and non-string replies are returned untouched, as is any reply that has
                // no forwarding requests.
                if (finalResult.Status != RequestResultCode.Success || !(finalResult.Data is string))
                {
                    return finalResult;
                }

                // CoFwdRequestsArray is expected to have values only when the request is to be repeated
                ForwardingRequestsArray forwardingRequests;
                JObject parsedRequestData;
                ExtractForwardingRequests(finalResult, out forwardingRequests, out parsedRequestData);
                if (parsedRequestData == null ||
                    forwardingRequests == null ||
                    forwardingRequests.Requests == null ||
                    forwardingRequests.Requests.Count <= 0)
                {
                    // forwarding requests not found, no retry
                    return finalResult;
                }

                bool hasASingleRequest = forwardingRequests.Requests.Count == 1 && forwardingRequests.Requests[0] != null;
                bool hasASingleRepeatRequest = hasASingleRequest && forwardingRequests.Requests[0].IsSameFrame;
                // Several requests, a null entry, or one aimed at another frame cannot be handled
                // here and become RequestRepeatJsonParseError.
                if (!hasASingleRepeatRequest)
                {
                    return Error(RequestResultCode.RequestRepeatJsonParseError, 
                        $"received unsupported forwarding requests. hasASingleRequest={hasASingleRequest} hasASingleRepeatRequest={hasASingleRepeatRequest}.");
                }

                // retry
                WebAppLogger.Info("RequestRepeater will repeat the request.");
                inputCopy = CreateForwardingInput(forwardingRequests.Requests[0], parsedRequestData, forwardingRequests.MessageId);
                if (timeoutOpt != null)
                {
                    System.TimeSpan timeElapsed = timer.Elapsed;
                    // With a 500 ms timeout and 320 ms spent, the next pass runs with 180 ms left.
                    // Once elapsed time reaches the timeout, the loop ends.
                    retry = timeElapsed.TotalMilliseconds < timeoutOpt.Value.TotalMilliseconds;
                    timeLeft = timeoutOpt.Value.Subtract(timeElapsed);
                }
                else
                {
                    // The counter rises twice per pass, so this check sees 1, 3, 5 and so on. The
                    // pass whose check sees 101 is the last, which makes 51 executions.
                    retry = callFwdCount <= s_MaxFwdRetryCount;
                }
                ++callFwdCount;
            }

            WebAppLogger.Info($"RequestRepeater exceeded timeout={(timeoutOpt != null ? timeoutOpt.Value.TotalMilliseconds.ToString() : "(-1)")}ms or max repeat {callFwdCount}/{s_MaxFwdRetryCount}. Returning last result.");

            // At this point the last reply still holds its forwarding request.
            return finalResult;
        }

        private static string CreateForwardingInput(ForwardingRequest request, JObject previousResult, int messageId)
        {
            ForwardedInfo fwdInfo = new ForwardedInfo();
            fwdInfo.IsParentSource = false;
            fwdInfo.IsSameFrameCall = true;
            fwdInfo.IsNativeFrameSource = false;
            fwdInfo.TimeoutMaxLimitMs = request.TimeoutMaxLimitMs;
            fwdInfo.SrcChildIndex = null;
            fwdInfo.CustomData = request.CustomData;
            fwdInfo.MContext = request.MContext;
            // This is the same JObject the reply was parsed into, so removing the key changes that
            // object as well.
            fwdInfo.PreviousResult = previousResult;
            // Redundant field because it already exists in the save previous result
            fwdInfo.PreviousResult.Remove("coFwdRequests");

            string fwdMessageJson;
            var fwdMessage = new ForwardedMessage();
            fwdMessage.MessageId = messageId;
            fwdMessage.CoFwdInfo = fwdInfo;
            if (JsonTools.ObjectToJson(fwdMessage, out fwdMessageJson))
            {
                return fwdMessageJson;
            }

            return null;
        }

        private static void ExtractForwardingRequests(RequestResultRaw request, out ForwardingRequestsArray forwardingRequests, out JObject parsedRequestData)
        {
            forwardingRequests = null;
            // Both outputs stay null when the reply text does not parse, and the caller treats
            // that as no forwarding.
            if (!JsonTools.JsonTo(request.Data as string, out parsedRequestData))
            {
                WebAppLogger.Warning("ExtractForwardingRequests could not parse response to check for same frame redirect.");
                return;
            }

            if (!JsonTools.JObjectTo(parsedRequestData, out forwardingRequests))
            {
                // no ForwardingRequestsArray in the response
                WebAppLogger.Info("ExtractForwardingRequests response does not contain a ForwardingRequestsArray.");
                return;
            }
        }

        private static RequestResultRaw Error(RequestResultCode code, string errorMsg)
        {
            WebAppLogger.Error("RequestRepeater status=" + code + " details: " + errorMsg);
            return new RequestResultRaw(code);
        }
    }
}
