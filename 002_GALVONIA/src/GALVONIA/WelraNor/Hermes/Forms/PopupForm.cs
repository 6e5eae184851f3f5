using System;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.Resources;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Pop-up forms are forms that are modal and are opened in their own window on top of the current screen (in a very similar way as a message box). 
    /// The difference between a pop-up form and a normal form is that a normal form replaces the currently visible user form whereas a pop-up window 
    /// is displayed over the current screen. The current screen is NOT redrawn, changed, updated or otherwise changed.  A pop-up is visible and can be 
    /// closed immediately (see PopupClose command).
    /// Another difference is that you cannot display a pop-up when another one is visible, but you can ignore/close a running idle screen that  
    /// is not a predefined idle screen.
    /// Since there can only be one pop-up window at all times (except for the predefined defined progress/information message window, it is not 
    /// required to give the popup window itself a unique ID. However, widgets within the popup window should still have unique IDs.
    /// If a pop-up happens to be already visible when a new pop-up is requested,  the old pop-up will be closed (e.g. as if a popup close command 
    /// was received) and the new pop-up window will be displayed.
    /// </summary>
    [FormType(WelraNor.Hermes.Forms.FormType.Popup)]
    internal class PopupForm : Form
    {
        public event EventHandler PopupCancelled;



        public PopupForm(IHermesDevice device) : base(device) { }


        /// <summary>
        /// A block addressed to another ID returns false so that the caller can offer it elsewhere.
        /// Any block with this form's ID counts as handled, even when its command is ignored.
        /// </summary>
        internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            if (this.ID != data.ID)
                return false;

            DataPackageView cmdData = data.CommandData;
            // The first byte of the command data holds the frontend command code.
            HermesFrontendEvent cmd = (HermesFrontendEvent)cmdData[0];
            switch (cmd)
            {
                case HermesFrontendEvent.POPUP_CANCELLED:

                    this.OnPopupCancelled();
                    break;

                default:
                    break;
            }

            return true;
        }


        /// <summary>
        /// Visibility is cleared before handlers run, so a handler that checks the form, or opens
        /// another pop-up, already sees this one as closed.
        /// </summary>
        private void OnPopupCancelled()
        {
            // ForceVisible is used here because the device has already closed the pop-up and sends
            // the close itself.
            ForceVisible(false);
            if (PopupCancelled != null)
                PopupCancelled(this, new EventArgs());
        }

    }
}
