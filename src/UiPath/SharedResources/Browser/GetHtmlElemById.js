// GetHtmlElemById: whether customId names an element of the page, and whether the document is complete.
RegisterHandler(MSG_GET_HTML_ELEM_BY_ID, function (input) {
    return {
        retCode: GetElementByCustomId(input.customId) ? 1 : 0,
        isDocumentReady: document.readyState === 'complete' ? 1 : 0
    };
});
