namespace GALVONIA.Security.Cryptography.Win32
{
    /// <summary>
    /// Wrapper classes for the default implementations of the cryptographic algorithms in System.Security.Cryptography.
    /// </summary>
    class NamespaceDoc
    {
    }//end of class NamespaceDoc
}
