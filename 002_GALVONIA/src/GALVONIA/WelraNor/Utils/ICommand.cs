/*
 * A serializable command that exposes its raw bytes and their length.
 */
using GALVONIA.WelraNor.Serialization;

namespace GALVONIA.WelraNor.Utils
{
  internal interface ICommand : ISerialization
  {
    byte[] RawData { get; set; }

    int RawDataLength { get; }
  }
}
