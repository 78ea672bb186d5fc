namespace UiPath.WebAppDotNetHook
{
    interface IBrowserDefinition
    {
        bool ProcessCouldContainBrowsers();
        /// <summary>
        /// True only for elements that belong to this browser type's UI.
        /// </summary>
        bool Matches(IVisual element);          // Does this element come from browser UI?
        IBrowser CreateBrowser(IVisual element);
    }
}
