namespace AlroVo
{
    /// <summary>
    /// Valid host ports run from 1 to 65534, and the default of 25000 lies within that range.
    /// </summary>
    internal static class HostPort
    {
        public const int LowestHostPort = 1;
        public const int HighestHostPort = 65534;
        public const int DefaultGalvoniaHostPort = 25000;

        /// <summary>
        /// Checks whether a valid host port number has been assigned;
        /// </summary>
        public static bool CheckValidity(int hostPort)
        {
            // Zero, negative values and 65535 are all rejected.
            return ((hostPort >= LowestHostPort) && (hostPort <= HighestHostPort));
        }
         

    }
}
