/*
 * Builds a record definition from each resource file and indexes each one both by its ID and by
 * its name.
 */
using System.Collections.Generic;
using System.IO;
using GALVONIA.WelraNor.Hermes.Data;

namespace GALVONIA.WelraNor.Hermes.Resources
{
    internal class RecordDefinitions
    {
        private ResourcesPathInfo _resInfo;

        private IDictionary<int, RecordDefinition> _byID = new Dictionary<int, RecordDefinition>(16);

        private IDictionary<string, RecordDefinition> _byName = new Dictionary<string, RecordDefinition>(16);

        internal RecordDefinitions(ResourcesPathInfo resInfo)
        {
            _resInfo = resInfo;
            Init();
        }

        private void Init()
        {
            foreach (FileInfo file in _resInfo.GetRecordDefinitionFiles())
            {
                // Each definition goes into both dictionaries; a repeated ID or name makes Add
                // throw ArgumentException partway through the loop.
                RecordDefinition recDef = new RecordDefinition(file.FullName);
                _byID.Add(recDef.ID, recDef);
                _byName.Add(recDef.Name, recDef);
            }
        }

        /// <summary>
        /// Returns the internal dictionary itself, not a copy.
        /// </summary>
        internal IDictionary<int, RecordDefinition> ByID
        {
            get
            {
                return _byID;
            }
        }

        public RecordDefinition this[string name]
        {
            get
            {
                // An unknown name throws KeyNotFoundException; ContainsKey lets callers check
                // first.
                return _byName[name];
            }
        }

        public bool ContainsKey(string name)
        {
            return _byName.ContainsKey(name);
        }

    }
}
