// Element ids: issued when an element is first reported, and resolved back while the element is
// still in the page.
GetGlobalContext().customIdCache = { elements: {}, ids: new WeakMap(), lastId: 0 };

function GetCustomId(element) {
    var cache = GetGlobalContext().customIdCache;
    var customId = cache.ids.get(element);
    if (customId === undefined) {
        customId = String(++cache.lastId);
        cache.ids.set(element, customId);
        cache.elements[customId] = element;
    }
    return customId;
}

function GetElementByCustomId(customId) {
    var element = GetGlobalContext().customIdCache.elements[customId];
    return element && element.isConnected ? element : null;
}
