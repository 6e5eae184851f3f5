using System.Drawing;


namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Contains event data for a click on a region of a list cell.
    /// </summary>
    internal class ListCellRegionClickEventArgs:ListCellButtonClickEventArgs
    {
        /// <summary>
        /// Index of the clicked region inside the cell, alongside the click position kept by the
        /// base class.
        /// </summary>
        private readonly int _region;

    

        public int Region
        {
            get
            {
                return _region;
            }
        }


        /// <summary>
        /// The region number is stored as given; no range is checked here.
        /// </summary>
        public ListCellRegionClickEventArgs(ListItem item, int cellIndex, int region, Point clickPosition)
            : base(item,cellIndex,clickPosition)
        {
            _region = region;
        }
    }
}
