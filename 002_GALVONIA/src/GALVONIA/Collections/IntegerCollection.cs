#region Using directives

using System;
using System.Collections;

#endregion

namespace GALVONIA.Collections
{
/// <summary>
/// A CollectionBase instance that contains <see cref="Int32"/> items.
/// </summary>
internal class IntegerCollection : CollectionBase, IIntegerCollection
{
    /// <see cref="IIntegerCollection.this[Int32]"/>
    public int this[int index]
    {
        // Returns the stored item cast back to int; an index outside 0..Count-1 throws
        // ArgumentOutOfRangeException.
        get {return (int)InnerList[index];}
        // Setting inserts at index and shifts later items up, so Count grows by one instead of
        // replacing the item.
        set {InnerList.Insert(index, value);}
    }

    /// <see cref="IIntegerCollection.CopyTo(Int32[] array, Int32 index)"/>
    public void CopyTo(int[] array, int index)
    {
        for (int c = 0; c < InnerList.Count; c++)
            array[c + index] = (int)InnerList[c];
    }

    /// <see cref="IIntegerCollection.GetIntArray"/>
    public virtual int[] GetIntArray()
    {
        // A new array on every call, so changes to it never reach the collection.
        int[] array = new int[InnerList.Count];

        for (int i = 0; i < InnerList.Count; i++)
            array[i] = (int)InnerList[i];
    
        return array;
    }

    /// <see cref="IIntegerCollection.Add(Int32 value)"/>
    public virtual int Add(int value)
    {
        // Returns the zero-based index at which the value was appended.
        return InnerList.Add(value);
    }
}
}
