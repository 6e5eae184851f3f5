/*
 * Models a two-state button widget whose checked state and optional icon are held in change
 * monitors and turned into byte commands for the frontend. ParseCommand applies CHECK, SET_ICON
 * and CLEAR_ICON commands read from a byte list to the properties. DecodeReceivedCommandBlock
 * applies a click reported back by the frontend and raises Click. GetCommandsInternal turns the
 * monitored values, plus any clicked-event actions, back into commands. Setting Checked or Icon
 * writes through the monitors, which is how GetCommandsInternal later knows what changed.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Resources;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Serialization;
using System.Xml;
using GALVONIA.Utils;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// WidgetTypeAttribute.GetAttribute can read this tag back from the class to get TOGGLEBUTTON.
    /// </summary>
    [WidgetTypeAttribute(WidgetType.TOGGLEBUTTON)]
    internal class ToggleButton : TextWidgetBase
    {
        private EventActions _clickedActions = null;

        /// <summary>
        /// Created on first access with the reset and add-block clicked-event codes, so a button
        /// whose actions are never touched never allocates one.
        /// </summary>
        internal EventActions OnClickedActions
        {
            get
            {
                if (_clickedActions == null)
                    _clickedActions = new EventActions(HermesFrontendCommand.RESET_CLICKED_EVENT,
                        HermesFrontendCommand.ADD_CLICKED_EVENT_BLOCK);
                return _clickedActions;
            }
        }

        /// <summary>
        /// Starts false; its changed flag decides whether a CHECK command is emitted.
        /// </summary>
        private ObjectChangeMonitor<Boolean> _state;

        /// <summary>
        /// Starts null, meaning no icon; a non-null value is sent as SET_ICON with the image ID.
        /// </summary>
        private ObjectChangeMonitor<Image> _icon;

        public ToggleButton(IWidgetContainer parent)
            : base(parent)
        {
            // Both monitors report modifications to OnModifiedObject and start unchecked and
            // without an icon; the other constructor sets them up the same way.
            _state = new ObjectChangeMonitor<bool>(new ObjectChangeMonitor<bool>.ModifiedDelegate(OnModifiedObject), false);
             _icon = new ObjectChangeMonitor<Image>(new ObjectChangeMonitor<Image>.ModifiedDelegate(OnModifiedObject), null);
        }

        internal ToggleButton(IWidgetContainer parent, int id, string name)
            : base(parent, id, name) 
        {
            _state = new ObjectChangeMonitor<bool>(new ObjectChangeMonitor<bool>.ModifiedDelegate(OnModifiedObject), false);
             _icon = new ObjectChangeMonitor<Image>(new ObjectChangeMonitor<Image>.ModifiedDelegate(OnModifiedObject), null);
        }

        /// <summary>
        /// Fixed payload of the single byte 1, the same value DecodeReceivedCommandBlock treats as
        /// a click; RawData cannot be replaced, because its setter throws NotSupportedException.
        /// </summary>
        internal class StateChangedCommand : ICommand, ISerialization
        {
            private byte[] _rawData = new byte[] { 1 };
            private const byte _clickedCmd = 1;

            public byte[] RawData
            {
                get
                {
                    return _rawData;
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            public int RawDataLength
            {
                get
                {
                    return _rawData.Length;
                }
            }

            public bool InitFromXmlNode(XmlElement node)
            {
                throw new Exception("The method or operation is not implemented.");
            }

            public XmlElement ToXmlNode(bool bEncodeBinToBase64)
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        #region Methoden/Delegates


        public event EventHandler Click;

        public bool Checked
        {
            set
            {
                _state.Value = value;
            }
            get { return _state.Value; }
        }

        public Image Icon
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


        /// <summary>
        /// Two bytes: the CHECK code, then 1 for checked or 0 for unchecked, e.g. true gives
        /// {CHECK, 1}.
        /// </summary>
        internal static IList<byte> CreateCheckCommand(bool state)
        {
            return new List<byte>(new byte[] { (byte)HermesFrontendCommand.CHECK, (byte)(state ? 1 : 0) });
        }


        /// <summary>
        /// utility method to create the raw cmd data of a set icon command
        /// </summary>
        /// <param name="idIcon"></param>
        /// <returns></returns>
        internal static IList<Byte> CreateSetIconCommand(UInt16 idIcon)
        {
            List<Byte> data = new List<Byte>();

            // Format [CMD][ID Icon 2 byte]
            data.Add((byte)HermesFrontendCommand.SET_ICON);
            CommandBlock.AddShort(idIcon, data);
            return data;
        }

        private IList<Byte> CreateClearIconCommand()
        {
            return new Byte[] { (byte)HermesFrontendCommand.CLEAR_ICON }; ;
        }

        #endregion

        #region Methods from CommandBlock


        /// <summary>
        /// Returns false only when the block belongs to another widget ID; once the ID matches it
        /// returns true, even for a first byte it does not recognise.
        /// </summary>
        internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            if (!(ID == data.ID))
                return false;

            DataPackageView commands = data.CommandData;

            byte cmd = commands[0];

            switch (cmd)
            {
                // A click carries the new checked state in the second byte. The state is
                // mirrored into Checked whether or not a Click handler is attached.
                case 1:
                    Checked = (commands[1] != 0);
                    // Checked is already updated at this point, so a handler sees the new state.
                    if (Click != null)
                    {
                        Click(this, EventArgs.Empty);
                    }
                    break;
            }

            return true;
        }

        #endregion

        #region Methoden/Delegates


        /// <summary>
        /// The base class gets the first chance. Only when it rejects the command are the
        /// toggle-specific codes tried, with endPos reset to startPos and advanced past each byte
        /// consumed. Example: data {CHECK, 1} at startPos 0 sets Checked to true and leaves endPos
        /// at 2.
        /// </summary>
        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, IResources res)
        {
            bool ok = base.ParseCommand(data, startPos, out endPos, res);
            if (!ok)
            {
                endPos = startPos;
                try
                {
                    switch ((HermesFrontendCommand)data[endPos++])
                    {
                       
                        case HermesFrontendCommand.SET_ICON:
                            Icon = new Image(CommandBlock.GetUShort(data, ref endPos));
                            ok = true;
                            break;
                        case HermesFrontendCommand.CLEAR_ICON:
                            Icon = null;
                            ok = true;
                            break;

                        case HermesFrontendCommand.CHECK:
                            Checked = data[endPos++] != 0;
                            ok = true;
                            break;

                        default:
                            // Steps back over the unknown command byte, so endPos equals startPos
                            // and the result stays false.
                            endPos--;
                            break;
                    }
                }
                catch(Exception ex)
                {
                    // Errors such as reading past the end of a truncated command are rethrown
                    // wrapped together with this widget.
                    throw new ParseWidgetException(this, "The command cannot be parsed --> HToggleButton", ex);
                }
            }

            return ok;
        }


        /// <summary>
        /// With clear true it emits only what changed since the last accepted state and then
        /// accepts those changes. With clear false it emits the current state without resetting the
        /// monitors, and it skips values still at their defaults.
        /// </summary>
        internal override ICommandList GetCommandsInternal(bool clear)
        {
            ICommandList list = base.GetCommandsInternal(clear);
            ICommandList actions = OnClickedActions.GetCommands(clear);
            if (actions != null)
                list.Add(actions);



            if (_state.IsChanged || !clear)
            {
                // A full snapshot sends CHECK only when checked, since unchecked is the starting
                // state; an incremental call sends any change, including a change back to false.
                if (clear || _state.Value)
                {
                    list.Add(ProtocolFactory.CreateCommand(
                        CreateCheckCommand(_state.Value)));
                }
                if (clear)
                    _state.AcceptChanges();
            }


            if (_icon.IsChanged || !clear)
            {
                
                if (_icon.Value != null)
                {
                    list.Add(ProtocolFactory.CreateCommand(
                        CreateSetIconCommand((UInt16)_icon.Value.ID)));
                }
                else
                {
                    // Clearing the icon is only sent as a change; a snapshot with no icon sends
                    // nothing for it.
                    if (clear)
                    {
                        list.Add(ProtocolFactory.CreateCommand(
                            CreateClearIconCommand()));
                    }
                }
                if (clear)
                    _icon.AcceptChanges();
            }
            return list;
        }

        #endregion
    }
}
