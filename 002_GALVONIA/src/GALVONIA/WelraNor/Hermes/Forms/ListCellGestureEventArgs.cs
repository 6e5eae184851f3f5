/*
 * Carries the gesture recognised on a list cell, adding it to the record and cell index event data
 * that the base class holds.
 */
namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal class ListCellGestureEventArgs : ListCellEventArgs
    {

        private readonly Gesture _gesture;

        public Gesture Gesture
        {
            get
            {
                return _gesture;
            }
        }


        public ListCellGestureEventArgs(ListItem item, int cellIndex, Gesture gesture)
            : base(item, cellIndex)
        {
            _gesture = gesture;
        }
    }
}
