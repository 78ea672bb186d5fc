/*
 * Drives MessagePipe against an in-memory pipe that serves one client and then refuses further
 * connections. The test checks that a request split over two reads is joined before the handler
 * sees it. It also checks that the handler runs on the thread where the MessagePipe was built,
 * that the handler's answer is written back and that the client is disconnected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace UiPath.WebAppDotNetHook.Tests
{
    public class MessagePipeTests
    {
        /// <summary>
        /// One client whose message arrives in the given parts; a second wait for a client fails.
        /// </summary>
        private class PipeDouble : IServerPipe, IServerPipeFactory
        {
            private readonly Queue<byte[]> _parts = new Queue<byte[]>();
            private int _connections;

            public PipeDouble(params string[] parts)
            {
                foreach (string part in parts)
                {
                    _parts.Enqueue(Encoding.UTF8.GetBytes(part));
                }
            }

            public string EndpointName { get; private set; }
            public string Written { get; private set; }
            public ManualResetEventSlim Disconnected { get; } = new ManualResetEventSlim();

            /// <summary>
            /// The message counts as complete once every part has been read, so a reader keeps
            /// calling Read while parts remain.
            /// </summary>
            public bool IsMessageComplete => _parts.Count == 0;

            public IServerPipe Create(string endpointName)
            {
                EndpointName = endpointName;
                return this;
            }

            public int Read(byte[] buffer, int offset, int count)
            {
                // Each Read returns one whole part and ignores count, so the caller's buffer must
                // have room for the largest part or Array.Copy throws.
                byte[] part = _parts.Dequeue();
                Array.Copy(part, 0, buffer, offset, part.Length);
                return part.Length;
            }

            public void Write(byte[] buffer, int offset, int count)
            {
                Written = Encoding.UTF8.GetString(buffer, offset, count);
            }

            public void WaitForConnection()
            {
                // The first call returns at once; the second and any later call throw IOException,
                // so only one client is served.
                if (_connections++ > 0)
                {
                    throw new IOException("no more clients");
                }
            }

            public void Disconnect()
            {
                Disconnected.Set();
            }

            public void Dispose()
            {
            }
        }

        [Fact]
        public void ServesAMessageReadInPartsOnTheCreatingThread()
        {
            var pipe = new PipeDouble("{\"messageId\":", "32}");
            string received = null;
            int handlerThreadId = 0;
            // The MessagePipe is built inside Ui.Run, and the test then expects the handler to run
            // on Ui.Thread.
            MessagePipe messagePipe = Ui.Run(() => new MessagePipe(request =>
            {
                received = request;
                handlerThreadId = Thread.CurrentThread.ManagedThreadId;
                return Task.FromResult("answer to " + request);
            }, WebAppLogger.Logger, pipe));

            messagePipe.EnsureMessagingIsActive();

            // Waiting up to 30 seconds for Disconnect lets serving finish before the values it
            // recorded are checked.
            Assert.True(pipe.Disconnected.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(messagePipe.PipeEndpointName, pipe.EndpointName);
            Assert.Equal("{\"messageId\":32}", received);
            Assert.Equal(Ui.Thread.ManagedThreadId, handlerThreadId);
            Assert.Equal("answer to {\"messageId\":32}", pipe.Written);
        }
    }
}
