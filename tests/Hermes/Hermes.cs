using System;
using GALVONIA.WelraNor.Devices.Hermes;

namespace Tests.Hermes
{
    /// <summary>
    /// The SOL tests' join (Tests.Sol.Sol) on this folder's own host port, with the SOL's Hermes device as the
    /// device repository made it from the stand-in's power-on.
    /// </summary>
    public abstract class Hermes : Tests.Sol.Sol
    {
        internal readonly SolDevice hermes;

        protected Hermes(int serial, int control, string arguments = "") : base(serial, control, arguments, 25300)
        {
            hermes = (SolDevice)device.IDevice;
        }

        /// <summary>Runs the calls on the device's event thread, which then transmits what they queued.</summary>
        internal void OnSol(Action calls)
        {
            hermes.EndInvoke(hermes.BeginInvoke(calls));
        }
    }
}
