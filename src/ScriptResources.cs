/*
 * Resolves a script name to its script text. Five code-generation names map to strings held in
 * CodeGenScripts, and any other name is looked up in a resource set embedded in this assembly.
 * Callers pass the public constants as keys to GetString.
 */
using System.Collections.Generic;
using System.Text;

namespace UiPath.WebAppDotNetHook
{
    class ScriptResources
    {
        public const string EnableTracingScriptName = "codeGen_shouldEnableTracing";
        public const string TestUtilityScriptsLoadedScriptName = "codeGen_testUtilityScriptsLoaded";
        public const string WrapInputsScriptName = "codeGen_wrapInputs";
        public const string InjectedTriggerBeforeInputsScriptName = "codeGen_injectedScriptTriggerBeforeInputs";
        public const string InjectedTriggerAfterInputsScriptName = "codeGen_injectedScriptTriggerAfterInputs";

        private readonly System.Resources.ResourceManager _resourceManager;
        /// <summary>
        /// Checked before the resource set, so these names win even if the resource set holds the
        /// same key.
        /// </summary>
        private readonly Dictionary<string, string> _codeGenScripts = new Dictionary<string, string>
        {
            { EnableTracingScriptName, CodeGenScripts.ShouldEnableTracingScript },
            { TestUtilityScriptsLoadedScriptName,  CodeGenScripts.TestUtilityScriptsLoaded },
            { WrapInputsScriptName,  CodeGenScripts.WrapInputs },
            { InjectedTriggerBeforeInputsScriptName,  CodeGenScripts.InjectedScriptTriggerBeforeInputs },
            { InjectedTriggerAfterInputsScriptName,  CodeGenScripts.InjectedScriptTriggerAfterInputs }
        };

        public ScriptResources()
        {
            _resourceManager = new System.Resources.ResourceManager("WebAppDotNetHook.Resources.Scripts.minified.ScriptsMinified", typeof(ScriptResources).Assembly);
        }

        public string GetString(string resourceKey)
        {
            // A null key throws from ContainsKey; an unknown key falls through to
            // ResourceManager.GetString, which returns null.
            return _codeGenScripts.ContainsKey(resourceKey) ? _codeGenScripts[resourceKey] :  _resourceManager.GetString(resourceKey);
        }
    }
}
