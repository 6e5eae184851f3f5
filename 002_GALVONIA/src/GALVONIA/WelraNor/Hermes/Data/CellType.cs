namespace GALVONIA.WelraNor.Hermes.Data
{
    /// <summary>
    /// Defines available resource types
    /// </summary>
    internal enum CellType
    {
        /// <summary>
        /// Kind of content a record cell holds.
        /// </summary>
        Rawtext = 0,
        Image = 1
    }
}
