/*
 * Keeps an ordered collection of list items that share one record definition. Between commits it
 * tracks which items were added, removed or changed and exposes them through AddedRecords,
 * RemovedRecords and ChangedRecords. Every insert, remove, clear or replace goes through the
 * Collection<T> overrides, which validate the item, wire or unwire its events and update those
 * pending lists, then notify the command builder and raise RecordsChanged. CommitChanges delegates
 * to the builder, and Committed moves added items that received ids into the id map and empties
 * the pending lists. Uncommit and Release walk child groups recursively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;

using GALVONIA.WelraNor.Utils;

using GALVONIA.WelraNor.Hermes.Forms;

namespace GALVONIA.WelraNor.Hermes.Data
{
    /**
     * This object is a collection of entities which are organized by points in a grid.
     */
    internal class ListGroup : Collection<ListItem>
    {
        /// <summary>
        /// Exposes the command builder that holds this group's id, record definition, column count
        /// and change state.
        /// </summary>
        internal ListGroupCommandBuilder Group
        {
            get { return _commandBuilder; }
        }
        
        private readonly ListGroupCommandBuilder _commandBuilder;

        /// <summary>
        /// Items inserted since the last Committed call; on removal an item still here is normally
        /// just dropped rather than recorded as removed.
        /// </summary>
        private List<ListItem> _addedRecords = new List<ListItem>();
        /// <summary>
        /// Snapshots of items removed since the last commit, needed because removal resets the
        /// item's Id and Group.
        /// </summary>
        private List<ItemSnapshotEntry> _removedRecords = new List<ItemSnapshotEntry>();
        /// <summary>
        /// Used as a set of committed items changed since the last commit; values are always null,
        /// and repeated changes keep a single entry.
        /// </summary>
        private Dictionary<ListItem,object> _changedRecords = new Dictionary<ListItem,object>();
        /// <summary>
        /// Maps committed record ids to items; filled only in Committed, shrunk entry by entry on
        /// removal and emptied by Uncommit.
        /// </summary>
        private Dictionary<int, ListItem> _recordMap = new Dictionary<int,ListItem>();

        public RecordDefinition Definition
        {
            get { return _commandBuilder.RecordDefinition; }
            set
            {
                // Existing items were checked against the old definition when inserted, so it can
                // only change while the group is empty.
                if (Count != 0)
                    throw new InvalidOperationException("Can not change record definition for ListGroup, while the collection contains items");
                _commandBuilder.RecordDefinition = value;
            }
        }

        public int ItemsPerRow
        {
            get { return _commandBuilder.NumberOfColumns; }
            set { _commandBuilder.NumberOfColumns = value; }
        }

        internal bool IsChanged
        {
            get { return _commandBuilder.IsChanged; }
        }

        internal ICommandList CommitChanges(ListItem parent, List.CommitContext context)
        {
            return _commandBuilder.CommitChanges(parent, context);
        }

        /// <summary>
        /// Remembers a removed item together with the ids it had at the moment of removal.
        /// </summary>
        internal class ItemSnapshotEntry
        {
            private readonly ListGroup _group;
            private readonly ListItem _item;
            private int _groupId;
            private int _itemId;
            private readonly string _committedTemplateName;

            public string CommittedTemplateName
            {
                get { return _committedTemplateName; }
            }

            public ListGroup Group
            {
                get { return _group; }
            }

            public ListItem Item
            {
                get { return _item; }
            }

            public int GroupId
            {
                get { return _groupId; }
                set { _groupId = value;  }
            }

            public int ItemId
            {
                get { return _itemId; }
                set { _itemId = value; }
            }

            /// <summary>
            /// Must be built while the item still belongs to its group, because it reads item.Group
            /// and that group's builder id; RemoveItemInternal creates it before clearing
            /// item.Group.
            /// </summary>
            public ItemSnapshotEntry(ListItem item)
            {
                _item = item;
                _group = item.Group;
                _itemId = item.Id; // we not only need a object reference to the item, but also a memory of its Id
                _groupId = _group.Group.GroupId; // the recordCollection might be removed from the list group && will be committed

                _committedTemplateName = item.CommittedTemplateName;
            }
        }

        internal class EnsureVisibleInternalEventArgs : EventArgs
        {
            private readonly ListItem _record;
            public ListItem Record
            {
                get { return _record; }
            }

            public EnsureVisibleInternalEventArgs(ListItem record)
            {
                _record = record;
            }
        }

        /// <summary>
        /// Raised after every insert, remove, replace and clear, and when an already committed item
        /// reports a change.
        /// </summary>
        internal event EventHandler RecordsChanged;
        /// <summary>
        /// These two events forward the matching item events with this group as sender and the
        /// item's own event args.
        /// </summary>
        internal event EventHandler<EnsureVisibleInternalEventArgs> EnsureVisibleInternal;
        internal event EventHandler<EnsureVisibleInternalEventArgs> SetTopInternal;

        internal ListGroup(int groupId)
        {
            _commandBuilder = new ListGroupCommandBuilder(this, groupId);
        }

        /**
         * Returns an item by its record id or null;
         */
        internal ListItem GetById(int recordId)
        {
            ListItem result;
            // TryGetValue leaves result null for an unknown id, which includes items not yet
            // committed.
            _recordMap.TryGetValue(recordId, out result);
            return result;
        }

        protected override void InsertItem(int index, ListItem item)
        {
            // Validation runs before the base insert, so an item that fails a check is never
            // placed in the collection.
            InsertItemInternal(item);
            base.InsertItem(index, item);
            OnRecordsChanged();
        }

        private void OnRecordsChanged()
        {
            _commandBuilder.RecordsChanged();
            if (RecordsChanged != null) RecordsChanged(this, EventArgs.Empty);
        }

        private void InsertItemInternal(ListItem item)
        {
            // An item can belong to one group at a time; it must first be removed from its old
            // group, which resets Group to null.
            if (item.Group != null)
            {
                throw new InvalidOperationException("Record does already belong to a collection");
            }
            if (_commandBuilder.RecordDefinition == null)
            {
                throw new InvalidOperationException(
                    string.Format("ListGroup {0} does not have assigned a recordDefinition when adding item {1}",
                        this,
                        item));
            }
            Debug.Assert(item.Id == -1, "ListItem must not have an Id when adding to a group. Does it still belong to another group?");
            // The != compares the data definitions cell by cell, so an equal but distinct
            // definition object is accepted.
            if (item.Definition != _commandBuilder.RecordDefinition.DataDefinition)
            {
                throw new InvalidOperationException(string.Format(
                    "Record definition of item {0} is not compatible with the one of the list group {1}",
                    item,
                    this
                ));
            }
            VerifyTemplate(item);
            
            // Only after every check passes is the item attached, subscribed and queued as added.
            item.Group = this;
            item.Changed += item_Changed;
            item.InternalEnsureVisible += item_InternalEnsureVisible;
            item.InternalSetTop += item_InternalSetTop;
            _addedRecords.Add(item);
        }

        private void item_InternalEnsureVisible(object sender, EnsureVisibleInternalEventArgs e)
        {
            if (EnsureVisibleInternal != null)
                EnsureVisibleInternal(this, e);
        }

        private void item_InternalSetTop(object sender, EnsureVisibleInternalEventArgs e)
        {
            if (SetTopInternal != null)
                SetTopInternal(this, e);
        }

        private void item_Changed(object sender, EventArgs e)
        {
            ListItem item = (ListItem) sender;
            // An item with id -1 is not committed and is already pending in _addedRecords, so only
            // committed items are marked changed and trigger notification.
            if (item.Id != -1)
            {
                _changedRecords[item] = null;
                OnRecordsChanged();
            }
        }


        protected override void RemoveItem(int index)
        {
            RemoveItemInternal(index);

            base.RemoveItem(index);
            OnRecordsChanged();
        }
        
        private void RemoveItemInternal(int index)
        {
            ListItem item = Items[index];
            Debug.Assert(item.Group != null);

            // Example: an item added and then removed before any commit is found here and just
            // taken out of the added list, leaving nothing for the builder; a committed item gives
            // -1 and is snapshotted.
            int addedRecordIndex = _addedRecords.IndexOf(item);
            if (addedRecordIndex == -1 // the item is not in the added list
                || _commandBuilder.IsAddedSet(item.Set) // or the item is part of an added record set: so it must be written by a right AddRecordSet command
                )
            {
                _removedRecords.Add(new ItemSnapshotEntry(item));
            }
            else
            {
                _addedRecords.RemoveAt(addedRecordIndex);
            }

            // The item is fully detached so it can be inserted into a group again, which requires
            // Group to be null.
            item.Group = null;
            item.Changed -= item_Changed;
            item.InternalEnsureVisible -= item_InternalEnsureVisible;
            item.InternalSetTop -= item_InternalSetTop;
            _changedRecords.Remove(item);

            if (item.Id != -1)
            {
                _recordMap.Remove(item.Id);
            }

            // The id is reset only after the snapshot and the map removal used it, and -1 lets the
            // item pass the id check on a later insert.
            item.Id = -1;

            // The child items' commit state is reset too, so they count as added again if this
            // item is reused.
            item.ChildGroup.Uncommit();
        }

        /// <summary>
        /// Returns this group and, recursively, every child group to the uncommitted state: all
        /// current items become pending additions with id -1, and nothing is pending removal or
        /// change.
        /// </summary>
        private void Uncommit()
        {
            Group.Uncommit();
            _addedRecords.Clear();
            _addedRecords.AddRange(Items);
            _removedRecords.Clear();
            _changedRecords.Clear();
            _recordMap.Clear();

            foreach (ListItem item in Items)
            {
                item.Id = -1;
                item.ChildGroup.Uncommit();
            }
        }

        protected override void ClearItems()
        {
            // Each item is unhooked and snapshotted or dropped from the added list before the base
            // clear; RecordsChanged fires once for the whole clear.
            for (int itemIndex = 0; itemIndex < Items.Count; ++itemIndex)
                RemoveItemInternal(itemIndex);

            base.ClearItems();
            OnRecordsChanged();
        }

        protected override void SetItem(int index, ListItem item)
        {
            // Like InsertItem and RemoveItem, replacing an item raises RecordsChanged and
            // notifies the builder.
            RemoveItemInternal(index);
            // The old item's bookkeeping is undone before the new item is validated and
            // registered.
            InsertItemInternal(item);
            base.SetItem(index, item);
            OnRecordsChanged();
        }

        internal IList<ListItem> AddedRecords
        {
            get { return _addedRecords; }
        }

        internal IList<ItemSnapshotEntry> RemovedRecords
        {
            get { return _removedRecords; }
        }

        internal IDictionary<ListItem, object> ChangedRecords
        {
            get { return _changedRecords; }
        }

        internal void Committed()
        {
            // Items that received an id go into the id map, and Dictionary.Add throws if two items
            // report the same id; items still at -1 are left out of the map but still leave the
            // pending list.
            foreach (ListItem record in _addedRecords)
            {
                if (record.Id != -1)
                    _recordMap.Add(record.Id, record);
            }
            _addedRecords.Clear();
            _removedRecords.Clear();
            _changedRecords.Clear();
        }

        public void Append(RecordSet set)
        {
            // The set is registered with the builder before its records are added; each record
            // becomes a new ListItem and goes through Add, so every check runs and RecordsChanged
            // fires once per record.
            _commandBuilder.AddSet(set);
            foreach (Record record in set)
            {
                Add(new ListItem(this, set, record));
            }
        }

        /// <summary>
        /// Returns the item's template height plus, when expanded, the recursive heights of its
        /// child items, or -1 as soon as any template along the way is missing. Example: template
        /// height 20, expanded, with two collapsed children of height 15 each gives 20 + 15 + 15 =
        /// 50.
        /// </summary>
        public int GetExpectedListItemHeight(ListItem item)
        {
            RecordTemplate template = Definition.GetTemplate(item.TemplateName);
            if (template == null) return -1;

            int headerHeight = 0;
            if (item.IsExpanded)
            {
                foreach (ListItem i in item.ChildGroup)
                {
                    int h = item.ChildGroup.GetExpectedListItemHeight(i);
                    if (h == -1) return -1;
                    headerHeight += h;
                }
            }

            return template.Height + headerHeight;
        }

        /// <summary>
        /// Does nothing while no definition is assigned; otherwise the item's template name must
        /// exist in the definition.
        /// </summary>
        internal void VerifyTemplate(ListItem item)
        {
            if (_commandBuilder != null)
                if (Definition != null)
                {
                    if (Definition.GetTemplate(item.TemplateName) == null)
                    {
                        throw new InvalidOperationException(string.Format("The template \"{0}\" of the ListItem {1} can not be used by the ListGroup {2}", item.TemplateName, item, this));
                    }
                }
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append("Definition={ ");
            result.Append(Definition);
            result.Append(" }; Count=");
            // Count is read from the builder's Records list rather than from this collection.
            result.Append(_commandBuilder.Records.Count);
            return result.ToString();
        }

        /// <summary>
        /// Child groups release their ids first, depth first, before this group's builder releases
        /// its own.
        /// </summary>
        internal void Release()
        {
            foreach (ListItem item in this)
            {
                item.ChildGroup.Release();
            }

            _commandBuilder.ReleaseId();
        }

    }
}
