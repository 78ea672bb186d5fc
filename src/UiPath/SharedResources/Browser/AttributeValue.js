// An attribute's value as a string, or null when it is not there. The document answers title (or
// pagetitle), url and readystate ("1" once complete); an element answers tag (its tag name), then
// its attribute, then its property. Booleans are "1" and "0".
function GetAttributeValue(target, attrName) {
    var name = attrName.toLowerCase();
    if (target === document) {
        if (name === 'title' || name === 'pagetitle') {
            return document.title;
        }
        if (name === 'url') {
            return location.href;
        }
        if (name === 'readystate') {
            return document.readyState === 'complete' ? '1' : '0';
        }
        return null;
    }
    if (name === 'tag') {
        return target.tagName.toLowerCase();
    }
    if (target.hasAttribute(attrName)) {
        return target.getAttribute(attrName);
    }
    var value = target[attrName];
    if (typeof value === 'boolean') {
        return value ? '1' : '0';
    }
    return typeof value === 'string' || typeof value === 'number' ? String(value) : null;
}

// True when each attrMap entry equals the element's value.
function MatchesAttributes(element, attrMap) {
    for (var name in attrMap) {
        if (GetAttributeValue(element, name) !== String(attrMap[name])) {
            return false;
        }
    }
    return true;
}
