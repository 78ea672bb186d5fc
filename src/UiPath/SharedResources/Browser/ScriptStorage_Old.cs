/*
 * Loads browser script sources from the assembly's embedded SharedScripts_Old resources and sorts
 * them into background, content and injected groups by their usage flags. A lazily built
 * ResourceManager locates the single matching manifest resource. Each ScriptInfo in the static
 * master array reads its text through that manager while the array is being built, so one missing
 * or empty script makes the class's static initialization throw. The three group arrays are
 * filtered from the master array on first use and keep its order, while GetScript fetches any
 * resource by its name without the extension.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Resources;

namespace UiPath.SharedResources.Browser
{
    /// <summary>
    /// Every member is static; the class keeps no per-instance state.
    /// </summary>
    internal class ScriptStorage_Old
    {
        /// <summary>
        /// Matched, with ".resources" appended, against the end of manifest resource names to find
        /// the compiled resx. The keys inside that resx are script names without their extension.
        /// </summary>
        const string SharedScriptsResxName = "SharedScripts_Old";

        /// <summary>
        /// Values can be OR-ed, so one script may belong to several groups; a Background | Content
        /// script shows up in both the background and content arrays. Particular has no filtered
        /// array in this class, so scripts flagged only with it are reached here through GetScript
        /// alone.
        /// </summary>
        [Flags]
        public enum Usage
        {
            Background = 0x1,
            Content = 0x2,
            Injected = 0x4,
            Particular = 0x8
        }

        /// <summary>
        /// Describes one script file and holds its source text, which is read once in the
        /// constructor rather than on demand.
        /// </summary>
        public class ScriptInfo
        {
            /// <param name="fileName">File name with extension, e.g. "Background.js"</param>
            /// <param name="usedFor">Background/Content/Injected/Particular - or any combination (bitwise-OR).</param>
            public ScriptInfo(string fileName, Usage usedFor)
            {
                // The extension is cut at the last dot only when that dot is past index 0.
                // "Background.js" gives p = 10 and Name "Background", and "a.b.js" gives "a.b". A
                // name with no dot (p = -1) or a leading dot such as ".js" (p = 0) keeps the whole
                // string as Name.
                int p = fileName.LastIndexOf('.');
                p = p > 0 ? p : fileName.Length;
                Name = fileName.Substring(0, p);
                FileName = fileName;

                // The resource key is Name, not FileName, so "Wrap.js" is looked up as "Wrap". A
                // null or empty result throws. Every ScriptInfo is built in the static
                // s_allScripts initializer, so a single absent script makes the whole class fail
                // to initialize.
                Contents = SharedResourceManager.Value.GetString(Name);
                if (string.IsNullOrEmpty(Contents)) throw new Exception("Could not load resource file " + fileName + ". Please check SharedScripts.resx");
                UsedFor = usedFor;
            }

            public string Name { get; set; }            // e.g. "Background"
            public string FileName { get; set; }        // e.g. "Background.js"
            public string Contents { get; set; }        // source code
            public Usage UsedFor { get; set; }          // Usage enumeration, multiple allowed.
        }

        /// <summary>
        /// Lazy, so the resource search runs on first use, which is the first ScriptInfo
        /// construction. This field must stay declared above s_allScripts: static fields initialize
        /// in text order, and the ScriptInfo constructors read SharedResourceManager.Value, which
        /// would otherwise find the field still null. With the default Lazy mode, an exception
        /// thrown by this factory is cached and rethrown on every later access.
        /// </summary>
        private static Lazy<ResourceManager> SharedResourceManager = new Lazy<ResourceManager>(() =>
        {
            // used to be SharedResources.SharedScripts.ResourceManager, but Everything else explodes statically
            var a = Assembly.GetExecutingAssembly();
            var resourceNames = a.GetManifestResourceNames();
            var resourcesTag = ".resources";
            // EndsWith also matches names that carry a longer prefix before
            // "SharedScripts_Old.resources", so any such resource counts toward the total checked
            // below.
            var sharedScriptsNames = resourceNames.Where(r => r.EndsWith(SharedScriptsResxName + resourcesTag)).ToArray();
            // Zero matches and two or more matches both throw; only a single match picks the
            // table.
            if (sharedScriptsNames.Length != 1) throw new Exception("Please include SharedScripts.resx exactly once per assembly (and don't reuse the name for other files).");
            var name = sharedScriptsNames[0];
            // The base name is the manifest name minus ".resources", which is the form
            // ResourceManager expects. For example, "My.Assembly.SharedScripts_Old.resources"
            // becomes "My.Assembly.SharedScripts_Old".
            return new ResourceManager(name.Substring(0, name.Length - resourcesTag.Length), a);
        });

        // This is very brittle against resx changes, always update below
        // Ensure each resource file is present only once in .resx, or the program will crash (even in release build)
        #region AUTHORITATIVE LIST in exact order, *never* reorder: do not add any item in the middle, always at the end. If some of the scripts is retired, keep the name
        private static ScriptInfo[] s_allScripts = new ScriptInfo[]
        {
            new ScriptInfo("GetVersion.js", ScriptStorage_Old.Usage.Background | ScriptStorage_Old.Usage.Content),
            new ScriptInfo("cross-browser.js", ScriptStorage_Old.Usage.Background | ScriptStorage_Old.Usage.Content),
            new ScriptInfo("Trace.js", ScriptStorage_Old.Usage.Background | ScriptStorage_Old.Usage.Content),
            new ScriptInfo("Tools.js", ScriptStorage_Old.Usage.Background | ScriptStorage_Old.Usage.Content),
            new ScriptInfo("HtmlTools.js", ScriptStorage_Old.Usage.Background | ScriptStorage_Old.Usage.Content),
            new ScriptInfo("Constants.js", ScriptStorage_Old.Usage.Background | ScriptStorage_Old.Usage.Content),
            new ScriptInfo("ChromeSpecific.js", ScriptStorage_Old.Usage.Background | ScriptStorage_Old.Usage.Content),
            new ScriptInfo("CustomIdCache.js", ScriptStorage_Old.Usage.Background | ScriptStorage_Old.Usage.Content),
            new ScriptInfo("BrowserNativeMessage.js", ScriptStorage_Old.Usage.Background | ScriptStorage_Old.Usage.Content),
            new ScriptInfo("BrowserCallMapping.js", ScriptStorage_Old.Usage.Background | ScriptStorage_Old.Usage.Content),
            new ScriptInfo("Background.js", ScriptStorage_Old.Usage.Background),
            new ScriptInfo("BackgroundDebug.js", ScriptStorage_Old.Usage.Background),
            new ScriptInfo("CrossOriginBackground.js", ScriptStorage_Old.Usage.Background),
            new ScriptInfo("AttributeValue.js", ScriptStorage_Old.Usage.Background | ScriptStorage_Old.Usage.Content),
            new ScriptInfo("ResultsCollection.js", ScriptStorage_Old.Usage.Background | ScriptStorage_Old.Usage.Content),
            new ScriptInfo("KeyboardEventsDebugger.js", ScriptStorage_Old.Usage.Background | ScriptStorage_Old.Usage.Content),
            new ScriptInfo("MouseEventsDebugger.js", ScriptStorage_Old.Usage.Background | ScriptStorage_Old.Usage.Content),
            new ScriptInfo("aaname.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("DocumentList.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("MouseEvents.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("KeyboardEvents.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SelectorTools.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("ContentCommon.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("CrossOriginContent.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("PageContextTools.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("PageWorldClient.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SapFiori_PageWorld.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SapFioriPageWorldClient.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SapFiori_ExtensionWorld.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SapWebGui_PageWorld.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SapWebGui_PageWorldClient.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SapWebGui_ExtensionWorld.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SalesForce_PageWorld.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SalesForcePageWorldClient.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SalesForce_ExtensionWorld.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("ExtractDataTools.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("ExtractMetadataTools.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("ShadowDom.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("VisibilityTools.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("AttributeAccessPolicy.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("TagMatchingBehavior.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("TagMatchingPolicy.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SelectorMatchingBehavior.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("ChildIterationPolicy.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("FindSelectorsUtils.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("CallableScripts.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SelectorTagPolicy.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SelectorPolicyConditions.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SelectorPolicyDefs.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SelectorPolicyContext.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SelectorPolicyRule.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("SelectorPolicyActions.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("Driver_PageWorld.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("DriverPageWorldClient.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("HTMLNativeProxy.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("RelatedElement.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("DropdownDetector.js", ScriptStorage_Old.Usage.Content),
            new ScriptInfo("GetHtmlIndex.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("GetHtmlElemById.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("GetHtmlRectangle.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("InjectAndRunJs.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("RunJS.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("GetHtmlValue.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("ClickHtmlElem.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("WriteTextHtmlElem.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("GetHtmlCollectionById.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("GetHtmlAttribute.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("CheckHtmlElem.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("HtmlGetSelectedItems.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("HtmlSetSelectedItems.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("GetHtmlFromPoint.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("IsHtmlElemValid.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("GetHtmlAttrValuesList.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("GetHtmlAttributesList.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("SetHtmlAttribute.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("GetFocusedHtmlElement.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("SetFocusedHtmlElement.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("GetTextFromScreenRect.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("GetRectFromText.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("GetHtmlDevicePixelRatio.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("IgnoreNextKeystrokeEvent.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("NavigationCommand.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("GetHtmlAncestryInfo.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("ScrollIntoView.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("IsHtmlElemDisabled.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("GetSelectorAttributeNames.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("SimulateEvent.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("ExtractMetadata.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("ExtractData.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("IsSamplePartOfANewColumn.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("GetSapFioriAllColLabels.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("IsHtmlElemVisible.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("FindSelectors.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("ElementMatchesTag.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("StartHighlight.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("StopHighlight.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("TreeGetNodePath.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("TreeGetAllPaths.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("TreeExpandPath.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("IsHtmlPointVisible.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("FindContainer.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("HtmlSetSelectedRange.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("HtmlGetSelectedRange.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("BrowserMatchesWithAttributes.js", ScriptStorage_Old.Usage.Injected),
            new ScriptInfo("Wrap.js", ScriptStorage_Old.Usage.Particular),
            new ScriptInfo("ProxyCall.js", ScriptStorage_Old.Usage.Particular),
            new ScriptInfo("BrowserDriver_PageWorld.js", ScriptStorage_Old.Usage.Particular),
            new ScriptInfo("WrapWidget.js", ScriptStorage_Old.Usage.Particular),
            new ScriptInfo("HTMLNativeProxyHoisting.js", ScriptStorage_Old.Usage.Particular),
            new ScriptInfo("FromPointMultiInject.js", ScriptStorage_Old.Usage.Particular),
            new ScriptInfo("FindSelectorsMultiInject.js", ScriptStorage_Old.Usage.Particular),
            new ScriptInfo("GetValueForElementsMultiInject.js", ScriptStorage_Old.Usage.Particular),
            new ScriptInfo("GetAttrForElementsMultiInject.js", ScriptStorage_Old.Usage.Particular),
            new ScriptInfo("TaskMiningFromPointMultiInject.js", ScriptStorage_Old.Usage.Particular),
            new ScriptInfo("TaskMiningFromFocusMultiInject.js", ScriptStorage_Old.Usage.Particular),
            new ScriptInfo("ExtractMetadataMultiInject.js", ScriptStorage_Old.Usage.Particular),
            new ScriptInfo("ExtractDataMultiInject.js", ScriptStorage_Old.Usage.Particular),
            new ScriptInfo("IsSamplePartOfANewColumnMultiInject.js", ScriptStorage_Old.Usage.Particular),
        };
        #endregion

        /// <summary>
        /// Each group keeps s_allScripts order, because Where preserves sequence. HasFlag selects
        /// every entry whose flags include the group bit, whatever other bits it also carries.
        /// </summary>
        private static Lazy<ScriptInfo[]> _backgroundScripts = new Lazy<ScriptInfo[]>(() => s_allScripts.Where(i => i.UsedFor.HasFlag(Usage.Background)).ToArray());
        /// <summary>
        /// The entries flagged Background | Content, such as GetVersion.js and Tools.js, land in
        /// this array as well as the background one.
        /// </summary>
        private static Lazy<ScriptInfo[]> _contentScripts = new Lazy<ScriptInfo[]>(() => s_allScripts.Where(i => i.UsedFor.HasFlag(Usage.Content)).ToArray());
        /// <summary>
        /// The injected entries run from GetHtmlIndex.js to BrowserMatchesWithAttributes.js. None
        /// of them carries another flag, so this array shares no script with the other two.
        /// </summary>
        private static Lazy<ScriptInfo[]> _injectedScripts = new Lazy<ScriptInfo[]>(() => s_allScripts.Where(i => i.UsedFor.HasFlag(Usage.Injected)).ToArray());

        /// <summary>
        /// Each getter returns the single array instance built on first access, not a fresh copy,
        /// so every caller sees the same array.
        /// </summary>
        public static ScriptInfo[] s_backgroundScripts { get { return _backgroundScripts.Value; } }
        public static ScriptInfo[] s_contentScripts { get { return _contentScripts.Value; } }
        public static ScriptInfo[] s_injectedScripts { get { return _injectedScripts.Value; } }

        /// <summary>
        /// Reads the resource table directly rather than s_allScripts, so any key in the resx
        /// works, including Particular scripts. The result is not checked:
        /// ResourceManager.GetString returns null when no resource has that key. Because keys carry
        /// no extension, GetScript("Wrap") finds Wrap.js while GetScript("Wrap.js") finds nothing.
        /// </summary>
        public static string GetScript(string scriptName)
        {
            return SharedResourceManager.Value.GetString(scriptName);
        }

    }
}
