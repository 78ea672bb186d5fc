// Numeric booleans, and the message ids of ENativeMessage that the page has handlers for.
var N_TRUE = 1;
var N_FALSE = 0;

var MSG_GET_HTML_ELEM_BY_ID = 3;
var MSG_GET_HTML_RECTANGLE = 4;
var MSG_FIND_WEB_CTRL_ELEMENTS = 9;
var MSG_GET_HTML_ATTRIBUTE = 10;
var MSG_SET_FOCUSED_HTML_ELEMENT = 20;
var MSG_FIND_BROWSER_WITH_ATTRIBUTES = 41;
var MSG_FIND_ALL_BROWSERS_WITH_ATTRIBUTES = 42;
