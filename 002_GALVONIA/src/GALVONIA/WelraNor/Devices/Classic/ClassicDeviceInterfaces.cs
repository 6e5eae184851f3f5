/*
 * A classic device adds instruction transmission, response cancelling, options and a Commands set
 * to IDevice. IDon and ILeo redeclare Commands with their own command types.
 */
namespace GALVONIA.WelraNor.Devices.Classic {
    internal interface IClassicDevice : IDevice, GALVONIA.WelraNor.Utils.IOMCommIn {
        bool Transmit(GALVONIA.WelraNor.Utils.Type0_Instruction instr);
        void CancelResponse();
        GALVONIA.WelraNor.OMCmdSequences.ICommands Commands {
            get;
        }
        IDeviceOptions Options {
            get;
            set;
        }
    }
    internal interface IDon : IClassicDevice, IDevice, GALVONIA.WelraNor.Utils.IOMCommIn {
        /// <summary>
        /// Hides the inherited Commands; through an IClassicDevice reference, callers see the
        /// general ICommands type.
        /// </summary>
        GALVONIA.WelraNor.OMCmdSequences.Classic.IDonCommands Commands {
            get;
        }
    }
    internal interface ILeo : IClassicDevice, IDevice, GALVONIA.WelraNor.Utils.IOMCommIn {
        GALVONIA.WelraNor.OMCmdSequences.Classic.ILeoCommands Commands {
            get;
        }
    }
}
