/*
 * Keeps a widget's on-screen state (size, position, visibility, enablement, style, name) in local
 * fields and turns each real change into a frontend command that waits until it is collected and
 * sent. Each property setter checks the value, stores it in its change monitor and queues a set
 * command keyed by its command byte. GetCommands then packs the queued set and add commands into
 * one block addressed to the widget's ID. Data coming back goes through Parse and ParseCommand,
 * which apply each command through the same property setters, so incoming values are checked and
 * queued just like local changes. Derived widgets extend the parser and command queues through the
 * virtual members.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

using GALVONIA.Utils;
using GALVONIA.WelraNor.Devices.Hermes;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.Resources;
using GALVONIA.WelraNor;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    abstract class Widget : IWidget
    {
        #region widget specific constants
        /// <summary>
        /// Starting value of every widget's style monitor, set in Initialize.
        /// </summary>
        internal const String INITIAL_STYLE = "Default";
        /// <summary>
        /// Upper bound used by the Width and Left setters: a width may equal 272, but Left must
        /// stay below it.
        /// </summary>
        internal const int MAX_WIDTH_HERMES = 272;
        /// <summary>
        /// Upper bound used by the Height and Top setters: a height may equal 480, but Top must
        /// stay below it.
        /// </summary>
        internal const int MAX_HEIGHT_HERMES = 480;
        #endregion

        #region private variables
        IIDProvider _idProvider;
        // initial state
        String _name = "";

        /// <summary>
        /// Each geometry and state value sits in a monitor that is given OnModifiedObject as its
        /// callback when created in Initialize.
        /// </summary>
        ObjectChangeMonitor<int> _height;
        ObjectChangeMonitor<int> _width;
        ObjectChangeMonitor<int> _top;
        ObjectChangeMonitor<int> _left;
        internal ObjectChangeMonitor<Boolean> _visible;
        ObjectChangeMonitor<Boolean> _enabled;
        ObjectChangeMonitor<String> _style;

        internal IWidgetContainer _parent = null;
        IHermes _cmdBuilder = new HermesCommandBuilder();
        object _tag = null;

        /// <summary>
        /// Stays -1 when the constructor gets an ID outside the frontend range or no ID at all.
        /// </summary>
        internal int _ID = -1;
        #endregion

        #region internal Data
        /// <summary>
        /// Keyed by command byte, so a second command of the same kind replaces the first before
        /// sending; two size changes leave only the last SET_SIZE.
        /// </summary>
        internal Dictionary<Byte, ICommand> _setCommands = new Dictionary<byte, ICommand>();
        /// <summary>
        /// Holds commands in the order they were added, with no replacement; cleared only by
        /// GetCommandsInternal(true).
        /// </summary>
        internal List<ICommand> _addCommands = new List<ICommand>();

        ICreateWidgetCommand _createCmd = null;
        #endregion

        #region Widget specific code
        // Constructor
        internal Widget(IWidgetContainer parent)
        {
            // Runs before any derived constructor body, so the virtual initial visibility and size
            // are read from the derived type before its own fields are set.
            Initialize();

            if (parent != null)
                parent.AddChild(this);
        }
        internal Widget(IWidgetContainer parent, int id, string name)
        {
            Initialize();

            // Checked on the runtime type, so any derived class without either attribute cannot be
            // built through this constructor.
            if (WidgetTypeAttribute.GetAttribute(this.GetType()) == null && (FormTypeAttribute.GetAttribute(this.GetType()) == null)
                        )
                throw new NotSupportedException("Only widget with an assigned WidgetTypeAttribute or FormTypeAttribute are allowed.");

            _name = name;
            _parent = parent;

            // An ID outside the frontend range is ignored, leaving _ID at -1; an ID inside it goes
            // through the ID setter, which may also fill in an empty name.
            if (id >= HermesFrontendIDProvider.MIN_FRONTEND_ID && id <= HermesFrontendIDProvider.MAX_FRONTEND_ID)
                ID = id;

            // Name, parent and ID are all set first, so the container sees a fully set up child.
            if (Parent != null)
                Parent.AddChild(this);
        }

        /// <summary>
        /// Builds all monitors with their defaults: enabled true, position 0,0, size taken from
        /// InitialSize (70 by 20 unless overridden), style INITIAL_STYLE.
        /// </summary>
        private void Initialize()
        {
            _enabled = new ObjectChangeMonitor<Boolean>(OnModifiedObject, true);
            _visible = new ObjectChangeMonitor<Boolean>(OnModifiedObject, GetInitialVisibility());
            _left = new ObjectChangeMonitor<int>(OnModifiedObject, 0);
            _top = new ObjectChangeMonitor<int>(OnModifiedObject, 0);

            Size size = this.InitialSize;
            _height = new ObjectChangeMonitor<int>(OnModifiedObject, size.Height);
            _width = new ObjectChangeMonitor<int>(OnModifiedObject, size.Width);
            _style = new ObjectChangeMonitor<String>(OnModifiedObject, Widget.INITIAL_STYLE);
        }

        #endregion

        #region Access to IIDProvider
        internal virtual IIDProvider IDProvider
        {
            get
            {
                // Reading the provider before one has been assigned throws instead of returning
                // null.
                if (_idProvider == null)
                    throw new NotSupportedException("No IIDProvider have been specified during the construction of this object.");
                return this._idProvider;
            }
            set{ _idProvider = value; }
        }
        #endregion

        #region initial Widget Conditions
        /// <summary>
        /// Needs to be overridden if widget is not by default visible
        /// This method gets called in constructor, don't use members that
        /// are set in inherited constructors!
        /// </summary>
        /// <returns></returns>
        internal virtual bool GetInitialVisibility()
        {
            return true;
        }

        /// <summary>
        /// The default size when a widget is created. overwrite if needed
        /// This method gets called in constructor, don't use members that
        /// are set in inherited constructors!
        /// </summary>
        internal virtual Size InitialSize
        {
            get { return new Size(70, 20); }
        }


        #endregion

        #region ParEnt Handling
        /// <summary>
        /// If this widget is not contained by IWidgetContainer return null 
        /// (eg. form, context menu)
        /// </summary>
        public virtual IWidgetContainer Parent
        {
            get { return _parent; }
            internal set { _parent = value; }
        }

        #endregion

        #region Public interfaces
        /// <summary>
        /// Keypad ID 0x0001-7FFF, Form ID 0x8000-FFFF
        /// </summary>
        internal virtual int ID
        {
            get { return _ID; }
            // A widget with no name takes the decimal text of its ID; setting ID 32768 on an
            // unnamed widget names it "32768" and raises NameChanged.
            set
            {
                _ID = value;
                if (Name == String.Empty)
                    Name = _ID.ToString();
            }
        }

        public string Name
        {
            get { return _name; }
            internal set
            {
                // Nothing happens when the name is the same, so no event fires.
                if (_name != value)
                {
                    String oldName = _name;
                    _name = value;
                    // Keeps a create command that already exists in step with the new name before
                    // listeners are told.
                    if (CreateCmd != null)
                        CreateCmd.Name = _name;
                    OnNameChanged(oldName);
                }
            }
        }

        internal class NameChangedEventArgs : EventArgs
        {
            public String OldName = String.Empty;

            public NameChangedEventArgs(String oldName)
            {
                this.OldName = oldName;
            }
        }

        internal delegate void NameChangedEventHandler(object sender, NameChangedEventArgs e);
        NameChangedEventHandler _nameChanged = null;

        /// <summary>
        /// Occurs after the name of the widget has changed. 
        /// </summary>
        internal event NameChangedEventHandler NameChanged
        {
            add
            {
                this._nameChanged += value;
            }
            remove
            {
                this._nameChanged -= value;
            }
        }

        private void OnNameChanged(String oldName)
        {
            if (_nameChanged != null)
                _nameChanged(this, new NameChangedEventArgs(oldName));
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        internal void OnModifiedObject(object sender, object oldVal, object newVal)
        {
        }

        public virtual int Height
        {
            get { return _height.Value; }
            set
            {
                // Accepts 0 to 480 inclusive. Both current dimensions are queued together, since
                // SET_SIZE always carries width and height.
                if ((value > MAX_HEIGHT_HERMES) || (value < 0))
                    throw new ArgumentOutOfRangeException("Height", "The height must be between 0 and 0xFFFF.");
                if (_height.Value != value)
                {
                    _height.Value = value;
                    SetSize(Width, Height);
                }
            }
        }

        public virtual int Width
        {
            get { return _width.Value; }
            set
            {
                // Accepts 0 to 272 inclusive; a change queues a SET_SIZE holding the current
                // height as well.
                if ((value > MAX_WIDTH_HERMES) || (value < 0))
                    throw new ArgumentOutOfRangeException("Width", "The width must be between 0 and 0xFFFF.");
                if (_width.Value != value)
                {
                    _width.Value = value;
                    SetSize(Width, Height);
                }
            }
        }

        public int Top
        {
            get { return _top.Value; }
            set
            {
                // Accepts 0 to 479; a top of 480 is rejected even though a height of 480 is
                // allowed.
                if ((value >= MAX_HEIGHT_HERMES) || (value < 0))
                    throw new ArgumentOutOfRangeException("Top", "The top coordinate must be between 0 and 0xFFFF.");
                if (_top.Value != value)
                {
                    _top.Value = value;
                    SetLocation(Left, Top);
                }
            }
        }

        public int Left
        {
            get { return _left.Value; }
            set
            {
                // Accepts 0 to 271. A change queues SET_LOCATION with both coordinates.
                if ((value >= MAX_WIDTH_HERMES) || (value < 0))
                    throw new ArgumentOutOfRangeException("Left", "The left coordinate must be between 0 and 0xFFFF.");
                if (_left.Value != value)
                {
                    _left.Value = value;
                    SetLocation(Left, Top);
                }
            }
        }

        public virtual Boolean Visible
        {
            get { return _visible.Value; }
            set
            {
                if (_visible.Value != value)
                {
                    // The SHOW command is queued before the monitor takes the new value.
                    SetVisible(value);
					_visible.Value = value;
                }
            }
        }

		/// <summary>
		/// Set hermes internal visiblity to requested state.
		/// Needed to ensure that it gets actual visibility state specified by ->Hermes.Visible
		/// on Open() events (RecallState, changed Hermes.Visible, ...)
		/// </summary>
		/// <param name="visible"></param>
		internal void ForceVisible(bool visible)
		{
			_visible.ForceValue(visible);
		}

        public Boolean Enabled
        {
            get { return _enabled.Value; }
            set
            {
                // Stores the new state first, then queues ENABLE with 1 for true and 0 for false.
                if (_enabled.Value != value)
                {
                    _enabled.Value = value;
                    SetEnable(_enabled.Value);
                }
            }
        }

        public virtual string Style
        {
            get { return _style.Value; }
            set
            {
                // An equal style name queues nothing; a new one queues SET_STYLE with the text.
                if (value != _style.Value)
                {
                    _style.Value = value;
                    SetStyle(_style.Value);
                }
            }
        }

        /// <summary>
        /// A widget with no parent is left as it is; forms and other top-level widgets override or
        /// keep this no-op.
        /// </summary>
        public virtual void Destroy()
        {
            if (Parent != null)
            {
                IWidgetContainer tmpParent = Parent;
                // so destroy command will not be added to this widget itself
                // so modify wont be called which would result in NRE.
                Parent = null;
                tmpParent.RemoveChild(this);
            }
        }

        internal virtual ICommandBlock BuildDestroyCommand()
        {
            ICommandBlock destroyCmd = null;
            // Only widgets that have a create command get a DESTROY block; otherwise the result is
            // null and callers must allow for that.
            if (CreateCmd != null)
                destroyCmd = (ICommandBlock)HermesCommandBuilder.CreateCMDBlock(HermesService.FRONTEND, ID,
                        new byte[] { (Byte)HermesFrontendCommand.DESTROY });
            return destroyCmd;
        }

        internal virtual bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            // Only checks that the block is addressed to this widget's ID; derived classes add the
            // actual decoding.
            if (ID == data.ID)
                return true;
            return false;
        }
        #endregion

        #region AddCommand Queue handling
        internal virtual ICommand AddSetCommand(IList<byte> data)
        {
            // The first byte is the command code and serves as the dictionary key.
            Byte key = data[0];
            // Only writes a debug message; the DESTROY command is still stored.
            if ((HermesFrontendCommand)key == HermesFrontendCommand.DESTROY)
                Debug.WriteLine("You are not allowed to add the destroy command to the widgets set commands --> this is done in the parents .Detach");
            ICommand newCmd = ProtocolFactory.CreateCommand(data);
            //key should be unique scheme
            _setCommands[key] = newCmd;
            return newCmd;
        }
        internal virtual ICommand AddAddCommand(IList<byte> data)
        {
            ICommand cmd = ProtocolFactory.CreateCommand(data);
            AddAddCommand(cmd);
            return cmd;
        }

        internal void AddAddCommand(ICommand cmd)
        {
            _addCommands.Add(cmd);
        }

        internal virtual ICommand GetCommands(bool clear)
        {
            ICommandList commands = GetCommandsInternal(clear);
            // Returns null rather than an empty block when nothing is queued, so callers can skip
            // sending.
            if (commands.Count > 0)
                return HermesCommandBuilder.CreateCMDBlock(HermesService.FRONTEND, ID, commands);
            else
                return null;
        }

        internal virtual ICommandList GetCommandsInternal(bool clear)
        {
            // Set commands are added before add commands. With clear false both queues stay filled
            // and the same commands come back on the next call.
            ICommandList commands = ProtocolFactory.CreateCommandList();
            if (_setCommands.Count > 0)
            {
                commands.Add(_setCommands.Values);
                if (clear)
                    _setCommands.Clear();
            }

            if (_addCommands.Count > 0)
            {
                commands.Add(_addCommands);
                if (clear)
                    _addCommands.Clear();
            }
            return commands;
        }


        #endregion

        #region Private helper methodsa
        private void SetEnable(Boolean enable)
        {
            byte[] cmd = new byte[2];
            cmd[0] = (byte)HermesFrontendCommand.ENABLE;
            // Encoded as one byte, 1 for enabled and 0 for disabled.
            cmd[1] = (byte)(enable ? 1 : 0);
            AddSetCommand(cmd);
        }

        private void SetVisible(Boolean visible)
        {
            byte[] cmd = new byte[2];
            cmd[0] = (byte)HermesFrontendCommand.SHOW;
            cmd[1] = (byte)(visible ? 1 : 0);
            AddSetCommand(cmd);
        }

        private void SetSize(int width, int height)
        {
            // The setters already limit sizes to the display, so these checks only matter for
            // values passed in directly.
            if (width > 0xFFFF)
                throw new ArgumentOutOfRangeException("width", "width can only be a value from 0 to 0xFFFF");
            if (height > 0xFFFF)
                throw new ArgumentOutOfRangeException("height", "height can only be a value from 0 to 0xFFFF");

            // Layout: command byte, then width as a short at offsets 1-2, then height at offsets
            // 3-4.
            byte[] cmd = new byte[5];
            cmd[0] = (byte)HermesFrontendCommand.SET_SIZE;
            CommandBlock.SetShort((ushort)width, cmd, 1);
            CommandBlock.SetShort((ushort)height, cmd, 3);

            AddSetCommand(cmd);
        }

        private void SetLocation(int left, int top)
        {
            if (top > 0xFFFF)
                throw new ArgumentOutOfRangeException("width", "width can only be a value from 0 to 0xFFFF");
            if (left > 0xFFFF)
                throw new ArgumentOutOfRangeException("height", "height can only be a value from 0 to 0xFFFF");

            // Same five-byte layout as SET_SIZE, with left at offsets 1-2 and top at offsets 3-4.
            byte[] cmd = new byte[5];
            cmd[0] = (byte)HermesFrontendCommand.SET_LOCATION;
            CommandBlock.SetShort((ushort)left, cmd, 1);
            CommandBlock.SetShort((ushort)top, cmd, 3);
            AddSetCommand(cmd);
        }

        private void SetStyle(String styleName)
        {
            List<Byte> cmd = new List<Byte>();
            cmd.Add((byte)HermesFrontendCommand.SET_STYLE);
            // The style name is appended in the text encoding CommandBlock uses, which GetText
            // reads back in ParseCommand.
            CommandBlock.AddText(cmd, styleName);
            AddSetCommand(cmd);
        }
        #endregion

        #region Parsers
        /// <summary>
        /// Every received data from Hermes is parsed in this function.
        /// </summary>
        /// <param name="data"></param>
        internal void Parse(DataPackageView data, IResources res)
        {
            // Walks the data from offset 0, starting each command where the last one ended; for
            // SHOW 1 then ENABLE 0 the position moves 0, 2, 4 and stops.
            int endPos = 0;
            while (endPos < data.Count)
            {
                int newPos = 0;
                // The first command that no override recognizes stops parsing with an exception
                // naming its byte in hex and this widget's ID.
                if (ParseCommand(data, endPos, out newPos, res))
                    endPos = newPos;
                else
                    throw new ParseWidgetException(this, "Not able to Parse the Command " +
                        data[endPos].ToString("x") + " in the Widget with id " + this.ID);
            }
        }

        internal virtual bool ParseCommand(IList<byte> data, int startPos, out int endPos, IResources res)
        {
            // endPos is set before the try so the out parameter is assigned on every path.
            endPos = startPos;
            try
            {
                Byte key = data[endPos++];
                switch ((HermesFrontendCommand)key)
                {
                    case HermesFrontendCommand.DESTROY:
                        // Detaches from the parent through Destroy; no DESTROY command is queued
                        // here.
                        Destroy();
                        return true;

                    case HermesFrontendCommand.SHOW:
                        // Only a byte of exactly 1 means true; any other value hides the widget.
                        Visible = (data[endPos++] == 1);
                        return true;

                    case HermesFrontendCommand.ENABLE:
                        Enabled = (data[endPos++] == 1);
                        return true;

                    case HermesFrontendCommand.SET_SIZE:
                        // Width is applied before Height, and each setter queues a SET_SIZE. Both
                        // share the same key, so only the second one stays queued.
                        Width = CommandBlock.GetUShort(data, endPos); endPos += 2;
                        Height = CommandBlock.GetUShort(data, endPos); endPos += 2;
                        return true;

                    case HermesFrontendCommand.SET_LOCATION:
                        Left = CommandBlock.GetUShort(data, endPos); endPos += 2;
                        Top = CommandBlock.GetUShort(data, endPos); endPos += 2;
                        return true;

                    case HermesFrontendCommand.SET_STYLE:
                        // GetText moves endPos past the text it reads, so the next command starts
                        // right after the style name.
                        Style = CommandBlock.GetText(data, endPos, out endPos);
                        return true;
                    default:
                        // Moves endPos back to startPos so an overriding parser can read the same
                        // byte again as its own command.
                        endPos--;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Reading past the end of short data ends up here; the error is asserted in debug
                // builds and then thrown again wrapped.
                Debug.Assert(false, ex.ToString());
                throw new Exception("The command cannot be parsed --> HWidget", ex);
            }
            return false;
        }
        #endregion

        /// <summary>
        /// So created objects can be reused if already created on the device
        /// </summary>
        internal ICreateWidgetCommand CreateCmd
        {
            // Set once the widget exists on the device; the Name setter and BuildDestroyCommand
            // both depend on it being non-null.
            get { return _createCmd; }
            set { _createCmd = value; }
        }

        #region General Methods

        internal virtual Size GetClientSize()
        {
            // By default the client area is the whole widget; containers with borders or titles
            // can override this.
            return new Size(Width, Height);
        }
        #endregion

        public override string ToString()
        {
            // Joins the runtime type name, ID and name, giving for example "...-ID=5-Name=ok".
            return base.ToString() + "-ID=" + this.ID.ToString() + "-Name=" + this.Name;
        }
    }
}
