/*
 * Sends one telegram, the only outgoing operation.
 */
namespace GALVONIA.WelraNor.Utils
{
  internal interface IOMCommOut
  {
    void Send(ITelegram tele);
  }
}
