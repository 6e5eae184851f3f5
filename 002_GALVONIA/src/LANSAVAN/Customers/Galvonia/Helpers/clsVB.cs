namespace LANSAVAN.Customers.Galvonia.Helpers
{
    /// <summary>
    /// Visual Basic string functions.
    /// </summary>
    internal static class clsVB
    {
        /// <summary>
        /// The character with the given code (0..255, Latin-1) as a string, as VB's Chr.
        /// </summary>
        public static string Chr(byte code)
        {
            return ((char)code).ToString();
        }
    }
}
