/*
 * Keeps a DropDownMenu's items in order, and each new item takes the current Count as its index,
 * so the first item is 0 and the next is 1. Adding goes through the MenuItem constructor, which
 * queues the add command on the parent menu.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Hermes.Resources;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal class MenuItemCollection
    {
        private DropDownMenu parent = null;
        private List<MenuItem> menuItems = new List<MenuItem>();

        internal MenuItemCollection(DropDownMenu parent)
        {
            this.parent = parent;
        }

        public MenuItem this[int index]
        {
            get { return menuItems[index]; }
        }

        internal DropDownMenu Parent
        {
            get { return parent; }
        }

        public int Count
        {
            get { return menuItems.Count; }
        }

        public MenuItem Add(string caption)
        {
            MenuItem itm = new MenuItem(parent, menuItems.Count, caption, null);
            menuItems.Add(itm);
            return itm;
        }

        public MenuItem Add(string caption, Image icon)
        {
            MenuItem itm = new MenuItem(parent, this.menuItems.Count, caption, icon);
            this.menuItems.Add(itm);
            return itm;
        }

        /// <summary>
        /// Queued item commands are removed from the parent's add commands before CLEAR_MENU is
        /// queued, and the next Add starts again at index 0.
        /// </summary>
        public void Clear()
        {
            this.menuItems.Clear();
            parent.ClearMenuItemCommands();
            parent.AddSetCommand(DropDownMenu.CreateClearCommand());
        }

    }
}
