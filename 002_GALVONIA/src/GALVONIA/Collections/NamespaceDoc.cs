namespace GALVONIA.Collections
{
    /// <summary>
    /// The GALVONIA.Collections namespace contains interfaces and classes for handling collections of various kind
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
