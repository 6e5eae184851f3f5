/*
 * A checkbox widget whose check state and mode are each held in change monitors. Setting Checked
 * or Mode locally queues a CHECK or CHECKBOX_SET_TRISTATE_MODE set command. ParseCommand applies
 * the same two opcodes through those setters. DecodeReceivedCommandBlock takes CHECK_CHANGED
 * events and stores the reported state without queuing anything. The state may be INDETERMINATE
 * only when the mode is not NORMAL.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.Resources;

using GALVONIA.Utils;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    [WidgetType(WidgetType.CHECKBOX)]
    internal class CheckBox : Widget
    {
        #region Instance Constructors
        public CheckBox( IWidgetContainer parent ) : base( parent )
        {
            // A new checkbox starts UNCHECKED in NORMAL mode.
            _checked = new ObjectChangeMonitor<CheckBoxState>(new ObjectChangeMonitor<CheckBoxState>.ModifiedDelegate(OnModifiedObject), CheckBoxState.UNCHECKED);
            _mode = new ObjectChangeMonitor<CheckBoxMode>(new ObjectChangeMonitor<CheckBoxMode>.ModifiedDelegate(OnModifiedObject), CheckBoxMode.NORMAL);
        }
        internal CheckBox( IWidgetContainer parent, int id, string name ) : base( parent, id, name )        {
            _checked = new ObjectChangeMonitor<CheckBoxState>(new ObjectChangeMonitor<CheckBoxState>.ModifiedDelegate(OnModifiedObject), CheckBoxState.UNCHECKED);
            _mode = new ObjectChangeMonitor<CheckBoxMode>(new ObjectChangeMonitor<CheckBoxMode>.ModifiedDelegate(OnModifiedObject), CheckBoxMode.NORMAL);          
        }
        #endregion Instance Constructors
        #region Public Properties



        private ObjectChangeMonitor<CheckBoxState> _checked;
        public CheckBoxState Checked
        {
            get
            {
                return _checked.Value;
            }
            set 
            {
                // This rule is checked before the equality test, so assigning INDETERMINATE in
                // NORMAL mode always throws, even if that is already the value.
                if (value == CheckBoxState.INDETERMINATE && Mode == CheckBoxMode.NORMAL)
                    throw new ArgumentOutOfRangeException("value", "CheckBox with Mode <Normal> cannot have State <Indeterminate>!");

                // Assigning an equal value queues no command.
                if (value != _checked.Value)
                {
                    _checked.Value = value;
                    SetChecked(value);
                }
            }
        }

        private ObjectChangeMonitor<CheckBoxMode> _mode;
        public CheckBoxMode Mode
        {
            get
            {
                return _mode.Value;
            }
            set
            {
                if (value != _mode.Value)
                {
                    // The new mode is stored and its command queued before any state downgrade, so
                    // leaving an INDETERMINATE state for NORMAL mode sends the mode command and
                    // then a CHECK with UNCHECKED.
                    _mode.Value = value;
                    SetMode(value);
                    if (value == CheckBoxMode.NORMAL && Checked == CheckBoxState.INDETERMINATE)
                        Checked = CheckBoxState.UNCHECKED;
                }
            }
        }
        #endregion Public Properties
        
        #region Private Methods
        #region CreateSetCommands
        private void SetMode ( CheckBoxMode mode )
        {
            AddSetCommand( CreateSetModeCommand( mode ) );
        }
        private IList<byte> CreateSetModeCommand (CheckBoxMode mode)
        {
            // The command is two bytes: the opcode, then the mode enum value as one byte.
            return new List<byte>() { (byte)HermesFrontendCommand.CHECKBOX_SET_TRISTATE_MODE, (byte)mode };
        }
        private void SetChecked ( CheckBoxState check )
        {
            AddSetCommand( CreateSetCheckedCommand( check ) );
        }

        private IList<byte> CreateSetCheckedCommand (CheckBoxState check )
        {
            return new List<byte>() { (byte)HermesFrontendCommand.CHECK, (byte)check };
        }
        #endregion SetCommands
        #endregion Private Methods


        internal override  bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            if (ID != data.ID) return false;
            DataPackageView commandData = data.CommandData;
            switch ((HermesFrontendEvent)commandData[0])
            {
                case HermesFrontendEvent.CHECK_CHANGED:
                    // The second byte holds the new state. AcceptChanges marks it as matching the
                    // device, and bypassing the setter avoids echoing a CHECK command back or
                    // applying the mode rule.
                    _checked.Value = (CheckBoxState)commandData[1];
                    _checked.AcceptChanges();
                    break;
                default:
                    break;
            }
            return true;
        }
        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, Resources.IResources res)
        {
            bool parsed = base.ParseCommand(data, startPos, out endPos, res);
            if (!parsed)
            {
                endPos = startPos;
                try
                {
                    switch ( (HermesFrontendCommand)data[endPos++] )
                    {
                        case HermesFrontendCommand.CHECKBOX_SET_TRISTATE_MODE:
                            // Because values go through the setters, a CHECK with INDETERMINATE
                            // parsed while the mode is still NORMAL throws; that is why the mode
                            // command must come first in the data.
                            Mode = (CheckBoxMode)data[endPos++];
                            parsed = true;
                            break;
                        case HermesFrontendCommand.CHECK:
                            Checked = (CheckBoxState)data[endPos++];
                            parsed = true;
                            break;
                        default:
                            // Stepping back makes endPos equal startPos again for an opcode this
                            // class does not handle.
                            endPos--;
                            break;
                    }
                }
                catch ( Exception ex )
                {
                    // The wrapped exception carries this widget along with the original error.
                    throw new ParseWidgetException( this, "The command cannot be parsed --> HCheckBox", ex );
                }
            }
            return parsed;
        }
    }
}
