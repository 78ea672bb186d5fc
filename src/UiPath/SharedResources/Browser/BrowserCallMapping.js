// Maps message ids to the handlers that the request scripts register.
function RegisterHandler(messageId, handler) {
    GetGlobalContext().handlers[messageId] = handler;
}
