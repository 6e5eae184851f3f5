/*
 * Describes one record layout: a height, an optional name and style, and an ordered list of cell
 * templates. A template is built directly from values or from a "recordTemplate" XML element. Save
 * writes the same attributes and a "cellTemplates" child holding each cell template's own XML. The
 * == operator, Equals and GetHashCode give value equality over these fields, and cell-template
 * order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace GALVONIA.WelraNor.Hermes.Data
{
    internal class RecordTemplate
    {
        private const string XML_TAG = "recordTemplate";
        private const string XML_HEIGHT_ATTR = "height";
        private const string XML_NAME_ATTR = "name";
        private const string XML_STYLE_ATTR = "style";
        private const string XML_TAG_CELL_TEMPLATES = "cellTemplates";

        public const string DefaultName = "Default";

        /// <summary>
        /// Defaults of 20 and an empty list of capacity 6 apply only until a constructor overwrites
        /// them.
        /// </summary>
        private int _height = 20;
        private IList<CellTemplate> _cellTemplates = new List<CellTemplate>(6);
        private string _name = null;
        private string _style = null;

        /// <summary>
        /// Name and style stay null. The given list is stored as the reference itself, so later
        /// changes to it show through CellTemplates.
        /// </summary>
        internal RecordTemplate(int height, IList<CellTemplate> cellTemplates)
        {
            _height = height;
            _cellTemplates = cellTemplates;
        }

        internal RecordTemplate(string name, int height, string style, IList<CellTemplate> cellTemplates)
        {
            _name = name;
            _height = height;
            _style = style;
            _cellTemplates = cellTemplates;
        }

        /// <summary>
        /// Height is required; a missing height attribute gives a FormatException with no message.
        /// Name and style are optional and become null when absent.
        /// </summary>
        internal RecordTemplate(XmlElement node)
        {
            if (node.Name != XML_TAG) throw new FormatException("A RecordTemplate can only be built based on a recordTemplate node.");

            XmlAttribute heightAttrib = node.Attributes[XML_HEIGHT_ATTR];
            if (heightAttrib == null) throw new FormatException();
            XmlAttribute nameAttrib = node.Attributes[XML_NAME_ATTR];
            if (nameAttrib != null)
            {
                _name = nameAttrib.Value;
            }
            else
            {
                _name = null;
            }
            XmlAttribute styleAttrib = node.Attributes[XML_STYLE_ATTR];
            if (styleAttrib != null)
            {
                _style = styleAttrib.Value;
            }
            else
            {
                _style = null;
            }

            // int.Parse throws if the height text is not a valid integer.
            _height = int.Parse(heightAttrib.Value);

            _cellTemplates.Clear();

            // GetElementsByTagName matches "cellTemplate" elements at any depth. That includes the
            // ones Save nests inside "cellTemplates", and they are read in document order.
            XmlNodeList list = node.GetElementsByTagName("cellTemplate");
            foreach (XmlNode elementNode in list)
            {
                CellTemplate template = new CellTemplate(elementNode);
                _cellTemplates.Add(template);
            }
        }

        internal XmlElement Save(XmlDocument xDoc)
        {
            XmlElement tNode = xDoc.CreateElement(XML_TAG);

            XmlAttribute heightAttrib = xDoc.CreateAttribute(XML_HEIGHT_ATTR);
            heightAttrib.Value = _height.ToString();
            tNode.Attributes.Append(heightAttrib);

            // An empty name or style is omitted here, so reading the element back gives null
            // rather than "". The == operator treats "" and null as different.
            if (!String.IsNullOrEmpty(_name))
            {
                XmlAttribute nameAttrib = xDoc.CreateAttribute(XML_NAME_ATTR);
                nameAttrib.Value = _name;
                tNode.Attributes.Append(nameAttrib);
            }

            if (!String.IsNullOrEmpty(_style))
            {
                XmlAttribute styleAttrib = xDoc.CreateAttribute(XML_STYLE_ATTR);
                styleAttrib.Value = _style;
                tNode.Attributes.Append(styleAttrib);
            }

            XmlElement ctNode = xDoc.CreateElement(XML_TAG_CELL_TEMPLATES);

            foreach (CellTemplate ct in _cellTemplates) ctNode.AppendChild(ct.Save(xDoc));

            tNode.AppendChild(ctNode);
            return tNode;
        }


        public int Height
        {
            get { return _height; }
        }

        internal IList<CellTemplate> CellTemplates
        {
            get { return _cellTemplates; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Style
        {
            get { return _style; }
        }

        /// <summary>
        /// Equal references, including both null, are equal. Exactly one null is unequal. Otherwise
        /// height, name and style must match, and then each cell template is compared by index with
        /// CellTemplate's own != operator.
        /// </summary>
        public static bool operator ==(RecordTemplate template1, RecordTemplate template2)
        {
            if (object.ReferenceEquals(template1, template2)) return true;
            if ((object)template1 == null || (object)template2 == null) return false;
            if (template1._height != template2._height ||
                template1._name != template2._name ||
                template1._style != template2._style) return false;
            if (template1._cellTemplates.Count != template2._cellTemplates.Count) return false;

            // We know now that both templates have the same number of cell templates
            for (int i = 0; i < template1._cellTemplates.Count; i++)
            {
                if (template1._cellTemplates[i] != template2._cellTemplates[i]) return false;
            }

            // We know now that the templates are identical
            return true;
        }

        public static bool operator !=(RecordTemplate template1, RecordTemplate template2)
        {
            return !(template1 == template2);
        }

        public override bool Equals(object obj)
        {
            return obj is RecordTemplate && this == (RecordTemplate)obj;
        }

        public override int GetHashCode()
        {
            // Style is not mixed into the hash. This stays consistent with equality, because equal
            // templates also have equal height, name and cells.
            int code = _height.GetHashCode() + (_name != null ? _name.GetHashCode() : 0);
            foreach (CellTemplate cellTemplate in _cellTemplates)
            {
                // The running code is shifted left by two and OR'd with itself shifted right by
                // 30, then XOR'd with the next cell's hash. Reordering the cells therefore changes
                // the result.
                code = (code << 2 | code >> 30) ^ cellTemplate.GetHashCode();
            }
            return code;
        }
    }
}
