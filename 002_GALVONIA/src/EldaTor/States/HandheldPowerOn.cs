using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Devices.Classic;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.Utils;

namespace EldaTor.States
{
    /// <summary>
    /// The power-on handling the MAX and LEO_2 states share, as DonPowerOn does it for the DON:
    /// the title screen after a power-on telegram, and on the version status telegram (OM_STATUS,
    /// first byte 0xFF) the firmware versions read and the first pending update pushed through
    /// MelbeNo.FirmwareUpdate from &lt;firmware path&gt;/&lt;device type&gt;/.
    /// </summary>
    internal static class HandheldPowerOn
    {
        /// <summary>
        /// Handles a power-on telegram (first byte 0x80 is a power-off event: the device
        /// disappears): power off allowed, version from the first two bytes, title screen, the
        /// device appears.
        /// </summary>
        public static bool powerOn(Device eldaTorDevice, IDonCommands commands, byte[] data, Menu menu, string title)
        {
            if (data.Length >= 1 && data[0] == 0x80)
                eldaTorDevice.fireDeviceDisappearedEvent();
            if (data.Length < 1 || data[0] == 0x80)
                return false;
            commands.EnablePowerOff();
            if (data.Length >= 2)
                eldaTorDevice.Version = Convert.ToString(data[0]) + "." + Convert.ToString(data[1]);
            menu.header(commands, title);
            eldaTorDevice.fireDeviceAppearedEvent();
            return true;
        }

        public static void doStatusInstruction(Device eldaTorDevice, Device.DeviceType type, IDonCommands commands, IClassicDevice device, object sender, ReceivedTelegramType0EventArgs e)
        {
            byte[] data = e.Telegram.Data.RawData;
            if (data[0] != 0xFF || data.Length <= 13)
                return;
            Logger.log(Logger.Type.VersionTelegram, "version tele" + e.Telegram.ToString());

            eldaTorDevice.clearFirmwareVersion();
            addFirmwareVersion(eldaTorDevice, type, FirmwareVersion.firmwareVersionTypes.Online, data[8], data[7]);
            addFirmwareVersion(eldaTorDevice, type, FirmwareVersion.firmwareVersionTypes.Setup, data[4], data[3]);
            addFirmwareVersion(eldaTorDevice, type, FirmwareVersion.firmwareVersionTypes.Desktop, data[6], data[5]);
            FirmwareVersion font = addFirmwareVersion(eldaTorDevice, type, FirmwareVersion.firmwareVersionTypes.Font, data[9], data[10]);
            font.Codepage = FirmwareVersion.codepageBytesToString(data, 11);
            eldaTorDevice.initFirmwareUpdatesPending();

            EldaTor caller = LibManager.getEldaTorInstance();
            MelbeNo.FirmwareUpdate fwup = new MelbeNo.FirmwareUpdate(caller, eldaTorDevice, EldaTor.getFirmwarePath() + "/" + type + "/", EldaTor.isFirmwareUpdateForceMode(), caller.Codepage);
            LinkedList<byte[]> bytePush = new LinkedList<byte[]>();
            if (eldaTorDevice.firmwareVersionsPending.Count > 0)
                bytePush = fwup.doitjimmy(sender, e, eldaTorDevice.firmwareVersionsPending.First.Value);

            caller.activateStatisticsManager(eldaTorDevice);
            caller.fireShutdwonAllowedEvent(true);
            eldaTorDevice.maxProgressValue = bytePush.Count;
            foreach (byte[] bytes in bytePush)
            {
                commands.SendSequence(bytes);
                device.Transmit();
            }
        }

        private static FirmwareVersion addFirmwareVersion(Device eldaTorDevice, Device.DeviceType type, FirmwareVersion.firmwareVersionTypes versionType, byte high, byte low)
        {
            FirmwareVersion version = new FirmwareVersion();
            version._deviceType = type;
            version._firmwareVersionType = versionType;
            version.setFirmwareVersionNumber(high, low);
            eldaTorDevice.addFirmwareVersion(version);
            return version;
        }
    }
}
