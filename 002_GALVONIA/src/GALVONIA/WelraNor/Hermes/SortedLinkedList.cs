using System;
using System.Collections.Generic;

namespace GALVONIA.WelraNor.Hermes
{
    /// <summary>
    /// Similar to a linked list but sorted, so that always the lowest ID is available
    /// in the Min property.
    /// </summary>
    /// <typeparam name="ID_TYPE">The kind of ID's</typeparam>
    internal class SortedLinkedList<ID_TYPE> : System.Collections.Generic.IEnumerable<ID_TYPE> where ID_TYPE : struct, IComparable<ID_TYPE>
    {
        private LinkedList<ID_TYPE> _IDs = new LinkedList<ID_TYPE>();

        /// <summary>
        /// Batch-add
        /// </summary>
        /// <param name="values"></param>
        public void Add(IEnumerable<ID_TYPE> values)
        {
            foreach (ID_TYPE id in values) AddID(id);
        }
        
        /// <summary>
        /// Inserts an new ID in the correct position 
        /// </summary>
        /// <param name="id"></param>
        public void AddID(ID_TYPE id)
        {
            // Keeps the list in ascending order; equal IDs are allowed and a duplicate goes after
            // the existing copies.
            if (_IDs.Count == 0) _IDs.AddFirst(id);
            else if(id.CompareTo(_IDs.Last.Value)>=0) _IDs.AddLast(id);
            else if(id.CompareTo(_IDs.First.Value)<0) _IDs.AddFirst(id);
            else
            {
                // Scans for the first larger value and inserts before it; the end checks above
                // mean such a node always exists.
                for (LinkedListNode<ID_TYPE> curNode = _IDs.First; curNode != null; curNode = curNode.Next )
                {
                    if (id.CompareTo(curNode.Value) < 0)
                    {
                        _IDs.AddBefore(curNode, id);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// removes the first occurrence of an ID
        /// </summary>
        /// <param name="id"></param>
        public void RemoveID(ID_TYPE id)
        {
            // Removes only the first match, and a missing ID is ignored.
            _IDs.Remove(id);
        }

        /// <summary>
        /// Searches all IDs of the type ID_TYPE (e.g. Byte, Int16 etc...) whether it contains.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Contains(ID_TYPE id)
        {
            return _IDs.Contains(id);
        }

        /// <summary>
        /// Performs an immideate ID clean
        /// </summary>
        public void Clear()
        {
            _IDs.Clear();
        }

        /// <summary>
        /// returns the minimal stored ID. Null if empty.
        /// </summary>
        /// <value>the minimal stored ID. </value>
        public ID_TYPE? Min
        {
            get
            {
                // Null when empty, so an empty list is not confused with a real ID such as 0.
                if (_IDs.Count == 0) return null;
                else return _IDs.First.Value;
            }
        }

        /// <summary>
        /// returns the maximum stored ID. Null if empty.
        /// </summary>
        /// <value>the maximum stored ID. </value>
        public ID_TYPE? Max
        {
            get
            {
                if (_IDs.Count == 0) return null;
                else return _IDs.Last.Value;
            }
        }

        #region IEnumerable<ID_TYPE> Members

        public IEnumerator<ID_TYPE> GetEnumerator()
        {
            return (IEnumerator<ID_TYPE>)_IDs.GetEnumerator(); ;
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

    }
}
