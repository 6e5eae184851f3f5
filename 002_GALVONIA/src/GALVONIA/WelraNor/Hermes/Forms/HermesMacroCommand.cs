namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Contains the DVC-specific commands of the Macros-Service
    /// </summary>
    internal enum HermesMacroCommand : byte
    {
        /// <summary>
        /// Odd values set paths and even values run or load, paired by function.
        /// </summary>
        SET_MACRO_RESOURCE_PATH = 0x01,
        RUN_MACRO = 0x02,
        SET_FORM_RESOURCE_PATH = 0x03,
        LOAD_FORM = 0x04,
        SET_PRINTERMACRO_RESOURCE_PATH = 0x05,
        RUN_PRINTERMACRO = 0x06
    }
}
