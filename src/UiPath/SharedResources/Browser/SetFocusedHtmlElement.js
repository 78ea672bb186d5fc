// SetFocusedHtmlElement: focuses the element.
RegisterHandler(MSG_SET_FOCUSED_HTML_ELEMENT, function (input) {
    var element = GetElementByCustomId(input.customId);
    if (!element) {
        return { retCode: 0 };
    }
    element.focus();
    return { retCode: 1 };
});
