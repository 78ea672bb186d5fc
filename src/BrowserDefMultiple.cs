/*
 * Combines several browser definitions into one. Each query asks the sub-definitions in array
 * order and stops at the first positive answer.
 */
namespace UiPath.WebAppDotNetHook
{
    class BrowserDefMultiple : IBrowserDefinition
    {
        // the definitions that this "multiple" definition holds.
        IBrowserDefinition[] SubDefs { get; set; }

        #region constructors
        public BrowserDefMultiple(IBrowserDefinition[] defs)
        {
            SubDefs = defs;
        }
        #endregion

        public bool ProcessCouldContainBrowsers()
        {
            foreach (var def in SubDefs)
            {
                if (def.ProcessCouldContainBrowsers())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first definition that produces a browser wins, so earlier entries take priority when
        /// several could match. An empty array gives null.
        /// </summary>
        public IBrowser CreateBrowser(IVisual element)
        {
            foreach (var def in SubDefs)
            {
                var b = def.CreateBrowser(element);
                if (b != null)
                {
                    return b;
                }
            }
            return null;
        }

        public bool Matches(IVisual element)
        {
            foreach (var def in SubDefs)
            {
                if (def.Matches(element))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
