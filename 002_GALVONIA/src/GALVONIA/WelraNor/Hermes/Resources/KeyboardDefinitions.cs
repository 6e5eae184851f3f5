/*
 * Reads keyboard definition XML files into named lists of layer IDs and indexes them by name.
 * KeyboardDefinitions scans the resource files, keeps those with the .xml extension, and asks
 * KeyboardDefinition.Load to parse each one. Files that fail to load are left out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GALVONIA.WelraNor.Hermes.Data;

namespace GALVONIA.WelraNor.Hermes.Resources
{
    /// <summary>
    /// Holds a keyboard name and its own ordered copy of the layer IDs, exposed read-only.
    /// </summary>
    internal class KeyboardDefinition
    {
        internal KeyboardDefinition(string name, IList<string> layerNames)
        {
            _name = name;
            _layerNames = new List<string>(layerNames);
        }

        const string XML_ROOT_TAG = "keyboardDefinition";

        const string XML_LAYERS_TAG = "layers";

        const string XML_LAYER_TAG = "layer";

        const string XML_LAYER_ID_ATTRIB = "id";

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
        }

        private List<string> _layerNames = new List<string>();
        internal IList<string> LayerNames
        {
            get
            {
                return _layerNames.AsReadOnly();
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the file cannot be read or parsed, its root
        /// element is not keyboardDefinition, or it has no layers. The name is the file name
        /// without its extension.
        /// </summary>
        internal static KeyboardDefinition Load(FileInfo file)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, no external DTDs or entities are fetched while loading.
            doc.XmlResolver = null;
            try
            {
                using (System.IO.Stream stream = file.OpenRead())
                {
                    doc.Load(stream);
                    if (doc.DocumentElement.Name == XML_ROOT_TAG)
                    {
                        List<string> layerNames = new List<string>();
                        XmlNodeList layerNodes = doc.SelectNodes("/keyboardDefinition/layers/" + XML_LAYER_TAG);
                        foreach (XmlNode layerNode in layerNodes)
                        {
                            if (layerNode.NodeType == XmlNodeType.Element)
                            {
                                XmlElement layerElement = (XmlElement)layerNode;
                                string layerId = layerElement.GetAttribute(XML_LAYER_ID_ATTRIB);
                                // A layer without an id throws here, but the catch below swallows
                                // it, so the whole file yields null.
                                if (String.IsNullOrEmpty(layerId))
                                    throw new InvalidOperationException(
                                        string.Format("In KeyboardDefinition at {0}: layer {1} does not contain a id attribute",
                                            file, layerElement));
                                layerNames.Add(layerId);
                            }
                        }
                        // A file with the right root but no layer elements is treated as not being
                        // a definition.
                        if (layerNames.Count > 0)
                        {
                            return new KeyboardDefinition(Path.GetFileNameWithoutExtension(file.Name),
                                layerNames);
                        }
                    }
                }
            }
            catch { }
            return null;
        }
    }

    internal class KeyboardDefinitions
    {
        private ResourcesPathInfo _resInfo;

        private Dictionary<String, KeyboardDefinition> _byName =
            new Dictionary<string, KeyboardDefinition>(16);

        internal KeyboardDefinitions(ResourcesPathInfo resInfo)
        {
            _resInfo = resInfo;
            Init();
        }

        private void Init()
        {
            IList<FileInfo> kbdDefFiles = _resInfo.GetKeyboardDefinitionFiles(false);
            foreach (FileInfo file in kbdDefFiles)
            {
                //kbd files should end with ".xml"
                if (file.Extension == ".xml")
                {
                    // Only files whose Extension equals .xml exactly, case included, reach this
                    // point.
                    KeyboardDefinition kbdDef = KeyboardDefinition.Load(file); 
                    if (kbdDef != null)
                    {
                        // Two files with the same base name make Add throw ArgumentException.
                        _byName.Add(kbdDef.Name, kbdDef);
                    }
                }
            }
        }

        public KeyboardDefinition this[string name]
        {
            get
            {
                // An unknown name throws KeyNotFoundException.
                return _byName[name];
            }
        }
    }
}
