namespace GALVONIA.Collections {
	using System;
	using System.Collections;

	/// <summary>
	/// Summary description for ByteCollection.
	/// </summary>
	internal class ByteCollection : CollectionBase { 

		//Constructor sets initial capacity to 512 bytes.
		public ByteCollection() {
			InnerList.Capacity = 512;
		}

		//Constructor sets initial capacity to specified value.
		public ByteCollection(int Capacity) {
			InnerList.Capacity = Capacity;
		}

		public int Add(byte value) {
			return(List.Add(value));
		}

		public void Add(byte[] dataArray) {
			// AddRange goes straight to the inner list, so the Byte checks in OnValidate and
			// OnInsert do not run; a null array throws.
			InnerList.AddRange(dataArray);
		}

		public int IndexOf(byte value) {
			return(List.IndexOf(value));
		}

		public int IndexOf(byte value, int startIndex) {
			if( startIndex > List.Count) {
				return -1;
			}
			// A startIndex equal to Count searches zero elements and returns -1.
			return InnerList.IndexOf(value, startIndex, InnerList.Count - startIndex);
		}
	
		public void Insert(int index, byte value) {
			List.Insert(index, value);
		}

		// GetBytes gets array of bytes...used when you don't want
		// to loop through collection.
		public byte[] GetBytes() {
			byte[] Bytes = new byte[List.Count];
			// This overload copies targetArray.Length elements, which here equals Count; an empty
			// collection gives an empty array.
			CopyTo(Bytes);
			return(Bytes);
		}

		public void Remove(byte value) {
			// Removes only the first match; CollectionBase throws ArgumentException when the value
			// is absent.
			List.Remove(value);
		}

		/// <summary>
		/// Removes a range of elements from the collection.
		/// </summary>
		public void RemoveRange(int index, int count) {
			InnerList.RemoveRange(index, count);
		}

		public bool Contains(byte value) {
			// If value is not of type Byte, this will return false.
			return(List.Contains(value));
		}

		/// <summary>
		/// Copies the entire ByteCollection to a compatible one-dimensional
		/// Array, starting at the beginning of the target array.
		/// </summary>
		public void CopyTo(byte[] targetArray) {
			CopyTo(0, targetArray, 0, targetArray.Length);
		}

		/// <summary>
		/// Copies the entire ByteCollection to a compatible one-dimensional
		/// Array, starting at the specified index of the target array.
		/// </summary>
		public void CopyTo(byte[] targetArray, int arrayIndex) {
			CopyTo(0, targetArray, arrayIndex, InnerList.Count);
		}

		/// <summary>
		/// Copies the range of elements to a compatible one-dimensional
		/// Array, starting at the specified indexes of the target arrays.
		/// </summary>
		public void CopyTo(int index, byte[] targetArray, int arrayIndex, int count) {
			InnerList.CopyTo(index, targetArray, arrayIndex, count);
		}
	
		protected override void OnInsert(int index, Object value) {
			// The type must be exactly Byte, so a boxed int such as 5 added through the IList
			// interface is rejected.
			if(value.GetType() != System.Type.GetType("System.Byte")) 
				throw new ArgumentException("value must be of type Byte.", "value");
		}

		protected override void OnRemove(int index, Object value) {
			if(value.GetType() != System.Type.GetType("System.Byte"))
				throw new ArgumentException("value must be of type Byte.", "value");

		}

		protected override void OnSet(int index, Object oldValue, Object newValue) {
			if(newValue.GetType() != System.Type.GetType("System.Byte"))
				throw new ArgumentException("newValue must be of type Byte.", "newValue"); 
		}

		protected override void OnValidate(Object value) {
			if(value.GetType() != System.Type.GetType("System.Byte"))
				throw new ArgumentException("value must be of type Byte."); 
		}

		public byte this[int index] {
			get {
				return((byte)List[index]);
			}
			set {
				List[index] = value;
			}
		}


		public int Capacity {
			get {
				return InnerList.Capacity;
			}
			set {
				// Values below Count are ignored: with 600 bytes held, setting 512 leaves the
				// capacity unchanged.
				if( value >= InnerList.Count) 
					InnerList.Capacity = value;
			}
		}
	}
}
