/*
 * Each Enable method turns on one kind of device event, which is then raised through the matching
 * PowerStateChanged or FlipStateChanged event.
 */
using System;

namespace GALVONIA.WelraNor.Hermes.DeviceService
{
    internal interface IDeviceService
    {
        void EnablePowerStateEvents();
        void EnableFlipStateEvents();

        event EventHandler<PowerStateChangedEventArgs> PowerStateChanged;
        event EventHandler<FlipStateChangedEventArgs> FlipStateChanged;
    }
}
