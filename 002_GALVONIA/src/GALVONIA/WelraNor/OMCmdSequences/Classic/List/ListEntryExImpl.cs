/*
 * Emits a list entry in extended form by passing the classic entry bytes through CommandExImpl's
 * builders, for both the length and the data.
 */
using System;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
	class ListEntryExImpl
		: ListEntryImpl, IListEntry
	{
		byte[] _cachedBaseData;

		#region ListEntryImpl over-ridden Members

		public new byte[] RawData
		{
			get {
				// Reading RawDataLength here first refreshes _cachedBaseData.
				byte[] buffer = new byte[RawDataLength];
				return CommandExImpl.BuildExRawData(_cachedBaseData);
			}
			set {
				throw new Exception("Not yet implemented");
			}
		}

		public new int RawDataLength
		{
			get {
				_cachedBaseData = base.RawData;
				return CommandExImpl.BuildExRawDataLength(_cachedBaseData);
			}
		}

		#endregion
	}
}
