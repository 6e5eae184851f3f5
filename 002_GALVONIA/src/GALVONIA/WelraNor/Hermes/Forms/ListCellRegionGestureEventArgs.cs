/*
 * Event data for a gesture on one region of a list cell; the region number is stored here, while
 * item, cell index and gesture go to the base class.
 */
using System.Drawing;


namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal class ListCellRegionGestureEventArgs : ListCellGestureEventArgs
    {
        private readonly int _region;

     
        public int Region
        {
            get
            {
                return _region;
            }
        }


        public ListCellRegionGestureEventArgs(ListItem item, int cellIndex,int region, Gesture gesture)
            : base(item, cellIndex, gesture)
        {
            _region = region;
        }
    }
}
