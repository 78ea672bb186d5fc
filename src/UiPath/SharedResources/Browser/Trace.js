// Writes to the page's console while tracing is enabled.
function TraceMessage(message) {
    if (GetGlobalContext().g_traceEnabled === N_TRUE) {
        console.log('webWidget: ' + message);
    }
}
