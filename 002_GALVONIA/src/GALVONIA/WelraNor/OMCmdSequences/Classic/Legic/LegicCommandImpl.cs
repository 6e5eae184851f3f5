/*
 * Abstract base for LEGIC commands that holds the segment search properties and a 0-60 timeout;
 * every setter raises _isDirty so that subclasses rebuild their cached raw bytes on the next read.
 */
using System;
using GALVONIA.WelraNor.ProtocolLayer;


namespace GALVONIA.WelraNor.OMCmdSequences.Classic.Legic
{
	internal abstract class LegicCommandImpl : CommandImpl, ILegicCommand
	{
		
        #region fields...
        #region properties - backingstores...
        private SearchSegmentProperties _searchSegmentProperties;
		/// <summary>
		/// Starts true so that the first RawData read in a subclass always builds the bytes.
		/// </summary>
		protected bool _isDirty = true;
		#endregion
		#endregion
		
        #region properties...
		#region public...
		#region read/write...


		public SearchSegmentProperties SearchProperties
		{
			get { return _searchSegmentProperties; }
			set 
            {
				_isDirty = true;
				_searchSegmentProperties = value;
			}
		}

		private int _timeout = 0;
		public int Timeout
		{
			get
			{
				return _timeout;

			}
			set
			{
				_isDirty = true;
				// _isDirty is raised before the range check, so a rejected value still forces a
				// rebuild.
				if (value >= 0 && value <= 60)
					_timeout = value;
				else
					throw new ArgumentOutOfRangeException("LegicDeReValuateCashImpl.Timeout: Parameter is out of range. Valid values are 0-60.");
			}
		}


		#endregion
		#region read access...
		#endregion
		#region write access...
		#endregion
		#endregion
		#endregion


		protected LegicCommandImpl()
		{
			
		}
	}
}
