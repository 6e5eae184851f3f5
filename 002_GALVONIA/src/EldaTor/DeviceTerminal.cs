/*
 * Terminal kind of router device of type OMT. It starts in versionnumber_updating and records
 * whether it acts as bus master or slave.
 */
using GALVONIA;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.Devices.Classic;
using GALVONIA.WelraNor.Utils;

namespace EldaTor
{
    class DeviceTerminal : DeviceRouter
    {
        /// <summary>
        /// Defaults to master.
        /// </summary>
        private BusTypes _busType = BusTypes.master;

    
        /** CONSTUCTOR **/
        public DeviceTerminal(EldaTor eldaTor, int serialnumber)
            : base(eldaTor, DeviceType.OMT, serialnumber)
        {
            // The base constructor set uninitialized because OMT is not ROUTER. Overriding it
            // makes the first reply be parsed as a version.
            _status = Stati.versionnumber_updating;
        }
        

        public enum BusTypes
        {
            master = 0x00,
            slave = 0x01
        }


        public BusTypes BusType
        {
            get { return _busType; }
            set { _busType = value; }        
        }
    }
}
