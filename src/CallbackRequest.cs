using System;
using System.Threading.Tasks;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Wraps a handler delegate that needs only the message, so it is dispatched before any
    /// browser lookup.
    /// </summary>
    internal class CallbackRequest : IRequest
    {
        private readonly Func<InputMessage, Task<RequestResultRaw>> _handlerFunc;

        public CallbackRequest(Func<InputMessage, Task<RequestResultRaw>> handlerFunc)
        {
            _handlerFunc = handlerFunc;
        }

        public Func<InputMessage, Task<RequestResultRaw>> HandlerFunc => _handlerFunc;
    }
}
