/*
 * Immutable request naming one script to inject, with a flag saying whether position data is also
 * wanted.
 */
namespace UiPath.WebAppDotNetHook
{
    class ScriptRequest : IRequest
    {
        private readonly string _injectedScriptName;
        private readonly bool _needsPositionData;

        /// <summary>
        /// Position data is off unless the caller asks for it.
        /// </summary>
        public ScriptRequest(string scriptName, bool needsPositionData = false)
        {
            _injectedScriptName = scriptName;
            _needsPositionData = needsPositionData;
        }

        public string InjectedScriptName => _injectedScriptName;
        public bool NeedsPositionData => _needsPositionData;
    }
}
