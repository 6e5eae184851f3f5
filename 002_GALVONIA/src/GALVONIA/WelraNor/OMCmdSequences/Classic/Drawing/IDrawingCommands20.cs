using System.Drawing;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.Drawing
{
    /// <summary>
    /// Drawing commands of the terminals with the 2.0 graphics (shapes, pixels, polygons).
    /// </summary>
    internal interface IDrawingCommands20 : IDrawingCommands
    {
        ICommand DrawRectangle(int xPos, int yPos, int width, int height);
        ICommand DrawRectangle(int xPos, int yPos, int width, int height, ShapeFrameColor frameColor, ShapeFillColor fillColor);
        ICommand DrawRoundedRectangle(int xPos, int yPos, int width, int height, int radius);
        ICommand DrawRoundedRectangle(int xPos, int yPos, int width, int height, int radius, ShapeFrameColor frameColor, ShapeFillColor fillColor);
        ICommand DrawCircle(int xPos, int yPos, int radius);
        ICommand DrawCircle(int xPos, int yPos, int radius, ShapeFrameColor frameColor, ShapeFillColor fillColor);
        ICommand DrawEllipse(int xPos, int yPos, int width, int height);
        ICommand DrawEllipse(int xPos, int yPos, int width, int height, ShapeFrameColor frameColor, ShapeFillColor fillColor);
        ICommand DrawLine(bool setPixel, Point startAbsolut, Point endAbsolut);
        ICommand PixelReset(int xCoordinate, int yCoordinate);
        ICommand PixelSet(int xCoordinate, int yCoordinate);
        ICommand Polygon(bool setPixel, Point[] points);
        ICommand PolygonRelative(bool setPixel, Point[] points);
    }

    /// <summary>
    /// A shape as DrawShapeCommandImpl sends it.
    /// </summary>
    internal interface IDrawShapeCommand : ICommand
    {
        bool IgnoreRadiusAndDrawEliptic { get; set; }
        int XPos { get; set; }
        int YPos { get; set; }
        int Radius { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        ShapeFillColor FillColor { get; set; }
        ShapeFrameColor FrameColor { get; set; }
    }

    /// <summary>
    /// Fill colour byte of a shape; as with the font colours, 0 is white and 1 black.
    /// </summary>
    internal enum ShapeFillColor : byte
    {
        WHITE = 0,
        BLACK = 1
    }

    /// <summary>
    /// Frame colour byte of a shape; as with the font colours, 0 is white and 1 black.
    /// </summary>
    internal enum ShapeFrameColor : byte
    {
        WHITE = 0,
        BLACK = 1
    }
}
