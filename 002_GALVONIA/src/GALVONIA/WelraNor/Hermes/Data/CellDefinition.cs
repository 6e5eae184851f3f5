using System;
using System.Xml;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.Resources;

namespace GALVONIA.WelraNor.Hermes.Data
{
	/// <summary>
	/// Defines the properties of a cell (e.g. a text field or an image) that is
	/// displayed within a recordset line.
	/// </summary>
	class CellDefinition
	{
		#region ... xml specific attributes/tags ...
		private const string XML_TAG = "cellDefinition";
		private const string XML_TYPE_ATTR = "type";
		#endregion


		/// <summary>
		/// The cell type is the only state; equality and hashing depend on it alone.
		/// </summary>
		private CellType _type;

		/// <summary>
		/// <para>
		/// Creates a CellDefinition from a configuration file node.
		/// </para>
		/// </summary>
		/// <param name="node"></param>
		/// <exception cref="System.FormatException">if the node is no cellDefinition node
		/// or has no type attribute.</exception>
		internal CellDefinition(XmlElement node)
		{
			if (node.Name != CellDefinition.XML_TAG)
				throw new System.FormatException("A CellDefinition can only be built based on a cellDefinition node.");

			XmlAttribute typeAttr = node.Attributes[XML_TYPE_ATTR];
			if (typeAttr == null)
				throw new FormatException();

			// Type names are matched ignoring case; an unknown name makes Enum.Parse throw
			// ArgumentException, not FormatException.
			_type = (CellType)Enum.Parse(typeof(CellType), typeAttr.Value, true); 
		}

		/// <summary>
		/// Creates an CellDefinition of a specific type.
		/// </summary>
		/// <param name="type"></param>
		internal CellDefinition(CellType type)
		{
			_type = type;
		}

		/// <summary>
		/// Saves this CellDefinition instance to an XmlNode.
		/// </summary>
		/// <param name="xDoc"></param>
		/// <returns></returns>
		internal XmlElement Save(XmlDocument xDoc)
		{
			XmlElement node = xDoc.CreateElement(CellDefinition.XML_TAG);

			XmlAttribute typeAttr = xDoc.CreateAttribute(XML_TYPE_ATTR);
			typeAttr.Value = _type.ToString();
			node.Attributes.Append(typeAttr);

			return node;
		}


		/// <summary>
		/// The type of this cell.
		/// </summary>
		public CellType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// Appends the specified data of the specified type to the specified list as a byte array. The data 
		/// may either be a string or an image.
		/// </summary>
		/// <remarks>The data may only be of type string (for CellType.Rawtext) or image (for CellType.Image)</remarks>
		/// <param name="data"></param>
		/// <param name="target"></param>
		internal void AppendAsBytes(object data, List<byte> target)
		{
			AppendAsBytes(this.Type, data, target);
		}

		/// <summary>
		/// The value is checked against this definition's type, while the encoding follows
		/// cellType; both should name the same type.
		/// </summary>
		internal void AppendAsBytes(CellType cellType, object data, List<byte> target)
		{
			if (!this.VerifyValue(data))
			{
				throw new ArgumentException(
					String.Format("Can not assigne value {0} to the cell with the definition {1}", data, this));
			}

			switch (cellType)
			{
				case CellType.Rawtext:
					// A null text is written as an empty text, so null and "" produce the same
					// bytes.
					if (data == null)
						CommandBlock.AddText(target, "");
					else
						CommandBlock.AddText(target, (String)data);
					break;
				case CellType.Image:
					// A null image is written as ID 0; a real image with ID 0 is refused by
					// VerifyValue, so 0 always means no image.
					if (data == null)
						CommandBlock.AddShort((UInt16)0, target);
					else
						CommandBlock.AddShort((UInt16)((Image)data).ID, target);
					break;
				default:
					throw new Exception("UNKNOWN ERROR 0x32342aef3; please call your support center.");
			}
		}


		/// <summary>
		/// Verifies the value of this instance to be a valid value for the cell defined by this instance.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		internal bool VerifyValue(object value)
		{
			switch (this.Type)
			{
				case CellType.Rawtext:
					return (value is String || value == null);

				case CellType.Image:
					if (value is Image)
					{
						Image image = (Image)value;
						// ID 0 is kept for the empty cell.
						if (image.ID == 0)
							return false;
						return true;
					}
					return (value == null);

				default:
					return false;
			}
		}

		/// <summary>
		/// Checks two cell definitions for equality.
		/// CellDefinition instances are the same if they represent the same CellType.
		/// <seealso cref="CellTemplate.operator=="/>
		/// </summary>
		/// <param name="def1"></param>
		/// <param name="def2"></param>
		/// <returns></returns>
		public static bool operator == (CellDefinition def1, CellDefinition def2)
		{
			if (Object.ReferenceEquals(def1, def2))
				return true;
			if ((object)def1 == null || (object)def2 == null)
				return false;

			return (def1._type == def2._type);
		}

		/// <summary>
		/// <seealso cref="CellDefinition.operator=="/>
		/// </summary>
		/// <param name="def1"></param>
		/// <param name="def2"></param>
		/// <returns></returns>
		public static bool operator != (CellDefinition def1, CellDefinition def2)
		{
			return !(def1 == def2);
		}

		public override bool Equals(object obj)
		{
			return (obj is CellDefinition && (this == (CellDefinition)obj));
		}

		public override int GetHashCode()
		{
			return _type.GetHashCode();
		}

		internal string ValueToString(object value)
		{
			switch (this._type)
			{
				case CellType.Rawtext:
					// A null text gives the same output as an empty one.
					return "Rawtext: \"" + (String)value + "\"";

				case CellType.Image: 
					if (value == null)
						return "Image: (null)";
					else
						return "Image: \"" + value.ToString() + "\"";

				default:
					throw new Exception(String.Format("CellDefintion.ValueToString(): Unknwon type for the cell: {0}", this._type));
			}
		}

		/// <summary>
		/// Returns the string representation of this instance.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return _type.ToString();
		}
	}
}
