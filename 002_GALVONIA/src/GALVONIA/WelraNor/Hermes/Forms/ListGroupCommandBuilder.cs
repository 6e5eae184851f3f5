/*
 * Turns the pending changes of one list group into a protocol command list for the client.
 * CommitChanges drives each pass: it creates the group on the client when needed and sends the
 * record definition and column count. It then clears or removes records, inserts added ones (one
 * by one or by loading whole record sets) and updates changed records, recursing into each
 * record's child group. Per-template usage counts, kept across commits, let it choose a group
 * default template that cuts the number of update commands. A group id of -1 marks a group the
 * client does not have yet, and record ids use the same -1 for records not yet sent.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Data;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Utils;
using System.Diagnostics;
using GALVONIA.Utils;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal class ListGroupCommandBuilder
    {

        /// <summary>
        /// Sentinel for a group with no client-side id; record ids are also compared against it,
        /// where -1 marks a record not yet sent to the client.
        /// </summary>
        public const int UNCOMMITTED_GROUP_ID = -1;

        /// <summary>
        /// Bookkeeping for one template: how many tracked records use it, plus two counters that
        /// GetBestDefaultTemplate resets and refills on every commit.
        /// </summary>
        private class TemplateInfo
        {
            private readonly RecordTemplate _template;

            /// <summary>
            /// Number of records counted against this template; AddRecord and RemoveRecord change
            /// it by one and ignore which record is passed.
            /// </summary>
            private int _usageCount = 0;

            /// <summary>
            /// Scratch counts for the current commit: changed records that switched to this
            /// template with no cell change, and those with exactly one changed cell.
            /// </summary>
            private int _onlyTemplateModifiedCount = 0;

            private int _templateAndSingleCellModifiedCount = 0;


            public TemplateInfo(RecordTemplate template)
            {
                _template = template;
                _usageCount = 0;
            }


            public int UsageCount
            {
                get
                {
                    return _usageCount;
                }
            }

            public RecordTemplate Template
            {
                get
                {
                    return _template;
                }
            }

            public int TemplateAndSingleCellModifiedCount
            {
                get
                {
                    return _templateAndSingleCellModifiedCount;
                }
                set
                {
                    _templateAndSingleCellModifiedCount = value;
                }
            }

            public int OnlyTemplateModifiedCount
            {
                get
                {
                    return _onlyTemplateModifiedCount;
                }
                set
                {
                    _onlyTemplateModifiedCount = value;
                }
            }

            public void AddRecord(ListItem record)
            {
                _usageCount++;
            }

            public void RemoveRecord(ListItem record)
            {
                // Releasing more records than were counted would drive the count negative.
                Debug.Assert(_usageCount > 0);
                _usageCount--;
            }
        }


        private int _groupId; // A value of -1 means that the group was just created and does not exist on the client yet.

        private readonly ListGroup _group;
        
        /// <summary>
        /// Id manager that assigned _groupId, kept so ReleaseId can hand the id back to the same
        /// manager; null while no id is held.
        /// </summary>
        private List.IGroupManager _groupManager = null;

        /// <summary>
        /// Next record id to try; AllocRecordId advances it modulo 65536.
        /// </summary>
        private int _nextRecordId = 0;

        /// <summary>
        /// Both monitors are given RecordsChanged as callback; CommitChanges checks their IsChanged
        /// flags to decide whether to resend definition and column count, and accepts the changes
        /// only on a transmitting commit.
        /// </summary>
        private ObjectChangeMonitor<RecordDefinition> _recordDefinition = null;
        private ObjectChangeMonitor<int> _numberOfColumns = null;

        private bool _isChanged = false;

        /// <summary>
        /// Keyed by template; entries are never removed, so a template can stay listed with a usage
        /// count of zero.
        /// </summary>
        private Dictionary<RecordTemplate, TemplateInfo> _usedTemplates = new Dictionary<RecordTemplate, TemplateInfo>();

        /// <summary>
        /// Record sets registered through AddSet since the last commit, used as a set with unused
        /// values; CommitChanges empties it after added and removed records are handled.
        /// </summary>
        private Dictionary<RecordSet, Object> _addedSets = new Dictionary<RecordSet, Object>();

        internal ListGroupCommandBuilder(ListGroup group, int groupId)
        {
            _groupId = groupId;
            _group = group;
            _recordDefinition = new ObjectChangeMonitor<RecordDefinition>(RecordsChanged, null);
            // A new builder starts with no record definition and one column.
            _numberOfColumns = new ObjectChangeMonitor<int>(RecordsChanged, 1);
            
        }

        public ListGroup Records
        {
            get
            {
                return _group;
            }
        }

        internal int GroupId
        {
            get
            {
                return _groupId;
            }
            set
            {
                // An id may only be assigned while the group holds none; ReleaseId resets it to -1
                // before another can be set.
                Debug.Assert(_groupId == UNCOMMITTED_GROUP_ID);
              _groupId = value;
            }
        }

        public RecordDefinition RecordDefinition
        {
            get
            {
                return _recordDefinition.Value;
            }
            set
            {
                // Once records exist the definition is fixed, since record templates are looked up
                // through it; assigning the same instance again does not throw.
                if (_group.Count > 0 && _recordDefinition.Value != value)
                    throw new InvalidOperationException("RecordDefinition of the group must not be changed when records have been assigned");
                _recordDefinition.Value = value;
            }
        }


        public int NumberOfColumns
        {
            get
            {
                return _numberOfColumns.Value;
            }
            set
            {
                _numberOfColumns.Value = value;
            }
        }


        public bool IsChanged
        {
            get 
            {
                return _isChanged;
            }
        }


        internal void UsingTemplate(ListItem record, RecordTemplate template)
        {
            // Unlike ReleasingTemplate, a null template is rejected here.
            if (template == null)
                throw new InvalidOperationException("template must not be null");
            TemplateInfo v;
            if (!_usedTemplates.TryGetValue(template, out v))
            {
                v = new TemplateInfo(template);
                _usedTemplates.Add(template, v);
            }
            // The template gets an entry on first use, then the record is counted against it.
            v.AddRecord(record);
        }


        internal void ReleasingTemplate(ListItem record,RecordTemplate template)
        {
            // A null template was never counted, so there is nothing to release.
            if (template == null)
                return;

            // The indexer throws KeyNotFoundException if the template was never passed to
            // UsingTemplate.
            TemplateInfo v = _usedTemplates[template];
            v.RemoveRecord(record);
        }



        internal ICommandList CommitChanges(ListItem parent, List.CommitContext context)
        {
            // The three lists are joined at the end in this order: group-level commands (create,
            // definition, columns, clear, group template), then record inserts, removes and child
            // groups, then per-record updates.
            ICommandList createGroupCommands = ProtocolFactory.CreateCommandList(); // Create Group and store its records
            ICommandList recordChildren = ProtocolFactory.CreateCommandList(); // Commit record children
            ICommandList updateCommands = ProtocolFactory.CreateCommandList();

            // Set when the group is created in this commit, so the client gets definition and
            // column count even if neither monitor changed.
            bool forceTransmitRecordDefinitionAndColumns = false;

            if (_groupId == UNCOMMITTED_GROUP_ID)
            {

                // An empty new group is not created on the client; it stays uncommitted until it
                // has records.
                if (_group.Count > 0)
                {
                    Debug.Assert(_groupManager == null);
                    // The create command below reads _groupId after AssignGroupId, and the check
                    // after this block returns early if the id is still -1.
                    context.IdManager.AssignGroupId(_group);
                    _groupManager = context.IdManager;
                    // The parent record's group id and the parent record id tell the client where
                    // the new group belongs; all ids are narrowed to ushort.
                    createGroupCommands.Add(ProtocolFactory.CreateCommand(List.CreateCreateGroupCommand((ushort)parent.Group.Group.GroupId, parent.Id, (ushort)_groupId)));
                    forceTransmitRecordDefinitionAndColumns = true;
                }
            }
            // Without an id only the commands collected so far are returned, and no record state
            // is committed.
            if (_groupId == UNCOMMITTED_GROUP_ID)
                return createGroupCommands;

            if (_recordDefinition.IsChanged || forceTransmitRecordDefinitionAndColumns)
            {
                // Changes are accepted only when transmitting, so a non-transmitting commit leaves
                // them pending for the next transmission.
                if (context.IsTransmitting)
                    _recordDefinition.AcceptChanges();
                if (_recordDefinition.Value != null) // If it's null there is no command to send.
                    createGroupCommands.Add(ProtocolFactory.CreateCommand(List.CreateSetRecordDefinitionCommand((ushort)_groupId, _recordDefinition.Value.ID)));
            }

            // Like the definition, the column count is forced for a new group; otherwise the
            // client keeps its own value until this changes.
            if (_numberOfColumns.IsChanged || forceTransmitRecordDefinitionAndColumns)
            {
                createGroupCommands.Add(ProtocolFactory.CreateCommand(List.CreateSetNumberOfColumnsCommand((ushort)_groupId, _numberOfColumns.Value)));
                if (context.IsTransmitting)
                    _numberOfColumns.AcceptChanges();
            }

            // A non-transmitting commit is only supported for a group without records.
            if (!context.IsTransmitting && _group.Count > 0)
            {
                throw new NotSupportedException("No support for persisting the whole record set.");
            }

            
            // Must run before CommitRemovedRecords, which skips individual removes once a clear
            // command has been added.
            bool removedAll = HandleRemoveAllRecords(createGroupCommands, context);

            CommitAddedRecords(context, recordChildren);

            
            // Runs after CommitAddedRecords because that method redirects snapshots of records
            // moved into this group and drops snapshots of sets that are never loaded.
            CommitRemovedRecords(recordChildren, removedAll, context);

            // From here on IsAddedSet is false for every set, which is why the last loop tests the
            // set id directly.
            _addedSets.Clear();

            // Changed records are uncounted under their committed template and recounted under
            // their current one in the loop below, so the usage counts GetBestDefaultTemplate
            // reads leave them out.
            foreach (ListItem record in _group.ChangedRecords.Keys)
            {
                ReleasingTemplate(record, _recordDefinition.Value.GetTemplate(record.CommittedTemplateName));
            }

            // Find a default template
            RecordTemplate defaultTemplate = null;
            // Null for an empty group, when nothing changed, or when no template beats per-record
            // updates.
            defaultTemplate = GetBestDefaultTemplate();

                
            
             
            
            bool defaultTemplateUsed = false;

            foreach (ListItem record in _group.ChangedRecords.Keys)
            {
                // Changed records already have ids; new records go through CommitAddedRecords
                // instead.
                Debug.Assert(record.Id != -1);

                bool usesDefaultTemplate;

                // usesDefaultTemplate comes back true when the record's switch to the default
                // template is left to the group template command.
                ICommand updateCommand = CreateUpdateRecordCommand(record, defaultTemplate, out usesDefaultTemplate);
                defaultTemplateUsed |= usesDefaultTemplate;
                if (updateCommand != null)
                    updateCommands.Add(updateCommand);
                UsingTemplate(record,GetRecordTemplate(record));
                // Each record's child group is committed recursively and its commands are appended
                // to recordChildren.
                recordChildren.Add(record.ChildGroup.CommitChanges(record, context));
                record.Committed();
            }

            // The group template command is only sent when at least one changed record relies on
            // it.
            if (defaultTemplateUsed && defaultTemplate != null)
            {
                UpdateGroupTemplate(createGroupCommands, updateCommands, defaultTemplate);
            }
            createGroupCommands.Add(recordChildren);
            createGroupCommands.Add(updateCommands);
            // Newly inserted records without a set, or with set id -1, are counted here; records
            // of loaded sets were counted in CommitAddedRecords.
            foreach (ListItem record in _group.AddedRecords)
            {
                 if (record.Set == null || record.Set.Id == -1)
                    UsingTemplate(record, GetRecordTemplate(record));
            }
            // Called only after every loop that reads AddedRecords, RemovedRecords and
            // ChangedRecords.
            _group.Committed();
            if (context.IsTransmitting)
                _isChanged = false;
            
            return createGroupCommands;
        }

        private RecordTemplate GetRecordTemplate(ListItem record)
        {
            return _recordDefinition.Value.GetTemplate(record.TemplateName);
        }

        /// <summary>
        /// Commit removal of items from the committed list 
        /// </summary>
        private void CommitRemovedRecords(ICommandList addAndRemoveCommands, bool removedAll, List.CommitContext context)
        {
            // Commands use the snapshot's group and item ids rather than the record's own, because
            // CommitAddedRecords may have given a moved record's snapshot new ids.
            foreach (ListGroup.ItemSnapshotEntry snapshot in _group.RemovedRecords)
            {
                // Records of an added set are removed one by one even after a clear, because the
                // clear command comes before the set is loaded.
                if (!removedAll || IsAddedSet(snapshot.Item.Set))
                {
                    // If the record to scroll to or to put on top is the one being removed, that
                    // command goes out just before its remove, and the context flag marks the
                    // target as handled.
                    if (context.EnsureVisibleRecord != null && context.EnsureVisibleRecord.Item == snapshot.Item)
                    {
                        Debug.Assert(!context.EnsuredVisible);
                        addAndRemoveCommands.Add(ProtocolFactory.CreateCommand(List.CreateEnsureVisibleCommand(snapshot.GroupId, snapshot.ItemId)));
                        context.EnsuredVisible = true;
                    }
                    if (context.NewTopRecord != null && context.NewTopRecord.Item == snapshot.Item)
                    {
                        Debug.Assert(!context.SetTopRecord);
                        addAndRemoveCommands.Add(ProtocolFactory.CreateCommand(List.CreateSetTopRecordCommand(snapshot.GroupId, snapshot.ItemId)));
                        context.SetTopRecord = true;
                    }
                    addAndRemoveCommands.Add(ProtocolFactory.CreateCommand(List.CreateRemoveRecordCommand((ushort)snapshot.GroupId, snapshot.ItemId)));
                }
                else if (removedAll)
                {
                    // After a clear the client no longer has this record, so the targets are only
                    // marked as handled, with no command.
                    if (context.EnsureVisibleRecord != null && context.EnsureVisibleRecord.Item == snapshot.Item)
                    {
                        Debug.Assert(!context.EnsuredVisible);
                        context.EnsuredVisible = true;
                    }
                    if (context.NewTopRecord != null && context.NewTopRecord.Item == snapshot.Item)
                    {
                        Debug.Assert(!context.SetTopRecord);
                        context.SetTopRecord = true;
                    }
                }
                // Every removed record is uncounted under the template it had at its last commit,
                // whichever branch ran.
                ReleasingTemplate(snapshot.Item, _recordDefinition.Value.GetTemplate(snapshot.CommittedTemplateName));
            }
        }

        /// <summary>
        /// If there has been any removes and it is ok we have a command to clear all records instead.
        /// </summary>
        private bool HandleRemoveAllRecords(ICommandList commands, List.CommitContext context)
        {
            bool removedAll;
            if (_group.RemovedRecords.Count > 0)
            {
                // If all records has been removed since last commit, use the clear all records command
                removedAll = true;
                // Because && binds tighter than ||, the loop stops at any committed record or at
                // an uncommitted one that is the new top or ensure-visible target. E.g. a group of
                // only new records with no targets and one removal passes.
                foreach (ListItem record in _group)
                {
                    if (record.Id != UNCOMMITTED_GROUP_ID || ((context.NewTopRecord != null && record == context.NewTopRecord.Item) || (context.EnsureVisibleRecord != null && record == context.EnsureVisibleRecord.Item)) && _group.Count > 0)
                    {
                        removedAll = false;
                        break;
                    }
                }
                if (removedAll)
                {
                    removedAll = false;
                    // A clear is only sent if at least one removal concerns a record outside an
                    // added set; removals confined to added sets go out one by one instead.
                    foreach (ListGroup.ItemSnapshotEntry snapshot in _group.RemovedRecords)
                    {
                        if (!IsAddedSet(snapshot.Item.Set))
                        {
                            removedAll = true;
                            break;
                        }
                    }

                    if (removedAll)
                        commands.Add(ProtocolFactory.CreateCommand(List.CreateClearRecordsCommand((ushort)_groupId)));
                }
            }
            else
            {
                removedAll = false;
            }
            return removedAll;
        }

        

        /// <summary>
        /// Updates commands created for records to use the specified default template.
        /// Add new commands to the commands list for this group.
        /// The change commands for the records are added to the supplied list.
        /// </summary>
        private void UpdateGroupTemplate(ICommandList commands, ICommandList changeCommands, RecordTemplate defaultTemplate)
        {
            // The default is sent as its index in the definition's template list.
            commands.Add(ProtocolFactory.CreateCommand(List.CreateUpdateGroupTemplateCommand((ushort)_groupId, _recordDefinition.Value.RecordTemplates.IndexOf(defaultTemplate))));
            // Committed, unchanged records on another template get a template command; with no
            // changed cells CreateUpdateRecordCommand returns exactly that, hence the assertion.
            foreach (ListItem record in Records)
            {
                if (record.Id != UNCOMMITTED_GROUP_ID && !record.IsChanged && GetRecordTemplate(record) != defaultTemplate)
                {
                    // Records in ChangedRecords already got their command in CommitChanges.
                    if (!_group.ChangedRecords.ContainsKey(record))
                    {
                        bool usesDefaultTemplate;
                        ICommand updateCommand = CreateUpdateRecordCommand(record, defaultTemplate, out usesDefaultTemplate);
                        Debug.Assert(!usesDefaultTemplate);
                        if (updateCommand != null)
                            changeCommands.Add(updateCommand);
                    }
                }
            }
        }

        /// <summary>
        /// Search all changed records to find the most suitable template for a default to use for the whole record set
        /// </summary>
        private RecordTemplate GetBestDefaultTemplate()
        {
            RecordTemplate defaultTemplate;
            if (_group.Count == 0)
                return null;

            if (_group.ChangedRecords.Count == 0)
            {
               return null;
            }
            else
            {
                // Reset count data
                int totalTemplateUsageCount = 0;
                // The total covers only records tracked in _usedTemplates, which at this point
                // leaves out changed records.
                foreach (TemplateInfo ti in _usedTemplates.Values)
                {
                    ti.TemplateAndSingleCellModifiedCount = 0;
                    ti.OnlyTemplateModifiedCount = 0;
                    totalTemplateUsageCount += ti.UsageCount;
                }

                // Count changes
                int modifiedRecords = 0;
                int modifiedRecordsWithSingleCellChange = 0;
                // Only records whose template changed are scored, as template-only or template
                // plus exactly one cell; the cell loop stops at two, and records with more changed
                // cells get a full update anyway.
                foreach (ListItem record in _group.ChangedRecords.Keys)
                {
                    RecordTemplate template = GetRecordTemplate(record);
                    TemplateInfo ti;
                    if (template != null)
                    {
                        if (!_usedTemplates.TryGetValue(template, out ti))
                        {
                            ti = new TemplateInfo(template);
                            _usedTemplates.Add(template, ti);
                        }

                        if (record.IsTemplateChanged)
                        {
                            if (record.IsCellChanged)
                            {
                                int cellsChanged = 0;
                                foreach (RecordCell cell in record.Cells)
                                {
                                    if (cell.IsChanged)
                                    {
                                        cellsChanged++;
                                        if (cellsChanged > 1)
                                            break;
                                    }
                                }
                                if (cellsChanged == 1)
                                {
                                    ti.TemplateAndSingleCellModifiedCount++;
                                    modifiedRecordsWithSingleCellChange++;
                                }
                            }
                            else
                            {
                                ti.OnlyTemplateModifiedCount++;
                                modifiedRecords++;
                            }
                        }
                    }
                }
                // Find the template with the best saving of commands
                int templateAndCellChangedCommands, onlyTemplateChangedCommands;
                // Cost with no default: 4 per template-only change and 10 per
                // template-plus-one-cell change; a candidate must come in below this.
                onlyTemplateChangedCommands = 4 * modifiedRecords;
                templateAndCellChangedCommands = 10 * modifiedRecordsWithSingleCellChange;

                int savedCommands = onlyTemplateChangedCommands + templateAndCellChangedCommands;
                defaultTemplate = null;

                foreach (TemplateInfo ti in _usedTemplates.Values)
                {
                    int changesOnOtherTemplates = totalTemplateUsageCount - ti.UsageCount;
                    Debug.Assert(changesOnOtherTemplates >= 0);
                    Debug.Assert(modifiedRecords >= ti.OnlyTemplateModifiedCount);
                    Debug.Assert(modifiedRecordsWithSingleCellChange >= ti.TemplateAndSingleCellModifiedCount);
                    // A candidate costs 2 for the group command, 4 for each tracked record on
                    // another template, plus the baseline cost of changed records that did not
                    // move to it. E.g. 3 template-only changes to T1, T1 used by 5 and T2 by 1:
                    // baseline 12, T1 gives 2+4*1=6, T2 gives 2+4*5+4*3=34, so T1 wins.
                    int thisCommands = 2 + 4*changesOnOtherTemplates + 4 * (modifiedRecords - ti.OnlyTemplateModifiedCount) + 10 *(modifiedRecordsWithSingleCellChange- ti.TemplateAndSingleCellModifiedCount);
                    // The comparison is strict, so on a tie the earlier candidate, or no default,
                    // is kept.
                    if (thisCommands < savedCommands)
                    {
                        savedCommands = thisCommands;
                        defaultTemplate = ti.Template;
                    }
                }
            }
            return defaultTemplate;
        }


        private void CommitAddedRecords(List.CommitContext context, ICommandList addAndRemoveCommands)
        {
            // Records of added sets are collected per set.
            //  If a set contains a used record, the set is loaded and its records get ids.
            //  If not, its records are taken out of the removed records again.
            //
            // Then all records without an added set are inserted individually.
            
            Dictionary<int, RecordSetInfo> recordsInNewSets = new Dictionary<int, RecordSetInfo>();
            // lastSet only feeds the assertion that records of one set arrive one after another.
            RecordSet lastSet = null;
            foreach (ListItem record in _group.AddedRecords)
            {
                Debug.Assert(!_group.ChangedRecords.ContainsKey(record),"Set of changed records must not contain added ones");
                if (IsAddedSet(record.Set))
                {
                    if (record.Set != lastSet)
                    {
                        Debug.Assert(!recordsInNewSets.ContainsKey(record.Set.Id), "No record of another record set can be between records belonging to the same set");
                    }
                    RecordSetInfo r;
                    if (!recordsInNewSets.TryGetValue(record.Set.Id, out r))
                    {
                        r = new RecordSetInfo();
                        r._set = record.Set;
                        recordsInNewSets.Add(record.Set.Id, r);
                    }
                    r._records.Add(record);
                    // A set is loaded only if at least one of its added records still belongs to a
                    // group.
                    if (record.Group != null)
                        r._containsUsedRecord = true;
                    lastSet = record.Set;
                }
            }

            foreach (RecordSetInfo r in recordsInNewSets.Values)
            {
                if (r._containsUsedRecord)
                {
                    // One load command covers the whole set; its records get no insert command,
                    // only ids allocated here in collection order.
                    addAndRemoveCommands.Add(ProtocolFactory.CreateCommand(List.CreateLoadRecordSetCommand((ushort)_groupId, r._set.Id)));

                    foreach (ListItem record in r._records)
                    {
                        try
                        {
                            // Calc next free
                            int recordId = AllocRecordId();

                            bool moveRecord = false;

                            // A removed record moved between groups keeps its snapshot, which gets the new id
                            for(int i = 0; i < Records.RemovedRecords.Count; i++)
                                if(Records.RemovedRecords[i].Item == record)
                                {
                                    Records.RemovedRecords[i].ItemId = recordId;
                                    Records.RemovedRecords[i].GroupId = GroupId;
                                    moveRecord = true;
                                    break;
                                }
                            // A record still present takes the id itself; one already removed
                            // again keeps its old id, and only its snapshot is redirected so
                            // CommitRemovedRecords removes it from this group under the new id.
                            if(!moveRecord)
                                record.Id = recordId;

                        }
                        catch (InvalidOperationException e)
                        {
                            throw new InvalidOperationException(String.Format("Can not get a free id when trying to add record from client side set:\n{0}", record), e);
                        }

                        // Unchanged records commit their child group now; changed ones go into
                        // ChangedRecords so the update loop in CommitChanges handles them.
                        if (record.Group != null)
                        {
                            if (!record.IsChanged)
                            {
                                addAndRemoveCommands.Add(record.ChildGroup.CommitChanges(record, context));
                                record.Committed();
                            }
                            else
                            {
                                // Mark as changed to force a full update of the record
                                this.Records.ChangedRecords[record] = null;
                            }
                        }
                        // Counted under the committed template name; if the record was put into
                        // ChangedRecords, CommitChanges releases it under that same name before
                        // recounting.
                        UsingTemplate(record, _recordDefinition.Value.GetTemplate(record.CommittedTemplateName));
                    }
                }
                else
                {
                    // No record of this set is in use, so nothing is sent: each record leaves the
                    // removed list, so no remove goes out for a record the client never received.
                    foreach (ListItem record in r._records)
                    {
                        bool removed = false;
                        for (int i = 0; i < Records.RemovedRecords.Count; i++)
                            if (Records.RemovedRecords[i].Item == record)
                            {
                                // If the item is soon removed again remove it from the committed added and remove item lists
                                Records.RemovedRecords.RemoveAt(i);
                                removed = true;
                                break;
                            }
                        Debug.Assert(removed, "Trying to remove record added from the set that is not in the clear list");
                    }
                }
            }

            // Records outside added sets are inserted one at a time, in AddedRecords order.
            foreach (ListItem record in _group.AddedRecords)
            {
                if (!IsAddedSet(record.Set))
                {
                    Debug.Assert(!_group.ChangedRecords.ContainsKey(record), "Set of changed records must not contain added ones");
                    try
                    {
                        // Throws when the next id is taken; the exception is rethrown with the
                        // record attached.
                        record.Id = AllocRecordId();
                    }
                    catch (InvalidOperationException e)
                    {
                        throw new InvalidOperationException(String.Format("Can not get a free id when trying to add record:\n{0}", record), e);
                    }
                    int indexOfRecord = _group.IndexOf(record);
                    Debug.Assert(indexOfRecord != -1,"Added record must always be in the main list");
                    IList<byte> insertRecordCommand = null;
                    // The position decides the command: first, last, or before the next record
                    // that has an id. E.g. in [A, X, Y, B] with A and B committed and Y handled
                    // before X, Y goes before B and then X before Y, since Y has an id by then.
                    if (indexOfRecord == 0)
                    {
                        insertRecordCommand = List.CreateInsertFirstRecordCommand((ushort)_groupId, record.ToBytes(GetTemplateIndex(record)));
                    }
                    else if (indexOfRecord == _group.Count - 1)
                    {
                        insertRecordCommand = List.CreateAppendRecordCommand((ushort)_groupId, record.ToBytes(GetTemplateIndex(record)));
                    }
                    else
                    {
                        // Search for the record following this one that is already commited
                        bool useAppend = false;
                        for (int i = indexOfRecord + 1; i < _group.Count; i++)
                        {
                            if (_group[i].Id != UNCOMMITTED_GROUP_ID)
                            {
                                insertRecordCommand = List.CreateInsertRecordBeforeCommand((ushort)_groupId, _group[i].Id, record.ToBytes(GetTemplateIndex(record)));
                                useAppend = true;
                                break;
                            }
                        }
                        // No later record has an id yet, so appending keeps it ahead of the later
                        // ones, which are placed afterwards.
                        if (!useAppend)
                        {
                            insertRecordCommand = List.CreateAppendRecordCommand((ushort)_groupId, record.ToBytes(GetTemplateIndex(record)));
                        }
                    }
                    addAndRemoveCommands.Add(ProtocolFactory.CreateCommand(insertRecordCommand));
                    
                    // The child group is committed right after its record is inserted.
                    addAndRemoveCommands.Add(record.ChildGroup.CommitChanges(record, context));
                    record.Committed();
                }
            } 
        }

        internal bool IsAddedSet(RecordSet recordSet)
        {
            // Sets without an id (null or negative) never count as added.
            if (recordSet == null || recordSet.Id < 0)
                return false;
            else
                return _addedSets.ContainsKey(recordSet);
        }

        internal void AddSet(RecordSet recordSet)
        {
            // Registering a set twice has no further effect; registrations last until the next
            // CommitChanges.
            _addedSets[recordSet] = null;
        }


        private int GetTemplateIndex(ListItem record)
        {
            return _recordDefinition.Value.GetTemplateIndex(record.TemplateName);
        }

        /// <summary>
        /// Allocate the next record id
        /// </summary>
        private int AllocRecordId()
        {
            // Ids go round-robin and are not searched: if the next id is still held by a record in
            // the group, this throws rather than skipping. E.g. with _nextRecordId at 65535, 65535
            // is returned and the next try is 0.
            int allocated = _nextRecordId;
            ListItem existing = _group.GetById(allocated);
            if (existing != null)
            {
                throw new InvalidOperationException(String.Format("Record id {0} is already in use by another record.\nThis usually happens when you have added more than 65536 records in total and not cleared the list in between.\nOr you may have too many records in your list.\nExisting Record:\n{1}", allocated, existing));
            }
            _nextRecordId = (_nextRecordId + 1) & 0xFFFF; // loop from 0..65535
            return allocated;
            
        }



        private ICommand CreateUpdateRecordCommand(ListItem record, RecordTemplate defaultTemplate, out bool usesDefaultTemplate)
        {

            // Find out how many cells we are going to update
            int cellCountChanged = 0;
            // cellIndexForSingleChange ends as the index of the last changed cell, which only
            // matters when exactly one cell changed.
            int cellIndex = 0;
            int cellIndexForSingleChange = -1;
            usesDefaultTemplate = false;
            foreach (RecordCell cell in record.Cells)
            {
                if (cell.IsChanged)
                {
                    cellIndexForSingleChange = cellIndex;
                    cellCountChanged++;
                }
                cellIndex++;
            }

            // If two or more cells are updated, or a cell is updated and the template has changed
            // to one that is not the default template, use a full update
            if (cellCountChanged > 1 || (cellCountChanged > 0 && record.IsTemplateChanged && GetRecordTemplate(record) != defaultTemplate))
            {
                // A full update carries the template index inside the record bytes.
                return ProtocolFactory.CreateCommand(List.CreateUpdateRecordCommand((ushort)_groupId, record.Id, record.ToBytes(GetTemplateIndex(record))));
            }
                
            
            // A cell update carries no template, so a switch to the default template is left to
            // the group template command through usesDefaultTemplate.
            if (cellCountChanged == 1)
            {
                // Only one cell is updated use a simple cell update
                usesDefaultTemplate = record.IsTemplateChanged && GetRecordTemplate(record) == defaultTemplate;
                Debug.Assert(cellIndexForSingleChange >= 0);
                List<byte> cellBytes = new List<byte>();
                record.Cells[cellIndexForSingleChange].AppendAsBytes(cellBytes);
                return ProtocolFactory.CreateCommand(List.CreateUpdateRecordCellCommand((ushort)_groupId, record.Id, cellIndexForSingleChange, cellBytes));
            }
            

            if(cellCountChanged == 0 && (record.IsTemplateChanged || GetRecordTemplate(record) != defaultTemplate))
            {
                // Template has changed or differs from the default template
                usesDefaultTemplate = GetRecordTemplate(record) == defaultTemplate;
                // A record on the default template needs no command of its own.
                if (usesDefaultTemplate)
                    return null;
                else
                    return ProtocolFactory.CreateCommand(List.CreateUpdateRecordTemplateCommand((ushort)_groupId, record.Id, GetTemplateIndex(record)));

            }
            else if (record.IsChildGroupChanged && cellCountChanged == 0)
            {
                // Nothing to do, child group is changed
                // Commit changes from child group will be done by group handling code
                return null;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Matches the monitor callback signature; the old and new values are ignored.
        /// </summary>
        private void RecordsChanged(object sender,object oldValue,object newValue)
        {
            RecordsChanged();
        }


        internal void RecordsChanged()
        {
            _isChanged = true;
        }


        /// <summary>
        /// Hands the id back to the manager that assigned it and makes the group uncommitted, so a
        /// later commit creates it anew; without a manager the id must already be -1.
        /// </summary>
        internal void ReleaseId()
        {
            if (_groupManager != null)
            {
                _groupManager.ReleaseGroupId(_group);
                _groupManager = null;
                _groupId = UNCOMMITTED_GROUP_ID;
            }
            else
            {
                Debug.Assert(_groupId == UNCOMMITTED_GROUP_ID);
            }
        }


        /// <summary>
        /// Besides dropping the id, marks the builder changed so the group is picked up again.
        /// </summary>
        internal void Uncommit()
        {
            ReleaseId();
            RecordsChanged();
        }


        /// <summary>
        /// Scratch data for one added set in CommitAddedRecords: the set, its added records in
        /// order, and whether any of them still belongs to a group.
        /// </summary>
        private class RecordSetInfo
        {
            public RecordSet _set;
            public List<ListItem> _records = new List<ListItem>();
            public bool _containsUsedRecord = false;
        }

        internal delegate void GroupChanged(ListGroupCommandBuilder group);
    }
}
