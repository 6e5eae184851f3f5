using System;
using System.Diagnostics;
using GALVONIA.WelraNor.Hermes.Data;
using GALVONIA.WelraNor.Hermes.Commands;
using System.Collections.Generic;
using System.Text;

namespace GALVONIA.WelraNor.Hermes.Forms
{
	/// <summary>
	/// Represents an item in a ListGroup. This class is used both for creating records and to retrieve recod data from a RecordSet.
	/// </summary>
	internal class ListItem : IRecord
	{
		private readonly Record _record;
		private int _recordId = -1;
		private bool _isChanged = false;
		private bool _templateChanged = false;
		private bool _cellChanged = false;
        private string _committedTemplateName = null;
        private bool _childGroupChanged = false;
        private bool _isExpanded = false;
		private ListGroup _group;
		/// <summary>
		/// Each item owns its own child group, created with id -1; its events are hooked up in Init
		/// by every constructor.
		/// </summary>
		private readonly ListGroup _childGroup = new ListGroup(-1);
        private RecordSet _set = null;
		private bool _addingFromSet;

		/// <summary>
		/// Occurs when some data in the item has changed, such as a change of the template.
		/// </summary>
		internal event EventHandler Changed;
		internal event EventHandler<ListGroup.EnsureVisibleInternalEventArgs> InternalEnsureVisible;
		internal event EventHandler<ListGroup.EnsureVisibleInternalEventArgs> InternalSetTop;

		/// <summary>
		/// Occurs when the group has been collapsed.
		/// </summary>
		public event EventHandler Collapsed;

		/// <summary>
		/// Occurs when the group has been expanded.
		/// </summary>
		public event EventHandler Expanded;

		/// <summary>
		/// Creates a new ListItem that can be used add or insert into a group.
		/// </summary>
		/// <param name="dataDefinition">The definition of data used in item.</param>
        public ListItem(RecordDataDefinition dataDefinition)
		{
            // A null definition raises NullReferenceException here, not ArgumentNullException.
            if (dataDefinition == null)
                throw new NullReferenceException();

            _record = new Record(dataDefinition);
			foreach(RecordCell cell in _record.Cells)
			{
				cell.Changed += new EventHandler(cell_Changed);
			}

			_addingFromSet = false;

			Init();
        }

		private void Init()
		{
			_childGroup.RecordsChanged += new EventHandler(_childGroup_RecordsChanged);
			_childGroup.EnsureVisibleInternal += new EventHandler<ListGroup.EnsureVisibleInternalEventArgs>(_childGroup_EnsureVisibleInternal);
			_childGroup.SetTopInternal += new EventHandler<ListGroup.EnsureVisibleInternalEventArgs>(_childGroup_SetTopInternal);
		}

		private void _childGroup_SetTopInternal(object sender, ListGroup.EnsureVisibleInternalEventArgs e)
		{
			if(InternalSetTop != null)
			{
				InternalSetTop(this, e);
			}
		}

		private void _childGroup_EnsureVisibleInternal(object sender, ListGroup.EnsureVisibleInternalEventArgs e)
		{
			if(InternalEnsureVisible != null)
			{
				InternalEnsureVisible(this, e);
			}
		}

		private void _childGroup_RecordsChanged(object sender, EventArgs e)
		{
			_childGroupChanged = true;
			OnRecordChanged();
		}


		/// <summary>
		/// Creates a new ListItem that can be used add or insert into a group.
		/// </summary>
		/// <param name="recordDefinition">The definition of the record to initialize the item with.</param>
		public ListItem(RecordDefinition recordDefinition) : this(recordDefinition.DataDefinition)
		{ 
		}

		/// <summary>
		/// Creates an instance based on the record in the recordSet
		/// </summary>
		/// <param name="recordCollection">A list group from the collecion with the same definition as set.</param>
		/// <param name="set">A set to create it from.</param>
		/// <param name="data">The actual data.</param>
		internal ListItem(ListGroup recordCollection, RecordSet set, Record data)
		{
			Debug.Assert(recordCollection != null);
			Debug.Assert(set != null);
			Debug.Assert(data != null);
			Debug.Assert(recordCollection.Definition.IsCompatible(set.Definition));

			// We must clone the record since we ar not supposed to change the underlying data.
			// The template name is also cloned with clone.
			_record = data.Clone();

			// Since it new cell objects now are created (through the clone operation, a new change
			// handler must be added.
			foreach (RecordCell cell in _record.Cells)
			{
				cell.Changed += new EventHandler(cell_Changed);
			}

			// The line below must be after the call to clone to hava an affect.
            _committedTemplateName = data.TemplateName;

			_set = set;
			// A set with id -1 does not count as a source, so only items cloned from a set with a
			// real id start out flagged as adding from that set.
			_addingFromSet = (set.Id != -1);

			Init();			
		}

        internal void EnsureVisible()
        {
            if(InternalEnsureVisible != null)
				InternalEnsureVisible(this, new ListGroup.EnsureVisibleInternalEventArgs(this));
        }

        public void FirstVisibleItem()
        {
			if(InternalSetTop != null)
				InternalSetTop(this, new ListGroup.EnsureVisibleInternalEventArgs(this));
        }

		private void cell_Changed(object sender, EventArgs e)
		{
			OnCellChanged();
		}

		private void OnCellChanged()
		{
			_cellChanged = true;
			OnRecordChanged();
		}

        /// <summary>
        /// Cell, template and child-group changes all come through here, so IsChanged is set by any
        /// of them, and each one also keeps its own flag.
        /// </summary>
        private void OnRecordChanged()
        {
            _isChanged = true;
            if (Changed != null)
                Changed(this, new EventArgs());
        }

		/// <summary>
		/// Gets the list group this item contains.
		/// </summary>
		public ListGroup ChildGroup
		{
			get
			{
				return _childGroup;
			}
		}

        public bool IsExpanded
        {
            get 
            {
                return _isExpanded;
            }
        }

		/// <summary>
		/// Clears every change flag and takes the current template as the committed one, so later
		/// edits are measured against this point. The cells are committed as well, but the child
		/// group is left alone.
		/// </summary>
		internal void Committed()
		{
			_isChanged = false;
			_templateChanged = false;
			_cellChanged = false;
			_committedTemplateName = _record.TemplateName;
			_addingFromSet = false;
			_childGroupChanged = false;

			foreach (RecordCell cell in _record.Cells )
			{
				cell.Committed();
			}

			// No need to update childGroup as it will send the appropriate events.
		}

		internal bool IsAddingFromSet
		{
			get
			{
				return _addingFromSet;
			}
		}
		internal bool IsChanged
		{
			get
			{
				return _isChanged;
			}
		}

		internal bool IsTemplateChanged
		{
			get
			{
				return _templateChanged;
			}
		}
		internal bool IsCellChanged
		{
			get
			{
				return _cellChanged;
			}
		}
		internal bool IsChildGroupChanged
		{
			get
			{
				return _childGroupChanged;
			}
		}

		internal RecordSet Set
		{
			get
			{
				return _set;
			}
		}

        /// <summary>
        /// Gets or sets a tag object for the item.
        /// </summary>
		public object Tag
		{
			get
			{
				return _record.Tag;
			}
			set
			{
				_record.Tag = value;
			}
		}

        /// <summary>
        /// Gets or sets the name of the template the cells are rendered with.
        /// </summary>
		public string TemplateName
		{
			get
			{
				return _record.TemplateName;
			}
			set
			{
				// Setting the same name is ignored, so no verification runs and no Changed event
				// is raised.
				if(_record.TemplateName != value)
				{
					_record.TemplateName = value;
					OnTemplateChanged();
				}
			}
		}

		/// <summary>
		/// Gets the height of the template.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">
		/// If the item is accessed before it belongs to a ListGroup
		/// </exception>
		public int Height
		{
			get
			{
				if(_group == null)
					throw new InvalidOperationException("To access Height property of the ListItem " + this.ToString() + " it must belong to a ListGroup");

				// The template is looked up in the owning group's definition, which is why Height
				// needs a group.
				RecordTemplate t = _group.Definition.GetTemplate(this.TemplateName);
				Debug.Assert(t != null);

				return t.Height;
			}
		}


        internal string CommittedTemplateName
        {
            get { return _committedTemplateName; }
        }

        /// <summary>
        /// Is called when the template has changed.
        /// </summary>
        /// <remarks>
        /// <ul>
        /// <li>Verifies that the new template is indeed accecptable.</li>
        /// <li>Sets the isChanged flag.</li>
        /// </ul>
        /// </remarks>
        /// <exception cref="Exception">
        /// If the new record data is incompatible with the assigned Group.
        /// </exception>
        private void OnTemplateChanged()
        {
            // No need to varify if we are not added to a group
            if (_group != null)
                _group.VerifyTemplate(this);

            _templateChanged = true;
            OnRecordChanged();
        }

		internal int Id
		{
			get
			{
				return _recordId;
			}
			set
			{
				// Only 0 to 0xffff fits the unsigned 16-bit record id; -1 is also accepted because
				// it marks an item with no id assigned yet.
				if ((value > 0xffff || value < 0) && value != -1)
				{
					throw new InvalidOperationException("The record id must be an unsigned 16 bit integer (0 <= x <= 0xffff)");
				}
				_recordId = value;
			}
		}

		public ListGroup Group
		{
			get
			{
				return _group;
			}
			internal set
			{
				// The child group is released only when the owning group really changes; setting
				// the same group again keeps it.
				if (!(_group == value))
				{
					OnCollectionChange();
				}
				// The assignment comes after the release, so the release always runs while the
				// item still holds its old group.
				_group = value;
			}
		}

		/// <summary>
		/// Removes any reference to child collection.
		/// </summary>
		private void OnCollectionChange()
		{
			_childGroup.Release();
		}

		/// <summary>
		/// Gets the cells of the item.
		/// </summary>
		public IList<RecordCell> Cells
		{
			get
			{
				return _record.Cells;
			}
		}

		internal RecordDataDefinition Definition
		{
			get
			{
				return _record.Definition;
			}
		}

		/// <summary>
		/// Returns all the data needed to add the record to some group.
		/// </summary>
		/// <param name="templateIndex">The index of the template the record uses.</param>
		/// <returns>ListItem data as array of bytes</returns>
        internal  IList<byte> ToBytes(int templateIndex)
		{
			// The capacity is only an estimate: one byte for the template index plus a guess of 16
			// bytes per cell. For example, 3 cells reserve 56 bytes.
			List<byte> ret = new List<byte>(this.Cells.Count * 16 + 8);
			// The template index is cast to a single byte, so only the low 8 bits are written;
			// callers must keep it under 256.
			ret.Add((byte)templateIndex);

			foreach (RecordCell cell in this.Cells)
			{
				cell.AppendAsBytes(ret);
			}
			return ret;
		}

		/// <summary>
		/// Returns the string representation of the instance.
		/// </summary>
		/// <returns>A string identifying the instance. This string can be used for debugging purposes only.</returns>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("Id=");
			builder.Append(_recordId);
			builder.Append("; ");
			builder.Append(_record);
			return builder.ToString();
		}

        internal void OnExpanded()
        {
            _isExpanded = true;
            if (Expanded != null)
                Expanded(this, System.EventArgs.Empty);
        }


        internal void OnCollapsed()
        {
            _isExpanded = false;
            if (Collapsed != null)
                Collapsed(this, System.EventArgs.Empty);
        }
    }
}
