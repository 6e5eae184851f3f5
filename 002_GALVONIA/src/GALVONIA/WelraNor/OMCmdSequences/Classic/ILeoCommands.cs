using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic
{
    /// <summary>
    /// Command set of the LEO terminal.
    /// </summary>
    internal interface ILeoCommands : ICommands
    {
        ICommand ClearScreen();
        ICommand PrintText(string text);
        IDrawingCommands Drawing
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Command set of the OMT terminal.
    /// </summary>
    internal interface IOmtCommands : ICommands
    {
        IDrawingCommands Drawing
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Command set of the MAX terminal: the DON commands and its belt printer.
    /// </summary>
    internal interface IMaxCommands : IDonCommands
    {
        BeltPrinter.IBeltPrinterCommands BeltPrinter
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Command set of the LEO 2 terminal: the DON commands and its belt printer.
    /// </summary>
    internal interface ILeo2Commands : IDonCommands
    {
        BeltPrinter.IBeltPrinterCommands BeltPrinter
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Drawing commands every classic terminal knows.
    /// </summary>
    internal interface IDrawingCommands
    {
        ICommand ShowIcon(string fileName);
        ICommand ShowIcon(string fileName, byte iconnr, byte key, bool isEnterKey);
    }

    /// <summary>
    /// Layer of the keyboard table that InitKeyboard sets.
    /// </summary>
    internal enum KeyboardLayer
    {
        Layer_1,
        Layer_2
    }

    /// <summary>
    /// Whether coordinates count in pixels or in text cells.
    /// </summary>
    internal enum Orientation
    {
        Graphic,
        Text
    }

    /// <summary>
    /// Mode byte of the power off command.
    /// </summary>
    internal enum PowerOffMode : byte
    {
    }
}
