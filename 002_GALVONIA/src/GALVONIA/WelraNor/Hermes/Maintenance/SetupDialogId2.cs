namespace GALVONIA.WelraNor.Hermes.Maintenance
{
    /// <summary>
    /// This enumeration contains all the setup main dialog forms that can be shown.
    /// </summary>
    internal enum SetupDialogId2 : byte
    {
        /// <summary>
        /// The normal setup main form
        /// </summary>
        SetupMainForm = 0x01,
        /// <summary>
        /// The normal setup about dialog.
        /// </summary>
        NormalSetupAboutForm = 0x02,
        /// <summary>
        /// The normal setup additional info dialog.
        /// </summary>
        NormalSetupAdditionalInfoForm = 0x03,
        /// <summary>
        /// The normal setup settings dialog.
        /// </summary>
        NormalSetupSettingsForm = 0x04,
        /// <summary>
        /// The extended setup connection dialog.
        /// </summary>
        ExtendedSetupConnectionForm = 0x02,
        /// <summary>
        /// The extended setup ethernet dialog.
        /// </summary>
        ExtendedSetupEthernetForm = 0x03,
        /// <summary>
        /// The extended setup radio dialog.
        /// </summary>
        ExtendedSetupRadioForm = 0x04,
        /// <summary>
        /// The extended setup channel settings dialog.
        /// </summary>
        ExtendedSetupChannelSettingsForm = 0x05,
    }
}
