/*
 * Disposable Hermes diagnostics service: Ping takes a byte payload, and echo replies arrive
 * through the EchoReplyReceived event.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Utils.Hermes;

namespace GALVONIA.WelraNor.Hermes.Diagnostics
{
    internal interface IDiagnostics : IHermesService, IDisposable
    {
        event EventHandler<EchoReplyReceivedEventArgs> EchoReplyReceived;
        void Ping(IList<byte> data);
    }
}
