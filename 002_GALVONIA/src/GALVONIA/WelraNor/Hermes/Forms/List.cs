/*
 * Implements a list widget that mirrors a tree of record groups onto a remote frontend through
 * byte commands. GetCommandsInternal builds the outgoing commands in order: the scrollbar mode,
 * the root ListGroup's committed changes (passed a CommitContext), then any ensure-visible or
 * set-top command the commit did not emit. The static Create*Command builders produce the raw
 * commands, and the root group (ID 0) uses shorter opcodes without a group ID.
 * DecodeReceivedCommandBlock decodes incoming cell, expand and collapse events, resolves the group
 * through the _groups map that GroupManager keeps in step, and forwards each event to an item
 * callback or a public event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;

using GALVONIA.Utils;
using GALVONIA.WelraNor;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Hermes.Data;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.Resources;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Marked as the LIST widget type; each override calls the Widget base first or falls back to
    /// it.
    /// </summary>
    [WidgetType(WidgetType.LIST)]
    class List : Widget
    {
        #region Internal types

        /// <summary>
        /// Hands out and frees the 16-bit group IDs that non-root commands carry; implemented by
        /// the nested GroupManager and passed to the root group's commit through CommitContext.
        /// </summary>
        internal interface IGroupManager
        {
            /// <summary>
            /// In GroupManager this picks an unused ID and adds the group to the list's lookup map,
            /// so received events can find it.
            /// </summary>
            void AssignGroupId(ListGroup group);
            /// <summary>
            /// In GroupManager this only removes the group from the lookup map, which makes its ID
            /// free for a later AssignGroupId.
            /// </summary>
            void ReleaseGroupId(ListGroup group);
        }

        /// <summary>
        /// Per-commit state handed to ListGroup.CommitChanges. GetCommandsInternal only adds its
        /// own ensure-visible or set-top command while the matching flag is still false after the
        /// commit returns.
        /// </summary>
        internal class CommitContext
        {
            ListGroup.ItemSnapshotEntry _ensureVisibleRecord;
            ListGroup.ItemSnapshotEntry _newTopRecord;

            public IGroupManager IdManager
            {
                get { return _idManager; }
            }

            /// <summary>
            /// Holds the clear argument of GetCommandsInternal, the same flag that decides there
            /// whether the scrollbar change is accepted.
            /// </summary>
            public bool IsTransmitting
            {
                get { return _transmitting; }
            }

            public ListGroup.ItemSnapshotEntry EnsureVisibleRecord
            {
                get { return _ensureVisibleRecord; }
            }

            public ListGroup.ItemSnapshotEntry NewTopRecord
            {
                get { return _newTopRecord; }
            }

            /// <summary>
            /// Starts false; GetCommandsInternal reads it after the root commit to decide whether a
            /// separate ensure-visible command is still needed.
            /// </summary>
            public bool EnsuredVisible
            {
                get { return _ensuredVisible; }
                set { _ensuredVisible = value; }
            }

            /// <summary>
            /// Starts false; checked the same way as EnsuredVisible, but for the set-top command.
            /// </summary>
            public bool SetTopRecord
            {
                get { return _setTopRecord; }
                set { _setTopRecord = value; }
            }

            IGroupManager _idManager;
            bool _transmitting;
            bool _ensuredVisible = false;
            bool _setTopRecord = false;

            /// <summary>
            /// The two records are the list's pending requests at commit time; either may be null
            /// when nothing was requested.
            /// </summary>
            public CommitContext(IGroupManager idManager, bool transmitting, ListGroup.ItemSnapshotEntry ensureVisibleRecord, ListGroup.ItemSnapshotEntry newTopRecord)
            {
                _idManager = idManager;
                _ensureVisibleRecord = ensureVisibleRecord;
                _newTopRecord = newTopRecord;
                _transmitting = transmitting;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised for cell event code 1, with the location read from the packet.
        /// </summary>
        public event EventHandler<ListCellButtonClickEventArgs> CellButtonClick;

        /// <summary>
        /// Raised for cell event code 2, with a region byte and a location.
        /// </summary>
        public event EventHandler<ListCellRegionClickEventArgs> CellRegionClick;

        /// <summary>
        /// Raised for cell event code 3, with a gesture decoded by CreateGesture.
        /// </summary>
        public event EventHandler<ListCellGestureEventArgs> CellGesture;

        /// <summary>
        /// Raised for cell event code 4, with a region byte and a gesture.
        /// </summary>
        public event EventHandler<ListCellRegionGestureEventArgs> CellRegionGesture;

        /// <summary>
        /// Raised instead of cell, expand or collapse handling when the group is known but holds no
        /// record with the received ID.
        /// </summary>
        public event EventHandler<EventFromInvalidListItemEventArgs> EventFromInvalidListItem;

        #endregion

        #region Data members

        /// <summary>
        /// Shares the _groups map with this list through GroupAssigned, GroupReleased and GetGroup.
        /// </summary>
        GroupManager _groupIdManager;
        /// <summary>
        /// Has the fixed ID 0, which makes the command builders choose the root opcodes.
        /// </summary>
        ListGroup _rootGroup;

        /// <summary>
        /// Resolves received group IDs to groups. It is seeded with the root at ID 0, and that
        /// entry also keeps GroupManager from handing out 0.
        /// </summary>
        Dictionary<ushort, ListGroup> _groups = new Dictionary<ushort, ListGroup>();

        /// <summary>
        /// Tracks the scrollbar mode so that ENABLE_SCROLLBAR is only emitted while the monitor
        /// reports a change.
        /// </summary>
        ObjectChangeMonitor<ScrollbarMode> _scrollbarMode;
		
		// Handling of EnsureVisibleRecord and NewTopRecord is done here from outside the ListGroup. 
		// EnsureVisibleRecord is set while processing any command which contains 'true' as 'EnsureVisible' 
		// parameter or the method EnsureVisisble(ListItem item) is called. NewTopRecord works in a similar
		// way with it's method SetTop(ListItem item). The record is added to the output in the order in
		// which it was (called and) completely processed. 
        ListGroup.ItemSnapshotEntry _ensureVisibleRecord = null;
        /// <summary>
        /// Set by _rootGroup_SetTopInternal. A later request replaces an earlier one, and
        /// GetCommandsInternal resets both records on every call.
        /// </summary>
        ListGroup.ItemSnapshotEntry _newTopRecord = null;

        #endregion

        #region Construction

        /// <summary>
        /// Both constructors run the same Initialize.
        /// </summary>
        public List(IWidgetContainer parent) : base(parent)
        {
            Initialize();
        }

        internal List(IWidgetContainer parent, int id, string name) : base(parent, id, name)
        {
            Initialize();
        }

        /// <summary>
        /// Creates the ID manager, the scrollbar monitor (AUTO by default) and the root group
        /// registered under 0. It then hooks the root group's events so ensure-visible, set-top and
        /// record changes reach this widget.
        /// </summary>
        void Initialize()
        {
            _groupIdManager = new GroupManager(this);
            _scrollbarMode = new ObjectChangeMonitor<ScrollbarMode>(OnModifiedObject, ScrollbarMode.AUTO);
            _rootGroup = new ListGroup(0);
            _groups.Add((ushort)0, _rootGroup);
            _rootGroup.EnsureVisibleInternal += new EventHandler<ListGroup.EnsureVisibleInternalEventArgs>(_rootGroup_EnsureVisibleInternal);
            _rootGroup.RecordsChanged += new EventHandler(_rootGroup_RecordsChanged);
            _rootGroup.SetTopInternal += new EventHandler<ListGroup.EnsureVisibleInternalEventArgs>(_rootGroup_SetTopInternal);
        }

        /// <summary>
        /// Keeps only the latest set-top request, wrapped in an ItemSnapshotEntry, until the next
        /// GetCommandsInternal.
        /// </summary>
        void _rootGroup_SetTopInternal(object sender, ListGroup.EnsureVisibleInternalEventArgs e)
        {
            _newTopRecord = new ListGroup.ItemSnapshotEntry(e.Record);
        }

        /// <summary>
        /// Reports record changes through OnModifiedObject, the same callback the scrollbar monitor
        /// was given.
        /// </summary>
        void _rootGroup_RecordsChanged(object sender, EventArgs e)
        {
            OnModifiedObject((ListGroup)sender, null, null);
        }

        /// <summary>
        /// Keeps only the latest ensure-visible request until the next GetCommandsInternal.
        /// </summary>
        void _rootGroup_EnsureVisibleInternal(object sender, ListGroup.EnsureVisibleInternalEventArgs e)
        {
            _ensureVisibleRecord = new ListGroup.ItemSnapshotEntry(e.Record);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Root of the group tree, with ID 0.
        /// </summary>
        public ListGroup Group
        {
            get { return _rootGroup; }
        }

        /// <summary>
        /// Both get and set go through the change monitor, which was created with OnModifiedObject
        /// as its callback.
        /// </summary>
        public ScrollbarMode ScrollbarMode
        {
            get { return _scrollbarMode.Value; }
            set { _scrollbarMode.Value = value; }
        }

        public System.Drawing.Size ClientSize
        {
            get { return GetClientSize(); }
        }

        #endregion

        /// <summary>
        /// Reads one list command from a resource byte stream after Widget.ParseCommand has
        /// declined it. Each command is an opcode byte followed by either a one-byte argument or a
        /// 2-byte template ID. Example: [SET_NUMBER_OF_COLUMNS, 3] sets ItemsPerRow to 3 and leaves
        /// endPos at startPos + 2. An unknown opcode returns false with endPos equal to startPos;
        /// any exception is rethrown as ParseWidgetException.
        /// </summary>
        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, WelraNor.Hermes.Resources.IResources res)
        {
            bool retVal = base.ParseCommand(data, startPos, out endPos, res);
            if (!retVal)
            {
                // The base may have set endPos while failing, so parsing restarts at startPos.
                endPos = startPos;
                try
                {
                    switch ((HermesFrontendCommand)data[endPos++])
                    {
                        case HermesFrontendCommand.SET_NUMBER_OF_COLUMNS:
                            // The count is a single byte, so ItemsPerRow gets a value from 0 to
                            // 255.
                            _rootGroup.ItemsPerRow = data[endPos++];
                            retVal = true;
                            break;

                        case HermesFrontendCommand.ENABLE_SCROLLBAR:
                            this.ScrollbarMode = (ScrollbarMode)data[endPos++];
                            retVal = true;
                            break;

                        case HermesFrontendCommand.SET_ROOT_RECORD_DEFINITION:
                            {
                                // The template ID is 2 bytes at endPos, so endPos moves on by 2.
                                int recordTemplID = CommandBlock.GetUShort(data, endPos);
                                endPos += 2;
                                // Without loaded record definitions, a definition is built from
                                // the ID alone; otherwise the ID must exist in the resources.
                                if (res.RecordDefinitions == null)
                                    _rootGroup.Definition = new RecordDefinition(recordTemplID);
                                else
                                {
                                    RecordDefinition def;
                                    if(!res.RecordDefinitions.ByID.TryGetValue(recordTemplID, out def))
                                    {
                                        throw new InvalidOperationException(string.Format("Error when reading resources for List {0}: Can not get record definition with id {1}", this, recordTemplID));
                                    }
                                    _rootGroup.Definition = res.RecordDefinitions.ByID[recordTemplID];
                                }
                            }
                            retVal = true;
                            break;

                        default:
                            // Undoes the opcode read, so a command this class does not know leaves
                            // endPos at startPos.
                            endPos--;
                            //retVal not touched, if something unknown happens
                            break;
                    }
                }
                catch (Exception ex)
                {
                    throw new ParseWidgetException(this, "The command cannot be parsed --> HToggleButton", ex);
                }
            }
            return retVal;
        }

        #region Commands creation

        /// <summary>
        /// Root layout is opcode, length byte, data; group layout is opcode, 2-byte group ID,
        /// length byte, data. Example: 10 data bytes for group 5 give 14 bytes, with the group ID
        /// at 1-2, 10 at index 3 and the data at 4-13. The total including the header must not
        /// exceed CommandBlock.MAX_DATA_LENGTH.
        /// </summary>
        internal static IList<byte> CreateAppendRecordCommand(ushort groupId, IList<byte> recordData)
        {
            if (groupId == 0)
            {
                if (recordData.Count + 2 > CommandBlock.MAX_DATA_LENGTH)
                    throw new ArgumentOutOfRangeException("recordData", "The maximum length of the commands data is " + (CommandBlock.MAX_DATA_LENGTH - 2).ToString() + " bytes.");

                byte[] retVal;
                retVal = new byte[2 + recordData.Count];
                retVal[0] = (byte)HermesFrontendCommand.APPEND_ROOT_RECORD;
                retVal[1] = (byte)recordData.Count;

                recordData.CopyTo(retVal, 2);

                return retVal;
            }
            else
            {
                if (recordData.Count + 4 > CommandBlock.MAX_DATA_LENGTH)
                    throw new ArgumentOutOfRangeException("recordData", "The maximum length of the commands data is " + (CommandBlock.MAX_DATA_LENGTH - 2).ToString() + " bytes.");

                byte[] retVal;
                retVal = new byte[4 + recordData.Count];
                retVal[0] = (byte)HermesFrontendCommand.APPEND_RECORD;
                CommandBlock.SetShort(groupId, retVal, 1);
                retVal[3] = (byte)recordData.Count;

                recordData.CopyTo(retVal, 4);

                return retVal;
            }
        }

        /// <summary>
        /// The ID is written as 2 bytes, so it must be in 0..0xFFFF. The root form is 3 bytes and
        /// the group form 5, which matches the list's initial capacity.
        /// </summary>
        internal static IList<byte> CreateSetRecordDefinitionCommand(ushort groupId, int id)
        {
            if (id > 0xFFFF || id < 0) throw new ArgumentOutOfRangeException("templateIndex", "min = 0; max = 0xFFFF");

            List<byte> retVal = new List<byte>(5);
            if (groupId == 0)
            {
                retVal.Add((byte)HermesFrontendCommand.SET_ROOT_RECORD_DEFINITION);
            }
            else
            {
                retVal.Add((byte)HermesFrontendCommand.SET_RECORD_DEFINITION);
                CommandBlock.AddShort(groupId, retVal);
            }
            CommandBlock.AddShort((ushort)id, retVal);
            return retVal;
        }

        /// <summary>
        /// The count is a single byte. The root form is [opcode, count]; the group form puts the
        /// group ID in between, making 4 bytes.
        /// </summary>
        internal static IList<byte> CreateSetNumberOfColumnsCommand(ushort groupId, int count)
        {
            if (count > 0xFF || count < 0) throw new ArgumentOutOfRangeException("count", "min = 0; max = 3");

            byte[] retVal;
            if (groupId == 0)
            {
                retVal = new byte[2];
                retVal[0] = (byte)HermesFrontendCommand.SET_NUMBER_OF_COLUMNS;
                retVal[1] = (byte)count;
            }
            else
            {
                retVal = new byte[4];
                retVal[0] = (byte)HermesFrontendCommand.SET_GROUP_NUMBER_OF_COLUMNS;
                CommandBlock.SetShort(groupId, retVal, 1);
                retVal[3] = (byte)count;
            }
            return retVal;
        }

        /// <summary>
        /// Uses the same layout as an append, so it builds an append and only replaces the opcode
        /// at index 0. This works because the append builder returns a writable array.
        /// </summary>
        internal static IList<byte> CreateInsertFirstRecordCommand(ushort groupId, IList<byte> recordData)
        {
            IList<byte> retVal = CreateAppendRecordCommand(groupId, recordData);

            if (groupId == 0)
            {
                retVal[0] = (byte)HermesFrontendCommand.INSERT_FIRST_ROOT_RECORD;
            }
            else
            {
                retVal[0] = (byte)HermesFrontendCommand.INSERT_FIRST_RECORD;
            }
            return retVal;
        }

        /// <summary>
        /// A 2-byte reference record ID follows the optional group ID, then the length byte and the
        /// data, giving a 4-byte header for the root and 6 for a group. Example: root, reference 7,
        /// 3 data bytes give 7 bytes: opcode, 7 at 1-2, 3 at index 3, data at 4-6.
        /// </summary>
        internal static IList<byte> CreateInsertRecordBeforeCommand(ushort groupId, int refRecordID, IList<byte> recordData)
        {
            if (refRecordID > 0xFFFF || refRecordID < 0) throw new ArgumentOutOfRangeException("refRecordID", "min = 0; max = 0xFFFF");

            byte[] retVal;
            if (groupId == 0)
            {
                if (recordData.Count + 4 > CommandBlock.MAX_DATA_LENGTH)
                    throw new ArgumentOutOfRangeException("recordData", "The maximum length of the commands data is " + (CommandBlock.MAX_DATA_LENGTH - 4).ToString() + " bytes.");

                retVal = new byte[4 + recordData.Count];

                retVal[0] = (byte)HermesFrontendCommand.INSERT_ROOT_RECORD_BEFOR;
                CommandBlock.SetShort((ushort)refRecordID, retVal, 1);
                retVal[3] = (byte)recordData.Count;
                recordData.CopyTo(retVal, 4);
            }
            else
            {
                if (recordData.Count + 6 > CommandBlock.MAX_DATA_LENGTH)
                    throw new ArgumentOutOfRangeException("recordData", "The maximum length of the commands data is " + (CommandBlock.MAX_DATA_LENGTH - 4).ToString() + " bytes.");

                retVal = new byte[6 + recordData.Count];

                retVal[0] = (byte)HermesFrontendCommand.INSERT_RECORD_BEFOR;
                CommandBlock.SetShort(groupId, retVal, 1);
                CommandBlock.SetShort((ushort)refRecordID, retVal, 3);
                retVal[5] = (byte)recordData.Count;
                recordData.CopyTo(retVal, 6);
            }

            return retVal;
        }

        /// <summary>
        /// Reuses the insert-before layout and changes only the opcode, so both commands share the
        /// same range checks and size limit.
        /// </summary>
        internal static IList<byte> CreateInsertRecordAfterCommand(ushort groupId, int refRecordID, IList<byte> recordData)
        {
            IList<byte> retVal = CreateInsertRecordBeforeCommand(groupId, refRecordID, recordData);

            if (groupId == 0)
            {
                retVal[0] = (byte)HermesFrontendCommand.INSERT_ROOT_RECORD_AFTER;
            }
            else
            {
                retVal[0] = (byte)HermesFrontendCommand.INSERT_RECORD_AFTER;
            }

            return retVal;
        }

        /// <summary>
        /// Carries only the record ID: 3 bytes for the root, 5 with a group ID.
        /// </summary>
        internal static IList<byte> CreateRemoveRecordCommand(ushort groupId, int recordID)
        {
            if (recordID > 0xFFFF || recordID < 0) throw new ArgumentOutOfRangeException("recordID", "min = 0; max = 0xFFFF");

            byte[] retVal;
            if (groupId == 0)
            {
                retVal = new byte[3];

                retVal[0] = (byte)HermesFrontendCommand.REMOVE_ROOT_RECORD;
                CommandBlock.SetShort((ushort)recordID, retVal, 1);
            }
            else
            {
                retVal = new byte[5];

                retVal[0] = (byte)HermesFrontendCommand.REMOVE_RECORD;
                CommandBlock.SetShort(groupId, retVal, 1);
                CommandBlock.SetShort((ushort)recordID, retVal, 3);
            }

            return retVal;
        }

        /// <summary>
        /// Clearing the root is the bare opcode; clearing a group adds its 2-byte ID.
        /// </summary>
        internal static IList<byte> CreateClearRecordsCommand(ushort groupId)
        {
            if (groupId == 0)
            {
                byte[] retVal = new byte[]
                {
                    (byte)HermesFrontendCommand.CLEAR_ROOT_RECORDS
                };

                return retVal;
            }
            else
            {
                byte[] retVal = new byte[3];

                retVal[0] = (byte)HermesFrontendCommand.CLEAR_RECORDS;
                CommandBlock.SetShort(groupId, retVal, 1);

                return retVal;
            }
        }

        /// <summary>
        /// Uses the insert-before layout, with the record to replace in the place of the reference
        /// record.
        /// </summary>
        internal static IList<byte> CreateUpdateRecordCommand(ushort groupId, int recordId, IList<byte> recordData)
        {
            if (recordId > 0xFFFF || recordId < 0) throw new ArgumentOutOfRangeException("recordID", "min = 0; max = 0xFFFF");

            byte[] retVal;
            if (groupId == 0)
            {
                if (recordData.Count + 4 > CommandBlock.MAX_DATA_LENGTH)
                    throw new ArgumentOutOfRangeException("recordData", "The maximum length of the commands data is " + (CommandBlock.MAX_DATA_LENGTH - 4).ToString() + " bytes.");

                retVal = new byte[4 + recordData.Count];

                retVal[0] = (byte)HermesFrontendCommand.UPDATE_ROOT_RECORD;
                CommandBlock.SetShort((ushort)recordId, retVal, 1);
                retVal[3] = (byte)recordData.Count;
                recordData.CopyTo(retVal, 4);
            }
            else
            {
                if (recordData.Count + 6 > CommandBlock.MAX_DATA_LENGTH)
                    throw new ArgumentOutOfRangeException("recordData", "The maximum length of the commands data is " + (CommandBlock.MAX_DATA_LENGTH - 4).ToString() + " bytes.");

                retVal = new byte[6 + recordData.Count];

                retVal[0] = (byte)HermesFrontendCommand.UPDATE_RECORD;
                CommandBlock.SetShort(groupId, retVal, 1);
                CommandBlock.SetShort((ushort)recordId, retVal, 3);
                retVal[5] = (byte)recordData.Count;
                recordData.CopyTo(retVal, 6);
            }

            return retVal;
        }

        /// <summary>
        /// Fixed size: the record ID takes 2 bytes and the template ID 1 byte, so the template must
        /// be in 0..0xFF.
        /// </summary>
        internal static IList<byte> CreateUpdateRecordTemplateCommand(ushort groupId, int recordId, int templateId)
        {
            if (recordId > 0xFFFF || recordId < 0) throw new ArgumentOutOfRangeException("recordID", "min = 0; max = 0xFFFF");
            if (templateId > 0xFF || templateId < 0) throw new ArgumentOutOfRangeException("templateID", "min = 0; max = 0xFF");

            byte[] retVal;
            if (groupId == 0)
            {
                retVal = new byte[4];

                retVal[0] = (byte)HermesFrontendCommand.UPDATE_ROOT_RECORD_TEMPLATE;
                CommandBlock.SetShort((ushort)recordId, retVal, 1);
                retVal[3] = (byte)templateId;
            }
            else
            {
                retVal = new byte[6];

                retVal[0] = (byte)HermesFrontendCommand.UPDATE_RECORD_TEMPLATE;
                CommandBlock.SetShort(groupId, retVal, 1);
                CommandBlock.SetShort((ushort)recordId, retVal, 3);
                retVal[5] = (byte)templateId;
            }
            return retVal;
        }

        /// <summary>
        /// Changes the template of a whole group: [opcode, template] for the root, with the group
        /// ID inserted for other groups.
        /// </summary>
        internal static IList<byte> CreateUpdateGroupTemplateCommand(ushort groupId, int templateId)
        {
            if (templateId > 0xFF || templateId < 0) throw new ArgumentOutOfRangeException("templateID", "min = 0; max = 0xFF");

            byte[] retVal;
            if (groupId == 0)
            {
                retVal = new byte[2];

                retVal[0] = (byte)HermesFrontendCommand.UPDATE_ROOT_TEMPLATE;
                retVal[1] = (byte)templateId;
            }
            else
            {
                retVal = new byte[4];

                retVal[0] = (byte)HermesFrontendCommand.UPDATE_TEMPLATE;
                CommandBlock.SetShort(groupId, retVal, 1);
                retVal[3] = (byte)templateId;
            }
            return retVal;
        }

        /// <summary>
        /// The header holds the record ID, a cell index byte and a length byte: 5 bytes for the
        /// root, 7 with a group ID. Example: group 2, record 9, cell 1 and 4 data bytes give 11
        /// bytes, with the cell data at 7-10.
        /// </summary>
        internal static IList<byte> CreateUpdateRecordCellCommand(ushort groupId, int recordId, int cellIndex, IList<byte> cellData)
        {
            if (recordId > 0xFFFF || recordId < 0) throw new ArgumentOutOfRangeException("recordID", "min = 0; max = 0xFFFF");
            if (cellIndex > 0xFF || cellIndex < 0) throw new ArgumentOutOfRangeException("cellIndex", "min = 0; max = 0xFF");

            byte[] retVal;
            if (groupId == 0)
            {
                if (cellData.Count + 5 > CommandBlock.MAX_DATA_LENGTH)
                    throw new ArgumentOutOfRangeException("cellData", "The maximum length of the commands data is " + (CommandBlock.MAX_DATA_LENGTH - 4).ToString() + " bytes.");

                retVal = new byte[5 + cellData.Count];

                retVal[0] = (byte)HermesFrontendCommand.UPDATE_ROOT_RECORD_CELL;
                CommandBlock.SetShort((ushort)recordId, retVal, 1);
                retVal[3] = (byte)cellIndex;
                retVal[4] = (byte)cellData.Count;
                cellData.CopyTo(retVal, 5);
            }
            else
            {
                if (cellData.Count + 7 > CommandBlock.MAX_DATA_LENGTH)
                    throw new ArgumentOutOfRangeException("cellData", "The maximum length of the commands data is " + (CommandBlock.MAX_DATA_LENGTH - 4).ToString() + " bytes.");

                retVal = new byte[7 + cellData.Count];

                retVal[0] = (byte)HermesFrontendCommand.UPDATE_RECORD_CELL;
                CommandBlock.SetShort(groupId, retVal, 1);
                CommandBlock.SetShort((ushort)recordId, retVal, 3);
                retVal[5] = (byte)cellIndex;
                retVal[6] = (byte)cellData.Count;
                cellData.CopyTo(retVal, 7);
            }

            return retVal;
        }

        /// <summary>
        /// The record set ID is 2 bytes and follows the optional group ID.
        /// </summary>
        internal static IList<byte> CreateLoadRecordSetCommand(ushort groupId, int recordSetId)
        {
            if (recordSetId > 0xFFFF || recordSetId < 0) throw new ArgumentOutOfRangeException("recordSetId", "min = 0; max = 0xFFFF");

            byte[] retVal;
            if (groupId == 0)
            {
                retVal = new byte[3];

                retVal[0] = (byte)HermesFrontendCommand.LOAD_ROOT_RECORD_SET;
                CommandBlock.SetShort((ushort)recordSetId, retVal, 1);
            }
            else
            {
                retVal = new byte[5];

                retVal[0] = (byte)HermesFrontendCommand.LOAD_RECORD_SET;
                CommandBlock.SetShort(groupId, retVal, 1);
                CommandBlock.SetShort((ushort)recordSetId, retVal, 3);
            }
            return retVal;
        }

        /// <summary>
        /// Layout for the root is [opcode, parent item, new group]; for other groups the parent
        /// group ID follows the opcode. The new group's ID is the one that later group commands and
        /// received events use.
        /// </summary>
        internal static IList<byte> CreateCreateGroupCommand(ushort parentGroupId, int parentItemId, ushort newGroupId)
        {
            if (parentItemId > 0xFFFF || parentItemId < 0) throw new ArgumentOutOfRangeException("itemId", "min = 0; max = 0xFFFF");

            byte[] retVal;
            if (parentGroupId == 0)
            {
                retVal = new byte[5];

                retVal[0] = (byte)HermesFrontendCommand.CREATE_ROOT_SUB_GROUP;
                CommandBlock.SetShort((ushort)parentItemId, retVal, 1);
                CommandBlock.SetShort(newGroupId, retVal, 3);
            }
            else
            {
                retVal = new byte[7];

                retVal[0] = (byte)HermesFrontendCommand.CREATE_SUB_GROUP;
                CommandBlock.SetShort(parentGroupId, retVal, 1);
                CommandBlock.SetShort((ushort)parentItemId, retVal, 3);
                CommandBlock.SetShort(newGroupId, retVal, 5);
            }

            return retVal;
        }

        /// <summary>
        /// Takes int IDs and casts them to ushort; 3 bytes for the root, 5 for a group.
        /// GetCommandsInternal uses it for an ensure-visible request the commit left unhandled.
        /// </summary>
        internal static IList<byte> CreateEnsureVisibleCommand(int groupId, int recordId)
        {
            byte[] retVal;
            if (groupId == 0)
            {
                retVal = new byte[3];
                retVal[0] = (byte)HermesFrontendCommand.ENSURE_ROOT_VISIBLE;
                CommandBlock.SetShort((ushort)recordId, retVal, 1);
            }
            else
            {
                retVal = new byte[5];
                retVal[0] = (byte)HermesFrontendCommand.ENSURE_VISIBLE;
                CommandBlock.SetShort((ushort)groupId, retVal, 1);
                CommandBlock.SetShort((ushort)recordId, retVal, 3);
            }
            return retVal;
        }

        /// <summary>
        /// Same layout as the ensure-visible command, with the set-top opcodes.
        /// </summary>
        internal static IList<byte> CreateSetTopRecordCommand(int groupId, int recordId)
        {
            byte[] retVal;
            if (groupId == 0)
            {
                retVal = new byte[3];
                retVal[0] = (byte)HermesFrontendCommand.SET_TOP_ROOT_RECORD;
                CommandBlock.SetShort((ushort)recordId, retVal, 1);
            }
            else
            {
                retVal = new byte[5];
                retVal[0] = (byte)HermesFrontendCommand.SET_TOP_RECORD;
                CommandBlock.SetShort((ushort)groupId, retVal, 1);
                CommandBlock.SetShort((ushort)recordId, retVal, 3);
            }
            return retVal;
        }

        /// <summary>
        /// Two bytes: the opcode, then the current mode value cast to a byte.
        /// </summary>
        IList<byte> CreateSetScrollbarMode(ObjectChangeMonitor<ScrollbarMode> scrollbarMode)
        {
            byte[] retVal = new byte[]
            {
                (byte)HermesFrontendCommand.ENABLE_SCROLLBAR,
                (byte)scrollbarMode.Value,
            };

            return retVal;
        }

        #endregion

        /// <summary>
        /// Order of output: scrollbar mode, root group changes, leftover ensure-visible, leftover
        /// set-top, then the base widget's commands. A leftover command is added only when its
        /// record exists and the matching context flag is still false. With clear false the
        /// scrollbar change is not accepted, so a later call reports it again.
        /// </summary>
        internal override ICommandList GetCommandsInternal(bool clear)
        {
            ICommandList retVal = ProtocolFactory.CreateCommandList();

            if (_scrollbarMode.IsChanged)
            {
                retVal.Add(ProtocolFactory.CreateCommand(CreateSetScrollbarMode(_scrollbarMode)));
                if(clear) _scrollbarMode.AcceptChanges();
            }

            // The commit reads the pending records from this context, not from the fields.
            CommitContext context = new CommitContext(_groupIdManager, clear, _ensureVisibleRecord, _newTopRecord);
            if (_rootGroup.IsChanged)
            {
                retVal.Add(_rootGroup.CommitChanges(null, context));
            }

            // Item.Group.Group.GroupId gives the group that owns the record, so a record in a
            // sub-group gets the group form of the command.
            if (context.EnsureVisibleRecord != null && !context.EnsuredVisible)
            {
                retVal.Add(ProtocolFactory.CreateCommand(CreateEnsureVisibleCommand(context.EnsureVisibleRecord.Item.Group.Group.GroupId, context.EnsureVisibleRecord.Item.Id)));
            }
            
            if (context.NewTopRecord != null && !context.SetTopRecord)
            {
                retVal.Add(ProtocolFactory.CreateCommand(CreateSetTopRecordCommand(context.NewTopRecord.Item.Group.Group.GroupId, context.NewTopRecord.Item.Id)));
            }

            // The base widget's commands always come after the list's own.
            retVal.Add(base.GetCommandsInternal(clear));
            // Both requests are dropped after every call, even when clear is false, so each
            // request lasts for one collection only.
            _ensureVisibleRecord = null;
            _newTopRecord = null;

            return retVal;
        }

        /// <summary>
        /// Returns false for a block addressed to another widget ID and hands unknown event types
        /// to the base. Event packets hold the type at byte 0, the group ID at 1-2 and the record
        /// ID at 3-4. A group ID missing from _groups makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            if (ID != data.ID) return false;
            DataPackageView pack = data.CommandData;

            ushort groupId;
            int recordId, cellIdx, eventsLength, ev;
            ListItem item;

            switch ((HermesFrontendEvent)pack[0])
            {
                // Cell packets add the cell index at 5, the payload length at 6, the event code at
                // 7 and code-specific data from 8. Only one event per packet is read, and the
                // assert checks that the length covers the rest of the packet.
                case HermesFrontendEvent.CELL_EVENT:
                    {
                        groupId = CommandBlock.GetUShort(pack, 1);
                        recordId = CommandBlock.GetUShort(pack, 3);
                        cellIdx = pack[5];
                        eventsLength = pack[6];
                        Debug.Assert(eventsLength == pack.Count - 7, "More than one event per command not supported yet");
                        ev = pack[7];
                        item = _groups[groupId].GetById((ushort)recordId);
                        if (item == null)
                        {
                            if (EventFromInvalidListItem != null) EventFromInvalidListItem(this, new EventFromInvalidListItemEventArgs(groupId, (ushort)recordId));
                        }
                        else
                        {
                            switch (ev)
                            {
                                // Code 1: x at 8-9, y at 10-11.
                                case 1:
                                    if (CellButtonClick != null)
                                    {
                                        CellButtonClick(this, new ListCellButtonClickEventArgs(item, cellIdx,
                                            new Point((int)CommandBlock.GetUShort(pack, 8), (int)CommandBlock.GetUShort(pack, 10))));
                                    }
                                    break;
                                // Code 2: region byte at 8, x at 9-10, y at 11-12.
                                case 2:
                                    if (CellRegionClick != null)
                                    {
                                        CellRegionClick(this, new ListCellRegionClickEventArgs(item, cellIdx, pack[8],
                                            new Point(CommandBlock.GetUShort(pack, 9), CommandBlock.GetUShort(pack, 11))));
                                    }
                                    break;
                                // Code 3: the gesture starts at byte 8.
                                case 3:
                                    if (CellGesture != null)
                                    {
                                        CellGesture(this, new ListCellGestureEventArgs(item, cellIdx, CreateGesture(pack, 8)));
                                    }
                                    break;
                                // Code 4: region byte at 8, and the gesture starts at 9.
                                case 4:
                                    if (CellRegionGesture != null)
                                    {
                                        CellRegionGesture(this, new ListCellRegionGestureEventArgs(item, cellIdx, pack[8], CreateGesture(pack, 9)));
                                    }
                                    break;
                                // Other codes are ignored, and the block still counts as handled.
                                default:
                                    break;
                            }
                        }
                    }
                    break;
                // Same header as a cell packet up to the record ID; a found item gets its expand
                // callback.
                case HermesFrontendEvent.EXPANDED:
                    {
                        groupId = CommandBlock.GetUShort(pack, 1);
                        recordId = CommandBlock.GetUShort(pack, 3);
                        // An unknown record in a known group raises EventFromInvalidListItem.
                        item = _groups[groupId].GetById((ushort)recordId);
                        if (item == null)
                        {
                            if (EventFromInvalidListItem != null) EventFromInvalidListItem(this, new EventFromInvalidListItemEventArgs(groupId, (ushort)recordId));
                        }
                        else
                            item.OnExpanded();
                    }
                    break;

                // Same layout and lookup as EXPANDED, but calls the item's collapse callback.
                case HermesFrontendEvent.COLLAPSED:
                    {
                        groupId = CommandBlock.GetUShort(pack, 1);
                        recordId = CommandBlock.GetUShort(pack, 3);
                        item = _groups[groupId].GetById((ushort)recordId);
                        if (item == null)
                        {
                            if (EventFromInvalidListItem != null) EventFromInvalidListItem(this, new EventFromInvalidListItemEventArgs(groupId, (ushort)recordId));
                        }
                        else
                            item.OnCollapsed();
                    }
                    break;

                default:
                    return base.DecodeReceivedCommandBlock(data);
            }
            return true;
        }

        /// <summary>
        /// Reads 5 bytes: the gesture type at startIndex, x at +1..+2 and y at +3..+4. Example:
        /// startIndex 9 reads the type from 9, x from 10 and y from 12.
        /// </summary>
        Gesture CreateGesture(DataPackageView pack, int startIndex)
        {
            GestureType type = (GestureType)pack[startIndex];
            Point location = new Point((int)CommandBlock.GetUShort(pack, startIndex + 1), (int)CommandBlock.GetUShort(pack, startIndex + 3));
            return new Gesture(type, location);
        }

        #region Group index to group resolver

        /// <summary>
        /// Dictionary.Add throws ArgumentException for an ID that is already mapped; GroupManager
        /// only calls this after GetGroup has found the ID free.
        /// </summary>
        internal void GroupAssigned(ListGroup group)
        {
            _groups.Add((ushort)group.Group.GroupId, group);
        }

        /// <summary>
        /// Removing an ID that is not mapped has no effect.
        /// </summary>
        internal void GroupReleased(ListGroup group)
        {
            _groups.Remove((ushort)group.Group.GroupId);
        }

        /// <summary>
        /// Returns null for an unknown ID instead of throwing, and GroupManager uses this to test
        /// whether an ID is free.
        /// </summary>
        internal ListGroup GetGroup(ushort groupId)
        {
            ListGroup retVal;
            _groups.TryGetValue(groupId, out retVal);
            return retVal;
        }

        #endregion

        #region class GroupManager

        class GroupManager : IGroupManager
        {
            readonly List _list;
            /// <summary>
            /// ushort arithmetic wraps from 0xFFFF back to 0. ID 0 is always mapped to the root, so
            /// the scan skips it like any used ID.
            /// </summary>
            ushort _nextId = 1; // 0 is the root object

            public GroupManager(List list)
            {
                _list = list;
            }

            /// <summary>
            /// Probes IDs from _nextId, wrapping around, until it finds a free one; that ID is
            /// assigned and registered, and _nextId moves past it. Example: with 1 and 2 in use and
            /// _nextId at 1, it probes 1 and 2, assigns 3 and leaves _nextId at 4. Coming back to
            /// the starting ID throws.
            /// </summary>
            public void AssignGroupId(ListGroup group)
            {
                ushort startId = _nextId;

                do
                {
                    if(_list.GetGroup(_nextId) == null)
                    {
                        group.Group.GroupId = _nextId++;
                        _list.GroupAssigned(group);
                        return;
                    }

                    _nextId++;
                }
                while (startId != _nextId);

                throw new InvalidOperationException(string.Format("Can not get a new group Id, 0xffff groups already in use. For List {0}", _list));
            }

            /// <summary>
            /// Leaves _nextId unchanged, so a freed ID is reused only once the scan wraps around to
            /// it.
            /// </summary>
            public void ReleaseGroupId(ListGroup group)
            {
                _list.GroupReleased(group);
            }
        }
        #endregion


    }
}
