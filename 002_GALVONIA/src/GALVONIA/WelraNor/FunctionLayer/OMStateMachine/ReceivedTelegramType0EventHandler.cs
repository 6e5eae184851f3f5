/*
 * Handler signature taking a sender and ReceivedTelegramType0EventArgs.
 */
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.FunctionLayer.OMStateMachine
{
    internal delegate void ReceivedTelegramType0EventHandler(object sender, ReceivedTelegramType0EventArgs e);
}
