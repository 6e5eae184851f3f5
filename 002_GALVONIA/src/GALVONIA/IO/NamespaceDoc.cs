namespace GALVONIA.IO
{
    /// <summary>
    /// The GALVONIA.IOnamespace contains classes for handling I/O-tasks.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
