/*
 * Keeps an ordered list of ICommand objects on top of CollectionBase and presents the list itself
 * as one command. Add, Insert and Remove lock the inner list and raise the modified flag;
 * ICommandList arguments are unpacked so that their items are added one by one. RawData and
 * RawDataLength walk the items in order, and Equals compares those joined bytes with any other
 * command. ToXmlNode and InitFromXmlNode write and read a table of command types that each command
 * element refers to by index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using GALVONIA.WelraNor.Serialization;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor;
using System.Diagnostics;

// NLog Logging System.
// http://nlog.svn.sourceforge.net/viewvc/nlog/trunk/nlog/NLog/Logger.cs?revision=54&view=markup

namespace GALVONIA.WelraNor.ProtocolLayer
{
    /// <summary>
    /// List that holds only ICommand items. Its RawData is all the commands' bytes joined in list
    /// order, so the order of the list is the order in which they are sent. It is also the block
    /// of commands that SaveSequenceBlock saves in a terminal's sequence file.
    /// </summary>
    class CommandListImpl : CollectionBase, ICommandList, OMCmdSequences.Classic.Files.ISequenceBlock
    {
        #region...fields
        /// <summary>
        /// Used for warnings about commands that cannot be read back from XML, and for fatal errors
        /// in InitFromXmlNode and the RawData getter.
        /// </summary>
        private NLog.Logger _logger = NLog.LogManager.GetLogger(typeof(CommandListImpl).ToString());
        #region properties - backingstores...
        /// <summary>
        /// Null unless the second constructor is used. Inside this class it is only returned by
        /// MaxDataSize and used as the inner list's starting capacity, which counts items, not
        /// bytes.
        /// </summary>
        private int? _maxDataSize = null;
        /// <summary>
        /// Raised by every add, insert, changed indexer set and actual removal; only the IsModified
        /// setter lowers it again.
        /// </summary>
        private bool _isModifed = false;
        #endregion
        #endregion

        #region construction...
        /// <summary>
        /// Initalizes a new instance of the CommandListImpl class. 
        /// </summary>
        internal CommandListImpl() : base() { }

        internal CommandListImpl(int maxDataSize) : base() 
        {
            _maxDataSize = maxDataSize;
            InnerList.Capacity = maxDataSize;
        }
        #endregion
        
        #region properties...
        #region public...
        #region...read/write...
        #endregion
        #region...read-access...
        /// <summary>
        /// Gets the MaxDataSize.
        /// </summary>
        public int? MaxDataSize 
		{ 
			get { return _maxDataSize; }
		}

        /// <summary>
        /// Gets or sets if this list is modified. Useful to determine if the list is empty.
        /// </summary>
        public bool IsModified 
		{
			get { return _isModifed; }
			set { _isModifed = value; }
		}		
        #endregion
        #region...write-access...
        #endregion
        #endregion
        #endregion

        
        #region public methods...
        #region ...indexer
        public ICommand this[int index]
        {
            get { return (ICommand) List[index]; }
            // List[index] is typed object, so != compares references; assigning the same instance
            // again neither writes nor marks the list modified.
            set { if (List[index] != value) { List[index] = value; _isModifed = true; } }
        }
        #endregion

        #region ...add, insert, remove...
        /// <summary>
        /// Inserts a command
        /// </summary>
        /// <param name="Item"></param>
        public virtual void Insert(int index, ICommand value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
			// The lock covers only the flag and the insert. The null check runs before it, and
			// CollectionBase also calls OnValidate and OnInsert inside List.Insert.
			lock (InnerList.SyncRoot) // thread-safe 
			{
				_isModifed = true;
				List.Insert(index, value);
			}

        }

        /// <summary>
        /// Add a command
        /// </summary>
        /// <param name="Item"></param>
        public virtual int Add(ICommand value)
        {
			Debug.Assert(value != null);
            if (value == null)
                throw new ArgumentNullException("value");

			// A nested list is not stored as one item. Its commands are appended one by one
			// through Add(ICommandList), and -1 is returned because no single index describes
			// them.
			if (value is ICommandList)
			{
				this.Add((ICommandList) value);
				return -1;
			}
			else
			{
				lock (InnerList.SyncRoot) // thread-safe 
				{
					_isModifed = true;
					return List.Add(value);
				}
			}
        }
		
        public void Add(ICommandList commands)
        {
            // An empty list changes nothing and leaves IsModified as it was.
            if (commands.Count > 0)  
            {
				lock (InnerList.SyncRoot) // thread-safe 
				{
					_isModifed = true;
					// InnerList.AddRange skips the CollectionBase validation hooks. The cast
					// relies on the argument also being an ICollection, which CommandListImpl is
					// through CollectionBase.
					InnerList.AddRange((ICollection) commands);
				}
            }
		}

        public void Add(IEnumerable<ICommand> commands)
        {
            // Each item goes through Add(ICommand), so a null item throws and nested lists are
            // flattened; items added before a failure stay in the list.
            foreach (ICommand command in commands)
                Add(command);
        }

        /// <summary>
        /// Removes a command
        /// </summary>
        /// <param name="Item"></param>
        public virtual void Remove(ICommand value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

			lock (InnerList.SyncRoot) // thread-safe 
			{
				// A command that is not in the list is ignored without changing IsModified.
				if (List.Contains(value))
				{
					_isModifed = true;
					List.Remove(value);
				}
            }
        }
        #endregion
        #endregion

        #region protected methods...
        #region ...overrides...
        protected override void OnInsert(int index, Object value)
        {
			ICommand command = value as ICommand;
            if (command == null)
                throw new ArgumentException("value must be of type ICommand.", "value");
        }
        protected override void OnRemove(int index, Object value)
        {
            ICommand command = value as ICommand;
            if (command == null)
                throw new ArgumentException("value must be of type ICommand.", "value");
        }

        protected override void OnSet(int index, Object oldValue, Object newValue)
        {
            ICommand command = newValue as ICommand;
            if (command == null)
                throw new ArgumentException("value must be of type ICommand.", "value");
        }

        /// <summary>
        /// CollectionBase calls this before every insert or set made through List, so null and
        /// non-ICommand values are rejected even when they come through the untyped IList methods.
        /// </summary>
        protected override void OnValidate(Object value)
        {
            if (value == null)
                throw new ArgumentNullException("value must not be null.", "value");

            if (!(value is ICommand))
            {
                throw new ArgumentException("value must be of type ICommand.", "value");
            }
        }
        #endregion
        #endregion

        #region methods...
        #region...public...
        #region...overrides..
        /// <summary>
        /// Any ICommand, another list included, counts as equal when its joined RawData bytes
        /// match; how those bytes are split into commands is ignored. For example, a list holding
        /// 1B B6 and 02 equals one command whose bytes are 1B B6 02. Any exception, such as a null
        /// RawData, yields false.
        /// </summary>
        public override bool Equals(Object obj)
        {
            try
            {
                if (obj == null || (!(obj is ICommand) && !(obj is ICommandList))) 
                    return false;
                
                ICommand cmd = (ICommand)obj;
                

                // Lengths are compared first, so the byte loop never reads past the end of the
                // other array.
                if (this.RawDataLength == cmd.RawDataLength)
                {
                    bool isEqual = true;
                    byte[] rawData = this.RawData;
                    byte[] rawDataOfObject = cmd.RawData;
                    for (int i = 0; i < rawData.Length; i++)
                    {
                        if (rawData[i] != rawDataOfObject[i])
                        {
                            isEqual = false;
                            break;
                        }
                    }

                    return isEqual;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // XOR of the items' hash codes: an empty list gives 0, and the order of the items does
            // not change the result.
            int hashCode = 0;
            for (int i = 0; i < this.Count; i++)
            {
                hashCode = hashCode ^ this[i].GetHashCode();
            }
            return hashCode;
        }
        #endregion

        #region ...ISerialization...
        /// <summary>
        /// Reads a cmdList element as written by ToXmlNode. The usedCommandTypes child must come
        /// before any cmd or cmdList child, because each command's typeIndex is looked up in the
        /// types array it fills. Unknown or rejected types are logged and skipped. A command whose
        /// own InitFromXmlNode fails stops the read with false, leaving earlier commands in the
        /// list. Any exception, including a null node, is logged and returns false.
        /// </summary>
        public bool InitFromXmlNode(XmlElement node)
        {
				try
				{
					if (node != null)
					{
						// I need to do this manually. Else it doesn't work. Can't understand.
						IEnumerator childNodeEnumerator = node.GetEnumerator();
						XmlNodeList usedTypesList = null;
						string[] types = null;

						while (childNodeEnumerator.MoveNext())
						{
							// Every child must be an element; any other node kind fails this cast
							// and ends the read through the catch.
							XmlElement curNode = (XmlElement)childNodeEnumerator.Current;
							if (curNode != null)
							{
								// find the command types used...
								if (curNode.Name == "usedCommandTypes")
								{
									usedTypesList = curNode.ChildNodes;
									if (usedTypesList != null)
									{
										types = new string[usedTypesList.Count];
										for (int i = 0; i < usedTypesList.Count; i++)
											types[i] = usedTypesList[i].Attributes["type"].Value;
									}
								}
								// found a cmd usage...
								else if (curNode.Name == "cmd" || curNode.Name == "cmdList")
								{
									XmlAttributeCollection attrs = curNode.Attributes;
									if (attrs != null)
									{
										int typeIndex = int.Parse(attrs["typeIndex"].Value);
										// Spaces are removed from the stored "FullName, Assembly"
										// string before the lookup, so "A.B, C" becomes "A.B,C".
										string typeFullName = types[typeIndex].Replace(" ", "");
										System.Type typeToDeserialize = GetTypeToDeserialize(typeFullName);
										if (typeToDeserialize != null)
										{
											// create ICommand obj from type fullname
											ISerialization isCmd = (ISerialization) System.Activator.CreateInstance(typeToDeserialize);
											if (!isCmd.InitFromXmlNode(curNode))
											{
												_logger.Warn("CommandListImpl.InitFromXmlNode could not initialize command of type: " + typeFullName);
												return false;
											}
											// Going through Add means a nested cmdList is
											// flattened into this list rather than kept as one
											// item.
											Add((ICommand) isCmd);
										}
										else
											_logger.Warn("CommandListImpl.InitFromXmlNode client tried to use unknown deserialization type: " + typeFullName);

									}
								}
							}
						}
						return true;
					}
					else
						throw new ArgumentNullException("node", "CommandListImpl.InitFromXmlNode: node must not be null.");
				}
				catch (Exception e)
				{
					_logger.Fatal("CommandListImpl.InitFromXmlNode node=" + (node != null ? node.InnerXml : "null") + " Exception=" + e.ToString());
					Debug.Assert(false, "CommandListImpl.InitFromXmlNode: " + e.Message);

					return false;
				}
        }

        /// <summary>
        /// First tries the part before the first comma, which Type.GetType resolves only in the
        /// calling assembly or the core library, then the whole assembly-qualified name. A type
        /// that is found is still dropped unless IsDeserializableCommandType accepts it, and null
        /// means unknown.
        /// </summary>
        private Type GetTypeToDeserialize(string omType)
        {
            System.Type typeToDeserialize = null;
            int firstIndex = omType.IndexOf(',');
            if (firstIndex != -1)
            {
                typeToDeserialize = System.Type.GetType(omType.Substring(0, firstIndex));
            }
            if (typeToDeserialize == null)
                typeToDeserialize = System.Type.GetType(omType);
            if (typeToDeserialize != null && !IsDeserializableCommandType(typeToDeserialize))
                typeToDeserialize = null;
            return typeToDeserialize;
        }

        /// <summary>
        /// Only concrete classes that implement both ICommand and ISerialization pass, which is
        /// what InitFromXmlNode needs to create, initialise and add the object.
        /// </summary>
        private static bool IsDeserializableCommandType(Type type)
        {
            return type.IsClass
                && !type.IsAbstract
                && typeof(ICommand).IsAssignableFrom(type)
                && typeof(ISerialization).IsAssignableFrom(type);
        }

        public XmlElement ToXmlNode(bool bEncodeBinToBase64)
        {
            XmlDocument doc = new XmlDocument();
            
            // local root node...
            XmlElement cmdListRoot = doc.CreateElement("cmdList");

            // types node...
            XmlElement types = doc.CreateElement("usedCommandTypes");
            cmdListRoot.AppendChild(types);

            // create commands nodes with local handled type...
            string[] usedTypes = new string[this.Count];
            // typeCounter counts the distinct types found so far; usedTypes is sized to Count
            // because there cannot be more distinct types than commands.
            int typeCounter = 0;
            int actTypeIndex = 0;
            string dllName = "";
            string fullName = "";
            for (int i = 0; i < this.Count; i++)
            {
                // Each command serialises itself, possibly into another document, which is why its
                // element is imported below rather than appended directly.
                XmlElement curCommand = this[i].ToXmlNode(bEncodeBinToBase64);

                dllName = this[i].GetType().Assembly.GetName().Name;
                fullName = this[i].GetType().FullName;
                // The type key is "FullName, AssemblyName"; InitFromXmlNode strips the space again
                // when reading.
                string omTypeName = fullName + ", " + dllName;
                bool isTypeAlreadyPresent = false;
                for (int j = 0; j < typeCounter; j++)
                {
                    if (usedTypes[j] == omTypeName)
                    {
                        isTypeAlreadyPresent = true;
                        actTypeIndex = j;
                        break;
                    }
                }
                // Types are numbered in first-seen order: commands of types A, B, A produce
                // cmdType entries 0 = A and 1 = B, and typeIndex attributes 0, 1, 0.
                if (!isTypeAlreadyPresent)
                {
                    usedTypes[typeCounter] = omTypeName;
                    XmlElement type = doc.CreateElement("cmdType");
                    type.SetAttribute("typeIndex", typeCounter.ToString());
                    type.SetAttribute("type", omTypeName);
                    actTypeIndex = typeCounter;
                    typeCounter++;
                    types.AppendChild(type);
                }

                // reference cmd type in the command...
                curCommand.SetAttribute("typeIndex", actTypeIndex.ToString());

                // ...and add the command node to the file root.
                cmdListRoot.AppendChild(doc.ImportNode((XmlNode) curCommand, true));
            }

            return cmdListRoot;
        }
        #endregion

        #region ...ICommand...
        public byte[] RawData
        {
            get
            {
                try {
                    // The buffer is sized from the sum of the item lengths, and each command is
                    // copied at the running offset. For example, lengths 5 and 12 give 17 bytes,
                    // with the second command starting at offset 5. Any exception is logged and
                    // null is returned instead of being thrown.
                    byte[] rawData = new byte[this.RawDataLength];
                    int idxTo = 0;
                    for (int i = 0; i < this.Count; i++)
                    {
                        ICommand cmd = this[i];
                        // Copies cmd.RawDataLength bytes, so each command's RawData must be at
                        // least that long or BlockCopy throws into the catch.
                        System.Buffer.BlockCopy(cmd.RawData, 0, rawData, idxTo, cmd.RawDataLength);
                        idxTo += cmd.RawDataLength;
                    }
                    return rawData;
                }
                catch (System.Exception e) {
                    _logger.Fatal("CommandListImpl.get_RawData Exception: " + e.ToString());
                    return null;
                }
            }
            // Replaces the whole content. InnerList.Clear bypasses the CollectionBase clear hooks;
            // then ProtocolFactory.CreateCommand turns the bytes into one command, which is added
            // and raises IsModified.
            set {
                InnerList.Clear();
                this.Add(ProtocolFactory.CreateCommand((IList<byte>) value));
            }
        }

        public int RawDataLength
        {
            get 
            {
                // Sum of each item's RawDataLength, so an empty list gives 0; the RawData getter
                // uses this total to size its buffer.
                int length = 0;
                for (int i = 0; i < Count; i++)
                    length += this[i].RawDataLength;
                return length;
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
