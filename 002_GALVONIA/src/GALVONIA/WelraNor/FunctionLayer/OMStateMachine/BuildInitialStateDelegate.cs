/*
 * Delegate that builds the first IState for a device, given the state context it runs in.
 */
using GALVONIA.State.GenericStateMachine;
using GALVONIA.WelraNor.Devices;

namespace GALVONIA.WelraNor.FunctionLayer.OMStateMachine
{
    internal delegate IState BuildInitialStateDelegate(IDevice device, IStateContext context);
}
