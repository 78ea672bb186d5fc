// An element's rectangle in page pixels, or in screen pixels from the position inputs that the
// library adds (the topmost window's left and top, the render offset, the zoom).
function GetElementRect(element, input) {
    var r = element.getBoundingClientRect();
    var x = 0, y = 0, zoom = 1;
    if (!input.useClientCoordinates) {
        x = (input.windowTopmostX || 0) + (input.widthRenderOffsetX || 0);
        y = (input.windowTopmostY || 0) + (input.heightRenderOffsetY || 0);
        zoom = input.zoom || 1;
    }
    return {
        left: Math.round(x + r.left * zoom),
        top: Math.round(y + r.top * zoom),
        right: Math.round(x + r.right * zoom),
        bottom: Math.round(y + r.bottom * zoom)
    };
}

// An element's rectangle relative to the html element, as [left, top, right, bottom].
function GetPositionInDocument(element, zoom) {
    var r = element.getBoundingClientRect();
    var html = document.documentElement.getBoundingClientRect();
    return [r.left - html.left, r.top - html.top, r.right - html.left, r.bottom - html.top].map(function (v) {
        return Math.round(v * zoom);
    });
}
