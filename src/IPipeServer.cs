/*
 * Supplies server-side named pipes through a factory. Each pipe is a thin wrapper that forwards
 * waits, reads and writes to one NamedPipeServerStream. The stream is two-way, allows a single
 * server instance per name, and works in message mode. A reader therefore checks IsMessageComplete
 * to learn whether a Read ended at a message boundary.
 */
using System.IO.Pipes;

namespace UiPath.WebAppDotNetHook
{
    internal class DefaultServerPipeFactory : IServerPipeFactory
    {
        public virtual IServerPipe Create(string endpointName)
        {
            return new DefaultServerPipe(endpointName);
        }
    }

    internal class DefaultServerPipe : IServerPipe
    {
        NamedPipeServerStream _pipeServer;

        public bool IsMessageComplete => _pipeServer.IsMessageComplete;

        public DefaultServerPipe(string endpointName)
        {
            _pipeServer = new NamedPipeServerStream(endpointName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
        }

        public virtual void Dispose()
        {
            if (_pipeServer != null)
            {
                _pipeServer.Dispose();
                // Clearing the field makes a second Dispose call do nothing.
                _pipeServer = null;
            }
        }

        public virtual void WaitForConnection()
        {
            _pipeServer.WaitForConnection();
        }

        public virtual void Disconnect()
        {
            _pipeServer.Disconnect();
        }

        public virtual int Read(byte[] buffer, int offset, int count)
        {
            return _pipeServer.Read(buffer, offset, count);
        }

        public virtual void Write(byte[] buffer, int offset, int count)
        {
            _pipeServer.Write(buffer, offset, count);
        }
    }
}
