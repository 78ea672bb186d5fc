// FindWebCtrlElements: up to maxElems elements whose values match attrMap, with their positions
// relative to the html element.
RegisterHandler(MSG_FIND_WEB_CTRL_ELEMENTS, function (input) {
    var maxElems = input.maxElems > 0 ? input.maxElems : Infinity;
    var elements = document.querySelectorAll('*');
    var results = [];
    for (var i = 0; i < elements.length && results.length < maxElems; i++) {
        if (MatchesAttributes(elements[i], input.attrMap || {})) {
            results.push({ m_customId: GetCustomId(elements[i]), m_position: GetPositionInDocument(elements[i], input.zoom || 1) });
        }
    }
    return { retCode: results.length > 0 ? 1 : 0, results: results };
});
