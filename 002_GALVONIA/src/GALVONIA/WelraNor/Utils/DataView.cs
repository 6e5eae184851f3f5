/*
 * Exposes a window of a byte list without copying it, and its mutating members throw
 * NotSupportedException. Every read is shifted by the start position into the shared underlying
 * list, so later changes to that list show through. The length is clamped at construction so the
 * window does not reach past the list's end.
 */
using System;
using System.Collections.Generic;

namespace GALVONIA.WelraNor.Utils
{
    class DataView : IList<byte>
    {
        IList<byte> _data;
        int _startPos;
        int _len;

        public DataView(IList<byte> data, int startPos, int len)
        {
            _data = data;
            _startPos = startPos;
            
            // Clamping example: a list of 10 bytes with startPos 6 and len 8 gives a window of 4
            // bytes, positions 6 to 9.
            if (startPos + len > data.Count)
                _len = data.Count - _startPos;
            else
                _len = len;
        }


        #region IList<byte> Members

        /// <summary>
        /// index is relative to this view, but count is clamped by the new view's constructor
        /// against the whole underlying list, not against this view's length.
        /// </summary>
        public DataView GetSubView(int index, int count)
        {
            return new DataView(_data, _startPos + index, count);
        }

        private int IndexOfInternal(byte item)
        {
            // Scans only the window and returns the position within it, not within the underlying
            // list.
            for (int ii = 0; ii < _len; ii++)
            {
                if (_data[ii + _startPos]  == item)
                    return ii;
            }
            return -1;
        }

        #endregion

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

        public void CopyTo(byte[] array, int arrayIndex)
        {
            // Copies the window into array starting at arrayIndex; the caller must supply room for
            // Count bytes.
            for (int ii = 0; ii < _len; ii++)
            {
                array[arrayIndex + ii] = _data[ii + _startPos];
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

        #region IEnumerable<byte> Members

        IEnumerator<byte> IEnumerable<byte>.GetEnumerator()
        {
            for (int ii = 0; ii < _len; ii++)
            {
                yield return (_data[ii + _startPos]);
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            for (int ii = 0; ii < _len; ii++)
            {
                yield return (_data[ii + _startPos]);
            }
        }

        #endregion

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
                // Indexes are relative to the window: with a start of 6, index 0 reads element 6
                // of the underlying list.
                if (index >= _len)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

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
