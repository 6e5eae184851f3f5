using System;
using System.Xml;
using System.Collections.Generic;

namespace GALVONIA.WelraNor.Hermes.Data
{
	/// <summary>
	/// Layout of a list cell: width with unit, widget type, style and gesture flag, read from and
	/// written to XML.
	/// </summary>
	class CellTemplate
	{
		#region ... xml specific attributes/tags...
		internal const string XML_TAG = "cellTemplate";
		private const string XML_WIDTH_ATTR = "width";
		private const string XML_WIDGET_TYPE_ATTR = "widgettype";
		private const string XML_WIDGET_STYLE_ATTR = "widgetstyle";
		private const string XML_GESTURES_ATTR = "gestures";

		private const string TAGAPPENDIX_PERCENT = "%";
		private const string TAGAPPENDIX_PIXELS = "";
		#endregion

		/// <summary>
		/// All fields can be overwritten by either constructor; the defaults below only show the
		/// intended fallback values.
		/// </summary>
		private bool _areGesturesEnabled;
		// all defaults are set here
		private int _width = 100;
		private UnitType _withType = UnitType.PERCENT;
		private ListWidgetType _type = ListWidgetType.Button;
		private String _style = "List";

		internal CellTemplate(int width, UnitType widthUnit, ListWidgetType type, string style, bool enableGestures)
		{
			_width = width;
			_withType = widthUnit;
			_type = type;
			_style = style;
			_areGesturesEnabled = enableGestures;
		}

		/// <summary>
		/// <para>
		/// Creates a CellTemplate from a configuration file node.
		/// </para>
		/// </summary>
		/// <param name="node"></param>
		/// <exception cref="System.FormatException">if the node is no cellTemplate node,
		/// a required attribute is missing or the gestures attribute is neither "yes" nor "no".</exception>
		internal CellTemplate(XmlNode node)
		{
			if (node.Name != CellTemplate.XML_TAG)
				throw new System.FormatException("A CellTemplate can only be built based on a cellTemplate node.");

			XmlAttribute widthAttr = node.Attributes[XML_WIDTH_ATTR];
			if (widthAttr == null)
				throw new FormatException();

			XmlAttribute widgetTypeAttr = node.Attributes[XML_WIDGET_TYPE_ATTR];
			if (widgetTypeAttr == null)
				throw new FormatException();

			XmlAttribute widgetStyleAttr = node.Attributes[XML_WIDGET_STYLE_ATTR];
			if (widgetStyleAttr == null)
				throw new FormatException();

			XmlAttribute gesturesAttr = node.Attributes[XML_GESTURES_ATTR];

			// A trailing "%" marks a percent width, e.g. "40%" is 40 percent; no suffix means
			// pixels, e.g. "120".
			if (widthAttr.Value.EndsWith(CellTemplate.TAGAPPENDIX_PERCENT))
			{
				_withType = UnitType.PERCENT;
				// Int32.Parse throws FormatException for text that is not a number, such as "%"
				// alone or "40px".
				_width = Int32.Parse(widthAttr.Value.Substring(0, widthAttr.Value.Length - 1));
			}
			else
			{
				_withType = UnitType.PIXEL;
				_width = Int32.Parse(widthAttr.Value);
			}

			this._type = ((ListWidgetType)Enum.Parse(typeof(ListWidgetType), widgetTypeAttr.Value, true));

			_style = widgetStyleAttr.Value;

			// A missing gestures attribute means disabled; any value other than exactly "yes" or
			// "no" is rejected, case included.
			if (gesturesAttr != null)
			{
				switch (gesturesAttr.Value)
				{
					case "yes":
						_areGesturesEnabled = true;
						break;
					case "no":
						_areGesturesEnabled = false;
						break;
					default:
						throw new FormatException(String.Format("Node {0} contains invalid value for the {1} attribute: \"{2}\"\nonly \"yes\" or \"no\" are allowed",
							node.Name, XML_GESTURES_ATTR, gesturesAttr.Value));
				}
			}
			else
			{
				this._areGesturesEnabled = false;
			}
		}

		/// <summary>
		/// Save this CellTemplate to an XmlElement
		/// </summary>
		/// <param name="xDoc"></param>
		/// <returns></returns>
		internal XmlElement Save(XmlDocument xDoc)
		{
			XmlElement node = xDoc.CreateElement(CellTemplate.XML_TAG);

			XmlAttribute widthAttr = xDoc.CreateAttribute(XML_WIDTH_ATTR);
			// Writes the width in the same form the XML constructor reads, so a saved template
			// loads back unchanged.
			widthAttr.Value = this._width.ToString() + (this.WithUnit == UnitType.PERCENT ? CellTemplate.TAGAPPENDIX_PERCENT : CellTemplate.TAGAPPENDIX_PIXELS);
			node.Attributes.Append(widthAttr);

			XmlAttribute widgetTypeAttr = xDoc.CreateAttribute(XML_WIDGET_TYPE_ATTR);
			widgetTypeAttr.Value = this._type.ToString();
			node.Attributes.Append(widgetTypeAttr);

			XmlAttribute widgetStyleAttr = xDoc.CreateAttribute(XML_WIDGET_STYLE_ATTR);
			widgetStyleAttr.Value = this._style;
			node.Attributes.Append(widgetStyleAttr);

			// The attribute is written only when gestures are on, matching the read default of off
			// when it is missing.
			if (_areGesturesEnabled)
			{
				XmlAttribute gesturesAttr = xDoc.CreateAttribute(XML_GESTURES_ATTR);
				gesturesAttr.Value = "yes";
				node.Attributes.Append(gesturesAttr);
			}

			return node;
		}


		/// <summary>
		/// The width of the associated recordset cell.
		/// </summary>
		public int Width
		{
			get { return this._width; }
		}

		/// <summary>
		/// The unit-type for the width.
		/// </summary>
		public UnitType WithUnit
		{
			get { return this._withType; }
		}

		/// <summary>
		/// The type of the widget used for the associated
		/// recordset cell.
		/// </summary>
		public ListWidgetType Type
		{
			get { return _type; }
		}

		/// <summary>
		/// The style of the widget used for the associated
		/// recordset cell.
		/// </summary>
		public string Style
		{
			get { return _style; }
		}

		/// <summary>
		/// Wether or not gestures are supported for teh associated cell widget.
		/// </summary>
		public bool AreGesturesEnabled
		{
			get { return _areGesturesEnabled; }
		}

		/// <summary>
		/// Compares two CellTemplates for equality, not dependent on reference as normal comparison.
		/// </summary>
		/// <param name="template1"></param>
		/// <param name="template2"></param>
		/// <returns></returns>
		public static bool operator == (CellTemplate template1, CellTemplate template2)
		{
			if (Object.ReferenceEquals(template1, template2))
				return true;
			if ((object)template1 == null || (object)template2 == null)
				return false;

			// Templates are equal only when all five values match; the style comparison is
			// case-sensitive.
			return (template1._style == template2._style
				&& template1._type == template2._type
				&& template1._width == template2._width
				&& template1._withType == template2._withType
				&& template1._areGesturesEnabled == template2._areGesturesEnabled);
		}

		/// <summary>
		/// <seealso cref="CellTemplate.operator=="/>
		/// </summary>
		/// <param name="template1"></param>
		/// <param name="template2"></param>
		/// <returns></returns>
		public static bool operator != (CellTemplate template1, CellTemplate template2)
		{
			return !(template1 == template2);
		}

		public override bool Equals(object obj)
		{
			return (obj is CellTemplate && this == (CellTemplate)obj);
		}

		public override int GetHashCode()
		{
			// The gesture flag is left out of the hash; that only causes more collisions, as equal
			// templates still hash alike.
			return (_style.GetHashCode()
				+ _type.GetHashCode()
				+ _width.GetHashCode()
				+ _withType.GetHashCode());
		}


		/// <summary>
		/// Image cells need an ImageButton and text cells need a Button or DoubleRegionButton;
		/// every other pair is incompatible.
		/// </summary>
		internal static bool IsCompatibleWith(ListWidgetType widgetType, CellType cellType)
		{
			switch (cellType)
			{
				case CellType.Image:
					if (widgetType == ListWidgetType.ImageButton)
						return true;
					break;
				case CellType.Rawtext:
					switch (widgetType)
					{
						case ListWidgetType.Button:
						case ListWidgetType.DoubleRegionButton:
							return true;
					}
					break;
			}
			return false;
		}

		internal bool IsCompatibleWith(CellType cellType)
		{
			return IsCompatibleWith(this._type, cellType);
		}
	}
}
