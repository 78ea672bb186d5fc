using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Serves the automation client: one request message in, one answer message out, for each
    /// connection. The listener runs on a background thread; the handler runs on the
    /// SynchronizationContext of the thread that created this object, since WebApp.Instance is per
    /// thread.
    /// </summary>
    internal class MessagePipe
    {
        private const int ReadBufferSize = 4096;

        private readonly Func<string, Task<string>> _handler;
        private readonly ILogger _logger;
        private readonly IServerPipeFactory _pipeFactory;
        private readonly SynchronizationContext _handlerContext;
        private readonly object _listenerLock = new object();
        private Thread _listener;

        /// <summary>
        /// A null factory means the named pipes of DefaultServerPipeFactory.
        /// </summary>
        public MessagePipe(Func<string, Task<string>> handler, ILogger logger, IServerPipeFactory pipeFactory)
        {
            _handler = handler;
            _logger = logger;
            _pipeFactory = pipeFactory ?? new DefaultServerPipeFactory();
            _handlerContext = SynchronizationContext.Current;
            PipeEndpointName = $"WebAppDotNetHook_{Process.GetCurrentProcess().Id}_{Thread.CurrentThread.ManagedThreadId}";
        }

        /// <summary>
        /// Unique to the process and to the thread that created this object.
        /// </summary>
        public string PipeEndpointName { get; }

        /// <summary>
        /// Starts the listener unless one is already running; a listener that stopped after a
        /// failure is started again.
        /// </summary>
        public void EnsureMessagingIsActive()
        {
            lock (_listenerLock)
            {
                if (_listener != null && _listener.IsAlive)
                {
                    return;
                }

                _listener = new Thread(Listen) { IsBackground = true, Name = "MessagePipe " + PipeEndpointName };
                _listener.Start();
            }
        }

        /// <summary>
        /// Creates the server pipe once, then serves one client at a time until waiting for a
        /// client fails.
        /// </summary>
        private void Listen()
        {
            IServerPipe pipe;
            try
            {
                pipe = _pipeFactory.Create(PipeEndpointName);
            }
            catch (Exception e)
            {
                _logger.DTError($"MessagePipe.Listen - could not create the server pipe {PipeEndpointName}. {e}");
                return;
            }

            using (pipe)
            {
                while (true)
                {
                    try
                    {
                        pipe.WaitForConnection();
                    }
                    catch (Exception e)
                    {
                        _logger.DTError($"MessagePipe.Listen - waiting for a client failed, the listener stops. {e}");
                        return;
                    }

                    try
                    {
                        string request = ReadMessage(pipe);
                        byte[] answer = Encoding.UTF8.GetBytes(RunHandler(request) ?? "");
                        pipe.Write(answer, 0, answer.Length);
                    }
                    catch (Exception e)
                    {
                        _logger.DTError($"MessagePipe.Listen - serving a request failed. {e}");
                    }

                    try
                    {
                        pipe.Disconnect();
                    }
                    catch (Exception e)
                    {
                        _logger.DTError($"MessagePipe.Listen - disconnect failed. {e}");
                    }
                }
            }
        }

        /// <summary>
        /// Reads until the pipe reports the message complete, or the client closes its end.
        /// </summary>
        private static string ReadMessage(IServerPipe pipe)
        {
            var message = new MemoryStream();
            var buffer = new byte[ReadBufferSize];
            do
            {
                int count = pipe.Read(buffer, 0, buffer.Length);
                if (count <= 0)
                {
                    break;
                }
                message.Write(buffer, 0, count);
            }
            while (!pipe.IsMessageComplete);

            return Encoding.UTF8.GetString(message.ToArray());
        }

        /// <summary>
        /// Starts the handler on the creating thread's context and waits here for its answer; the
        /// handler's continuations go back to that context.
        /// </summary>
        private string RunHandler(string request)
        {
            if (_handlerContext == null)
            {
                return _handler(request).GetAwaiter().GetResult();
            }

            Task<string> answer = null;
            _handlerContext.Send(_ => answer = _handler(request), null);
            return answer.GetAwaiter().GetResult();
        }
    }
}
