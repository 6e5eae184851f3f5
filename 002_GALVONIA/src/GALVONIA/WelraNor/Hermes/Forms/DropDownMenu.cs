/*
 * Models a drop-down menu widget whose items live in a MenuItemCollection and whose item changes
 * travel as small byte commands. MenuItem and MenuItemCollection call back into this class, which
 * builds each command with a Create method and queues it through AddAddCommand. ParseCommand reads
 * the same byte layouts back and replays them onto MenuItems, so each parsed item change also
 * queues its own command again. Incoming CLICKED event blocks are routed to the matching
 * MenuItem's Click event, and OnSelectedActions holds the clicked-event actions.
 */
namespace GALVONIA.WelraNor.Hermes.Forms
{
	using System;
	using System.Collections.Generic;
	using GALVONIA.WelraNor.ProtocolLayer;
	using GALVONIA.WelraNor.Utils;
	using GALVONIA.WelraNor.Hermes;
	using GALVONIA.WelraNor.Hermes.Resources;
	using GALVONIA.WelraNor.Hermes.Commands;

	using GALVONIA.Utils;
	using HFCMD = HermesFrontendCommand;

	/// <summary>
	/// Represents a menu widget,
	/// </summary>
	[WidgetType(Hermes.Forms.WidgetType.DROP_DOWN_MENU)]
	internal class DropDownMenu : Widget
	{
		/// <summary>
		/// The item collection is wrapped in a change monitor that reports to OnModifiedObject;
		/// MenuItems hands out the wrapped value.
		/// </summary>
		private ObjectChangeMonitor<MenuItemCollection> menuItems;

		// hold the actions on events for this widget.
		private EventActions _selectedActions = null;

		public DropDownMenu(IWidgetContainer parent) :
			base(parent)
		{
			// Clicked-event actions use RESET_CLICKED_EVENT to reset the action list and
			// ADD_CLICKED_EVENT_BLOCK for each added action.
			_selectedActions = new EventActions(
				HFCMD.RESET_CLICKED_EVENT
				, HFCMD.ADD_CLICKED_EVENT_BLOCK);
			menuItems = new ObjectChangeMonitor<MenuItemCollection>(
				new ObjectChangeMonitor<MenuItemCollection>.ModifiedDelegate(OnModifiedObject), 
                new MenuItemCollection(this)
				);
		}

		/// <summary>
		/// Creates a new DropDownMenu
		/// </summary>
		/// <param name="parent">The IWidgetContainer</param>
		/// <param name="id">The id</param>
		/// <param name="name">The name of the menu</param>
		internal DropDownMenu(IWidgetContainer parent, int id, string name) :
			base(parent, id, name)
		{
			_selectedActions = new EventActions(
				HFCMD.RESET_CLICKED_EVENT
				, HFCMD.ADD_CLICKED_EVENT_BLOCK);
			menuItems = new ObjectChangeMonitor<MenuItemCollection>(
				new ObjectChangeMonitor<MenuItemCollection>.ModifiedDelegate(OnModifiedObject), 
				new MenuItemCollection(this)
				);
		}

		public MenuItemCollection MenuItems
		{
			get { return menuItems.Value; }
		}

		/// <summary>
		/// Returns false only when the block's ID differs from this widget; any block addressed
		/// here returns true even if its event is not CLICKED. For CLICKED the data byte is the
		/// item index, so a value of 3 fires Click on MenuItems[3], and an index at or past Count
		/// throws from the list indexer.
		/// </summary>
		internal override bool	DecodeReceivedCommandBlock(GALVONIA.WelraNor.Hermes.Commands.ICommandBlock data)
		{
			if (ID != data.ID)
				return false;

			DataPackageView view = data.CommandData;

			byte cmd = view[(int)CommandBlockPacket.CommandID];
			switch ((HermesFrontendEvent)cmd)
			{
				case HermesFrontendEvent.CLICKED:
					byte itemNr = view[(int)CommandBlockPacket.Data];
					MenuItem itm = MenuItems[itemNr];
					itm.FireClickEvent();
					break;

				default:
					break;
			}
			return true;
		}

        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, Hermes.Resources.IResources res)
        {
            // The base widget gets the first chance; the menu-item commands are tried from
            // startPos only when the base does not recognise the command.
            bool foundCommand = base.ParseCommand(data, startPos, out endPos, res);

            if (!foundCommand)
            {
                endPos = startPos;
                try
                {
                    // Reading the command byte moves endPos past it, so each case finds its
                    // operands starting at endPos.
                    switch ((HFCMD)data[endPos++])
                    {
                        // The menu list is cleared here before the command is accepted.
                        case HFCMD.CLEAR_MENU:
                            MenuItems.Clear();
                            foundCommand = true;
                            break;
                        case HFCMD.SET_FOCUS :
                            {
                                // GetText moves endPos past the text, and adding the item queues a
                                // fresh SET_FOCUS command through the MenuItem constructor.
                                string itemText = CommandBlock.GetText(data, endPos, out endPos);
                                MenuItems.Add(itemText);
                                foundCommand = true;
                            }
                            break;
                        case HFCMD.SET_ICON:
                            ushort imageID;
                            // Layout is the command, an item index byte, then the icon id read by
                            // GetUShort, which also advances endPos; this matches
                            // CreateSetIconCommand.
                            byte j = data[endPos++];
                            imageID = CommandBlock.GetUShort(data, ref endPos);
                            MenuItems[j].Icon = new Image(imageID);
                            foundCommand = true;
                            break;
                        case HFCMD.CLEAR_ICON:
                            {
                                byte itemIndex = data[endPos++];
                                MenuItems[itemIndex].Icon = null;
                                foundCommand = true;
                            }
                            break;
                        case HFCMD.SET_VALUE :
                            {
                                // Layout is the command, the item index, then an enabled byte; 0
                                // disables and any other value enables, so 2 also counts as
                                // enabled.
                                byte itemPos = data[endPos++];
                                byte enabledState = data[endPos++];
                                MenuItems[itemPos].Enabled = (enabledState==0) ? false : true;
                                foundCommand = true;
                            }
                            break;
                        default :
                            // For an unknown command endPos steps back over the command byte,
                            // ending equal to startPos, and false is returned so the bytes are
                            // left for another parser.
                            endPos = endPos -1;
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Any failure, such as reading past the data or an item index at or beyond
                    // Count, is rethrown wrapped with this widget attached.
                    throw new ParseWidgetException(
						this, "The command cannot be parsed --> DropDownMenu", e);
                }
            }
            return foundCommand;
        }

        /// <summary>
        /// Lists the five command ids that describe menu items, the same ones ParseCommand handles.
        /// </summary>
        internal bool IsMenuItemCommand(HFCMD cmdId)
        {
            switch(cmdId)
            {
                case HFCMD.CLEAR_MENU:
                case HFCMD.SET_FOCUS:
                case HFCMD.SET_ICON:
                case HFCMD.CLEAR_ICON:
                case HFCMD.SET_VALUE:
                    return true;
            }

            return false;
        }

        internal void ClearMenuItemCommands()
        {
            // Walks backwards so RemoveAt does not shift entries still to be checked. The first
            // raw byte of each queued add command is its command id, as the Create methods write
            // it.
            for (int i = _addCommands.Count - 1; i > -1; i--)
            {
                HermesFrontendCommand cmdId = (HFCMD)_addCommands[i].RawData[0];
                if (IsMenuItemCommand(cmdId))
                    _addCommands.RemoveAt(i);
            }
        }

        internal void AddMenuItem(string itemText)
        {
            AddAddCommand(CreateAddMenuItemCommand(itemText));
        }

        internal void EnableMenuItem(byte itemIndex, bool enabled)
        {
            AddAddCommand(CreateEnableMenuItemCommand(itemIndex, (byte)(enabled ? 1 : 0)));
        }

        internal void SetIcon(byte itemIndex, ushort iconId)
        {
            AddAddCommand(CreateSetIconCommand(itemIndex, iconId));
        }

        internal void ClearIcon(byte itemIndex)
        {
            AddAddCommand(CreateClearIconCommand(itemIndex));
        }

        /// <summary>
        /// Produces SET_FOCUS followed by the text in CommandBlock.AddText format, which
        /// ParseCommand reads back with CommandBlock.GetText.
        /// </summary>
        internal static IList<byte> CreateAddMenuItemCommand(string itemText)
        {
            List<byte> data = new List<byte>();

            data.Add((byte)HFCMD.SET_FOCUS);
            CommandBlock.AddText(data, itemText);

            return data;
        }

        /// <summary>
        /// Produces exactly three bytes; enabling item 3 gives SET_VALUE, 3, 1.
        /// </summary>
        internal static IList<byte> CreateEnableMenuItemCommand(byte itemIndex, byte enabled)
        {
            List<byte> data = new List<byte>();

            data.Add((byte)HFCMD.SET_VALUE);
            data.Add(itemIndex);
            data.Add(enabled);

            return data;
        }

        /// <summary>
        /// Produces SET_ICON, the item index, then the icon id written by CommandBlock.AddShort.
        /// </summary>
        internal static IList<byte> CreateSetIconCommand(byte itemIndex, ushort iconId)
        {
            List<byte> data = new List<byte>();

            data.Add((byte)HFCMD.SET_ICON);
            data.Add(itemIndex);
            CommandBlock.AddShort(iconId, data);

            return data;
        }

        internal static IList<byte> CreateClearIconCommand(byte itemIndex)
        {
            List<byte> data = new List<byte>();

            data.Add((byte)HFCMD.CLEAR_ICON);
            data.Add(itemIndex);

            return data;
        }

        /// <summary>
        /// A single CLEAR_MENU byte with no operands; MenuItemCollection.Clear queues it as a set
        /// command.
        /// </summary>
        internal static IList<byte> CreateClearCommand()
        {
            List<byte> data = new List<byte>();

            data.Add((byte)HFCMD.CLEAR_MENU);

            return data;
        }

		/// <summary>
		/// Gets the actions to perform on event Select.
		/// </summary>
		internal EventActions OnSelectedActions
		{
			get { return _selectedActions; }
		}
       
    }
}
