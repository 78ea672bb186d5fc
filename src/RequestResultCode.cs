namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Numeric values are fixed explicitly because they are shared codes. Keep them stable.
    /// </summary>
    public enum RequestResultCode
    {
        Invalid = 0,
        Success = 1,
        Fail = 2,

        // input errors
        InputErrorJsonParse = 3,
        /// <summary>
        /// A required field was absent from the request JSON.
        /// </summary>
        InputErrorFieldMissing = 4,
        /// <summary>
        /// Returned when a message code has no handler.
        /// </summary>
        InputErrorMessageIdNotImplemented = 5,

        // access errors
        CouldNotFindBrowser = 6,
        BrowserPropertyMissingPropertyInfo = 7,
        BrowserPropertyIncorrectValueType = 8,
        BrowserPropertyErrorAccessingValue = 9,
        ScriptBrowserPositionDataFailed = 10,
        
        // script wrapper generation errors 
        ScriptEvalMethodNotFound = 11,
        /// <summary>
        /// Kept distinct from not-found, so callers can tell which step of building the wrapper
        /// failed.
        /// </summary>
        ScriptEvalMethodNoDefaultParameters = 12,
        ScriptEvalMethodFailed = 13,

        // task errors 
        ScriptEvalTimeout = 14,
        /// <summary>
        /// Grouped with the task errors, codes 14 to 17.
        /// </summary>
        ScriptToExecuteIsInvalid = 15,
        UtilityScriptsSetupFailed = 16,
        ScriptEvalResultIsNotATask = 17,

        // parsing errors
        ScriptResultDoesNotHaveExpectedFormat = 18,
        CouldNotExtractScriptResultFromTask = 19,
        ScriptExecutionFailed = 20,
        InvalidScriptResultJson = 21,

        // Repeat requests
        RequestRepeatJsonParseError = 22,

        // Success values that make the next ErrorInfo.UpdateFromRequestResult drop all error info
        SyncSuccess = 23,

        /// <summary>
        /// Equals the number of defined codes (24), provided the values stay contiguous from 0.
        /// </summary>
        Count
    }
}
