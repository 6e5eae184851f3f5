/*
 * Holds one row of data: a list of cells built from a record data definition, an optional tag, a
 * template name that starts as "Default", and the record set it belongs to. Cloning copies the
 * definition, template name and tag and clones each cell. ToBytes writes the template index
 * followed by every cell's bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace GALVONIA.WelraNor.Hermes.Data
{
    internal sealed class Record : IRecord
    {
        private readonly RecordDataDefinition _definition;
        private RecordSet _collection;
        private object _tag;
        private List<RecordCell> _cells;
        private string _templateName = "Default";

        /// <summary>
        /// One cell is created per cell definition, in the same order, and each starts with a null
        /// value.
        /// </summary>
        public Record(RecordDataDefinition definition)
        {
            if (definition == null)
                throw new System.NullReferenceException();
            _definition = definition;
            _cells = new List<RecordCell>(_definition.Cells.Count);
            foreach (CellDefinition cellDef in _definition.Cells)
            {
                RecordCell cell = new RecordCell(cellDef);
                _cells.Add(cell);
            }
        }

        /// <summary>
        /// Only the data part of the full definition is used; a null definition fails when
        /// DataDefinition is read.
        /// </summary>
        public Record(RecordDefinition definition)
            : this(definition.DataDefinition)
        {
        }

        /// <summary>
        /// The copy shares the definition and the Tag object but gets fresh cell objects, and its
        /// Set is left unassigned.
        /// </summary>
        internal Record(Record source)
        {
            _definition = source.Definition;
            _templateName = source.TemplateName;
            _cells = new List<RecordCell>(source.Cells.Count);
            _tag = source.Tag;
            foreach (RecordCell cell in source.Cells)
            {
                _cells.Add(cell.Clone());
            }
        }

        internal RecordDataDefinition Definition
        {
            get { return _definition; }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public string TemplateName
        {
            get { return _templateName;  }
            set { _templateName = value; }
        }
     
        internal RecordSet Set
        {
            get { return _collection; }
            set { _collection = value; }
        }

        public IList<RecordCell> Cells
        {
            // A read-only wrapper: cells cannot be added or removed through it, but each cell's
            // value can still be set.
            get { return _cells.AsReadOnly(); }
        }

        internal IList<byte> ToBytes(int templateIndex)
        {
            List<byte> result = new List<byte>(Cells.Count * 16 + 8); // just an idea how big it might get
            // The template index is written as a single byte, so only its low eight bits are kept;
            // for example, index 2 becomes byte 2, followed by each cell's bytes in cell order.
            result.Add((byte)templateIndex);
            foreach (RecordCell cell in Cells)
            {
                cell.AppendAsBytes(result);
            }
            return result;
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder("{ ");
            bool first = true;
            foreach (RecordCell cell in Cells)
            {
                if (!first)
                {
                    result.Append(", ");
                }
                first = false;
                result.Append(cell.ToString());
            }
            result.Append(" }");
            return result.ToString();
        }

        internal Record Clone()
        {
            return new Record(this);
        }
    }
}
