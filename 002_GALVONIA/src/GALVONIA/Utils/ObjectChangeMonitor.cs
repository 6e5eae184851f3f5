using System;
using System.Runtime.CompilerServices;

namespace GALVONIA.Utils
{
    /// <summary>
    /// The ObjectChangeMonitor is an object that was designed to encapsulate all value conditions (null reference
    /// or specific value) required for our WindowsCF to manage the Dirty condition. 
    /// </summary>
    /// <typeparam name="OBJECT_TYPE">
    /// Specifices the generic parameter.
    /// </typeparam>
    internal class ObjectChangeMonitor<OBJECT_TYPE>
    {
        // delegates
        public delegate void ModifiedDelegate(object sender, object oldVal, object newVal);

        /// <summary>
        /// Object local modification event, can be controlled via attach/detach via += and -= operators
        /// </summary>
        public event ModifiedDelegate Modified;

        // instance fields
        private OBJECT_TYPE _value;
        /// <summary>
        /// A handler given to the constructor; it is called before the public Modified event.
        /// </summary>
        private ModifiedDelegate _onModified = null;
        private bool _isChanged = false;

        // constructors
        /// <summary>
        /// Constructor for ObjectChangeMonitor with eventhandler
        /// </summary>
        /// <param name="OnObjectModified">Application specific eventhandler for value change</param>
        /// <param name="initialValue">initial value to set the Monitor up with</param>
        public ObjectChangeMonitor(ModifiedDelegate OnObjectModified, OBJECT_TYPE initialValue)
        {
            _value = initialValue;
            _onModified = OnObjectModified;
        }

        /// <summary>
        /// Constructor for ObjectChangeMonitor without eventhandler
        /// </summary>
        /// <param name="initialValue">initial value to set the Monitor up with</param>
        public ObjectChangeMonitor(OBJECT_TYPE initialValue)
            : this(null, initialValue)
        {
        }

        /// <summary>
        /// default constructor for ObjectChangeMonitor
        /// </summary>
        public ObjectChangeMonitor()
            : this(default(OBJECT_TYPE))
        {
        }

        // type facilities section

        /// <summary>
        /// Implicit cast from ObjectChangeMonitor<![CDATA[<]]>OBJECT_TYPE<![CDATA[>]]> to OBJECT_TYPE
        /// </summary>
        /// <param name="operand"></param>
        /// <returns></returns>
        public static implicit operator OBJECT_TYPE(ObjectChangeMonitor<OBJECT_TYPE> operand)
        {
            // A null monitor throws NullReferenceException here instead of converting to default.
            return operand.Value;
        }

        /// <summary>
        /// Gets the Value of type OBJECT_TYPE previously set with Value.set accessor
        /// </summary>
        public OBJECT_TYPE Value
        {
            get
            {
                return _value;
            }
            // Only a real change notifies and marks the monitor dirty; setting an equal value, or
            // null over null, does nothing.
            set
            {
                if (_value != null)
                {
                    if (!_value.Equals(value))
                    {
                        // Handlers run before _value is assigned, so during the call Value still
                        // returns the old value, and the new one is only in newVal.
                        if (_onModified != null)
                            _onModified(this, _value, value);

                        if (Modified != null)
                            Modified(this, _value, value);

                        // If a handler throws, the value is not stored and IsChanged stays as it
                        // was.
                        _value = value;
                        _isChanged = true;
                    }
                }
                else
                {
                    // The old value is null here, so handlers receive null as oldVal.
                    if (value != null)
                    {
                        if (_onModified != null)
                            _onModified(this, _value, value);

                        if (Modified != null)
                            Modified(this, _value, value);

                        _value = value;
                        _isChanged = true;
                    }
                }
            }
        }

        /// <summary>
        /// Forces the specified value upon this ObjectChangeMonitor.
        /// </summary>
        /// <param name="value"></param>
        /// <remarks>
        /// Does not fire any events.
        /// Does not call OnObjectModified.
        /// Does not mark the item change status as dirty.
        /// 
        /// ie. use this method only during application initialisation, to allow subsequent changes to an
        /// ObjectChangeMonitor
        /// </remarks>
        public void ForceValue(OBJECT_TYPE value)
        {
            // Nothing is notified and the dirty flag is cleared, even if a change was pending.
            _value = value;
            _isChanged = false;
        }

        /// <summary>
        /// Retrieves the type of the original object type this ObjectChangeMonitor handles
        /// </summary>
        public Type MonitoredType
        {
            get
            {
                return typeof(OBJECT_TYPE);
            }
        }

        /// <summary>
        /// Accepts all changes performed since the last update.
        /// </summary>
        public void AcceptChanges()
        {
            // Only clears the flag; the current value becomes the baseline for the next change.
            _isChanged = false;
        }

        /// <summary>
        /// Indicated wheather this ObjectChangeMonitor was changed since the last update via AcceptChanges.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                return _isChanged;
            }
        }
    }
}
