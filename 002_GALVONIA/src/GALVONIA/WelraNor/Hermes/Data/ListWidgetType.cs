/*
 * List widget entry styles, numbered zero to two: plain, double-region and image buttons.
 */
namespace GALVONIA.WelraNor.Hermes.Data
{
    internal enum ListWidgetType
    {
        Button = 0,
        DoubleRegionButton = 1,
        ImageButton = 2
    }
}
