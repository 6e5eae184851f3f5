using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace GALVONIA.IO
{
	/// <summary>
	/// FileStream that restarts writing at the beginning of the file once the maximum byte size would be reached.
	/// </summary>
	internal class RingStreamWriter : FileStream
	{
		private int m_MaxByteSize;
		
		public RingStreamWriter(string FileName, FileMode Mode, int maxByteSize)
			: base(FileName, Mode)
		{
			m_MaxByteSize = maxByteSize;
		}
		
		[MethodImpl(MethodImplOptions.Synchronized)]
		public override void Write(byte[] array, int offset, int count)
		{
			try
			{
				// Jumps back to offset 0 when the write would reach maxByteSize; with max 100,
				// Position 90 and count 10, the write starts at 0.
				if(!(m_MaxByteSize > Position + count))
					Seek(0, System.IO.SeekOrigin.Begin);

				// After a wrap, older bytes past the new end are left in the file and get
				// overwritten by later writes.
				base.Write(array, offset, count);
			}
			catch(Exception e)
			{
				// A failed write is only reported through Debug.Assert and never rethrown, so
				// callers see no error.
				Debug.Assert(false, e.Message);
			}
		}
		
		[MethodImpl(MethodImplOptions.Synchronized)]
		public override void WriteByte(byte v)
		{
			// Uses the same wrap rule as Write, but exceptions here reach the caller.
			if(!(m_MaxByteSize > Position + 1))
				base.Seek(0, System.IO.SeekOrigin.Begin);
				
			base.WriteByte(v);
		}


	}
}
