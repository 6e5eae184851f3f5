using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Devices.Hermes;
using GALVONIA.Utils;
using System;
using System.Collections.Generic;


namespace GALVONIA.WelraNor.Hermes.Forms
{
	/// <summary>
	/// Represents a message box and provides methods for displaying it.
	/// </summary>
    [FormType(FormType.MessageBox)]
    internal class MessageBox : Widget
    {
        private MessageBoxClosedCallback _closedCallback = null;
        private ObjectChangeMonitor<string> _text;

        /// <summary>
        /// Displays a message box with specified text.
        /// </summary>
        /// <param name="device">The HermesDevice to get the frontend from.</param>
        /// <param name="text">The text to display in the message box.</param>
        public static void Show(IHermesDevice device, string text)
        {
            Show(device, text, MessageBoxButtons.OKAY, null, null);
        }

        /// <summary>
        /// Displays a message box with specified text, buttons, state object, and a callback.
        /// </summary>
        /// <param name="device">The HermesDevice to get the frontend from.</param>
        /// <param name="text">The text to display in the message box.</param>
        /// <param name="buttons">Specifies which buttons the message box will display.</param>
        /// <param name="state">The state object to associate with the message box, being displayed with this message box.</param>
        /// <param name="closedCallback">The callback which is called when the user has closed the message box.</param>
        public static void Show(IHermesDevice device, string text, MessageBoxButtons buttons, object state, MessageBoxClosedCallback closedCallback)
        {
            MessageBox mb = new MessageBox(device);
            mb.Text = text;
            mb.SetButtons(buttons);
            mb.Tag = state;
            mb.Show(closedCallback);
        }

        /// <summary>
        /// The device must be a HermesDevice, because the cast to reach its frontend throws for any
        /// other implementation.
        /// </summary>
        internal MessageBox(IHermesDevice device) : base(((HermesDevice)device).Frontend, 0, "")
        {
            Parent.CreateForm(this);
            _text = new ObjectChangeMonitor<string>(new ObjectChangeMonitor<string>.ModifiedDelegate(OnModifiedObject), string.Empty);
        }

        /// <summary>
        /// Gets the initial visibility of the message box.
        /// </summary>
        /// <returns>false.</returns>
        internal override bool GetInitialVisibility()
        {
            return false;
        }

        /// <summary>
        /// Gets or sets the widgets parent.
        /// </summary>
        internal Frontend Parent
        {
            get { return _parent as Frontend; }
            set
            {
                _parent = value;
            }
        }

        internal override ICommand AddSetCommand(IList<byte> data)
        {
            // Once Destroy has cleared Parent, any further text or button change throws.
            if (Parent == null)
                throw new Exception("The widgets parent have been destroyed so any further action can't be done.");

            // A later set command with the same first byte replaces the earlier one, so only the
            // last text or button setting for each command index is kept.
            ICommand newCommand = ProtocolLayer.ProtocolFactory.CreateCommand(data);
            byte commandIndex = data[0];
            _setCommands[commandIndex] = newCommand;
            return newCommand;
        }

        /// <summary>
        /// Destroys this message box.
        /// </summary>
        public override void Destroy()
        {
            if (Parent != null)
            {
                if (IDProvider != null)
                    IDProvider.MarkID(ID);
                // The ID is marked with the provider before the form is destroyed on the device,
                // and Parent is cleared afterwards, so a second call does nothing.
                Parent.DestroyForm(this, HermesCommandBuilder.CreateCMDBlock(HermesService.FRONTEND, this.ID, new byte[] { 20 }));
                Parent = null;
            }
        }

        /// <summary>
        /// Sets what buttons the message box has.
        /// </summary>
        /// <param name="buttons">Specifies which buttons the message box should have.</param>
        internal void SetButtons(MessageBoxButtons buttons)
        {
            AddSetCommand(new byte[] { 49, (byte)buttons });
        }

        /// <summary>
        /// Gets or sets the text this message box displays.
        /// </summary>
        internal string Text
        {
            get
            {
                return _text.Value;
            }
            set
            {
                // Text is sent to the device only when the value actually differs from the current
                // one.
                if (value != _text.Value)
                {
                    _text.Value = value;
                    SetText(Text);
                }
            }
        }

        private void SetText(string text)
        {
            AddSetCommand(TextWidgetBase.CreateSetTextCommand(text));
        }

        /// <summary>
        /// Is called when the terminal has received a command block.
        /// </summary>
        /// <param name="data">The command block.</param>
        /// <returns>true if the command block is addressed to this message box; otherwise false.</returns>
        internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            if (ID != data.ID)
                return false;

            DataPackageView dpv = data.CommandData;
            byte commandIndex = dpv[0];
            switch (commandIndex)
            {
                // A close report carries the close reason in its second byte. The callback runs
                // before Destroy, so Tag can still be read inside it.
                case 16:
                    if (_closedCallback != null)
                        _closedCallback((MessageBoxCloseReason)dpv[1], this.Tag);

                    Destroy();
                    break;
            }
            // Any block carrying this ID counts as handled, even when its command index is not
            // recognized.
            return true;
        }

        /// <summary>
        /// Displays the message box and sets the callback.
        /// </summary>
        /// <param name="closedCallback">Callback the will be called when the message box was closed by the user.</param>
        internal virtual void Show(MessageBoxClosedCallback closedCallback)
        {
            _closedCallback = closedCallback;
            // Callers set the text and buttons before this line, so they are already queued before
            // the box becomes visible.
            Visible = true;
        }
    }
}
