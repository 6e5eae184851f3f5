/*
 * A tab of a TabWidget that is itself a widget container: children added to it are queued as
 * creation commands tagged with the tab's index. Text, Icon and TabWidth each keep at most one
 * pending set command in the inherited queue, replacing any earlier one. Changing Index tells the
 * parent TabWidget and rewrites the index byte in the queued commands that carry it. Equality and
 * hashing rely on the parent, width and text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.Resources;
using Image = GALVONIA.WelraNor.Hermes.Resources.Image;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal class TabPage : SimpleContainer
    {
        /// <summary>
        /// This is also the starting _tabWidth, so setting TabWidth to 50 on a new page queues
        /// nothing.
        /// </summary>
        internal const int DefaultTabWidth = 50;
        private Image _icon;
        private string _text = string.Empty;
        private int _tabWidth = DefaultTabWidth;
        private int _tabIndex = -1;


        internal TabPage(TabWidget parent, int tabIndex)
            : base(parent, parent.IDProvider)
        {
            this.BuildCreateWidgetCmdDelegate = new BuildCreateWidgetCommand(this.BuildCreateWidgetCommand_Delegate);
            _tabIndex = tabIndex;
        }


        internal TabPage(TabWidget parent, int index, string text)
            : base(parent, parent.IDProvider)
        {
            this.BuildCreateWidgetCmdDelegate = new BuildCreateWidgetCommand(this.BuildCreateWidgetCommand_Delegate);
            _tabIndex = index;
            _text = text;
        }


        /// <summary>
        /// Icon and TabWidth go through their setters, so they queue commands when they differ from
        /// null and 50; text is stored directly and queues no set-text command.
        /// </summary>
        internal TabPage(TabWidget parent, int index, string text, Image icon, int tabWidth)
            : base(parent, parent.IDProvider)
        {
            this.BuildCreateWidgetCmdDelegate = new BuildCreateWidgetCommand(this.BuildCreateWidgetCommand_Delegate);
            _tabIndex = index;
            _text = text;
            this.Icon = icon;
            this.TabWidth = tabWidth;
        }


        internal int Index
        {
            get { return _tabIndex; }
            set
            {
                if (value != _tabIndex)
                {
                    // Values above 255 are rejected because the index is sent as a single byte.
                    if (value > 255)
                        throw new ArgumentOutOfRangeException("Index of TabPage exceeds maximum");
                    
                    // The parent is told using the old index, before _tabIndex changes.
                    this.Parent.ChangeIndexOfTabPage((byte)_tabIndex, (byte)value);

                    _tabIndex = value;

                    // update the page index inside the queued commands of this page
                    ChangeIndexInCommand(HermesFrontendCommand.TABWIDGET_CREATE_WIDGET_IN_TABPAGE, (byte)value);
                    ChangeIndexInCommand(HermesFrontendCommand.TABWIDGET_SET_TABTEXT, (byte)value);
                    ChangeIndexInCommand(HermesFrontendCommand.TABWIDGET_SET_TABICON, (byte)value);
                    ChangeIndexInCommand(HermesFrontendCommand.TABWIDGET_SET_TABSIZE, (byte)value);
                }
            }
        }


        public new TabWidget Parent
        {
            get { return (TabWidget)base.Parent; }
        }


        public Size ClientSize
        {
            // Each page reports the parent TabWidget's client area size.
            get { return this.Parent.ClientAreaSize; }
        }


        public virtual string Text
        {
            get { return _text; }
            set 
            {
                if (_text != value)
                {
                    _text = value;
                    // Dropping the earlier set-text command keeps only the newest text in the
                    // queue.
                    RemoveCommand(HermesFrontendCommand.TABWIDGET_SET_TABTEXT);
                    IList<byte> cmd = TabWidget.CreateSetTabTextCommand((byte)this.Index, value);
                    _commands.Add(ProtocolFactory.CreateCommand(cmd));
                }
            }
        }


        public Image Icon
        {
            get { return _icon; }
            set 
            {
                // Compared by reference, so assigning a different Image object queues a command
                // even if Equals would call the two equal.
                if ((object)_icon != (object)value)
                {
                    _icon = value;
                    RemoveCommand(HermesFrontendCommand.TABWIDGET_SET_TABICON);
                    IList<byte> cmd;

                    // Null queues a clear-icon command instead of a set-icon one.
                    if (value != null) cmd = TabWidget.CreateSetTabIconCommand((byte)this.Index, value);
                    else cmd = TabWidget.CreateClearTabIconCommand((byte)this.Index);

                    _commands.Add(ProtocolFactory.CreateCommand(cmd));
                }
            }
        }


        public virtual int TabWidth
        {
            get { return _tabWidth; }
            set 
            {
                if (_tabWidth != value)
                {
                    _tabWidth = value;
                    RemoveCommand(HermesFrontendCommand.TABWIDGET_SET_TABSIZE);
                    // The width is cast to short in an unchecked context, so 70000 would be sent
                    // as 4464.
                    IList<byte> cmd = TabWidget.CreateSetTabWidthCommand((byte)Index, (short)value);
                    _commands.Add(ProtocolFactory.CreateCommand(cmd));
                }
            }
        }


        /// <summary>
        /// Relies on each queued command holding its command ID in byte 0 and the tab index in byte
        /// 1; RawData is written back after the edit.
        /// </summary>
        private void ChangeIndexInCommand(HermesFrontendCommand cmdId, byte newIndex)
        {
            foreach (ICommand cmd in this._commands) 
            {
                byte[] cmdData = cmd.RawData;
                if (cmdData[0] == (byte)cmdId)
                {
                    cmdData[1] = newIndex;
                    cmd.RawData = cmdData;
                }
            }
        }


        /// <summary>
        /// Removes only the first matching command, and leaves the loop right after changing the
        /// list it is enumerating.
        /// </summary>
        private void RemoveCommand(HermesFrontendCommand cmdId)
        {
            foreach (ICommand cmd in this._commands)
            {
                byte[] cmdData = cmd.RawData;
                if (cmdData[0] == (byte)cmdId)
                {
                    _commands.Remove(cmd);
                    break;
                }
            }
        }


        /// <summary>
        /// Reads Index when the child is added; later Index changes reach queued commands only
        /// through ChangeIndexInCommand.
        /// </summary>
        private ICommand BuildCreateWidgetCommand_Delegate(Widget w)
        {
            return new CreateWidgetInTabPageCommand(this.Index, w);
        }


        public override void Destroy()
        {
            // Children are destroyed first, then the page removes itself from the parent's Pages.
            base.Destroy();

            this.Parent.Pages.Remove(this);
        }


        /// <summary>
        /// Equality compares index, width, text and parent, but not the icon.
        /// </summary>
        public override bool Equals(object obj)
        {
            TabPage tp = obj as TabPage;
            return
                tp != null &&
                tp.Index == this.Index &&
                tp.TabWidth == this.TabWidth &&
                string.Compare(tp.Text, this.Text, StringComparison.CurrentCulture) == 0 &&
                (object)tp.Parent == (object)this.Parent;
        }


        /// <summary>
        /// Index is left out, yet the hash stays consistent with Equals because equal pages share
        /// width, text under current-culture comparison, and parent.
        /// </summary>
        public override int GetHashCode()
        {
            return
                this.TabWidth ^
                (this.Text == null ? 0 : StringComparer.CurrentCulture.GetHashCode(this.Text)) ^
                this.Parent.ID;
        }
    }
}
