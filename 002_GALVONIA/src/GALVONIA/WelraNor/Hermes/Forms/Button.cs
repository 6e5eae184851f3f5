/*
 * A button widget with a text label, an optional icon, a Click event and a list of actions to run
 * when it is clicked. ParseCommand reads incoming command bytes, but only after the base text
 * parser has declined them. It can set or clear the icon, append click-action blocks or reset
 * them. GetCommandsInternal turns pending changes back into outgoing commands. Events from the
 * frontend arrive through DecodeReceivedCommandBlock. IsPostback adds or removes one cached event
 * item, which sends a DO_POSTBACK command to the ID of the nearest enclosing Form.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Serialization;
using GALVONIA.Utils;
using GALVONIA.WelraNor.Hermes.Resources;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    [WidgetType(WidgetType.BUTTON)]
    internal class Button : TextWidgetBase
    {
        #region [Events]
        public event EventHandler Click;
        #endregion Events

        #region Instance Contructors
        public Button ( IWidgetContainer parent ) : base( parent ) {
            // The icon starts as null, so a new button has no icon, and each change to it is
            // reported through OnModifiedObject.
            _icon = new ObjectChangeMonitor<GALVONIA.WelraNor.Hermes.Resources.Image>(new ObjectChangeMonitor<GALVONIA.WelraNor.Hermes.Resources.Image>.ModifiedDelegate(OnModifiedObject), null);
        }
        /// <summary>
        /// CompositeWidget.CreateChild uses this constructor when it builds a button from a
        /// CREATE_WIDGET command; the icon setup matches the public constructor.
        /// </summary>
        internal Button ( IWidgetContainer parent, int id, string name ) : base( parent, id, name )
        {
            _icon = new ObjectChangeMonitor<GALVONIA.WelraNor.Hermes.Resources.Image>(new ObjectChangeMonitor<GALVONIA.WelraNor.Hermes.Resources.Image>.ModifiedDelegate(OnModifiedObject), null);
        }
        #endregion Instance Contructors

        private ObjectChangeMonitor<GALVONIA.WelraNor.Hermes.Resources.Image> _icon;
        /// <summary>
        /// The setter only updates the monitor and queues nothing itself; GetCommandsInternal later
        /// reads the monitor's change flag to emit SET_ICON or CLEAR_ICON.
        /// </summary>
        public GALVONIA.WelraNor.Hermes.Resources.Image Icon
        {
            get
            {
                return _icon.Value;
            }
            set
            {
                _icon.Value = value;
            }
        }
        #region Internal Methods
        /// <summary>
        /// Returns false for a block addressed to another ID, so a container keeps searching its
        /// children. It returns true for any event code addressed to this button, including codes
        /// it ignores. The first byte of the command data is the event code.
        /// </summary>
        internal override bool DecodeReceivedCommandBlock(Commands.ICommandBlock data)
        {
            if( ID != data.ID ) return false;
            DataPackageView commandData = data.CommandData;
            switch ((HermesFrontendEvent)commandData[0])
            {
                case HermesFrontendEvent.CLICKED:
                    // Click is raised with empty EventArgs, and only when at least one handler is
                    // subscribed.
                    if (Click != null) Click(this, new EventArgs());
                    break;
                default:
                    break;
            }
            return true;
        }
        #endregion Internal Methods


        /// <summary>
        /// Parses the hermes command.
        /// </summary>
        /// <param name="data">Byte Buffer</param>
        /// <param name="startPos">Position in the buffer from where to start</param>
        /// <param name="endPos">Position in the buffer where the code ends</param>
        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, Resources.IResources res)
        {
            // The base parser handles text and alignment, and it gets the first chance at the
            // bytes; button codes are tried from startPos only if it declines.
            bool parsed = base.ParseCommand(data, startPos, out endPos, res);
            if (!parsed)
            {
                endPos = startPos;
                try
                {
                    // The post-increment reads the opcode and moves endPos past it.
                    switch ((HermesFrontendCommand)data[endPos++])
                    {
                        case HermesFrontendCommand.SET_ICON:
                            // A two-byte icon ID follows the opcode, and the ref overload of
                            // GetUShort advances endPos past it.
                            Icon = new Resources.Image(CommandBlock.GetUShort(data, ref endPos));
                            parsed = true;
                            break;
                        case HermesFrontendCommand.ADD_CLICKED_EVENT_BLOCK:
                            // Reading postBackEvent here builds the postback item, so this throws
                            // if the button has no Form ancestor. The action parser's result
                            // becomes the result of this method.
                            parsed = OnClickedActions.Parse(data, endPos, postBackEvent, out endPos);                           
                            break;
                        case HermesFrontendCommand.CLEAR_ICON:
                            Icon = null;
                            parsed = true;
                            break;
                        case HermesFrontendCommand.RESET_CLICKED_EVENT:
                            OnClickedActions.Clear();
                            parsed = true;
                            break;
                        default:
                            // For an unknown opcode, endPos is stepped back to startPos and false
                            // is returned, which lets the caller try another parser.
                            endPos--;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including reading past the end of data, is wrapped together
                    // with this widget.
                    throw new ParseWidgetException( this, "The command cannot be parsed --> Button", ex );
                }
            }
            return parsed;
        }

        /// <summary>
        /// Output order is the base commands, then the click-action commands, then the icon
        /// command. For example, an icon with ID 5 yields SET_ICON followed by the 16-bit value 5.
        /// With clear false the icon change stays pending, and a removed icon emits nothing.
        /// </summary>
        internal override GALVONIA.WelraNor.Utils.ICommandList GetCommandsInternal(bool clear)
        {
            GALVONIA.WelraNor.Utils.ICommandList retVal = base.GetCommandsInternal(clear);

            GALVONIA.WelraNor.Utils.ICommandList actionsCommands = OnClickedActions.GetCommands(clear);
            if (actionsCommands != null) retVal.Add(actionsCommands);

            if (_icon.IsChanged)
            {
                if (_icon.Value != null)
                {
                    // The ID is cast to 16 bits to match the two-byte field that ParseCommand
                    // reads back.
                    retVal.Add(ProtocolLayer.ProtocolFactory.CreateCommand(CreateSetIconCommand((UInt16)_icon.Value.ID)));
                }

                else
                {
                    if (clear)
                    {
                        retVal.Add(ProtocolLayer.ProtocolFactory.CreateCommand(CreateClearIconCommand()));
                    }
                }
                // Changes are accepted only when clear is true, so repeated non-clearing calls
                // yield the same icon command.
                if (clear) _icon.AcceptChanges();
            }

            return retVal;
        }

        #region Button specific
        private void RemoveDoPostback()
        {
            // Any pending set command keyed by the DO_POSTBACK opcode byte is dropped.
            if (_setCommands.ContainsKey((byte)HermesFrontendCommand.DO_POSTBACK)) _setCommands.Remove((byte)HermesFrontendCommand.DO_POSTBACK);
        }
        private void DoPostback()
        {
            AddSetCommand((CreateSetDoPostbackCommand()));
        }
        #endregion

        #region [Private Methods]
        #region Internal Mehods
        #region Static Internal Methods
        /// <summary>
        /// Creates a command that triggers a postback when the button is clicked
        /// </summary>
        internal static IList<Byte> CreateSetDoPostbackCommand()
        {
            // This is a single opcode byte with no payload.
            return new List<byte>() { (byte)HermesFrontendCommand.DO_POSTBACK };
        }
        #endregion Static Internal Methods
        #region CreateCommands
        /// <summary>
        /// Creates a command to set the icon of the button
        /// </summary>
        /// <param name="idIcon">ID of icon</param>
        internal static IList<byte> CreateSetIconCommand(UInt16 idIcon)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)HermesFrontendCommand.SET_ICON);
            // The two-byte ID follows the opcode, in the byte order that CommandBlock defines.
            CommandBlock.AddShort(idIcon, bytes);
            return bytes;
        }
        private IList<Byte> CreateClearIconCommand()
        {
            return new byte[] { (byte)HermesFrontendCommand.CLEAR_ICON };
        }
        #endregion
        #endregion Internal Mehods
        #endregion [Private Methods]
        #region [Button - Command - Commands]
        /// <summary>
        /// A fixed one-byte command whose bytes cannot be replaced; both of its XML serialization
        /// members throw.
        /// </summary>
        internal class ButtonClickedCommand : GALVONIA.WelraNor.Utils.ICommand
        {
            #region private member
            const byte _clickedCmd = 0x01;
            byte[] _rawData = { _clickedCmd };
            #endregion

            #region ctor
            public ButtonClickedCommand ( ) { }
            #endregion
            #region ICommand Members

       
            public byte[] RawData
            {
                get { return _rawData; }
                // The setter throws, so the raw bytes stay fixed.
                set { throw new NotSupportedException(); }
            }

            public int RawDataLength
            {
                get { return _rawData.Length; }
            }

            #endregion

            #region ISerialization Members


            public bool InitFromXmlNode ( System.Xml.XmlElement node )
            {
                throw new Exception( "The method or operation is not implemented." );
            }


            public System.Xml.XmlElement ToXmlNode ( bool bEncodeBinToBase64 )
            {
                throw new Exception( "The method or operation is not implemented." );
            }

            #endregion
        }
        #endregion [Button - Command - Commands]

        /// <summary>
        /// This field caches the postback event item and is null until the first successful access.
        /// </summary>
        EventItem postBackEventItem = null;
        /// <summary>
        /// Built lazily as a one-command list holding DO_POSTBACK, addressed to the frontend
        /// service and the ID of the nearest Form ancestor. If no Form is found it throws and
        /// caches nothing, so the next access tries again.
        /// </summary>
        EventItem postBackEvent
        {
            get
            {
                if (postBackEventItem == null)
                {
                    GALVONIA.WelraNor.Utils.ICommandList actionOut = ProtocolLayer.ProtocolFactory.CreateCommandList(1);
                    actionOut.Add(ProtocolLayer.ProtocolFactory.CreateCommand(CreateSetDoPostbackCommand()));

                    #region get formId, in Windows th eform can be Parent or grandparent.Parent
                    IWidgetContainer formContainer = this.Parent;
                    // The walk starts at the direct parent and stops at the first Form, or at null
                    // after the root.
                    while (formContainer != null)
                    {
                        if (formContainer is Form)
                        {
                            break;
                        }
                        formContainer = formContainer.Parent;
                    }
                    if (formContainer == null)
                        throw new Exception("Cannot set Postback in Button if it is not in a form!");
                    #endregion

                    postBackEventItem = new EventItem(HermesService.FRONTEND, ((Form)formContainer).ID, actionOut);
                }

                return postBackEventItem;
            }
        }
        /// <summary>
        /// Membership is tested against the single cached item, so even the getter throws outside a
        /// Form. The setter checks first, so the item is never added twice or removed when absent.
        /// </summary>
        public bool IsPostback
        {
            get
            {
                return OnClickedActions.Events.Contains(postBackEvent);
            }
            set
            {
                if (value)
                {
                    if (!IsPostback)
                    {
                        OnClickedActions.Events.Add(postBackEvent);
                    }
                }
                else
                {
                    if (IsPostback)
                    {
                        OnClickedActions.Events.Remove(postBackEvent);
                    }
                }
            }
        }

        #region Setting
        internal override System.Drawing.Size InitialSize
        {
            // A new button defaults to 70 by 30.
            get { return new System.Drawing.Size(70, 30); }
        }
        #endregion Setting

        EventActions _clickedActions = null;
        internal EventActions OnClickedActions
        {
            get
            {
                // Created on first use with the reset and add-block opcodes; ParseCommand clears
                // this list on RESET_CLICKED_EVENT.
                if (_clickedActions == null) _clickedActions = new EventActions(HermesFrontendCommand.RESET_CLICKED_EVENT, HermesFrontendCommand.ADD_CLICKED_EVENT_BLOCK);
                return _clickedActions;
            }
        }
    }
}
