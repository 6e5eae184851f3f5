using System.Xml.Serialization;
using AlroVo;


namespace AllaVik
{
    /// <summary>
    /// a helper class for the service tool AllaVik.exe
    /// to rewrite legacy code with known interface
    /// </summary>
    class Protocol
    {
        public enum GALVONIAPROTOCOL : byte
        {
            DLE = 0x10, // 16
            STX = 0x02, // 2
            ETX = 0x03, // 3
            HOST_LOGIN_INSTR = 0x60, // 96
            BOOT_REQUEST = 0x63, // 99

        }
    }

}
