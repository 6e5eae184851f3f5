/*
 * Event data for one received type-0 telegram, exposing both a new ITelegramType0 view and an
 * older TelegramType0 view. The internal constructor passes the new telegram to the base class and
 * stores it. The older view is built from it the first time TelegramType0Data is read, then
 * cached.
 */
using System;

namespace GALVONIA.WelraNor.ProtocolLayer {
    /// <summary>
    /// This class contains the data if a teleg is received.
    /// </summary>
    [Obsolete("This class is obsolete. Use the ReceivedTelegramEventArgs enstead.")]
    internal class ReceivedTelegram_EventArgs : GALVONIA.WelraNor.Utils.ReceivedTelegramEventArgs {
        private TelegramType0 _OLD_AND_OBOSOLETE_telegramType0;
        private GALVONIA.WelraNor.Utils.ITelegramType0 _NEW_telegramType0;

        internal ReceivedTelegram_EventArgs(GALVONIA.WelraNor.Utils.ITelegramType0 tele)
            : base(tele) {
            _NEW_telegramType0 = tele;
        }

        #region obsolete stuff
        /// <summary>
        /// Stores only the old object. The new-style field stays null, and the base class is built
        /// with its parameterless constructor.
        /// </summary>
        public ReceivedTelegram_EventArgs(TelegramType0 telegramData) {
            _OLD_AND_OBOSOLETE_telegramType0 = telegramData;
        }
        public TelegramType0 TelegramType0Data {
            get {
                //this is only nessesary if the old, obosolete constructor and property were used once
                if (_OLD_AND_OBOSOLETE_telegramType0 == null && _NEW_telegramType0 != null) {
                    // Built from serial number, telegram number, instruction value and data.
                    _OLD_AND_OBOSOLETE_telegramType0 = new TelegramType0(_NEW_telegramType0.SerialNumber, _NEW_telegramType0.TelegramNumber, _NEW_telegramType0.Type0InstructionAsValue, _NEW_telegramType0.TelegramData);
                }
                return _OLD_AND_OBOSOLETE_telegramType0;
            }
        }

        /// <summary>
        /// This value is always 0
        /// </summary>
        public int TelegramType {
            get { return 0; }
        }

        /// <summary>
        /// Hides the base property and casts its value to ITelegramType0.
        /// </summary>
        public new GALVONIA.WelraNor.Utils.ITelegramType0 Telegram {
            get { return (GALVONIA.WelraNor.Utils.ITelegramType0)base.Telegram; }
            set { base.Telegram = value; }
        }
        #endregion
    }
}
