namespace GALVONIA.WelraNor.ProtocolLayer {
    /// <summary>
    /// Contains classes that represent the communication and protocol layers for MCP communication with Galvonia terminals. Basically I is all about near transmission.
    /// </summary>
    class NamespaceDoc {
    }
}
