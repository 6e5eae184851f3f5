/*
 * Delegate signature for handlers that take a sender and CreatingNewStateMachineEventArgs.
 */
namespace GALVONIA.WelraNor.FunctionLayer.OMFunctionLayer
{
    internal delegate void CreatingNewStateMachineEventHandler(object sender, CreatingNewStateMachineEventArgs e);
}
