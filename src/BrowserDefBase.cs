/*
 * Base for browser definitions. CreateBrowser runs the subclass's Matches check, asks WebApp for
 * an id for the raw element, and only then calls CreateBrowserInternal, so subclasses never
 * receive a non-matching element or a null id.
 */
namespace UiPath.WebAppDotNetHook
{
    abstract class BrowserDefBase: IBrowserDefinition
    {
        abstract public bool ProcessCouldContainBrowsers();

        abstract public bool Matches(IVisual element);

        protected abstract IBrowser CreateBrowserInternal(IVisual element, string id);

        public IBrowser CreateBrowser(IVisual element)
        {
            if (!Matches(element))
            {
                return null;
            }

            var id = WebApp.Instance.GetObjectId(element.RawElement);

            if (id == null)
            {
                WebAppLogger.Error("BrowserDefBase.CreateBrowser failed - invalid browserId. This happens if more than MAX_UINT ids were generated.");
                return null;
            }

            return CreateBrowserInternal(element, id);
        }
    }
}
