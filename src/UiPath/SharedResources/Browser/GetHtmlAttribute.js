// GetHtmlAttribute: the value of attrName, of the element or of the document for customId "".
RegisterHandler(MSG_GET_HTML_ATTRIBUTE, function (input) {
    var target = input.customId === '' ? document : GetElementByCustomId(input.customId);
    var value = target ? GetAttributeValue(target, input.attrName) : null;
    return value === null ? { retCode: 0, attrValue: '' } : { retCode: 1, attrValue: value };
});
