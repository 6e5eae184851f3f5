/*
 * Log sink that takes a byte array or a single byte.
 */
namespace GALVONIA.WelraNor.ProtocolLayer
{
  internal interface ILogfileWriter
  {
    void Write(byte[] data);

    void WriteByte(byte data);
  }
}
