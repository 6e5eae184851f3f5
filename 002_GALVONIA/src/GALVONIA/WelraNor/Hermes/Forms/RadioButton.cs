using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.Resources;

using GALVONIA.Utils;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Creates a radiobutton widget. 
    ///Even though you cannot attach one callback to a radiobutton widget, it still have equivalent ID numbers to an ordinary button widget (see that 
    ///widget description for details).  The handler will recognize that a radiobutton id has been clicked and will make all other radiobuttons in the same 
    ///parent widget radiobuttons unchecked. Radiobutton widgets thus have to be within the same parent widget to work together, if one is in 
    ///another parent widget, a checked radiobutton may appear as unchecked if another radiobutton gets checked in the other parent widget.
    /// </summary>
    [WidgetType(WidgetType.RADIOBUTTON)]
    internal class RadioButton : Widget
    {
        private ObjectChangeMonitor<bool> _checked;


        public RadioButton(IWidgetContainer parent) : base(parent) 
        {
            _checked = new ObjectChangeMonitor<bool>(this.OnModifiedObject, false);
        }


        internal RadioButton(IWidgetContainer parent, int id, string name)
            : base(parent, id, name) 
        {
            _checked = new ObjectChangeMonitor<bool>(this.OnModifiedObject, false);
        }

        /// <summary>
        /// Checked state
        /// </summary>
        public bool Checked
        {
            get { return _checked.Value; }
            set
            {
                // Queued commands change only on a real state change, so repeated assignments stay
                // free of traffic.
                if (value != _checked.Value)
                {
                    _checked.Value = value;

                    // Only checking goes to the device. On uncheck, a pending SET_CHECK that has
                    // not yet been sent is dropped, and nothing new is queued.
                    if (value)
                        this.SetChecked(this.Checked);

                    else
                    {
                        if (_setCommands.ContainsKey((byte)HermesFrontendCommand.RADIOBUTTON_SET_CHECK))
                            _setCommands.Remove((byte)HermesFrontendCommand.RADIOBUTTON_SET_CHECK);
                    }
                }
            }
        }


        private void SetChecked(bool check)
        {
            this.AddSetCommand(CreateSetCheckedCommand(check));
        }


        /// <summary>
        /// The check parameter is not encoded, so the command is just the single code byte and
        /// always means "check".
        /// </summary>
        private static IList<byte> CreateSetCheckedCommand(bool check)
        {
            List<byte> ret = new List<byte>();

            ret.Add((byte)HermesFrontendCommand.RADIOBUTTON_SET_CHECK);

            return ret;
        }


        /// <summary>
        /// This handles the device reporting that the user changed the radio button.
        /// </summary>
        internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            if (this.ID != data.ID)
                return false;

            DataPackageView cmdData = data.CommandData;
            HermesFrontendEvent cmd = (HermesFrontendEvent)cmdData[0];

            switch (cmd)
            {
                case HermesFrontendEvent.CHECK_CHANGED:

                    // The second byte reports the state, and only 0x01 counts as checked.
                    _checked.Value = cmdData[1] == 0x01;
                    
                    // The change is accepted at once because the device already shows this state.
                    // Going through the field rather than Checked means nothing is queued back to
                    // the device.
                    _checked.AcceptChanges();
                    
                    break;

                default:
                    break;
            }

            return true;
        }


        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, IResources res)
        {

            bool ok = base.ParseCommand(data, startPos, out endPos, res);
            if (ok)
                return true;

            endPos = startPos;

            try
            {
                // A call to Checked = true that comes from parsing also queues a SET_CHECK
                // command.
                HermesFrontendCommand cmd = (HermesFrontendCommand)data[endPos++];
                switch (cmd)
                {

                    case HermesFrontendCommand.RADIOBUTTON_SET_CHECK:
                        this.Checked = true;
                        ok = true;
                        break;

                    default:
                        // Unknown commands are left unconsumed for other parsers.
                        endPos--;
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new ParseWidgetException(this, "The command cannot be parsed --> HRadioButton", ex);
            }

            return ok;
        }
    }
}
