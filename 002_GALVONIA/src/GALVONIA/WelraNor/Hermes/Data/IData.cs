/*
 * Disposable data access: GetChecksum answers through a ChecksumCallback, and Download takes one
 * IDataObject.
 */
using System;
using GALVONIA.WelraNor.Hermes.FileIO;

namespace GALVONIA.WelraNor.Hermes.Data
{
    internal interface IData : IDisposable
    {
        void GetChecksum(ChecksumCallback callback);
        void Download(IDataObject obj);
    }
}
