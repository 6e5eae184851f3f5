/*
 * Pairs a source stream with the path the data has on the device.
 */
using System.IO;

namespace GALVONIA.WelraNor.Hermes.Data
{
    internal interface IDataObject
    {
        Stream SourceStream { get; }

        string DeviceDataPath { get; }
    }
}
