/*
 * Holds one value of a record and checks it against its cell definition on assignment. A changed
 * flag stays set until Committed, and a Changed event is raised on each assignment. Formatting and
 * byte output are delegated to the definition.
 */
using System;
using System.Collections.Generic;

namespace GALVONIA.WelraNor.Hermes.Data
{
    internal sealed class RecordCell
    {
        private readonly CellDefinition _definition;
        private object _value;
		private bool _isChanged = false;

        internal RecordCell(CellDefinition cellDev)
            : this(cellDev, null)
        {
        }

        /// <summary>
        /// The initial value is not checked by VerifyValue; only later assignments through Value
        /// are.
        /// </summary>
        internal RecordCell(CellDefinition cellDev, object initialValue)
        {
            if (cellDev == null)
                throw new System.NullReferenceException();
            _definition = cellDev;
            _value = initialValue;
        }

        internal CellDefinition Definition
        {
            get { return _definition; }
        }

        public object Value
        {
            get { return _value; }
            set
            {
                // A rejected value throws before anything changes, so the flag and the event are
                // untouched.
                if (!_definition.VerifyValue(value))
                    throw new ArgumentException(string.Format("Can not assign value {0} to the cell with the definition {1}", value, _definition));
                _value = value;
                OnChanged();
            }
        }

        internal void OnChanged()
        {
            _isChanged = true;
            if (Changed != null) Changed(this, new EventArgs());
        }

        public DATA_TYPE GetData<DATA_TYPE>()
        {
            // A direct cast: a mismatched type throws InvalidCastException, and a null value
            // requested as a value type throws NullReferenceException.
            return (DATA_TYPE)_value;
        }

        internal void AppendAsBytes(List<byte> target)
        {
            _definition.AppendAsBytes(Value, target);
        }

		internal bool IsChanged
		{
			get { return _isChanged; }
		}

		internal void Committed()
		{
			_isChanged = false;
		}

        #region IClonable Member

        /// <summary>
        /// The clone shares the value object, starts unchanged and has no Changed subscribers.
        /// </summary>
        internal RecordCell Clone()
        {
            return new RecordCell(_definition, _value);
        }

        #endregion

        public override string ToString()
        {
            return _definition.ValueToString(_value);
        }

        public event EventHandler Changed;
    }
}
