/*
 * Event data for list cell events: the base class holds the item and the cell index, and the
 * button-click subclass adds the location decoded from the event packet.
 */
using System;

using System.Drawing;

using GALVONIA.WelraNor.Hermes.Data;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    class ListCellEventArgs : EventArgs
    {
        readonly int _cellIndex;
        readonly ListItem _item;

        public ListCellEventArgs(ListItem item, int cellIndex)
        {
            _item = item;
            _cellIndex = cellIndex;
        }

        public ListItem Item
        {
            get { return _item; }
        }

        public int CellIndex
        {
            get { return _cellIndex; }
        }
    }

    class ListCellButtonClickEventArgs : ListCellEventArgs
    {
        readonly Point _location;

        public Point Location
        {
            get { return _location; }
        }

        /// <summary>
        /// The location is built from the two 16-bit values that follow the event code in a
        /// button-click packet.
        /// </summary>
        public ListCellButtonClickEventArgs(ListItem item, int cellIndex, Point location)
            : base(item, cellIndex)
        {
            _location = location;

        }
    }
}
