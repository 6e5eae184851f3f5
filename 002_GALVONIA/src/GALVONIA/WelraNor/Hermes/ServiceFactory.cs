using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes
{
    /// <summary>
    /// Used to request a hermes service object. This has to be done through the factory object to assure that only one instance is available per terminal.
    /// </summary>
    internal class ServiceFactory
    {
        /// <summary>
        /// Delegates to Frontend.GetFrontend, so every call for one device returns the same
        /// instance; the other factories create a new object on each call.
        /// </summary>
        public static IFrontend CreateFrontend(IHermesDevice device)
        {
            return CreateFrontend(device, null);
        }

        internal static IFrontend CreateFrontend(IHermesDevice device, IMacros macroService)
        {
            Frontend fe = Frontend.GetFrontend(device);
            // Init runs on every request, including for an existing frontend, and adds one more
            // decode handler each time.
            fe.Init(macroService);
            return fe;
        }

        internal static FileIO.IFileIO CreateFileIO(IHermesDevice device)
        {
            return new FileIO.FileIOService(device);
        }

        internal static Bluetooth.IBluetooth CreateBluetooth(IHermesDevice device)
        {
            return new Bluetooth.BluetoothService(device);
        }

        internal static IMacros CreateMacros(IHermesDevice device)
        {
            return new Macros(device);
        }

        internal static Maintenance.IMaintenance CreateMaintenance(IHermesDevice device)
        {
            return new Maintenance.MaintenanceService(device);
        }

        internal static Diagnostics.IDiagnostics CreateDiagnostics(Devices.Hermes.HermesDevice device)
        {
            return new Diagnostics.DiagnosticsService(device);
        }
    }
}
