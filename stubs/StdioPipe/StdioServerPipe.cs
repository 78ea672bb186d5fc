// Stand-in for the named pipe that an automation client connects to: Mono on Linux refuses the
// message mode of DefaultServerPipe, so here each line of standard input is one client's request,
// and each answer is written as one line to standard output.
using System;
using System.IO;
using System.Text;

namespace UiPath.WebAppDotNetHook.Example
{
    internal class StdioServerPipeFactory : IServerPipeFactory
    {
        private readonly Action _onEndOfInput;

        public StdioServerPipeFactory(Action onEndOfInput)
        {
            _onEndOfInput = onEndOfInput;
        }

        public IServerPipe Create(string endpointName)
        {
            return new StdioServerPipe(_onEndOfInput);
        }
    }

    internal class StdioServerPipe : IServerPipe
    {
        private readonly Action _onEndOfInput;
        private byte[] _message = new byte[0];
        private int _read;

        public StdioServerPipe(Action onEndOfInput)
        {
            _onEndOfInput = onEndOfInput;
        }

        public bool IsMessageComplete => _read >= _message.Length;

        /// <summary>
        /// The next line is the next client; at the end of the input there is none.
        /// </summary>
        public void WaitForConnection()
        {
            string line = Console.In.ReadLine();
            if (line == null)
            {
                _onEndOfInput();
                throw new EndOfStreamException("end of standard input");
            }
            _message = Encoding.UTF8.GetBytes(line);
            _read = 0;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            int length = Math.Min(count, _message.Length - _read);
            Array.Copy(_message, _read, buffer, offset, length);
            _read += length;
            return length;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            Console.Out.WriteLine(Encoding.UTF8.GetString(buffer, offset, count));
            Console.Out.Flush();
        }

        public void Disconnect()
        {
        }

        public void Dispose()
        {
        }
    }
}
