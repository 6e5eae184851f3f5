/*
 * Enumerates client connection states, a one-byte command code and combinable protocol flags.
 */
namespace GALVONIA.Ethernet {
    internal enum ClientState : int {
        DISCONNECTED = 0,
        CONNECTING = 1,
        CONNECTED = 2,
    }
    internal enum Command : byte {
        HERMES_DATA = 1,
    }
    [System.Flags]
    internal enum Protocol : int {
        NONE = 0,
        HERMES_TCP = 1,
    }
}
