/*
 * Disposable file IO service: GetCheckSum takes a device path, and the result arrives through the
 * CheckSumReceived event.
 */
using System;

using GALVONIA.WelraNor.Utils.Hermes;

namespace GALVONIA.WelraNor.Hermes.FileIO
{
    internal interface IFileIO : IHermesService, IDisposable
    {
        event EventHandler<CheckSumReceivedEventArgs> CheckSumReceived;
        void GetCheckSum(string path);
    }
}
