/*
 * Reports a fixed version string through the IVersionProvider interface.
 */
namespace Galvonia.DordaDex.GUI
{
    internal class ServicePackageVersion : IVersionProvider
    {
        public string GetVersion()
        {
            // Every call returns this literal unchanged, so it must be edited by hand.
            return "V6.17.0.0";
        }
    }
}
