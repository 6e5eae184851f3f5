using System;
using System.Collections.Generic;

namespace GALVONIA.WelraNor.Hermes.Commands
{
	/// <summary>
	/// Exposes a window of an existing byte list as an IList without copying it. Every read maps
	/// index i to _data[i + _startPos], and the length is _len. Members that would change the list
	/// throw NotSupportedException. Lookups and enumeration read the underlying list live, so later
	/// changes to that list show through.
	/// </summary>
	class DataPackageView : IList<byte>
	{
		private IList<byte> _data;
		private int _startPos;
		private int _len;

		public DataPackageView(IList<byte> data, int startPos, int len)
		{
			_data = data;
			_startPos = startPos;
			// Clamps the length to what the source holds: with 10 bytes, start 6 and length 8,
			// _len becomes 4.
			if (startPos + len > data.Count)
				_len = data.Count - _startPos;
			else
				_len = len;
		}

		public DataPackageView GetSubView(int index, int count)
		{
			// The index is relative to this view's start. The new view is clamped against the
			// whole underlying list, not against this view's end.
			return new DataPackageView(_data, _startPos + index, count);
		}

		private int IndexOfInternal(byte item)
		{
			for (int i = 0; i < _len; i++)
			{
				// Returns the position within the view, not within the underlying list.
				if (_data[i + _startPos] == item)
					return i;
			}
			return -1;
		}

		#region ICollection<byte> Members

		void ICollection<byte>.Add(byte item)
		{
			throw new NotSupportedException();
		}

		void ICollection<byte>.Clear()
		{
			throw new NotSupportedException();
		}

		bool ICollection<byte>.Contains(byte item)
		{
			return IndexOfInternal(item) >= 0;
		}

		/// <summary>
		/// sourceStartIndex is index from this, not from the underlying data.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="arrayIndex"></param>
		/// <param name="sourceStartIndex"></param>
		/// <param name="count"></param>
		public void CopyTo(byte[] array, int arrayIndex, int sourceStartIndex, int count)
		{
			for (int i = 0; i < _len && i < count; i++)
			{
				// sourceStartIndex shifts the read position in the underlying list. Copying stops
				// after count bytes or _len bytes, whichever comes first.
				array[arrayIndex + i] = _data[i + _startPos + sourceStartIndex];
			}
		}

		public void CopyTo(byte[] array, int arrayIndex)
		{
			for (int i = 0; i < _len; i++)
			{
				array[arrayIndex + i] = _data[i + _startPos];
			}
		}

		public int Count
		{
			get { return _len; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		bool ICollection<byte>.Remove(byte item)
		{
			throw new NotSupportedException();
		}

		#endregion

		IEnumerator<byte> IEnumerable<byte>.GetEnumerator()
		{
			for (int i = 0; i < _len; i++)
			{
				yield return _data[i + _startPos];
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			for (int i = 0; i < _len; i++)
			{
				yield return _data[i + _startPos];
			}
		}

		#region IList<byte> Members

		int IList<byte>.IndexOf(byte item)
		{
			return IndexOfInternal(item);
		}

		void IList<byte>.Insert(int index, byte item)
		{
			throw new NotSupportedException();
		}

		void IList<byte>.RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		public byte this[int index]
		{
			get
			{
				if (!(index < _len))
					throw new ArgumentOutOfRangeException("index");

				return _data[index + _startPos];
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		#endregion
	}
}
