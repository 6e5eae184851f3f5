namespace GALVONIA.Text
{
    /// <summary>
    /// The GALVONIA.Text namespace contains text-based classes and structs.
    /// </summary>
    internal class NamespaceDoc
    {
    }
}
