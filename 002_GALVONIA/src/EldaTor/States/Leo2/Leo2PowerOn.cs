/*
 * Runs a LEO_2 through its power-on. The constructor resets the device record and subscribes the
 * telegram handler. On a power-on telegram, HandheldPowerOn builds the title screen, and only when
 * that succeeds is it transmitted and the belt printer images defined. A status telegram goes to
 * HandheldPowerOn's firmware version and update handling, tagged with the LEO_2 device type.
 */
using System;
using GALVONIA.WelraNor.FunctionLayer.OMStateMachine;
using GALVONIA.WelraNor.Utils;
using LANSAVAN.Customers.Galvonia.Helpers;

namespace EldaTor.States.Leo2
{
    /// <summary>
    /// First state of a LEO_2 after power-on: the title screen and, when EldaTor.printerImageA/B
    /// are set, the two belt printer images; on the version status telegram the firmware update
    /// (HandheldPowerOn).
    /// </summary>
    class Leo2PowerOn : Leo2State
    {
        private Device _eldaTorDevice;
        private Menu _menu = new Menu();

        public Leo2PowerOn(Device dev)
        {
            _eldaTorDevice = dev;
            dev.reset();
            this.ReceivedTelegramType0 += new ReceivedTelegramType0EventHandler(this.handleReceivedTelegramType0);
        }

        private void handleReceivedTelegramType0(object sender, ReceivedTelegramType0EventArgs e)
        {
            if (e.Telegram.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR)
            {
                // powerOn returns false for empty data or a power-off telegram (first byte 0x80),
                // so nothing is transmitted and no images are defined then.
                if (HandheldPowerOn.powerOn(_eldaTorDevice, Commands, e.Telegram.Data.RawData, _menu, "LEO 2 Menu"))
                {
                    Device.Transmit();
                    // Both image names must be set; with only one of them set, no image is defined
                    // and nothing is logged.
                    if (!string.IsNullOrEmpty(EldaTor.printerImageA) && !string.IsNullOrEmpty(EldaTor.printerImageB))
                        Logger.log(Logger.Type.FirmewareUpdateInfo, "LEO_2 belt printer images: " + GalvoniaHelper.defineImages(Commands, EldaTor.printerImageA, EldaTor.printerImageB));
                }
            }
            else if (e.Telegram.Instruction == Type0_Instruction.OM_STATUS_INSTR)
                HandheldPowerOn.doStatusInstruction(_eldaTorDevice, global::EldaTor.Device.DeviceType.LEO_2, Commands, Device, sender, e);
        }
    }
}
