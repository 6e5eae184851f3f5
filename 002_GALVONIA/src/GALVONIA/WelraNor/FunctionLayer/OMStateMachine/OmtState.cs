using NLog;

namespace GALVONIA.WelraNor.FunctionLayer.OMStateMachine
{
    using GALVONIA.WelraNor.Devices;
    using GALVONIA.WelraNor.Devices.Classic;
    using GALVONIA.WelraNor.FunctionLayer.OMStateMachine;


    /// <summary>
    /// Abstract base class for OM State implementations
    /// </summary>
    internal abstract class OmtState : OMStateImpl
    {
        /// <summary>
        /// default c'tor
        /// </summary>
        public OmtState()
            : base()
        {
        }


        /// <summary>
        /// Provides access to the associated Omt Device typed as IOmt from base property DeviceData
        /// </summary>
        protected IOmt Device
        {
            get 
            { 
                // The as cast yields null when the device is not an IOmt. The assert runs only in
                // debug builds, so in release callers receive null.
                IOmt omt = base.Device as IOmt;                
                System.Diagnostics.Debug.Assert(omt != null);
                return omt;
            }
        }
        
        /// <summary>
        /// Provides access to the associated Omt Commands ot the Device typed as IOmtCommands
        /// </summary>
        protected WelraNor.OMCmdSequences.Classic.IOmtCommands Commands
        {
            get
            {
                // Same as Device: null when the commands are not IOmtCommands, and the check is
                // made only in debug builds.
                WelraNor.OMCmdSequences.Classic.IOmtCommands galvoniaCommands = base.Commands as WelraNor.OMCmdSequences.Classic.IOmtCommands;
                System.Diagnostics.Debug.Assert(galvoniaCommands != null);
                return galvoniaCommands;
            }
        }
    }
}
