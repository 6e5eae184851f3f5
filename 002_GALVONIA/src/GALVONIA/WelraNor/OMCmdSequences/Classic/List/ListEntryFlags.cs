/*
 * Wraps a 16-bit list-entry flag word that has one named bit, and supplies the static bit helpers
 * that ListFlags also uses.
 */
namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
	struct ListEntryFlags
	{
		private enum Flag
		: int
		{
			SUPRESS_NUMPAD					= 0x8000,
		}

		#region Static Helpers

		public static bool IsFlagSet(int bitMask, int value)
		{
			// Returns true only when every bit of the mask is set: mask 0x8000 against 0x8001
			// gives true, and against 0x0001 gives false.
			return ( ( value & bitMask ) == bitMask );
		}

		public static int SetFlag(bool setFlag, int bitMask, int value)
		{
			if ( setFlag )
				value |= bitMask;
			else
				value &= ~bitMask;
			return value;
		}
		#endregion

		int _flagValue;

		public int AsValue
		{
			get { return _flagValue & 0xFFFF; }
			set { _flagValue = value & 0xFFFF; }
		}

		public bool SuppressNumpad
		{
			get {
				return IsFlagSet( (int)Flag.SUPRESS_NUMPAD, AsValue );
			}
			set {
				AsValue = SetFlag(value, (int)Flag.SUPRESS_NUMPAD, AsValue);
			}
		}
	}
}
