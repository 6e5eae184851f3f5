using System;
using System.Collections;

namespace GALVONIA.Collections
{
    /// <summary>
    /// Specialized collection class that contains strings, derived from CollectionBase
    /// </summary>
    internal class StringCollection : CollectionBase, IStringCollection
    {
        /// <summary>
        /// Starts with room for 32 items so small lists avoid early regrowth of the inner list.
        /// </summary>
        public StringCollection()
            : base()
        {
            InnerList.Capacity = 32;
        }

        /// <summary>
        /// Capacity is handed straight to the inner list; a negative value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public StringCollection(int Capacity)
            : base()
        {
            InnerList.Capacity = Capacity;
        }


        /// <summary>
        /// Gets the item at the specified index; setting inserts the item (str) at the specified index
        /// </summary>
        public virtual string this[int index]
        {
            get
            {
                return (string)InnerList[index];
            }
            // Like the doc comment says, this inserts rather than replaces: assigning to this[2]
            // in a three-item list leaves four items, the old third one now at index 3.
            set
            {
                InnerList.Insert(index, value);
            }
        }

        /// <summary>
        /// Inserts a string into the list at the specified position.
        /// </summary>
        /// <param name="index">The zero-based index location at which value should be inserted.</param>
        /// <param name="value">The string to insert.</param>
        public virtual void Insert(int index, string value)
        {
            InnerList.Insert(index, value);
        }

        /// <summary>
        /// Removes a specific string from the list.
        /// </summary>
        /// <param name="value">
        /// The string to remove from the list.
        /// </param>
        public void Remove(string value)
        {
            // Removes only the first equal string; nothing happens if the value is absent.
            InnerList.Remove(value);
        }

        /// <summary>
        /// Searches for the string in the list.
        /// </summary>
        /// <param name="value">The string to locate in the list.</param>
        /// <returns>true if the item is found in the list; otherwise, false.</returns>
        public bool Contains(string value)
        {
            // Compares by string equality, so a different instance with the same text counts as
            // present.
            return InnerList.Contains(value);
        }

        /// <summary>
        /// Searches for the string and returns its index.
        /// </summary>
        /// <param name="value">The string to locate.</param>
        /// <returns>The zero-based index of item in the StringCollection if found; otherwise, -1.</returns>
        public int IndexOf(string value)
        {
            return InnerList.IndexOf(value);
        }

        /// <summary>
        /// Adds a string to the end of collection list.
        /// </summary>
        /// <param name="value">The string to be added to the end of this collection.</param>
        /// <returns></returns>
        public virtual int Add(string value)
        {
            return InnerList.Add(value);
        }

        /// <summary>
        /// Copies the entire list to a compatible one-dimensional string array, starting at the specified index of the
        /// target array.
        /// </summary>
        /// <param name="array">The one-dimensional string array that is the destination of the string elements copied
        /// from the list.</param>
        /// <param name="index">The zero-based index in array at which copying begins.</param>
        /// <remarks>StringCollection does not guaranty that the target array is large enough. This is the users
        /// responsibility.</remarks>
        public void CopyTo(string[] array, int index)
        {
            // Item k of the list goes to array[index + k], so copying three items with index 2
            // fills array[2] to array[4].
            for (int i = index; (i - index) < InnerList.Count; i++)
                array[i] = (string)InnerList[i - index];
        }

        /// <summary>
        /// Copys all items to a native String[] array
        /// </summary>
        /// <returns>A String[] array filled with items</returns>
        public string[] GetStringArray()
        {
            // A new array on every call, so changes to it never reach the collection.
            string[] array = new string[InnerList.Count];

            for ( int i = 0; i < InnerList.Count; i++ )
                array[i] = (string)InnerList[i];

            return array;
        }
    }
}
