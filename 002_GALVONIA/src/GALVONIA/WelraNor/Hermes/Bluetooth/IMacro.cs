namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// Basic interface for a bluetooth macro
    /// </summary>
    /// <typeparam name="CMD_TYPE"></typeparam>
    internal interface IMacro<CMD_TYPE>
    {
        /// <summary>
        /// Commands added here are recorded into the macro.
        /// </summary>
        CMD_TYPE Commands
        {
            get;
        }

        /// <summary>
        /// Stores the recorded commands on the device under macroId.
        /// </summary>
        void Write(int macroId);
    }
}
