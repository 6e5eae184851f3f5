/*
 * Encodes a command that creates a widget inside a tab page, with the tab index, widget ID, widget
 * type and name at fixed offsets in CommandData. The public constructor fills these fields from a
 * widget and its WidgetTypeAttribute, then links the widget back through CreateCmd. The protected
 * constructor only reserves the header bytes.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Forms;

namespace GALVONIA.WelraNor.Hermes.Commands
{
	internal class CreateWidgetInTabPageCommand : HermesCommand, ICreateWidgetCommand
	{
		private Widget _widget = null;

		public CreateWidgetInTabPageCommand(int tabIndex, Widget widgetToCreate)
			: base(HermesFrontendCommand.TABWIDGET_CREATE_WIDGET_IN_TABPAGE)
		{
			// add space for the command data (_createFormCmdData)
			CommandData.AddRange(new byte[5]);

			// The index must fit in one byte, from 0 to 255, so 256 or -1 throws.
			if (tabIndex > 0xFF || tabIndex < 0)
				throw new ArgumentOutOfRangeException("tabIndex");

			TabIndex = (byte)tabIndex;
			ID = widgetToCreate.ID;
			Name = widgetToCreate.Name;

			WidgetTypeAttribute typeAttr = WidgetTypeAttribute.GetAttribute(widgetToCreate.GetType());
			if (typeAttr == null)
				throw new Exception("You can only create widgets with an assigned WidgetTypeAttribute.");

			Type = typeAttr.WidgetType;
			
			_widget = widgetToCreate;
			widgetToCreate.CreateCmd = this;
		}

		protected CreateWidgetInTabPageCommand(HermesFrontendCommand command)
			: base(command)
		{
			CommandData.AddRange(new byte[4]);
		}

		public byte TabIndex
		{
			get { return CommandData[0]; }
			set { CommandData[0] = value; }
		}

		public int ID
		{
			get { return CommandBlock.GetUShort(CommandData, 1); }
			set { CommandBlock.SetShort((UInt16)value, CommandData, 1); }
		}

		public byte TypeByVal
		{
			get { return CommandData[3]; }
			set { CommandData[3] = value; }
		}

		public WidgetType Type
		{
			get { return (WidgetType)this.TypeByVal; }
			set { this.TypeByVal = (byte)value; }
		}

		public String Name
		{
			get
			{
				int size;
				return CommandBlock.GetText(CommandData, 4, out size);
			}
			set
			{
				// Cuts the data back to the four header bytes, so a new name replaces the old text
				// (or the fifth reserved byte) instead of being appended after it.
				CommandData.RemoveRange(4, CommandData.Count - 4);
				CommandBlock.AddText(CommandData, value);
			}
		}

		public Widget Widget
		{
			get { return _widget; }
		}
	}
}
