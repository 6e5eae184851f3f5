/*
 * Connector for Sol devices on the Hermes side that reacts to a power-on event by preparing the
 * device and opening its first form. hermesPowerOn resets the device, turns on power-state events,
 * copies the connection type and version from the event, and records a newer firmware version when
 * one is available.
 */
using System;
using static GALVONIA.WelraNor.HermesManager;
using GALVONIA.WelraNor.Hermes.Forms;
using EldaTor;
using GALVONIA.WelraNor.FunctionLayer.OMStateMachine;

namespace EldaTor.States.Hermes
{
    class SolConnector : Connector
    {

        private Button _btnBack;
        private Button _btnClear;
        private Button _btnAdd;


        private ProgressBar _progressBar;
        private int _progress = 0;

        protected string _firmwareBasePath = EldaTor.getFirmwarePath();

        public SolConnector(EldaTor caller, Device device) : base(device)
        {
        }

        public String getFirmwarePath()
        {
            return _firmwareBasePath + "/SOL/";
        }


        public void hermesPowerOn(Object sender, PowerOnEventArgs e)
        {
            _eldaTorDevice.resetDevice();
            _eldaTorDevice.enablePowerStateEvents();
            _eldaTorDevice.ConnectionType = e.ConnectionType;
            _eldaTorDevice.Version = e.Device.Version.ToString();
            if (HermesFWUploader.HermesFWVersion.hasNewerVersion(_eldaTorDevice))
            {
                _eldaTorDevice.NewerFirmwareVersion = HermesFWUploader.HermesFWVersion.Version;
            }

            // Radio connections open SolRangecheck first; any other connection type goes straight
            // to SolHome. The appeared event is fired after either form is shown.
            if (_eldaTorDevice.ConnectionType == ConnectionType.RADIO)
            {
                SolRangecheck sro = new SolRangecheck(_eldaTorDevice);
                sro.Show();
            }
            else
            {
                SolHome home = new SolHome(_eldaTorDevice);
                home.Show();
            }
           _eldaTorDevice.fireDeviceAppearedEvent();
        }
    }
}
