/*
 * Holds records that all share one RecordDataDefinition and writes them as a binary stream. Every
 * insert or replace checks that the record has this set's definition and belongs to no other set,
 * then links it back through Record.Set; removal and clear unlink it again. Save writes a header
 * and then each record's bytes. The header holds the record count, the cell types, the name, a
 * table of distinct template names and the description. SourceStream and DeviceDataPath expose
 * that output and its device path through IDataObject.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace GALVONIA.WelraNor.Hermes.Data
{
    /// <summary>
    /// Overriding all four Collection hooks sends every Add, Insert, indexer set, Remove and Clear
    /// through the checks and the Set bookkeeping below.
    /// </summary>
    internal sealed class RecordSet : System.Collections.ObjectModel.Collection<Record>, IDataObject
    {
        private readonly int _id;
        public string Name
        {
            get { return _name; }
        }
        internal int Id
        {
            get { return _id; }
        }
        public RecordDataDefinition Definition
        {
            get { return _recordDefinition; }
            // The definition can change only while the set is empty, so every record already in
            // the set keeps matching it.
            internal set
            {
                if (Count != 0) throw new InvalidOperationException("Can not change record definition for RecordCollection, while the collection contains items");
                _recordDefinition = value;
            }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        private RecordDataDefinition _recordDefinition = null;
        private string _name = null;
        private string _description = null;

        internal RecordSet(int id, RecordDataDefinition definition, string name)
        {
            _id = id;
            _recordDefinition = definition;
            _name = name;
        }

        public RecordSet(int id, RecordDefinition definition, string name)
            : this(id, definition.DataDefinition, name)
        {
        }

        protected override void InsertItem(int index, Record item)
        {
            InsertItemInternal(item);
            base.InsertItem(index, item);
        }

        /// <summary>
        /// A record is rejected if its definition differs from this set's (compared with !=) or if
        /// it already has a Set. Otherwise it is claimed by setting Set to this. This runs before
        /// base.InsertItem, so a rejected record never enters the list.
        /// </summary>
        private void InsertItemInternal(Record item)
        {
            VerifyDefinition(item);
            if (item.Set != null)
            {
                throw new InvalidOperationException("Record does already belong to a set");
            }
            if (item.Definition != _recordDefinition)
            {
                throw new InvalidOperationException("All items of a RecordCollection must share the same RecordDefinition");
            }
            item.Set = this;
        }

        private void VerifyDefinition(Record item)
        {
            if (item.Definition != _recordDefinition)
            {
                throw new InvalidOperationException(String.Format("RecordDataDefinition of record {0} is not compatible with the one of the RecordSet {1}", item, this));
            }
        }

        protected override void RemoveItem(int index)
        {
            RemoveItemInternal(index);
            base.RemoveItem(index);
        }

        private void RemoveItemInternal(int index)
        {
            Record item = Items[index];
            System.Diagnostics.Debug.Assert(item.Set != null);
            item.Set = null;
        }

        /// <summary>
        /// Every record is unlinked before the base call, because Items is empty afterwards.
        /// </summary>
        protected override void ClearItems()
        {
            for (int i = 0; i < Items.Count; i++) RemoveItemInternal(i);
            base.ClearItems();
        }

        /// <summary>
        /// The record being replaced is unlinked before the new one is claimed. Assigning the same
        /// record back to its own index works, because its Set is already null when
        /// InsertItemInternal checks it.
        /// </summary>
        protected override void SetItem(int index, Record item)
        {
            RemoveItemInternal(index);
            InsertItemInternal(item);
            base.SetItem(index, item);
        }

        /// <summary>
        /// Write order: fixed header bytes, count as a short, cell count and one type byte per cell
        /// (each stored in a single byte), name, template table, description, then the records.
        /// </summary>
        internal void Save(Stream stream)
        {
            List<byte> headerData = new List<byte>();

            // Write header
            headerData.AddRange(new byte[] { 0xC3, 0xE5, 0xCC, 0x69, 0x01 });
            // Recordset specific header in the data
            Commands.CommandBlock.AddShort((ushort)Count, headerData);

            // CellTypes
            headerData.Add((byte)_recordDefinition.Cells.Count);
            foreach (CellDefinition cDefinition in _recordDefinition.Cells)
            {
                headerData.Add((byte)cDefinition.Type);
            }

            // A null or empty name is written as a single zero byte instead of text.
            if (string.IsNullOrEmpty(_name))
                headerData.Add(0); // Name Length set to NULL
            else
                Commands.CommandBlock.AddText(headerData, _name);

            // Template names are collected in first-seen order without duplicates. Records using
            // "A", "B", "A" give the table ["A","B"].
            List<String> templates = new List<string>();
            foreach (Record record in Items)
            {
                Record r = record;
                string template = r.TemplateName;
                if (!templates.Contains(template)) templates.Add(template);
            }

            headerData.Add((byte)templates.Count);

            foreach (string template in templates)
            {
                string t = template;
                Commands.CommandBlock.AddText(headerData, t);
            }

            if (string.IsNullOrEmpty(_description))
                headerData.Add(0); // Description Length set to NULL
            else
                Commands.CommandBlock.AddText(headerData, _description);

            byte[] data = new byte[headerData.Count];
            headerData.CopyTo(data, 0);
            stream.Write(data, 0, headerData.Count);

            // Record Data
            foreach (Record record in Items)
            {
                Record r = record;
                // Each record is encoded with the index of its template in the table. In the
                // example above, the records get 0, 1, 0.
                IList<byte> recordData = r.ToBytes(templates.IndexOf(r.TemplateName));
                data = new byte[recordData.Count];
                recordData.CopyTo(data, 0);
                // Each record's bytes are preceded by their length, written as one byte.
                stream.WriteByte((byte)recordData.Count);
                stream.Write(data, 0, recordData.Count);
            }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Id=");
            builder.Append(_id);
            builder.Append("; Name=\"");
            builder.Append(_name);
            builder.Append("\"; Definition={ ");
            builder.Append(_recordDefinition);
            builder.Append(" }");
            return builder.ToString();
        }

        #region IDataObject Members

        /// <summary>
        /// Each read builds a new MemoryStream by saving into it. The stream is rewound to position
        /// 0, so it can be read from the start.
        /// </summary>
        public Stream SourceStream
        {
            get
            {
                MemoryStream stream = new MemoryStream();
                Save(stream);
                stream.Position = 0;
                return stream;
            }
        }

        /// <summary>
        /// Path relative to the device, under "recsets", with the file name derived from Id.
        /// </summary>
        public string DeviceDataPath
        {
            get { return System.IO.Path.Combine("recsets", DataPath.GetRecordSetFileName(this.Id)); }
        }

        #endregion
    }
}
