/*
 * Declares two COM-dispatchable collection contracts, one over int values and one over strings.
 * Every member carries a DispId, so late-bound COM callers reach it by a fixed dispatch number.
 */
namespace GALVONIA.Collections {
    internal interface IIntegerCollection {
        /// <summary>
        /// Dispatch IDs are numbered separately in each interface: 1 here is the indexer, while 1
        /// in IStringCollection is Insert. Changing a number breaks any late-bound caller that uses
        /// it.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        int this[int index] {
            get;
            set;
        }
        [System.Runtime.InteropServices.DispId(2)]
        void CopyTo(int[] array, int index);
        [System.Runtime.InteropServices.DispId(3)]
        int[] GetIntArray();
        [System.Runtime.InteropServices.DispId(4)]
        int Count {
            get;
        }
        [System.Runtime.InteropServices.DispId(5)]
        int Add(int value);
        [System.Runtime.InteropServices.DispId(6)]
        void Clear();
    }
    internal interface IStringCollection {
        /// <summary>
        /// This interface has ten members against six in IIntegerCollection; only the string
        /// interface has Insert, Remove, Contains and IndexOf.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        void Insert(int index, string value);
        [System.Runtime.InteropServices.DispId(2)]
        void Remove(string value);
        [System.Runtime.InteropServices.DispId(3)]
        bool Contains(string value);
        [System.Runtime.InteropServices.DispId(4)]
        int IndexOf(string value);
        [System.Runtime.InteropServices.DispId(5)]
        int Add(string value);
        [System.Runtime.InteropServices.DispId(6)]
        void CopyTo(string[] array, int index);
        [System.Runtime.InteropServices.DispId(7)]
        string[] GetStringArray();
        [System.Runtime.InteropServices.DispId(8)]
        void Clear();
        [System.Runtime.InteropServices.DispId(9)]
        int Count {
            get;
        }
        [System.Runtime.InteropServices.DispId(10)]
        string this[int index] {
            get;
            set;
        }
    }
}
