// Runs one request: the handler registered for its messageId answers, as a JSON string.
GetGlobalContext().ExecuteRequest = function (input, isTopFrame) {
    TraceMessage('request ' + input.messageId);
    var handler = GetGlobalContext().handlers[input.messageId];
    var result = handler
        ? handler(input, isTopFrame)
        : { retCode: 0, error: 'the page has no handler for messageId ' + input.messageId };
    return JSON.stringify(result);
};
