using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace GALVONIA.Utils.Statistics
{
    /// <summary>
    /// Represents a Statistics Keys control item, mostly an element of a numerical/graphical representation.
    /// </summary>
    /// <typeparam name="KEY_TYPE">
    /// Type of identifier for subject
    /// </typeparam>
    /// <typeparam name="VALUE_TYPE">
    /// Type of value identified by subject
    /// </typeparam>
    internal class StatSubject<KEY_TYPE, VALUE_TYPE>
    {
        // events
        public event ValueChangedEventHandler ValueChanged;

        // instance fields
        private KEY_TYPE _key;
        private VALUE_TYPE _value;

        /// <summary>
        /// Default constructor requiring a key for omm.
        /// </summary>
        /// <param name="key">Key used for OMM</param>
        public StatSubject(KEY_TYPE key)
        {
            _key = key;
        }

        /// <summary>
        /// Returns the Key previously specified.
        /// </summary>
        public KEY_TYPE Key
        {
            get
            {
                return _key;
            }
        }

        /// <summary>
        /// Returns or sets the value/quantity/amount for Key previously specified.
        /// </summary>
        public VALUE_TYPE Value
        {
            get
            {
                // The lock makes reads and writes of the value atomic with respect to each other.
                lock (this)
                {
                    return _value;
                }
            }
            set
            {
                bool hasChanged = false;

                lock (this)
                {
                    // object.Equals also handles null on either side, so setting null over null
                    // raises nothing.
                    if (!object.Equals(_value, value))
                    {
                        hasChanged = true;
                        _value = value;
                    }
                }

                // The event is raised after the lock is released, so handlers do not run while the
                // lock is held.
                if (hasChanged && ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns a textual representation of this StatSubject, indicating key/value
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            StringBuilder output = new StringBuilder(base.ToString());
            output.Append(": key=");
            // A null key or value appends nothing.
            output.Append(this.Key);
            output.Append("; val=");
            output.Append(this.Value);
            return output.ToString();
        }
    }
}
