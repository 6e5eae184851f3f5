namespace AlroVo
{
    /// <summary>
    /// Names the text file holding network device firmware versions and the separator used between
    /// its fields.
    /// </summary>
    internal class FWNetworkDevices
    {
        /// <summary>
        /// Name of VersionsFile
        /// </summary>
        public const string VersionsFile = "nw_devices_versions.txt";

        /// <summary>
        /// Separator of text elements in VersionFile
        /// </summary>
        public const string Separator = ":";

    }
}
