namespace GALVONIA.WelraNor.Hermes.Maintenance
{
    /// <summary>
    /// This enumeration contains all the setup dialog types that can be shown
    /// on the DRV.
    /// </summary>
    internal enum SetupDialogId1 : byte
    {
        /// <summary>
        /// Id for the normal setup dialog.
        /// </summary>
        NormalSetup = 0x01,
        /// <summary>
        /// Id for the extended setup dialog.
        /// </summary>
        ExtendedSetup = 0x02,
        /// <summary>
        /// Id for the omanager internal setup dialog (not supported by DRV)
        /// </summary>
        OMInternalSetup = 0x03,
    }
}
