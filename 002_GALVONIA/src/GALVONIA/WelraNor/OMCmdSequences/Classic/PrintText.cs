using System.Text;
using GALVONIA.WelraNor.ProtocolLayer;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic
{
    /// <summary>
    /// Text for the terminal's screen: the text's bytes in the given encoding, Encoding.Default
    /// when none is given.
    /// </summary>
    internal class PrintText : CommandImpl
    {
        public PrintText(string text) : this(text, Encoding.Default)
        {
        }

        public PrintText(string text, Encoding encoding) : base(encoding.GetBytes(text))
        {
        }
    }
}
