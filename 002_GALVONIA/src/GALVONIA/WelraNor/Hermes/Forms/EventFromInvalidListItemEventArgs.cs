using System;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Event data naming the list and item an event came from; both IDs are fixed at construction.
    /// </summary>
    internal class EventFromInvalidListItemEventArgs : EventArgs
    {
        private readonly int _groupId;
        private readonly int _itemId;

        /// <summary>
        /// ID of the list on which the event occured.
        /// </summary>
        public int GroupId { get { return _groupId; } }

        /// <summary>
        /// ID of the item on which the event occured.
        /// </summary>
        public int ItemId { get { return _itemId; } }

        public EventFromInvalidListItemEventArgs(int groupId, int itemId)
        {
            this._groupId = groupId;
            this._itemId = itemId;
        }
    }
}
