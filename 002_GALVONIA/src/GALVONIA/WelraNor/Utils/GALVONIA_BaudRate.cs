/*
 * Supported serial baud rates; each enum value equals its rate.
 */
namespace GALVONIA.WelraNor.Utils
{
  internal enum GALVONIA_BaudRate
  {
    Bd_9600 = 9600,

    Bd_19200 = 19200,

    Bd_57600 = 57600,

    Bd_115200 = 115200,
  }
}
