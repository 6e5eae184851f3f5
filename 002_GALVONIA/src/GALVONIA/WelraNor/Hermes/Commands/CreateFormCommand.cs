/*
 * Builds the create command for a form. It copies the widget's ID and name, takes the form type
 * from the FormTypeAttribute on the widget's runtime class, and registers itself as that widget's
 * CreateCmd.
 */
using System;
using GALVONIA.WelraNor.Hermes.Forms;

namespace GALVONIA.WelraNor.Hermes.Commands
{
	class CreateFormCommand : CreateWidgetCommand
	{
		internal CreateFormCommand()
			: base(HermesFrontendCommand.CREATE_FORM)
		{
		}

		public CreateFormCommand(Widget f)
			: base(HermesFrontendCommand.CREATE_FORM)
		{
			ID = f.ID;
			Name = f.Name;

			FormTypeAttribute typeAttr = FormTypeAttribute.GetAttribute(f.GetType());
			if (typeAttr == null)
				throw new Exception("You can only create widgets with an assigned FormTypeAttribute.");

			FormType = typeAttr.FormType;

			f.CreateCmd = this;
		}

		/// <summary>
		/// Hidden with a throwing property so that the shared type byte is set only through
		/// FormType.
		/// </summary>
		public new WidgetType Type
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public FormType FormType
		{
			get { return (FormType)base.TypeByVal; }
			set { base.TypeByVal = (byte)value; }
		}
	}
}
