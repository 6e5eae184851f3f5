namespace GALVONIA.WelraNor.Hermes.Forms
{
	using System.Drawing;
	
	/// <summary>
	/// The gestures class, which represents the the type (the kind of gesture) and the position 
	/// (hot point) of the gesture for the device type. A list of all gestures detected by the touch
	/// display can be accessed using the TouchGestures property
	/// </summary>
	internal class Gesture
	{
		/// <summary>
		/// Both values are fixed at construction; a gesture never changes afterwards.
		/// </summary>
		private readonly GestureType _type;
		private readonly Point _hotPoint;

		/// <summary>
		/// The type of the gesture: Selection, fit, or up-page, downpage, left, right, twirlleft, twirlright, DOWN, UP
		/// </summary>
		public GestureType Type
		{
			get
			{
				return _type;
			}
		}
		/// <summary>
		/// For selection or fit, this property contains the pixel coordinates that correspond to the cursor position.
		/// For up-page, down-page, left, right, twirl-left, twirl-right, down, and up gestures, the hot point represents the first touch point, that is, where the gesture started.
		/// </summary>
		public Point HotPoint
		{
			get
			{
				return _hotPoint;
			}
		}

    /// <summary>
    /// Only code in this assembly creates gestures, typically from data reported by the touch
    /// display.
    /// </summary>
    internal Gesture(GestureType type, Point hotPoint)
    {
      _type = type;
      _hotPoint = hotPoint;
    }

    /// <summary>
    /// Create a programmer readable string representing this object
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      return string.Format("{0} at {1}", _type, _hotPoint);
    }
  }
}
