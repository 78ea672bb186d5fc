/*
 * Message-based pipe abstractions: IPipe moves byte ranges and reports message completion,
 * IServerPipe adds waiting for and dropping clients, and a factory creates server pipes by name.
 */
using System;

namespace UiPath.WebAppDotNetHook
{
    // Give me a stream and I'll message
    interface IPipe : IDisposable
    {
        bool IsMessageComplete { get; }
        int Read(byte[] buffer, int offset, int count);
        void Write(byte[] buffer, int offset, int count);
    }

    interface IServerPipe : IPipe, IDisposable
    {
        void WaitForConnection();
        void Disconnect();
    }

    // Pipe Factory
    interface IServerPipeFactory
    {
        IServerPipe Create(string endpointName);
    }
}
