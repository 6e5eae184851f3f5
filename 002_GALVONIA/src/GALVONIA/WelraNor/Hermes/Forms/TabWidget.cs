using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using NLog;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.Resources;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Utils;
using GALVONIA.Utils;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    [WidgetTypeAttribute(WidgetType.TABWIDGET)]
    internal class TabWidget : Widget, IWidgetContainer
    {
        /// <summary>
        /// Default size of tab area
        /// </summary>
        internal const byte DefaultTabAreaSize = 20;

        EventHandler hw;

        /// <summary>
        /// This is a helper class to generate a command for signalizing
        /// that a tab was selected. EventActions can only handle commands,
        /// so it's a custom implementation of ICommand
        /// </summary>
        internal class TabSelectedCommand : Serialization.ISerialization, ICommand
        {
            #region Variables

            /// <summary>
            /// Same opcode that DecodeReceivedCommandBlock handles as a tab-selected event; the raw
            /// data is only this single byte.
            /// </summary>
            const byte _selectedCmd = 0x30;
            byte[] _rawData = new byte[] { _selectedCmd };

            #endregion


            #region Properties

            // (the protocol layer doesn't implement this function)
            public byte[] RawData
            {
                get { return _rawData; }
                set { throw new NotSupportedException(); }
            }

            /// <summary>
            /// Length of data in bytes
            /// </summary>
            public int RawDataLength
            {
                get { return _rawData.Length; }
            }

            #endregion


            #region methods

            /// <summary>
            /// Restore object data from specified xml node
            /// </summary>
            /// <param name="node">Xml node for initializing object</param>
            /// <returns>true, if init was successful</returns>
            public bool InitFromXmlNode(System.Xml.XmlElement node)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            /// <summary>
            /// serializes object data and child object data to xml node
            /// </summary>
            /// <param name="bEncodeBinToBase64">true, if binary data must be base64 encoded before storing</param>
            /// <returns>Xml node containing object data. Null, if object could not be serialized.</returns>
            public System.Xml.XmlElement ToXmlNode(bool bEncodeBinToBase64)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            #endregion
        }


        public event EventHandler SelectedIndexChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { hw += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { hw -= value; }
        }
        ObjectChangeMonitor<TabPageCollection> _pages;
        ObjectChangeMonitor<byte> _selectedIndex;
        ObjectChangeMonitor<TabOrientation> _orientation;
        byte tabHeight = DefaultTabAreaSize;
        //Actions to be executed if the event loosefocus/gotfocus happened

        #region Constructors

        private static NLog.Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.Hermes.Forms.TabWidget");
        EventActions _selectedActions = null;

        public TabWidget(IWidgetContainer parent)
            : base(parent)
        {
            // Selected-event actions are built from the reset and add clicked-event commands; the
            // pending actions are appended at the end of GetCommandsInternal.
            _selectedActions = new EventActions(HermesFrontendCommand.RESET_CLICKED_EVENT, HermesFrontendCommand.ADD_CLICKED_EVENT_BLOCK);
            _pages = new ObjectChangeMonitor<TabPageCollection>(OnModifiedObject, new TabPageCollection(this));
            _selectedIndex = new ObjectChangeMonitor<byte>(OnModifiedObject, 0);
            _orientation = new ObjectChangeMonitor<TabOrientation>(OnModifiedObject, TabOrientation.VERTICAL_RIGHT);
        }

        internal TabWidget(IWidgetContainer parent, int id, string name)
            : base(parent, id, name)
        {
            _selectedActions = new EventActions(HermesFrontendCommand.RESET_CLICKED_EVENT, HermesFrontendCommand.ADD_CLICKED_EVENT_BLOCK);
            _pages = new ObjectChangeMonitor<TabPageCollection>(OnModifiedObject, new TabPageCollection(this));
            _selectedIndex = new ObjectChangeMonitor<byte>(OnModifiedObject, 0);
            _orientation = new ObjectChangeMonitor<TabOrientation>(OnModifiedObject, TabOrientation.VERTICAL_RIGHT);

        }

        #endregion



        #region Properties

        /// <summary>
        /// Available tab pages of widget
        /// </summary>
        public TabPageCollection Pages { get { return _pages.Value; } }

        /// <summary>
        /// Index of the selected tab page
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex.Value; }
            set
            {

                // Only indexes of existing pages or 255 are stored; 255 is kept as the selected
                // index and also drops every pending select-tab command instead of queuing one.
                if ((value < _pages.Value.Count) || (value == 255))
                    _selectedIndex.Value = (byte)value;
                if (value == 255)
                    RemoveSelectTabPageCommand();
                else if (value < _pages.Value.Count)
                    SelectTabPage((byte)value);
                else
                    throw new ArgumentOutOfRangeException("The value " + value.ToString() + " is not an existing / selectable index in the tab pages. (allowed from 0 to " + _pages.Value.Count.ToString() + ")");
            }
        }

        /// <summary>
        /// Orientation of tab widget
        /// </summary>
        public TabOrientation Orientation
        {
            get { return _orientation.Value; }
            set
            {
                _orientation.Value = value;
                SetOrientation(value);
            }
        }

        /// <summary>
        /// Height for each tap in pixel
        /// </summary>
        public byte TabHeight
        {
            get { return tabHeight; }
            set
            {
                if (tabHeight != value)
                {
                    // The command is queued only when the value changes; the new height is stored
                    // after it is queued.
                    SetTabAreaSize(value);
                    tabHeight = value;
                }
            }
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Closes the TabWidget and all of its children
        /// </summary>
        public override void Destroy()
        {
            // Pages are destroyed from last to first so the loop stays valid if destroying a page
            // removes it from the collection.
            for (int i = Pages.Count - 1; i > -1; i--)
                Pages[i].Destroy();
            base.Destroy();
        }

        #endregion

        #region Methods

        internal override bool DecodeReceivedCommandBlock(Commands.ICommandBlock data)
        {
            if (ID != data.ID)
                return false;

            DataPackageView viewCommandData = data.CommandData;
            byte navigator = viewCommandData[0];

            switch (navigator)
            {
                // Tab-selected event from the device: byte 1 is the page index. The index is
                // applied and handlers are called only when at least one handler is attached;
                // otherwise the event is ignored but still reported as handled.
                case 0x30:			// Tab selected
                    if (hw != null)
                    {
                        // This goes through the SelectedIndex setter, so it also queues a select
                        // command and throws if the index is not an existing page or 255.
                        SelectedIndex = viewCommandData[1];
                        hw(this, EventArgs.Empty);
                    }
                    break;
            }
            // Returns true for any block whose ID matches this widget, even if the opcode is not
            // recognised.
            return true;
        }

        /// <summary>
        /// Parses command from specified data buffer
        /// </summary>
        /// <param name="data">buffer, where command is stored</param>
        /// <param name="startPos">position in buffer, where command should start</param>
        /// <param name="endPos">position after command, if command could be found, otherwise unchanged</param>
        /// <param name="res">resources</param>
        /// <returns>true, if command could be found</returns>
        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, IResources res)
        {
            // The base class gets the first chance; only opcodes it does not recognise are tried
            // here.
            bool bRes = base.ParseCommand(data, startPos, out endPos, res);
            if (!bRes)
            {
                byte tabIndex = 0;

                endPos = startPos;
                try
                {
                    _logger.Debug("ParseCommand - Parsing command " + data[endPos].ToString("X2"));
                    switch ((HermesFrontendCommand)data[endPos++])
                    {
                        case HermesFrontendCommand.TABWIDGET_ADD_TABPAGE:
                            {
                                string tabText = CommandBlock.GetText(data, endPos, out endPos);
                                Pages.Add(tabText);
                                bRes = true;
                            }
                            break;
                        case HermesFrontendCommand.TABWIDGET_CREATE_WIDGET_IN_TABPAGE:
                            {
                                // Page index byte, 16-bit widget ID, widget type byte and name, in
                                // this order; the new child is created inside the addressed page.
                                TabPage tp = Pages[data[endPos++]];
                                ushort id = CommandBlock.GetUShort(data, ref endPos);
                                WidgetType type = (WidgetType)data[endPos++];
                                string name = CommandBlock.GetText(data, endPos, out endPos);
                                Widget w = CompositeWidget.CreateChild(tp, id, type, name);
                            }
                            bRes = true;
                            break;
                        case HermesFrontendCommand.TABWIDGET_SELECT_TABPAGE:
                            SelectedIndex = data[endPos++];
                            bRes = true;
                            break;
                        case HermesFrontendCommand.TABWIDGET_SET_ORIENTATION:
                            Orientation = (TabOrientation)data[endPos++];
                            bRes = true;
                            break;
                        case HermesFrontendCommand.TABWIDGET_SET_TABSIZE:
                            tabIndex = data[endPos++];
                            // Set width of tab
                            Pages[tabIndex].TabWidth = CommandBlock.GetShort(data, ref endPos);
                            bRes = true;
                            break;
                        case HermesFrontendCommand.TABWIDGET_SET_TABTEXT:
                            tabIndex = data[endPos++];
                            // Set text of tab
                            Pages[tabIndex].Text = CommandBlock.GetText(data, endPos, out endPos);
                            bRes = true;
                            break;
                        case HermesFrontendCommand.TABWIDGET_SET_TABICON:
                            tabIndex = data[endPos++];
                            // Set icon of tab
                            Pages[tabIndex].Icon = new Image(CommandBlock.GetUShort(data, ref endPos));
                            bRes = true;
                            break;
                        case HermesFrontendCommand.TABWIDGET_CLEAR_TABICON:
                            tabIndex = data[endPos++];
                            // Clears icon of tab
                            Pages[tabIndex].Icon = null;
                            bRes = true;
                            break;
                        default:
                            // Unknown opcode: the position is moved back to the start so endPos is
                            // left unchanged and false is returned.
                            endPos--;
                            break;
                    }
                }
                catch (Exception e)
                {
                    _logger.Fatal("ParseCommand - The command cannot be parsed --> ex=" + e.ToString());
                    // Any failure while reading, such as an index past the end of the buffer or a
                    // missing page, is logged and rethrown wrapped with this widget.
                    throw new ParseWidgetException(this, "The command cannot be parsed --> TabWidget", e);
                }
            }
            return bRes;
        }

        /// <summary>
        /// The commands created by the greeting mechanism and the widget itself (and all of its children!).
        /// </summary>
        /// <param name="clear"></param>
        /// <returns>Finished command for the protocol layer</returns>
        internal override ICommand GetCommands(bool clear)
        {
            /*
                Darf eigentlich so nicht passieren. Bei Logon werden:
                1) die die Commands zum Erstellen des TabWidget erzeugt.
                2) Die Commands, die sich während des Programmlaufes ergeben
                   gesendet
             * 
             *  Daher versuche ich die Commands so zu genenrieren, wie sie bei Logon geschehen. Ich
             *  denk, das rettet die Anwendung vor den Fehlern
             */

            ICommandList cmds = ProtocolLayer.ProtocolFactory.CreateCommandList();
            // Widget-level commands come first, then each page's commands in page order, so the
            // tab widget exists before its pages are filled.
            ICommand cmd = base.GetCommands(clear);
            if (cmd != null)
                cmds.Add(cmd);

            for (int i = 0; i < Pages.Count; i++)
            {
                cmd = Pages[i].GetCommands(clear);
                if (cmd != null)
                    cmds.Add(cmd);
            }
            return cmds;
        }

        internal override ICommandList GetCommandsInternal(bool clear)
        {
            ICommandList cmds = ProtocolLayer.ProtocolFactory.CreateCommandList();

            if (_addCommands.Count > 0)
            {

                List<ICommand> commands = new List<ICommand>();
                List<ICommand> addTabPageCommands = new List<ICommand>();
                bool bSelectFound = false;
                // Walks the pending add commands from newest to oldest and rebuilds the order by
                // inserting at the front, so the kept commands stay in their original sequence.
                for (int i = _addCommands.Count - 1; i > -1; i--)
                {
                    bool bAddCommand = false;
                    // Search, if more than one creation command was generated
                    HermesFrontendCommand cmd = (HermesFrontendCommand)_addCommands[i].RawData[0];
                    byte tabPageIndex = _addCommands[i].RawData[1];
                    if (cmd == HermesFrontendCommand.TABWIDGET_REMOVE_TABPAGE)
                    {
                        // Every remove is kept: removes at the same index each drop a different
                        // page, because the following pages move down after each remove.
                        bAddCommand = false;

                    }
                    else if (cmd == HermesFrontendCommand.TABWIDGET_SET_TABSIZE || cmd == HermesFrontendCommand.TABWIDGET_SET_TABTEXT)
                    {
                        // Tab size and tab text commands are always flagged here, so they never
                        // reach the list that is sent.
                        bAddCommand = true;
                    }
                    else if (cmd == HermesFrontendCommand.TABWIDGET_SELECT_TABPAGE)
                    {
                        // Scanning backwards, the first select command seen is the newest and is
                        // kept; every older select is flagged and dropped, so at most one select
                        // is sent.
                        bAddCommand = bSelectFound;
                        bSelectFound = true;
                    }
                    else if (cmd == HermesFrontendCommand.TABWIDGET_ADD_TABPAGE)
                    {
                        // Add-tab-page commands are moved into their own list, which goes out
                        // before all other commands so pages exist before anything refers to them
                        // by index.
                        bAddCommand = true;
                        addTabPageCommands.Insert(0, _addCommands[i]);
                    }

                    if (!bAddCommand)
                        commands.Insert(0, _addCommands[i]);
                }

                // Add-page commands first, then the remaining kept commands, then the set commands
                // and finally the selected-event actions.
                cmds.Add(addTabPageCommands);
                cmds.Add(commands);

                if (clear)
                    _addCommands.Clear();

            }

            if (_setCommands.Count > 0)
            {
                cmds.Add(_setCommands.Values);
                if (clear)
                    _setCommands.Clear();
            }

            ICommandList cmdsAction = _selectedActions.GetCommands(clear);
            if (cmdsAction != null)
                cmds.Add(cmdsAction);

            return cmds;
        }

        /// <summary>
        /// The command cannot be deleted, because it will confuse the mechanism, delivering
        /// a mm that the added tabpage has no spezialities (size, icon or name)
        /// </summary>
        internal bool RemoveAllTabPageCommands(byte indexRemovedTabPage)
        {
            bool removeAddOrSetCommand = false;

            // Add-page commands are assumed to have created the last pages in order, so counting
            // them back from Pages.Count gives each one's page index. With 3 pages and two pending
            // adds, the newest add is page 2 and the older one is page 1.
            int highestTabPageIndex = Pages.Count;

            for (int i = _addCommands.Count - 1; i > -1; i--)
            {
                HermesFrontendCommand cmd = (HermesFrontendCommand)_addCommands[i].RawData[0];
                if (cmd == HermesFrontendCommand.TABWIDGET_ADD_TABPAGE)
                {
                    highestTabPageIndex -= 1;
                    // Only the add command that created the removed page is dropped; pending
                    // removes of that index are dropped too. Returns true only if an add was
                    // found.
                    if (highestTabPageIndex == indexRemovedTabPage)
                    {
                        _addCommands.RemoveAt(i);
                        removeAddOrSetCommand = true;
                    }
                }
                else if (cmd == HermesFrontendCommand.TABWIDGET_REMOVE_TABPAGE)
                {
                    byte removedIndex = _addCommands[i].RawData[1];
                    if (removedIndex == indexRemovedTabPage)
                        _addCommands.RemoveAt(i);
                }
            }
            return removeAddOrSetCommand;
        }

        /// <summary>
        /// Removes all comands which will select a tab page
        /// </summary>
        private void RemoveSelectTabPageCommand()
        {
            for (int i = _addCommands.Count - 1; i > -1; i--)
            {
                HermesFrontendCommand cmd = (HermesFrontendCommand)_addCommands[i].RawData[0];
                if (cmd == HermesFrontendCommand.TABWIDGET_SELECT_TABPAGE)
                    _addCommands.RemoveAt(i);
            }
        }

        internal void ChangeIndexOfTabPage(byte oldIndex, byte newIndex)
        {
            int highestTabPageIndex = Pages.Count;
            // Only pending remove commands are re-pointed from the old index to the new one; the
            // command's byte array is changed in place and then assigned back.
            for (int i = _addCommands.Count - 1; i > -1; i--)
            {
                HermesFrontendCommand cmd = (HermesFrontendCommand)_addCommands[i].RawData[0];
                if (cmd == HermesFrontendCommand.TABWIDGET_REMOVE_TABPAGE)
                {
                    if (_addCommands[i].RawData[1] == oldIndex)
                    {
                        byte[] val = _addCommands[i].RawData;
                        val[1] = newIndex;
                        _addCommands[i].RawData = val;
                    }
                }
            }

        }

        /// <summary>
        /// Will remove all TabPageAdd Commands and regenerate the required commands
        /// </summary>
        internal void ResortTabPages()
        {
            // Remove all add commands of tabpages
            int i = _addCommands.Count - 1;
            for (; i > -1; i--)
            {
                if (_addCommands[i].RawData[0] == (byte)HermesFrontendCommand.TABWIDGET_ADD_TABPAGE)
                    _addCommands.RemoveAt(i);
            }
            // regenerate them
            i = Pages.Count - 1;
            // Pages are walked from the last to the first and each add is inserted at the front,
            // so the add commands end up in page order ahead of all other pending commands. With
            // pages A, B, C the list starts with add A, add B, add C.
            for (; i > -1; i--)
                // The new tabpage has to be in front of all loaded tabpage, because else it
                // will be the first tabpage (e.g. when loading and then creating a new tabpage
                // the new tabpage will be the (0) index)
                _addCommands.Insert(0, ProtocolFactory.CreateCommand(CreateAddTabPageCommand(Pages[i].Text)));
        }

        internal void SetOrientation(TabOrientation orientation)
        {
            AddSetCommand(CreateSetOrientationCommand(orientation));
        }

        private void SelectTabPage(byte tabIndex)
        {
            AddAddCommand(CreateSelectTabPageCommand(tabIndex));
        }

        internal void SetTabText(byte tabIndex, string tabText)
        {
            AddAddCommand(CreateSetTabTextCommand(tabIndex, tabText));
            Pages[tabIndex].Text = tabText;
        }

        internal void SetTabIcon(byte tabIndex, Image idIcon)
        {
            AddAddCommand(CreateSetTabIconCommand(tabIndex, idIcon));
            Pages[tabIndex].Icon = idIcon;
        }

        internal void ClearTabIcon(byte tabIndex)
        {
            AddAddCommand(CreateClearTabIconCommand(tabIndex));
            Pages[tabIndex].Icon = null;
        }

        internal void SetTabWidth(byte tabIndex, short tabWidth)
        {
            AddAddCommand(CreateSetTabWidthCommand(tabIndex, tabWidth));
            Pages[tabIndex].TabWidth = tabWidth;
        }

        internal void SetTabAreaSize(byte tabAreaSize)
        {
            AddSetCommand(CreateSetTabAreaSizeCommand(tabAreaSize));
        }

        internal static IList<byte> CreateSetOrientationCommand(TabOrientation orientation)
        {
            return new List<byte>() { (byte)HermesFrontendCommand.TABWIDGET_SET_ORIENTATION, (byte)orientation };
        }

        internal static IList<byte> CreateAddTabPageCommand(string tabText)
        {
            List<byte> retValue = new List<byte>();
            retValue.Add((byte)HermesFrontendCommand.TABWIDGET_ADD_TABPAGE);
            CommandBlock.AddText(retValue, tabText);
            return retValue;
        }

        internal static IList<byte> CreateRemoveTabPageCommand(byte tabIndex)
        {
            return new List<byte>() { (byte)HermesFrontendCommand.TABWIDGET_REMOVE_TABPAGE, tabIndex };
        }

        internal static IList<byte> CreateSelectTabPageCommand(byte tabIndex)
        {
            return new List<byte>() { (byte)HermesFrontendCommand.TABWIDGET_SELECT_TABPAGE, tabIndex };
        }

        internal static IList<byte> CreateSetTabTextCommand(byte tabIndex, string tabText)
        {
            List<byte> retValue = new List<byte>();
            retValue.Add((byte)HermesFrontendCommand.TABWIDGET_SET_TABTEXT);
            retValue.Add(tabIndex);
            CommandBlock.AddText(retValue, tabText);
            return retValue;
        }

        internal static IList<byte> CreateSetTabWidthCommand(byte tabIndex, short tabWidth)
        {
            List<byte> retValue = new List<byte>();
            retValue.Add((byte)HermesFrontendCommand.TABWIDGET_SET_TABSIZE);
            retValue.Add(tabIndex);
            CommandBlock.AddInt16(tabWidth, retValue);
            return retValue;
        }

        internal static IList<byte> CreateSetTabAreaSizeCommand(byte tabAreaSize)
        {
            // The tab area size is sent with the TABWIDGET_SET_TAB_AREA_SIZE opcode and a single byte, so
            // sizes are limited to 0 to 255.
            return new List<byte>() { (byte)HermesFrontendCommand.TABWIDGET_SET_TAB_AREA_SIZE, tabAreaSize };
        }

        internal static IList<byte> CreateSetTabIconCommand(byte tabIndex, Image idIcon)
        {
            List<byte> retValue = new List<byte>();
            retValue.Add((byte)HermesFrontendCommand.TABWIDGET_SET_TABICON);
            retValue.Add(tabIndex);
            // The icon ID is written as a 16-bit value; idIcon must not be null.
            CommandBlock.AddShort((ushort)idIcon.ID, retValue);
            return retValue;
        }

        internal static IList<byte> CreateClearTabIconCommand(byte tabIndex)
        {
            return new List<byte>() { (byte)HermesFrontendCommand.TABWIDGET_CLEAR_TABICON, tabIndex };
        }

        #endregion

        #region IWidgetContainer Members

        internal System.Drawing.Size ClientAreaSize
        {
            get
            {
                // In horizontal mode the tab strip takes TabHeight from the height, otherwise from
                // the width. A 200x100 widget with the default tab height of 20 gives 200x80
                // horizontally and 180x100 otherwise.
                if ((TabOrientation)_orientation == TabOrientation.HORIZONTAL)
                    return new System.Drawing.Size(Width, Height - TabHeight);
                return new System.Drawing.Size(Width - TabHeight, Height);
            }
        }
        internal EventActions OnSelectedActions { get { return _selectedActions; } }

        void IWidgetContainer.AddChild(Widget widget)
        {
            throw new NotSupportedException();
        }

        void IWidgetContainer.RemoveChild(Widget widget)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Helper

        internal void AddCreateTabPageCommand(string tabText)
        {
            AddAddCommand(CreateAddTabPageCommand(tabText));
        }
        #endregion
    }
 }
