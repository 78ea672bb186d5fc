// FindBrowserWithAttributes and FindAllBrowsersWithAttributes: each attrMap entry is compared with
// the value that the library read without injection, else with the page's own; an equal entry
// scores 1, another 0.
function MatchBrowserAttributes(input) {
    var known = input.noInjectionValues || {};
    var scores = [];
    for (var name in input.attrMap) {
        var actual = name in known ? String(known[name]) : GetAttributeValue(document, name);
        scores.push(actual === String(input.attrMap[name]) ? 1 : 0);
    }
    var sum = scores.reduce(function (a, b) { return a + b; }, 0);
    return {
        retCode: 1,
        isMatch: sum === scores.length ? 1 : 0,
        matchingScore: {
            max: Math.max.apply(null, scores),
            min: Math.min.apply(null, scores),
            average: sum / scores.length,
            sum: sum,
            count: scores.length
        }
    };
}

RegisterHandler(MSG_FIND_BROWSER_WITH_ATTRIBUTES, MatchBrowserAttributes);
RegisterHandler(MSG_FIND_ALL_BROWSERS_WITH_ATTRIBUTES, MatchBrowserAttributes);
