namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Defines different types of forms available to show on the device.
    /// </summary>
    internal enum FormType : byte
    {
        /// <summary>
        /// The upper nibble selects the form kind.
        /// </summary>
        Form = 0x00,
        MessageBox = 0x10,
        Popup = 0x20
    }
}
