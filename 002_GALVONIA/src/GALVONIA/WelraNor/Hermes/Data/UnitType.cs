namespace GALVONIA.WelraNor.Hermes.Data
{
    /// <summary>
    /// Defines Widget size and dimension unit types.
    /// </summary>
    internal enum UnitType
    {
        /// <summary>
        /// PERCENT sizes relative to the parent instead of in pixels.
        /// </summary>
        PIXEL = 0x00,
        PERCENT = 0x01
    }
}
