/*
 * Emits the set-list-type command in extended form by passing the classic ten bytes through
 * CommandExImpl's builders. Because the class lists ISetListTypeCommand again, calls through that
 * interface reach these hiding members.
 */
using System;

using GALVONIA.WelraNor.Serialization;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
	class SetListTypeExCommandImpl
		: SetListTypeCommandImpl, ISetListTypeCommand
	{
		#region Member-Decl
		byte[] _cachedBaseData;
		#endregion

		public SetListTypeExCommandImpl(OMList type, int minParam, int maxParam, int defaultParam)
			: base(type, minParam, maxParam, defaultParam)
		{
		}

		public new byte[] RawData
		{
			get {
				// Reading RawDataLength here refreshes _cachedBaseData before it is wrapped.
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
	}
}
