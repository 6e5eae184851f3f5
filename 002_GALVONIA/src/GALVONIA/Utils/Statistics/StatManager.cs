using System.Collections.Generic;

namespace GALVONIA.Utils.Statistics
{
    /// <summary>
    /// Factory/Manager class for group StatSubject<![CDATA[<]]>KEY_TYPE, VALUE_TYPE<![CDATA[>]]> instances
    /// </summary>
    internal class StatManager<KEY_TYPE, VALUE_TYPE>
    {
        // instance fields
        private Dictionary<KEY_TYPE, StatSubject<KEY_TYPE, VALUE_TYPE>> _subjects =
            new Dictionary<KEY_TYPE, StatSubject<KEY_TYPE, VALUE_TYPE>>();

        // constructor section
        /// <summary>
        /// private default constructor, use GetManager to retrieve instances!
        /// </summary>
        private StatManager()
        {
        }

        // manager section

        /// <summary>
        /// Retrieves the StatManager instance identified by it's groupKey
        /// </summary>
        /// <param name="groupKey"></param>
        /// <returns></returns>
        /// <remarks>automatically creates a new instances of StatManager, if an instance is retrieved for the first
        /// time</remarks>
        public static StatManager<KEY_TYPE, VALUE_TYPE> GetManager(string groupKey)
        {
            // Each closed generic type has its own _statManagers, so one groupKey used with
            // different type arguments gives separate managers.
            StatManager<KEY_TYPE, VALUE_TYPE> manager = null;
            // Gets or creates the manager: the first request for a groupKey creates it, later ones
            // return the same instance.
            if (!_statManagers.ContainsKey(groupKey))
            {
                manager = new StatManager<KEY_TYPE, VALUE_TYPE>();
                _statManagers.Add(groupKey, manager);
            }
            else
                manager = _statManagers[groupKey];

            return manager;
        }

        /// <summary>
        /// Indexer used for accessing the StatSubject of identified by specified key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        /// <remarks>automatically creates a new instances of StatSubject, if an instance is retrieved for the first
        /// time</remarks>
        /// 
        public StatSubject<KEY_TYPE, VALUE_TYPE> this[KEY_TYPE key]
        {
            get
            {
                StatSubject<KEY_TYPE, VALUE_TYPE> subject = null;
                // Reading an unknown key creates and stores a new subject, so a lookup alone grows
                // _subjects.
                if (!_subjects.ContainsKey(key))
                {
                    // A new subject starts with default(VALUE_TYPE) as its value.
                    subject = new StatSubject<KEY_TYPE, VALUE_TYPE>(key);
                    _subjects.Add(key, subject);
                }
                else
                    subject = _subjects[key];

                return subject;
            }
        }

        /// <summary>
        /// Sets the Value of each StatSubject<![CDATA[<]]>KEY_TYPE, VALUE_TYPE<![CDATA[>]]> instance controlled by this
        /// StatManager.
        /// </summary>
        /// <param name="val"></param>
        public void SetAll(VALUE_TYPE val)
        {
            // Each assignment raises ValueChanged only on subjects whose value actually differs.
            foreach (StatSubject<KEY_TYPE, VALUE_TYPE> subject in _subjects.Values)
                subject.Value = val;
        }

        /// <summary>
        /// Holds all StatManager instances already being created, indexed by group key.
        /// </summary>
        private static IDictionary<string, StatManager<KEY_TYPE, VALUE_TYPE>> _statManagers = 
            new Dictionary<string, StatManager<KEY_TYPE, VALUE_TYPE>>();
    }
}
