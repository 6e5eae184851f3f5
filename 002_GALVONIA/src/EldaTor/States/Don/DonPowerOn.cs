/*
 * Waits for a Don device to report in and then either starts its menu or checks its firmware. The
 * constructor resets the device and On_Load sends nothing, so the state acts only on incoming
 * telegrams. A power-on telegram enables power off, records a version, moves to DonMenuCard or
 * DonHome and fires the appeared event, while the power-off value fires the disappeared event. A
 * status telegram whose first byte is 0xFF is read as a version report: the device's firmware
 * version list is rebuilt and, if an update is pending, the byte sequences for the first pending
 * update are transmitted.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.FunctionLayer.OMStateMachine;
using GALVONIA.WelraNor.Utils;

namespace EldaTor.States.Don
{
    class DonPowerOn : DonSCState
    {

        private Menu _menu = new Menu();

        private EldaTor _caller = LibManager.getEldaTorInstance();
        
        public DonPowerOn(Device dev)
        {
            Console.WriteLine("DonPowerOn");
            _eldaTorDevice = dev;
            dev.reset();
       }

        public override void On_Load(object sender, EventArgs e)
        {
        }

        public override void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR)
            {
                System.Console.WriteLine("GALVONIA_POWER_ON_INSTR");
                // A telegram with no data is ignored, so neither event fires.
                if (e.Telegram.Data.RawData.Length >= 1)
                {
                    byte makeEvent = e.Telegram.Data.RawData[0];
                    if (makeEvent != 0x80) /* 0x80 means power off event */
                    {
                        Commands.EnablePowerOff();
                        if (e.Telegram.Data.RawData.Length >= 2)
                        {
                            // Only set when at least two bytes are present; the first two bytes
                            // are joined as decimals, so 3 and 7 give "3.7".
                            _eldaTorDevice.Version = System.Convert.ToString(e.Telegram.Data.RawData[0]) + "." + System.Convert.ToString(e.Telegram.Data.RawData[1]);
                        }
                        // The next state is executed before fireDeviceAppearedEvent is called.
                        if (LibManager.getEldaTorInstance().MenuCardDesignerMode)
                        {
                            DonMenuCard menuCard = new DonMenuCard(_eldaTorDevice);
                            IOMState state = menuCard;
                            state.Execute(this);
                        }
                        else
                        {
                            DonHome don = new DonHome(_eldaTorDevice);
                            IOMState state = don;
                            state.Execute(this);
                        }
                        _eldaTorDevice.fireDeviceAppearedEvent();
                    }
                    else
                        _eldaTorDevice.fireDeviceDisappearedEvent();
                }
            }
            else if (e.Telegram.Instruction == Type0_Instruction.OM_STATUS_INSTR)
            {
                /*Device is alredy on, dont push events for power on events...*/
                System.Console.WriteLine("OM_STATUS_INSTR");
                this.doStatusInstruction(sender, e);
            }
        }

        /// <summary>
        /// Firmware for Don devices lives in a DON subfolder of the shared firmware path; the
        /// FirmwareUpdate in doStatusInstruction is given this path.
        /// </summary>
        public static String getFirmwarePath()
        {
            return EldaTor.getFirmwarePath() + "/DON/";
        }

        private bool updateFirmwareVersionsInDevice(byte[] telegramData)
        {

            // Bytes 3 through 10 are read below and bytes 11 to 13 hold the codepage, so at least
            // 14 bytes are needed.
            if (telegramData.Length > 13)          //Make sure we have all firmware version data
            {
                Logger.log(Logger.Type.FirmwareVersionInfo, "Trying to retrive device's firmware version");

                // Cleared first, so the four entries added below replace rather than extend the
                // device's versions; with too short data the method returns false and leaves the
                // list untouched.
                _eldaTorDevice.clearFirmwareVersion();

                FirmwareVersion donOnline = new FirmwareVersion();
                donOnline._deviceType = global::EldaTor.Device.DeviceType.DON;
                donOnline._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Online;
                // setFirmwareVersionNumber receives the higher index first for online (8, 7),
                // setup (4, 3) and desktop (6, 5), but the font version passes 9 then 10.
                donOnline.setFirmwareVersionNumber(telegramData[8], telegramData[7]);
                _eldaTorDevice.addFirmwareVersion(donOnline);

                FirmwareVersion donSetup = new FirmwareVersion();
                donSetup._deviceType = global::EldaTor.Device.DeviceType.DON;
                donSetup._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Setup;
                donSetup.setFirmwareVersionNumber(telegramData[4], telegramData[3]);
                _eldaTorDevice.addFirmwareVersion(donSetup);

                FirmwareVersion donDesktop = new FirmwareVersion();
                donDesktop._deviceType = global::EldaTor.Device.DeviceType.DON;
                donDesktop._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Desktop;
                donDesktop.setFirmwareVersionNumber(telegramData[6],telegramData[5]);
                _eldaTorDevice.addFirmwareVersion(donDesktop);

                FirmwareVersion donFont = new FirmwareVersion();
                donFont._deviceType = global::EldaTor.Device.DeviceType.DON;
                donFont._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Font;
                donFont.setFirmwareVersionNumber(telegramData[9], telegramData[10]);
                donFont.Codepage = FirmwareVersion.codepageBytesToString(telegramData, 11);
                _eldaTorDevice.addFirmwareVersion(donFont);

                // Called after all four versions are in place; doStatusInstruction reads
                // firmwareVersionsPending right after this returns true.
                _eldaTorDevice.initFirmwareUpdatesPending();
                return true;
            }
            return false;
        }

        private void doStatusInstruction(object sender, ReceivedTelegramType0EventArgs e)
        {
            System.Console.WriteLine("OM_STATUS_INSTR" + e.Telegram.ToString());
            // Only status telegrams with 0xFF in the first byte are treated as version reports;
            // any other status telegram is only written to the console.
            if (e.Telegram.Data.RawData[0] == 0xFF)
            {
                Logger.log(Logger.Type.VersionTelegram, "version tele" + e.Telegram.ToString());

                _eldaTorDevice.dumpVersions();
                if (updateFirmwareVersionsInDevice(e.Telegram.Data.RawData))
                {
                    DeviceHandheld handheld = (DeviceHandheld)_eldaTorDevice;
                    MelbeNo.FirmwareUpdate fwup = new MelbeNo.FirmwareUpdate(_caller, _eldaTorDevice, getFirmwarePath(), EldaTor.isFirmwareUpdateForceMode(), _caller.Codepage);  
                    // Starts empty, so with no pending update nothing is sent and maxProgressValue
                    // becomes 0; only the first pending version is handled per status telegram.
                    LinkedList<byte[]> bytePush = new LinkedList<byte[]>();
                    Logger.log(Logger.Type.FirmewareUpdateInfo, "Pending firmware updates " + _eldaTorDevice.firmwareVersionsPending.Count.ToString() );
                    if (_eldaTorDevice.firmwareVersionsPending.Count > 0)
                    {
                        bytePush = fwup.doitjimmy(sender, e, _eldaTorDevice.firmwareVersionsPending.First.Value);
                    }

                    _caller.activateStatisticsManager(_eldaTorDevice);

                    // Statistics are activated and shutdown is allowed before any update sequence
                    // is sent, whether or not an update is pending.
                    _caller.fireShutdwonAllowedEvent(true);

                    _eldaTorDevice.maxProgressValue = bytePush.Count;

                    // Each sequence gets its own Transmit, in list order.
                    foreach (byte[] bytes in bytePush)
                    {
                        Commands.SendSequence(bytes);
                        Device.Transmit();
                    }
                } 
                _eldaTorDevice.dumpVersions();
            }
        }
    }
}
