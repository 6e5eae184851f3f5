/*
 * Builds an in-memory list definition as a command list and queues it for a device.
 * CreateListCommandImpl holds, in order, one header sequence (list-file open, list type, header
 * entry), then the entries added later, then a fixed two-byte terminator. Every entry is inserted
 * just before that terminator. ListCommandBridge picks the factory that produces these parts from
 * the target device's type and version. ListCommandBuilder appends a new list object to the base
 * builder's command list and builds the separate show-list command.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;

using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Serialization;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
	using GALVONIA.WelraNor.ProtocolLayer;
	using GALVONIA.WelraNor.Devices;

	/// <summary>
	/// EntryCount and GetHeaderCommands both depend on this layout: index 0 is the header sequence
	/// and the last element is the terminator.
	/// </summary>
	class CreateListCommandImpl
		: CommandListImpl
		, IOMList
	{
		/// <summary>
		/// Each entry reads this value through List.TextEncoding when its bytes are built, so a
		/// change applies to every entry, the header included.
		/// </summary>
		Encoding _textEncoding = null;

		IListCommandFactory _cmdFactory = null;

		#region Members
		OMList _listType = OMList.STANDARD;

		IListFileOpenCommand _listFileOpenCmd = null;
		ISetListTypeCommand _listTypeCommand = null;
		IListEntry _listHeaderEntry = null;
		#endregion

		public CreateListCommandImpl(
			IListCommandFactory cmdFactory,
			bool bDynamic, string fileName, string headerText, Encoding textEncoding
		)
		{
			_cmdFactory = cmdFactory;
			_textEncoding = textEncoding;

			_listFileOpenCmd = _cmdFactory.CreateListFileOpen(bDynamic, fileName);
			_listHeaderEntry = _cmdFactory.CreateListEntry();
			// The header entry needs its parent set before any serialization, because an entry
			// takes its text encoding from its parent list.
			_listHeaderEntry.List = this;
			_listTypeCommand = _cmdFactory.CreateSetListType(OMList.STANDARD, 0,0,0);

			// This must follow the creation of the header entry, because the setter writes
			// straight into it.
			HeaderText = headerText;
			
			ICommandList cmdSequence = ProtocolFactory.CreateCommandList();
			cmdSequence.Add( _listFileOpenCmd );
			cmdSequence.Add( _listTypeCommand );
			cmdSequence.Add( _listHeaderEntry );

			// Add Liftheader Sequence
			Add( cmdSequence );

			// Add ListTerminator
			base.Add( ProtocolFactory.CreateCommand( new byte[] { 0x1B, 0x86 } ) );
		}

		#region Helpers

		ICommandList GetHeaderCommands()
		{
			// The cast holds because the constructor puts the header sequence at index 0, and
			// AddListEntry only inserts at Count-1, which never moves it.
			return (ICommandList)this[0];
		}
		#endregion

		#region IOMList Members
		
		/// <summary>
		/// Subtracts the header sequence and the terminator. Right after construction Count is 2,
		/// so this is 0; one AddTextEntry makes Count 3 and this 1.
		/// </summary>
		public int EntryCount { get { return Count-2; } }

		/// <summary>
		/// Sets the parent so the entry can find the text encoding, then inserts it before the last
		/// element. With Count 4 the entry goes to index 3 and the terminator moves to 4.
		/// </summary>
		protected IListEntry AddListEntry(IListEntry entry)
		{
			int insIndex = Count-1; // Insert before Liftterminator
			entry.List = this;
			Insert( insIndex, entry );
			return entry;
		}

		public IListEntry AddListLinkEntry(string text, string listFileName)
		{
			IListEntry entry = _cmdFactory.CreateListEntry();
			entry.Text = text;
			entry.LinkedListFileName = listFileName;
			return AddListEntry(entry);
		}

		public IListEntry AddListLinkEntry(string text, IOMList list)
		{
			IListEntry entry = _cmdFactory.CreateListEntry();
			entry.Text = text;
			// Only the other list's current file name is copied, so renaming that list later
			// leaves this entry unchanged.
			entry.LinkedListFileName = list.FileName;
			return AddListEntry(entry);
		}

		public IListEntry AddMacroLinkEntry(string text, int macroNumber)
		{
			IListEntry entry = _cmdFactory.CreateListEntry();
			entry.Text = text;
			entry.LinkedMacroNumber = macroNumber;
			return AddListEntry(entry);
		}

		/// <summary>
		/// Whether the type, parameter and flag setters accept their values depends on the entry
		/// class the chosen factory returns.
		/// </summary>
		public IListEntry AddSpecialEntry(string text, OMListEntry entryType, 
											ListEntryFlags flags, int minParam, int maxParam, int defaultParam)
		{
			IListEntry entry = _cmdFactory.CreateListEntry();
			entry.Text = text;
			entry.Type = entryType;
			entry.MaxParam = maxParam;
			entry.MinParam = minParam;
			entry.DefaultParam = defaultParam;
			entry.Flags = flags;
			return AddListEntry(entry);
		}

		public IListEntry AddTextEntry(string text)
		{
			IListEntry entry = _cmdFactory.CreateListEntry();
			entry.Text = text;
			return AddListEntry(entry);
		}

		#endregion

		#region IOMList Members

		public string FileName
		{
			// Edits the list-file open command in place, so a rename after construction changes
			// the header bytes that are produced.
			set { _listFileOpenCmd.FileName = value; }
			get { return _listFileOpenCmd.FileName; }
		}

		public string HeaderText 
		{
			set { 
				_listHeaderEntry.Text = value;
			}
			get {
				return _listHeaderEntry.Text;
			}
		}

		public bool IsDynamic
		{
			get { return _listFileOpenCmd.IsDynamic; }
		}

		/// <summary>
		/// Returns the live set-list-type command, so callers set type, flags and parameters on it
		/// directly. The constructor starts it as STANDARD with all parameters 0.
		/// </summary>
		public ISetListTypeCommand ListType
		{
			get { return _listTypeCommand; }
		}

		public Encoding TextEncoding
		{
			set { _textEncoding = value; }
			get { return _textEncoding; }
		}

		#endregion

		#region IToXmlNode Members

		public XmlElement ToXmlNode(bool bEncodeBinToBase64)
		{
			throw new Exception("Not yet implemented");
		}

		public bool InitFromXmlNode(XmlElement node)
		{
			throw new Exception("Not yet implemented");
		}

		#endregion

	}

	class ListCommandBridge
		: IListCommandFactory
	{
		#region  Member-Decl

		IListCommandFactory _cmdFactory = null;

		#endregion

		public ListCommandBridge(IDevice targetDevice)
		{
			// Devices of type MAX or DON at version 2.2 or later get the extended factory. Every
			// other device falls back to ListCommandFactoryImpl, so _cmdFactory is set after
			// construction.
			if ( targetDevice.DeviceType == GALVONIADeviceType.MAX
				|| targetDevice.DeviceType == GALVONIADeviceType.DON ) {
				if ( targetDevice.Version >= new System.Version(2,2) )
					_cmdFactory = new ListCommandFactoryEx();
			}

			if ( _cmdFactory == null )
				_cmdFactory = new ListCommandFactoryImpl();
		}

		#region IListCommandFactory implementation

		/// <summary>
		/// Each method forwards unchanged to the factory chosen in the constructor.
		/// </summary>
		public IListFileOpenCommand CreateListFileOpen(bool bDynamic, string fileName)
		{
			return _cmdFactory.CreateListFileOpen(bDynamic, fileName);
		}

		public IListEntry CreateListEntry()
		{
			return _cmdFactory.CreateListEntry();
		}

		public ISetListTypeCommand CreateSetListType(OMList type, int minParam, int maxParam, int defaultParam)
		{
			return _cmdFactory.CreateSetListType(type, minParam, maxParam, defaultParam);
		}

		#endregion
	}

	class ListCommandBuilder
		: IListCommands
	{
		#region  Member-Decl

		CommandBuilder _baseCmdBuilder;
		IListCommandFactory _listCmdFactory;
		#endregion

		internal ListCommandBuilder(CommandBuilder baseCmdBuilder, IListCommandFactory cmdFactory)
		{
			_baseCmdBuilder = baseCmdBuilder;
			_listCmdFactory = cmdFactory;
		}

		#region Helpers

		protected void CommandCreated(ICommand cmd)
		{
			_baseCmdBuilder.CommandCreated(cmd);
		}

		protected ICommand SendSequence(byte[] data)
		{
			return _baseCmdBuilder.SendSequence(data);
		}
		#endregion

		#region IListBuilder Members

		public IOMList CreateList(string fileName, string headerText, Encoding textEncoding)
		{
			return CreateList(false, fileName, headerText, textEncoding);
		}


		/// <summary>
		/// The list is queued as one command, not by its items (as Add would), so the entries added
		/// after this call are sent with it.
		/// </summary>
		public IOMList CreateList(bool dynamic, string fileName, string headerText, Encoding textEncoding)
		{
			CreateListCommandImpl cmd = new CreateListCommandImpl(_listCmdFactory, dynamic, fileName, headerText, textEncoding);
			_baseCmdBuilder.CommandList.Insert( _baseCmdBuilder.CommandList.Count, cmd );
			return cmd;
		}

		public ICommand ShowList(string fileName, bool largeFont)
		{
			// Seven bytes: ESC, 0x87, four file-name bytes, then a font byte of 1 for large and 0
			// otherwise.
			byte[] cmd = new byte[7];
			cmd[0] = 0x1B;
			cmd[1] = 0x87;
			// The name must give at least four ASCII bytes or BlockCopy throws; characters after
			// the fourth are dropped.
			System.Buffer.BlockCopy( System.Text.Encoding.ASCII.GetBytes(fileName), 0, cmd, 2, 4 );
			cmd[6] = (byte)((largeFont)? 0x01 : 0x00);

			return SendSequence(cmd);
		}

		public ICommand ShowList(IOMList listToShow, bool largeFont)
		{
			return ShowList( listToShow.FileName, largeFont );
		}

		public ICommand ShowList(string fileName)
		{
			return ShowList( fileName, false );
		}

		public ICommand ShowList(IOMList listToShow)
		{
			return ShowList( listToShow.FileName, false );
		}

		#endregion
	}
}
