// GetHtmlRectangle: the rectangle of the element, or of the html element for customId "".
RegisterHandler(MSG_GET_HTML_RECTANGLE, function (input) {
    var element = input.customId === '' ? document.documentElement : GetElementByCustomId(input.customId);
    if (!element) {
        return { retCode: 0, left: 0, top: 0, right: 0, bottom: 0 };
    }
    if (input.scrollIntoView) {
        element.scrollIntoView();
    }
    var rect = GetElementRect(element, input);
    rect.retCode = 1;
    return rect;
});
