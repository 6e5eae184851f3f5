namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Represents available gestures to map on events / buttons.
    /// </summary>
    internal enum GestureType
    {
        /// <summary>
        /// Used to represent a touch action.
        /// </summary>
        CLICK = 3,

        /// <summary>
        /// Used to represent an upwards directed drag action.
        /// </summary>
        UP = 4,

        /// <summary>
        /// Used to represent a downwards directed drag action.
        /// </summary>
        DOWN = 5,

        /// <summary>
        /// Used to represent a sidewards directed drag action.
        /// </summary>
        LEFT = 6,

        /// <summary>
        /// Used to represent a sidewards directed drag action.
        /// </summary>
        RIGHT = 7
    }
}
