/*
 * Immutable request naming several scripts to inject at once, with a flag saying whether position
 * data is also wanted.
 */
namespace UiPath.WebAppDotNetHook
{
    class MultiInjectRequest : IRequest
    {
        private readonly string[] _injectedScriptNames;
        private readonly bool _needsPositionData;

        public MultiInjectRequest(string[] scriptNames, bool needsPositionData = false)
        {
            // The caller's array is kept by reference, not copied.
            _injectedScriptNames = scriptNames;
            _needsPositionData = needsPositionData;
        }

        public string[] InjectedScriptNames => _injectedScriptNames;
        public bool NeedsPositionData => _needsPositionData;
    }
}
