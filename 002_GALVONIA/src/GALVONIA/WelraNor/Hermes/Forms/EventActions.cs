using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Hermes;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Per-widget list of event actions, sent as a reset command followed by one add command per
    /// action.
    /// </summary>
    internal class EventActions
	{
		private HermesFrontendCommand _resetActionsListCmd;
		private HermesFrontendCommand _addActionCmd;
		private IList<EventItem>	_events = new List<EventItem>();
		private bool	_isModfied = false;

		internal EventActions(HermesFrontendCommand resetActionsListCmd
			, HermesFrontendCommand addActionCmd)
        {
			_resetActionsListCmd = resetActionsListCmd;
			_addActionCmd = addActionCmd;
		}

		public IList<EventItem > Events
		{
			get { return _events; }
		}


		/// <summary>
		/// Clears the actions for this widget.
		/// </summary>
		/// <remarks>EventActions are generated for each widget.</remarks>
		public void Clear()
		{
			// Clearing counts as a change only if something was removed; a change not yet sent
			// stays pending.
			_isModfied = _isModfied || _events.Count > 0;
			_events.Clear();
		}
		
		/// <summary>
		/// Parses and appends and event action command.
		/// </summary>
		/// <param name="data">The raw data (stream).</param>
		/// <returns>True for success, false for failure.</returns>
		/// <remarks>EventActions are generated for each widget.</remarks>
		public bool Parse(IList<byte> data, int startPos
            , EventItem	postBackEvent
            , out int endPos)
		{
			bool foundCommand = true;
			// Skips a five-byte header; the command byte read next sits at startPos + 5.
			endPos = startPos + 5;		// min lenght of block (1 command + length + 2 img ID + 1 target

			try
			{
				HermesFrontendCommand cmd = (HermesFrontendCommand)data[(endPos++)];
				switch(cmd)
				{
					case HermesFrontendCommand.DO_POSTBACK:
						// The same action is added once; Contains goes by EventItem equality.
						if (!_events.Contains(postBackEvent))
						{
							_events.Add(postBackEvent);
							_isModfied = true;
						}
						foundCommand = true;
						break;
					default :
						// Any command but DO_POSTBACK is turned into a ParseWidgetException by the
						// catch below.
						throw new Exception("Unknown command in EventActions: " + data[endPos - 1]);
				}
			}
			catch (Exception e)
			{
				throw new ParseWidgetException(null
					, "The command cannot be parsed --> EventActions"
					, e);
			}

			return foundCommand;
		}

		public bool IsModified
		{
			get
			{
				// Modified when the list changed or any single action changed.
				if (!_isModfied)
				{
					foreach(EventItem itm in Events)
					{
						if (itm.IsModified)
							return true;
					}
				}
				return _isModfied;
			}
			set
			{
				_isModfied = value;

				// Set to all Events
				foreach(EventItem itm in Events)
					itm.IsModified = value;
			}
		}

		public ICommandList GetCommands(bool clear)
		{
			ICommandList cmdList = null;

			// Returns null when nothing changed; callers get no reset command in that case.
			if (IsModified)
			{
				cmdList = ProtocolFactory.CreateCommandList();

                // The reset goes first so the terminal drops old actions before the adds arrive.
                byte[] data = { (byte)_resetActionsListCmd };
				cmdList.Add(ProtocolFactory.CreateCommand(data));

				for(int i = 0; i< Events.Count; i++)
				{
                    ICommand cmd = Events[i].GetCommands(_addActionCmd);

					// add the done command for each item
					if (cmd != null)
						cmdList.Add(cmd);
				}
			}

			// Clearing resets the flag on the list and on every action, so the next call returns
			// null until something changes.
			if (clear)
				IsModified = false;

			return cmdList;
		}
    }
}
