/*
 * Wraps the 16-bit list-level flag word of a set-list-type command and exposes each of six bits as
 * a bool property, built on the static helpers in ListEntryFlags.
 */
namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
	struct ListFlags
	{
		/// <summary>
		/// All six masks lie in the high byte, 0x0200 to 0x8000, and that is the only flag byte
		/// SetListTypeCommandImpl sends.
		/// </summary>
		private enum Flag
		: int
		{
			SUPRESS_NUMPAD					= 0x8000,
			ALWAYS_SHOW_OK					= 0x1000,
			CLOSE_ON_MIN_MAX_REACHED		= 0x0200,
			EXTENDED_CLOSE_REASON			= 0x0400,
			TILL_MAX_SELECTION_ALLOWED		= 0x4000,
			VIBRA_ON_INVALID_SELECTION		= 0x2000,
		}

		int _flagValue;

		public int AsValue
		{
			// Bits above the low 16 are dropped on both read and write; for example, setting
			// 0x18000 stores 0x8000.
			get { return _flagValue & 0xFFFF; }
			set { _flagValue = value & 0xFFFF; }
		}

		public bool AlwaysShowOK
		{
			get {
				return ListEntryFlags.IsFlagSet( (int)Flag.ALWAYS_SHOW_OK, AsValue );
			}
			set {
				// Each setter rewrites AsValue and leaves the other bits as they were:
				// AlwaysShowOK = true on 0x8000 gives 0x9000.
				AsValue = ListEntryFlags.SetFlag( value, (int)Flag.ALWAYS_SHOW_OK, AsValue );
			}
		}

		public bool CloseOnMixMaxReached
		{
			get {
				return ListEntryFlags.IsFlagSet( (int)Flag.CLOSE_ON_MIN_MAX_REACHED, AsValue );
			}
			set {
				AsValue = ListEntryFlags.SetFlag( value, (int)Flag.CLOSE_ON_MIN_MAX_REACHED, AsValue );
			}
		}

		public bool ExtendedCloseReason
		{
			get {
				return ListEntryFlags.IsFlagSet( (int)Flag.EXTENDED_CLOSE_REASON, AsValue );
			}
			set {
				AsValue = ListEntryFlags.SetFlag( value, (int)Flag.EXTENDED_CLOSE_REASON, AsValue );
			}
		}

		public bool SuppressNumpad
		{
			get {
				return ListEntryFlags.IsFlagSet( (int)Flag.SUPRESS_NUMPAD, AsValue );
			}
			set {
				AsValue = ListEntryFlags.SetFlag( value, (int)Flag.SUPRESS_NUMPAD, AsValue );
			}
		}

		public bool TillMaxSelectionAllowed
		{
			get {
				return ListEntryFlags.IsFlagSet( (int)Flag.TILL_MAX_SELECTION_ALLOWED, AsValue );
			}
			set {
				AsValue = ListEntryFlags.SetFlag( value, (int)Flag.TILL_MAX_SELECTION_ALLOWED, AsValue );
			}
		}

		public bool VibraOnInvalidSelection
		{
			get {
				return ListEntryFlags.IsFlagSet( (int)Flag.VIBRA_ON_INVALID_SELECTION, AsValue );
			}
			set {
				AsValue = ListEntryFlags.SetFlag( value, (int)Flag.VIBRA_ON_INVALID_SELECTION, AsValue );
			}
		}
	}
}
