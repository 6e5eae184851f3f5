/*
 * Describes one kind of record: an id, a name, a comment, the cell definitions and a list of
 * display templates, each of which must match the cells position by position. It can be read from
 * an XML file whose four-hex-digit file name is the id, and saved back to such a file in a given
 * directory. Equality and hashing cover id, name, comment, cells and templates, and templates are
 * looked up by name or position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Text;
using System.Windows.Forms;

namespace GALVONIA.WelraNor.Hermes.Data
{
    internal sealed class RecordDefinition
    {
        /// <summary>
        /// Element and attribute names of the XML file format; only version "1" is read or written.
        /// </summary>
        private const string XML_TAG = "recordDefinition";
        private const string XML_VERSION_ATTR = "version";
        private const string XML_NAME_ATTR = "name";
        private const string XML_CURRENT_VERSION = "1";
        private const string elementRecordComment = "comment";
        private const string elementCellDefinitions = "cellDefinitions";
        private const string elementRecordTemplates = "recordTemplates";

        private RecordDataDefinition _dataDefinition;
        private int _id;
        private IList<RecordTemplate> _recordTemplates = new List<RecordTemplate>(6); // six records per frame is the average
        private string _name = string.Empty;
        private string _comment = string.Empty;

        public string Name
        {
            get { return _name; }
            internal set { _name = value; }
        }

        #region Construcotrs
        internal RecordDefinition(string path)
        {
            Read(path);
        }

        /// <summary>
        /// The template list is kept as given, not copied, and is checked against the cells at
        /// once, so an incompatible template throws here.
        /// </summary>
        internal RecordDefinition(int id, string name, string comment, IList<CellDefinition> cellDefinitions, IList<RecordTemplate> recordTemplates)
        {
            _id = id;
            _name = name;
            _comment = comment;
            _dataDefinition = new RecordDataDefinition(cellDefinitions);
            _recordTemplates = recordTemplates;
            VerifyTemplates(_dataDefinition, _recordTemplates);
        }

        private void VerifyTemplates(RecordDataDefinition dataDefinition, IList<RecordTemplate> templates)
        {
            foreach (RecordTemplate template in templates)
            {
                VerifyTemplate(dataDefinition, template);
            }
        }

        private void VerifyTemplate(RecordDataDefinition dataDefinition, RecordTemplate template)
        {
            bool isError = false;
            // Example: two cell definitions and a template with three cell templates fail the
            // count check; with equal counts, each cell template must accept the cell type at the
            // same position.
            if (dataDefinition.Cells.Count != template.CellTemplates.Count)
            {
                isError = true;
            }
            else
            {
                for (int i = 0; i < dataDefinition.Cells.Count; ++i)
                {
                    if (!template.CellTemplates[i].IsCompatibleWith(dataDefinition.Cells[i].Type))
                    {
                        isError = true;
                        break;
                    }
                }
            }
            if (isError)
            {
                throw new InvalidOperationException(string.Format(
                    "RecordTemplate {0} is not compatible with RecordDataDefinition {1} in RecordDefinition {2}",
                    template,
                    dataDefinition,
                    this
                ));
            }
        }

        /**
         * builds a definition with an empty DataDefinition
         */
        internal RecordDefinition(int id)
        {
            // The templates stay the empty list from the field initializer.
            _id = id;
            _dataDefinition = new RecordDataDefinition(new List<CellDefinition>());
        }
        #endregion

        private void Read(string path)
        {
            if (!File.Exists(path))
                throw new Exception("The file " + path + " is not available.");
            FileInfo fileInfo = new FileInfo(path);
            // FileInfo.Name includes any extension, so the whole name must be at most four
            // characters and parse as hex; for example, "001A" gives id 26, while "1A.x" fails in
            // Int32.Parse.
            if (fileInfo.Name.Length > 4)
                throw new FormatException("The filename of RecordDefinition can only have 4 digits which represent a hexadecimal value.");
            _id = Int32.Parse(fileInfo.Name, NumberStyles.HexNumber);

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources referenced by the document are not loaded.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(path);
            if (xmlDoc.DocumentElement.Name != XML_TAG)
                throw new FormatException("A RecordDefinition can only be built based on a " + XML_TAG + " node.");
            XmlNode versionNode = xmlDoc.DocumentElement.Attributes[XML_VERSION_ATTR];
            if (versionNode == null)
                throw new FormatException();
            if (versionNode.Value != XML_CURRENT_VERSION)
                throw new Exception("Ony RecordDefinitions with version 1 are allowed.");

            XmlAttribute nameAttribute = xmlDoc.DocumentElement.Attributes[XML_NAME_ATTR];
            if (nameAttribute != null)
            {
                _name = nameAttribute.Value;
            }
            else
            {
                // A missing name attribute leaves the name null, and Save then writes no name
                // attribute.
                _name = null;
            }

            XmlNodeList commentList = xmlDoc.DocumentElement.GetElementsByTagName(elementRecordComment);
            // Only the first comment element found anywhere under the root is used; without one
            // the comment stays empty.
            if (commentList.Count > 0) _comment = commentList[0].InnerText;
            
            // Only the first cellDefinitions and recordTemplates elements are read; if either is
            // missing, the indexer gives null and the loop over its children throws.
            XmlNode cellDefinitions = xmlDoc.DocumentElement.GetElementsByTagName(elementCellDefinitions)[0];
            XmlNode templatesNode = xmlDoc.DocumentElement.GetElementsByTagName(elementRecordTemplates)[0];

            List<CellDefinition> tmpCellDefinitions = new List<CellDefinition>();
            foreach (XmlNode node in cellDefinitions.ChildNodes)
            {
                // Text, whitespace and comment nodes between the children are skipped.
                if (node is XmlElement)
                {
                    CellDefinition cellDef = new CellDefinition((XmlElement)node);
                    tmpCellDefinitions.Add(cellDef);
                }
            }
            _dataDefinition = new RecordDataDefinition(tmpCellDefinitions);

            // Templates read from a file are not passed through VerifyTemplates.
            foreach (XmlNode node in templatesNode.ChildNodes)
            {
                if (node is XmlElement)
                {
                    RecordTemplate recordTemplate = new RecordTemplate((XmlElement)node);
                    _recordTemplates.Add(recordTemplate);
                }
            }
        }

        internal void Save(string pathDir)
        {
            // The directory check is outside the try block, so a missing directory throws to the
            // caller instead of showing a message.
            if (!Directory.Exists(pathDir))
                throw new Exception("The directory " + pathDir + " doesn't exist.");

            // The target name comes from FileName, so a definition read from "001A" is saved back
            // as "001A".
            string tmpFileName = Path.Combine(pathDir, FileName);
            bool writing = false;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Name
                XmlElement root = xmlDoc.CreateElement(XML_TAG);
                XmlAttribute version = xmlDoc.CreateAttribute(XML_VERSION_ATTR);
                version.Value = XML_CURRENT_VERSION;
                root.Attributes.Append(version);
                if (!string.IsNullOrEmpty(_name))
                {
                    XmlAttribute nameAttribute = xmlDoc.CreateAttribute(XML_NAME_ATTR);
                    nameAttribute.Value = _name;
                    root.Attributes.Append(nameAttribute);
                }
                xmlDoc.AppendChild(root);
                // Comment
                XmlElement commentNode = xmlDoc.CreateElement(elementRecordComment);
                commentNode.InnerText = _comment;
                xmlDoc.DocumentElement.AppendChild(commentNode);
                // Celldefinitions
                XmlElement cellDefinitions = xmlDoc.CreateElement(elementCellDefinitions);
                foreach (CellDefinition cellDef in _dataDefinition.Cells)
                    cellDefinitions.AppendChild(cellDef.Save(xmlDoc));
                xmlDoc.DocumentElement.AppendChild(cellDefinitions);

                // Templates
                XmlElement templates = xmlDoc.CreateElement(elementRecordTemplates);
                foreach (RecordTemplate recordTemplate in _recordTemplates)
                    templates.AppendChild(recordTemplate.Save(xmlDoc));
                xmlDoc.DocumentElement.AppendChild(templates);

                // The XML declaration is created last but placed before the root, at the top of
                // the document.
                xmlDoc.InsertBefore(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", string.Empty), root);
                // The file is deleted and then written again. If anything fails, the message is
                // shown and no exception reaches the caller; a failure while writing deletes the file.
                writing = true;
                if (File.Exists(tmpFileName)) File.Delete(tmpFileName);
                xmlDoc.Save(tmpFileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                if (writing) File.Delete(tmpFileName);
            }
        }

        internal int ID
        {
            get { return _id; }
        }

        internal string FileName
        {
            // Formats the id as at least four uppercase hex digits, so 26 becomes "001A"; ids
            // above 0xFFFF give longer names that Read rejects.
            get { return ID.ToString("X4"); }
        }

        /// <summary>
        /// Builds a new read-only list of names on each call, in template order.
        /// </summary>
        public IList<string> TemplateNames
        {
            get
            {
                List<string> result = new List<string>(_recordTemplates.Count);
                foreach (RecordTemplate template in _recordTemplates)
                {
                    result.Add(template.Name);
                }
                return result.AsReadOnly();
            }
        }

        internal string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }
        /// <summary>
        /// The live cell list of the data definition; editing it changes this definition's equality
        /// and hash.
        /// </summary>
        internal IList<CellDefinition> ModifyableCells
        {
            get { return _dataDefinition.Cells; }
        }

        

        /// <summary>
        /// The live template list, which is not checked again when edited.
        /// </summary>
        internal IList<RecordTemplate> RecordTemplates
        {
            get { return _recordTemplates; }
        }

        public static bool operator==(RecordDefinition left, RecordDefinition right)
        {
            if (object.ReferenceEquals(left, right))
                return true;
            if ((object)left == null || (object)right == null)
                return false;
            // Any difference in id, name or comment makes the definitions unequal even if cells
            // and templates match.
            if (left._id != right._id || left._name != right._name || left._comment != right._comment)
                return false;
            if (left._recordTemplates.Count != right._recordTemplates.Count)
                return false;
            // Cell definitions are compared by content through RecordDataDefinition's operator.
            if (left._dataDefinition != right._dataDefinition)
                return false;
            for (int i = 0; i < left._recordTemplates.Count; ++i)
            {
                if (left._recordTemplates[i] != right._recordTemplates[i])
                    return false;
            }
            return true;
        }

        public static bool operator !=(RecordDefinition left, RecordDefinition right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is RecordDefinition && this == (RecordDefinition)obj;
        }

        public override int GetHashCode()
        {
            // The id, name, comment and data hashes are added, then each template is mixed in with
            // the same shift-and-XOR step as in RecordDataDefinition, so template order matters.
            int result = _id.GetHashCode() + (_name != null ? _name.GetHashCode() : 0) + _comment.GetHashCode() + _dataDefinition.GetHashCode();
            foreach (RecordTemplate recordTemplate in _recordTemplates)
            {
                result = (result << 2 | result >> (32 - 2)) ^ recordTemplate.GetHashCode();
            }
            return result;
        }

        public RecordDataDefinition DataDefinition
        {
            get { return _dataDefinition; }
        }

        internal bool IsCompatible(RecordDataDefinition recordDataDefinition)
        {
            // Compares by content, not by reference.
            return recordDataDefinition == _dataDefinition;
        }

        /// <summary>
        /// Returns the first template with the given name, or null; names are compared with ordinal
        /// string equality.
        /// </summary>
        internal RecordTemplate GetTemplate(string name)
        {
            foreach (RecordTemplate template in _recordTemplates)
            {
                if (template.Name == name)
                    return template;
            }
            return null;
        }

        /// <summary>
        /// Does the same search as GetTemplate but returns the position, or -1 when no template has
        /// that name.
        /// </summary>
        internal int GetTemplateIndex(string name)
        {
            for (int i = 0; i < _recordTemplates.Count; ++i)
            {
                if (_recordTemplates[i].Name == name)
                    return i;
            }
            return -1;
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append("Id=");
            result.Append(_id);
            result.Append("; Name=\"");
            result.Append(_name);
            result.Append("\"; DataDefinition=");
            result.Append(_dataDefinition);
            result.Append("; Templates ={ ");
            bool first = true;
            foreach (RecordTemplate recordTemplate in _recordTemplates)
            {
                if (!first)
                {
                    result.Append(", ");
                }
                result.Append("Name = \"");
                result.Append(recordTemplate.Name);
                result.Append('"');
                first = false;
            }
            result.Append(" }");
            return result.ToString();
        }
    }
}
