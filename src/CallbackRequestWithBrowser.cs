/*
 * Wraps a handler delegate that takes a browser and an input message and asynchronously yields a
 * raw result, exposing it unchanged through HandlerFunc.
 */
using System;
using System.Threading.Tasks;

namespace UiPath.WebAppDotNetHook
{
    internal class CallbackRequestWithBrowser : IRequest
    {
        private readonly Func<IBrowser, InputMessage, Task<RequestResultRaw>> _handlerFunc;

        public CallbackRequestWithBrowser(Func<IBrowser, InputMessage, Task<RequestResultRaw>> handlerFunc)
        {
            _handlerFunc = handlerFunc;
        }

        public Func<IBrowser, InputMessage, Task<RequestResultRaw>> HandlerFunc => _handlerFunc;
    }
}
