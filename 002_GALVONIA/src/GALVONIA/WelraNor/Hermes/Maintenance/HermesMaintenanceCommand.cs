/*
 * Byte maintenance codes; the update and device codes count down from 0xFF.
 */
namespace GALVONIA.WelraNor.Hermes.Maintenance
{
    /// <summary>
    /// Contains the DVC-specific commands of the Maintenance-Service
    /// </summary>
    internal enum HermesMaintenanceCommand : byte
    {
        StartUpdateDownload = 0xFF,
        UpdateDownLoadFinished = 0xFE,
        AbortUpdateDownLoad = 0xFD,
        UpdateDownloadProgress = 0xFC,
        RestartSol = 0xF0,
        SetUid = 0xEF,
        GetUid = 0xEE,
        ShowSetup = 0x01,
        /// <summary>
        /// Equals ShowSetup's 0x01, just as ReceiveMessage equals SendMessage's 0xD0. One switch
        /// cannot have a case for both values, and ToString may return either name.
        /// </summary>
        SetupExited = 0x01,
        SetMarker = 0x02,
        SendMessage = 0xD0,
        EnableMessaging = 0xD1,
        ReceiveMessage = 0xD0,
    }
}
