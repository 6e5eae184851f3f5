/*
 * One entry of a drop-down menu; its position in the collection is fixed at creation and serves as
 * the byte index in every command it causes. Constructing an item, and setting Icon or Enabled,
 * each call back into the owning DropDownMenu, which queues the matching command. Click is raised
 * through FireClickEvent when the menu decodes a click for this item.
 */
using System;
using GALVONIA.WelraNor.Hermes.Resources;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal sealed class MenuItem
    {
        /// <summary>Occurs when a MenuItem is clicked.
        /// </summary>
        public event EventHandler Click;
        internal void FireClickEvent()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }
		
		private Image	_icon;
		private	object	_tag;
        private DropDownMenu parent = null;	// parent must be accessable from widgets
        /// <summary>
        /// Set once by the constructor; it must fit in a byte because every command carries it as
        /// one.
        /// </summary>
        private int index = -1;
        private string itemText = string.Empty;
        private bool enabled = true;

		public object	Tag
		{
			get {return _tag;}
			set {_tag = value;}
		}

		internal int	Index
		{
			get {return index;}
		}

		public string	Text
		{
			get {return itemText;}
			internal set {itemText = value;}
		}

		public Image	Icon
		{
			get {return _icon;}
			// A null icon queues CLEAR_ICON; any other icon queues SET_ICON with its ID cast to
			// ushort.
			internal set
			{
				_icon = value;
				if (_icon == null)
					parent.ClearIcon((byte)index);
				else
					parent.SetIcon((byte)index, (ushort)value.ID);
			}
		}

		public bool		Enabled
		{
			get {return enabled;}
			// Each assignment queues a SET_VALUE command, even when the value does not change.
			set
			{
				enabled = value;
				parent.EnableMenuItem((byte)index, value);
			}
		}

		public override string	ToString()
		{
			return Text;
		}

		/// <summary>
		/// Two items are equal when Text matches under current-culture comparison and Enabled
		/// matches; Index, Icon and Tag play no part.
		/// </summary>
		public override bool Equals(object obj)
		{
			MenuItem itm = obj as MenuItem;
			return itm != null && itm.Enabled == Enabled
				&& String.Compare(itm.Text, this.Text, StringComparison.CurrentCulture) == 0;
		}

		public override int GetHashCode()
		{
			return Text.GetHashCode() ^ Enabled.GetHashCode();
		}

        internal MenuItem(DropDownMenu menu, int index, string caption, Image icon)
        {
            // The check runs before the parent is stored or any command is queued, so index 256
            // throws with no side effects.
            if (index > 255)
                throw new ArgumentOutOfRangeException("Index may not be greater than " + ((byte)255).ToString());
            this.parent = menu;
            this.index = index;

            this.Text = caption;
            menu.AddMenuItem(caption);

            if (icon != null)
                menu.SetIcon((byte)index, (ushort)icon.ID);
        }
    }
}
