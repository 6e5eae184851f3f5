/*
 * Combines the classic device and OM input contracts and adds a device-specific command set.
 */
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.Devices.Classic
{
    internal interface ILeo2 : IClassicDevice, IOMCommIn
    {
        ILeo2Commands Commands { get; }
    }
}
