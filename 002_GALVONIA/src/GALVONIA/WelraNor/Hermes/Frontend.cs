using System;
using System.Collections.Generic;
using System.Text;
using NLog;
using System.Diagnostics;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.Hermes.Forms;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.Resources;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;

namespace GALVONIA.WelraNor.Hermes
{
    /// <summary>
    /// Implements the FrontEnd Service version 0x02
    /// </summary>
    class Frontend : ServiceBase, IFrontend
    {
#region AttachExceptionClass

        /// <summary>
        /// This exception is thrown when a attaching a widget to the frontend service is not possible.
        /// </summary>
        internal class AttachException : Exception
        {
            private Widget _widget = null;
            private IDevice _device = null;

            /// <summary>
            /// Standard Constructor of the AttachException
            /// </summary>
            /// <param name="message">Readable error message</param>
            /// <param name="widgetWhereAttachFailed">The widget where the attach process failed.</param>
            /// <param name="deviceWhereAttachFailed">The device where the attach process failed.</param>
            internal AttachException(string message, Widget widgetWhereAttachFailed, IDevice deviceWhereAttachFailed) : base(message)
            {
                _widget = widgetWhereAttachFailed;
                _device = deviceWhereAttachFailed;
            }

            /// <summary>
            /// Returns the message associated with this excepion.
            /// </summary>
            /// <returns>message associated with this excption.</returns>
            public override string ToString()
            {
                StringBuilder strBuilder = new StringBuilder(base.ToString());
                if(_widget != null) strBuilder.Append("\nwidget=" + _widget.ToString());
                if(_device != null) strBuilder.Append("\nDevice=" + _device.ToString());
                return strBuilder.ToString();
            }
        }

#endregion

        /// <summary>
        /// One logger shared by every frontend instance.
        /// </summary>
        private static Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.Hermes.Frontend");
        /// <summary>
        /// Static registry that keeps at most one frontend per device; it is never pruned. Each
        /// device's event thread reaches it, so GetFrontend locks it.
        /// </summary>
        static private Dictionary<IHermesDevice, Frontend> _deviceToFrontends = new Dictionary<IHermesDevice, Frontend>();
        /// <summary>
        /// Four-byte key that every form resource file starts with, followed by
        /// FORM_RESSOURCE_VERSION; CheckHeader rejects any other prefix.
        /// </summary>
        private static byte[] FORM_RESSOURCE_KEY = new byte[] { 0x3A, 0x29, 0xA3, 0xC5 };
        private static byte FORM_RESSOURCE_VERSION = 1;

        /// <summary>
        /// get the frontend resource for a specific device.
        /// NOTE: do not use the binary loader on a frontend service you got from this method.
        /// </summary>
        /// <param name="device">the specific device</param>
        /// <returns>the frontend resource specific to the specified device</returns>
        internal static Frontend GetFrontend(IHermesDevice device)
        {
            Frontend fe = null;
            // Creates and registers the frontend on the first request for a device; later calls
            // return that same instance.
            lock (_deviceToFrontends)
            {
                if (!_deviceToFrontends.ContainsKey(device))
                {
                    fe = new Frontend(device);
                    _deviceToFrontends.Add(device, fe);
                }
                else fe = _deviceToFrontends[device];
            }
            return fe;
        }
        
        private IMacros _macroService = null;
        private Resources.IResources _resources = null;
        private IDictionary<int, Widget> _childs = new Dictionary<int, Widget>();
        private IDictionary<string, Form> _formsByName = new Dictionary<string, Form>();
        private IDictionary<int, ICommand> _formCreateCommands = new Dictionary<int, ICommand>();
        private GALVONIA.WelraNor.Utils.ICommandList _fixedOutCmdBLocks = ProtocolFactory.CreateCommandList();
        private Form _lastParsedForm = null;

        /// <summary>
        /// Only GetFrontend calls this constructor, so the device is registered in
        /// _deviceToFrontends and its PreTransmit event flushes queued commands first.
        /// </summary>
        private Frontend(IHermesDevice targetDevice)
            : base(targetDevice, HermesService.FRONTEND)
        {
            targetDevice.PreTransmit += new EventHandler(_target_PreTransmitt);

            _resources = Resources.ResourcesImpl.GetRessources(targetDevice);
        }

        /// <summary>
        /// Device-less instance used for loading resource files; Device stays unset, so
        /// TransferCmdsToOutBuffer does nothing on it.
        /// </summary>
        internal Frontend(Resources.IResources res) : base(HermesService.FRONTEND)
        {
            _resources = res;
        }

        internal void Init(IMacros macroService)
        {
            _macroService = macroService;
            // With no macro service passed in, one is created for the device; a device-less
            // frontend keeps null.
            if (_macroService == null)
            {
                //try to start a service by yourself
                if (Device != null) _macroService = ServiceFactory.CreateMacros(Device);
            }
            // Runs again on every Init, and each call adds one more handler, so a second Init
            // decodes every received block twice.
            ReceivedCommandBlock += new EventHandler<ReceivedCommandBlockEventArgs>(DecodeReceivedCommandBlock);
        }

#region HermesMethods

        private IHermes _tmpIfDeviceNotSpecified = null;
        public override IHermes Commands
        {
            get
            {
                // Built lazily and reused, so commands queued on it collect until GetCommands
                // clears them.
                if (_tmpIfDeviceNotSpecified == null) _tmpIfDeviceNotSpecified = new HermesCommandBuilder();
                return _tmpIfDeviceNotSpecified;
            }
        }

#endregion

#region widget Attaching/deattaching

        /// <summary>
        /// Clears all internal variables like the command list, ID-pool, list of attached widgets etc.
        /// </summary>
        internal void Reset()
        {
            // Detaches the widgets before the maps are cleared, so none of them still points at
            // this service.
            foreach (Widget w in _childs.Values) w.Parent = null;
            _childs.Clear();
            _formsByName.Clear();
            _fixedOutCmdBLocks.Clear();

            // The result is thrown away; the call only empties the queues that Reset does not
            // clear itself, such as the pending create commands and the builder's list, and
            // releases marked IDs.
            GetCommands();
        }

        /// <summary>
        /// Attaches a form and all of its sub-widgets
        /// </summary>
        /// <param name="f"></param>
        internal void AttacheForm(Form f)
        {
            _logger.Debug("Frontend.AttacheForm - f.Name=" + f.Name + "; f.ID=" + f.ID.ToString());

            f.Parent = this;
            f.IDProvider = IDProvider;
            // IDs outside 1..0x8FFF get a fresh ID; an ID in range is reserved as it is, and that
            // reservation throws if the ID is taken.
            if (f.ID < 1 || f.ID > 0x8FFF) f.ID = IDProvider.AllocateID();
            else
            {
                //throws an exception if its already in use.
                IDProvider.AllocateID(f.ID);
            }
            // The form is registered before its sub-widgets; a clash on name or ID throws and
            // leaves the widgets added so far attached.
            AddChild(f);
            IEnumerable<Form.IDWidgetPair> childs = f.GetAllSubWidgets();
            foreach (Form.IDWidgetPair p in childs)
            {
                AddChild(p._widget);
            }
        }

        /// <summary>
        /// this method is used while loading a binary file of a form or an application.
        /// It will parse the command-blocks in the right order and through the commands the individual
        /// sub-widgets will be created and attached to their parent.
        /// </summary>
        /// <param name="w">the sub-widget which should be attached to the frontend service or one of its widgets.</param>
        public void AddChild(Widget w)
        {
            _logger.Debug("Frontend.AddChild - w.Name=" + w.Name + "; w.ID=" + w.ID.ToString());

            // A widget with ID -1 is skipped without error, so it is never tracked.
            if (w.ID == -1) return;
            if (w is Form)
            {
                // Form names must be unique, because Forms and GetForm look forms up by name.
                if (_formsByName.ContainsKey(w.Name))
                {
                    Form wBehind = _formsByName[w.Name];
                    string exMsg = "You cannot attach the Widget " + w.ToString() + " because the Widget " + wBehind.ToString() + " with the same Name is already attached.";
                    _logger.Fatal("Frontend.AddChild - " + exMsg);
                    throw new AttachException(exMsg, w, Device);
                }
                // The name is stored before the ID check; if the ID check then throws, the name
                // entry stays behind.
                _formsByName.Add(w.Name, (Form)w);
            }
            if (_childs.ContainsKey(w.ID))
            {
                Widget wBehind = _childs[w.ID];
                string exMsg = "You cannot attach the Widget " + w.ToString() + " because the Widget " + wBehind.ToString() + " with the same ID is already attached.";
                _logger.Fatal("Frontend.AddChild - " + exMsg);
                throw new Exception(exMsg);
            }
            _childs.Add(w.ID, w);
        }

        public void RemoveChild(Widget w)
        {
            _logger.Debug("Frontend.AddChild - w.Name=" + w.Name + "; w.ID=" + w.ID.ToString() + "; w.Type=" + w.GetType().Name);
            // Removes by name and ID only; the widget's Parent is left unchanged and no ID is
            // released here.
            if (w is Form) _formsByName.Remove(w.Name);
            _childs.Remove(w.ID);

        }

        protected Widget this[int ID]
        {
            get
            {
                if (_childs.ContainsKey(ID)) return _childs[ID];
                else return null;
            }
        }

        public IDictionary<string, Form> Forms
        {
            get
            {
                return _formsByName;
            }
        }

        internal Form GetForm(string name)
        {
            if (!_formsByName.ContainsKey(name)) return null;
            else return _formsByName[name];
        }
#endregion

#region CreateForms / API

        public void SetStringTableResourcePath(string path)
        {
            // Flushes the pending commands first, so this command is sent after everything queued
            // before it.
            TransferCmdsToOutBuffer();
            List<byte> cmdData = new List<byte>();
            cmdData.Add((byte)HermesFrontendCommand.SET_STRING_TABLE_RESOURCE_PATH);
            CommandBlock.AddPath(cmdData, path);
            AddCommand(cmdData);
        }

        /// <summary>
        /// Stub method to create new forms.
        /// </summary>
        /// <param name="formType">specifies the size of the new form</param>
        /// <returns>access to try new created form. NULL if there was any problem.</returns>
        /// <example>frontend.CreateContainer(Forms.FormType.FRONTEND_FORM).ID = 2;</example>
		internal Widget CreateForm(FormType formType)
		{
            if (IDProvider == null) throw new Exception("No IDProvider set.");
            // Empty name; the ID is allocated here and the form is built with it directly.
            int id = IDProvider.AllocateID();
            Widget w = new Form(this, id, "");
            _formCreateCommands.Add(id, new CreateFormCommand(w));
            w.IDProvider = IDProvider;
            return w;
		}

        internal void CreateForm(Widget f)
        {
            if (IDProvider == null) throw new Exception("No IDProvider set.");
            f.IDProvider = IDProvider;
            f.ID = IDProvider.AllocateID();

            //the command must added to the form because the sending of the command is only
            //possible to send this command after the form-object is assigned (in order to avoid
            //sending unused id's to the frontend. because it's possible that the creation of
            //a object failed and so the id would be alloacted on the host but not on the device.
            CreateFormCommand cmd = new CreateFormCommand(f);
            // Registered under the fresh ID; Add throws if a create command for that ID is already
            // pending.
            _formCreateCommands.Add(f.ID, cmd);
            // A form without a name takes its type name, so two unnamed forms of the same type
            // clash in AddChild.
            if (f.Name == "") f.Name = f.GetType().Name;

            AddChild(f);
        }
    
        /// <summary>
        /// Creates a new form or app.
        /// </summary>
        /// <param name="id">the id which should be assigned to the form</param>
        /// <param name="name"></param>
        /// <param name="type">the type of the form (modal, dialog, standard or fullscreen)</param>
        /// <returns>the created root-widget. use the SaveForm method to write it into a file.</returns>
        internal Widget CreateForm(int id, string name, FormType type)
        {
            // Reserves the requested ID; unlike CreateForm(Widget), this form is not added to
            // _childs here.
            IDProvider.AllocateID(id); //throws an exception if its already in use.
            Widget w = new Form(this, id, name);
            if (w != null)
            {
                CreateFormCommand cmd = new CreateFormCommand(w);
                _formCreateCommands.Add(id, cmd);
            }
            w.IDProvider = IDProvider;
			return w;
		}

        /// <summary>
        /// destroys a form but only on the device. No ID will be released, this must be done through
        /// the DestroyWidget method of the parent container.
        /// </summary>
        /// <param name="form">the form which should be destroyed.</param>
        internal void DestroyForm(Widget form, ICommand destroyFormCmd)
        {
            // If the form's create command is still pending, dropping it is enough, because the
            // device never heard of the form; otherwise the destroy command must be sent.
            if (_formCreateCommands.ContainsKey(form.ID)) _formCreateCommands.Remove(form.ID);
            else _fixedOutCmdBLocks.Add(destroyFormCmd);
            RemoveChild(form);
        }

#endregion

#region CommandInterface

        private void DecodeReceivedCommandBlock(object sender, ReceivedCommandBlockEventArgs e)
        {
            Debug.Assert(e.Block.Service == this.ServiceType);

            // Blocks are routed by widget ID; an unknown ID is logged and the block dropped
            // without an exception.
            Widget w = this[e.Block.ID];
            if (w != null) w.DecodeReceivedCommandBlock(e.Block);
            else
            {
                _logger.Fatal("Frontend.DecodeReceivedCommandBlock - UNKNOWN WIDGET ID "+e.Block.ID.ToString()+" --> not able to decode. cmdBlock="+e.Block.ToString());
            }

            // Whatever the widget queued while decoding is moved straight to the device's output
            // buffer.
            TransferCmdsToOutBuffer();
        }

        public ICommandList GetCommands()
        {
            return GetCommands(true);
        }

        /// <summary>
        /// Order of the result is fixed blocks (e.g. destroys), builder commands, one block of form
        /// creates under ID 0, then each form's and message box's commands; creates come before the
        /// form commands that need them.
        /// </summary>
        public ICommandList GetCommands(bool clear)
        {
            ICommandList cmdBlock = ProtocolFactory.CreateCommandList();
            if (_fixedOutCmdBLocks.Count > 0) cmdBlock.Add(_fixedOutCmdBLocks);
            cmdBlock.Add(Commands.CommandList);
            if (_formCreateCommands.Count > 0)
            {
                ICommandList list = ProtocolFactory.CreateCommandList();
                list.Add(_formCreateCommands.Values);
                ICommand cmd = HermesCommandBuilder.CreateCMDBlock(ServiceType, 0, list);
                // The create commands are batched into a single block addressed to ID 0.
                cmdBlock.Add(cmd); // 0x00 because its the global ID for the frontend service
            }

            foreach (Widget w in _childs.Values)
            {
                if ((w is Form) || (w is MessageBox)) //all forms should be sent to the device.
                {
                    ICommand childCmd = w.GetCommands(clear);
                    if (childCmd != null)
                    {
                        if (childCmd is ICommandList) cmdBlock.Add((ICommandList)childCmd);
                        else cmdBlock.Add(childCmd);
                    }
                }
            }

            // With clear=false, as SaveForm uses, the queues survive and are sent again later.
            if (clear)
            {
                _fixedOutCmdBLocks.Clear();
                Commands.CommandList.Clear();
                _formCreateCommands.Clear();
                // Marked IDs are freed only after the commands have been collected.
                if (IDProvider != null) IDProvider.ReleaseMarkedIDs();
            }

            return cmdBlock;
        }

        private void _target_PreTransmitt(object sender, EventArgs e)
        {
            TransferCmdsToOutBuffer();
        }

        internal void TransferCmdsToOutBuffer()
        {
            if (Device != null)
            {
                ICommandList cmdBlock = GetCommands();
                // An empty list is not appended, so a call with nothing queued adds nothing.
                if(cmdBlock.Count > 0) Device.Commands.CommandList.Add(cmdBlock);
            }
        }
#endregion

#region LoadSaveforms
        /// <summary>
        /// write the file header of a form in the stream.
        /// </summary>
        /// <param name="writer">the file stream object</param>
        public static void WriteHeader(System.IO.FileStream writer)
        {
            writer.Write(FORM_RESSOURCE_KEY, 0, FORM_RESSOURCE_KEY.Length);
            writer.WriteByte(FORM_RESSOURCE_VERSION);
        }

        /// <summary>
        /// checks file header, module ID, module Version, resources file version and ID.
        /// </summary>
        /// <param name="buff">the buffer with the data to check.</param>
        /// <exception cref="NotSupportedException">thrown when the format of the header is not correct.</exception>
        /// <returns>the index of the first command block</returns>
        private static int CheckHeader(byte[] buff)
        {
            // Needs at least the key length plus one version byte, e.g. 4 + 1 = 5 bytes; the
            // return value is that same offset.
            if (buff.Length < FORM_RESSOURCE_KEY.Length + 1) throw new NotSupportedException("The specified data package does not have enough bytes!");
            for (int i = 0; i < FORM_RESSOURCE_KEY.Length; i++)
            {
                if (buff[i] != FORM_RESSOURCE_KEY[i]) throw new NotSupportedException("The specified data package does not have a valid format. (wrong magic key");
            }
            if (buff[FORM_RESSOURCE_KEY.Length] != FORM_RESSOURCE_VERSION) throw new NotSupportedException("The specified data package does not have a valid format. (wrong version)");
            return FORM_RESSOURCE_KEY.Length + 1;
        }

        /// <summary>
        /// The ID provider to use
        /// </summary>
        private Forms.IIDProvider IDProvider
        {
            get
            {
                if (_resources != null)
                {
                    // Any resources object that is not ResourcesImpl is cast to TempResources, so
                    // another IResources type throws InvalidCastException here.
                    if (_resources is ResourcesImpl) return ((ResourcesImpl)_resources).IDProvider;
                    else return ((ResourcesImpl.TempResources)_resources).IDProvider;
                }
                else return null;
            }
        }

        /// <summary>
        /// Saves an application with the current state of all sub-widget in the given writer.
        /// </summary>
        /// <param name="writer">The stream object where the file should be written to</param>
        /// <param name="f">The form which should be saved.</param>
        public void SaveForm(System.IO.FileStream writer, Form f)
        {
            // Only attached forms can be saved.
            if(this[f.ID] == null) throw new Exception("The form with ID "+f.ID.ToString()+" is not attached to the current frontend service --> so saving it is not possible.");
            Debug.Assert(f.CreateCmd != null);

            WriteHeader(writer);
            // File layout is the header, the form's create command in a block addressed to ID 0,
            // then the form's own commands; ParseForm reads it back in that order.
            ICommand cuCmd = HermesCommandBuilder.CreateCMDBlock(ServiceType, 0x00, f.CreateCmd);
            byte[] data = cuCmd.RawData;
            writer.Write(data, 0, data.Length);
            data = f.GetCommands(false).RawData;
            writer.Write(data, 0, data.Length);
        }

        public static Form LoadFormResource(string formPath, Resources.IResources res, ref string parseErrors)
        {
            // The file is opened read-only and shared for reading; a fresh device-less frontend
            // does the parsing, so no device registry entry is made.
            using (System.IO.FileStream fs = System.IO.File.Open(formPath, System.IO.FileMode.Open, System.IO.FileAccess.Read,System.IO.FileShare.Read))
            {
                Frontend fe = new Frontend(res);
                Form f = fe.LoadFormResource(fs, ref parseErrors);
                f.RessourcePath = formPath;
                return f;
            }
        }

        /// <summary>
        /// the application resource reader
        /// </summary>
        /// <param name="reader">the reader for the file input stream</param>
        /// <param name="parseErrors">stores the all given parse errors while parsing.</param>
        /// <returns>the root-form object.</returns>
        public Form LoadFormResource(System.IO.FileStream reader, ref string parseErrors)
        {
            if (IDProvider == null) throw new Exception("No IDProvider set.");
            List<byte> allData = new List<byte>();
            // Reads in 64 KB chunks until Read returns 0, then parses the whole file as one
            // buffer.
            byte[] buff = new byte[65535];

            int read = 0;
            do
            {
                read = reader.Read(buff, 0, buff.Length);
                for (int i = 0; i < read; i++) allData.Add(buff[i]);
            }
            while (read > 0);
            byte[] data = new byte[allData.Count];
            allData.CopyTo(data);
            return LoadFormResource(data, ref parseErrors);
        }

        public Form LoadFormResource(byte[] resources, ref string parseErrors)
        {
            if (IDProvider == null) throw new Exception("No IDProvider set.");
            int indexNoHeader = CheckHeader(resources);
            return ParseForm(resources, indexNoHeader, ref parseErrors);
        }

        /// <summary>
        /// Parses the given data block.
        /// </summary>
        /// <param name="data">the application/widget resource data. (including its header)</param>
        /// <param name="index">the index at which widget data (without its header. --> indexNoHeader).</param>
        /// <returns>the root form.</returns>
        private Form ParseForm(byte[] data, int index, ref string parseErrors)
        {
            if (IDProvider == null) throw new Exception("No IDProvider set.");
            // Returns null when no CREATE_FORM block appears in the data.
            _lastParsedForm = null;
            parseErrors = string.Empty;
            IEnumerable<ICommandBlock> blocks = CommandBlock.BuildCmdBlocks(data, index);
            foreach(ICommandBlock block in blocks)
            {
                try
                {
                    ProcessCmdBlock(block);
                    // Marked IDs are released after each block, but only for temporary resources.
                    if (_resources is ResourcesImpl.TempResources) ((ResourcesImpl.TempResources)_resources).IDProvider.ReleaseMarkedIDs();
                }
                catch (ParseWidgetException e)
                {
                    // Widget parse errors are collected and parsing goes on; any other exception
                    // ends the load.
                    parseErrors += e.Message + "\n";
                    if (e.InnerException != null) parseErrors += e.InnerException.Message + "\n";
                }
            }
            return _lastParsedForm;
        }

        /// <summary>
        /// Dispatches a command block to the right widget or parses the first command block (0x00).
        /// </summary>
        /// <param name="block">the command block to parse.</param>
        private void ProcessCmdBlock(ICommandBlock block)
        {
            // Block ID 0 holds service-level commands such as form creation; any other ID must
            // already belong to a widget created by an earlier block.
            if (block.ID == 0)
            {
                ParseServiceCommands(block.CommandData);
            }
            else
            {
                Widget w = this[block.ID];
                if (w != null) w.Parse(block.CommandData, _resources); /* Pass info about loaded app where all needed resources are stored */
                else throw new ParseWidgetException(null, "The ID " + block.ID.ToString() + " is not created at this position.");
            }
        }

        /// <summary>
        /// parses all non-widget commands. These commands are used to create new widgets/forms...
        /// and have no widget ID --> always 0x00.
        /// </summary>
        /// <param name="data">the command-block data without the block header (0x03 0x00)</param>
        private void ParseServiceCommands(DataPackageView data)
        {
            int index = 0;
            while (index < data.Count)
            {
                // Commands are read one after another until the data ends; an unknown opcode
                // throws, because its length is not known.
                HermesFrontendCommand command = (HermesFrontendCommand)data[index++];
                switch (command)
                {
                    case HermesFrontendCommand.CREATE_FORM:
                        {
                            // CREATE_FORM layout is a 2-byte form ID, a 1-byte form type, then the
                            // name; GetText moves the index past the name.
                            int formID = CommandBlock.GetUShort(data, index);
                            index += 2;
                            byte formType = data[index++];
                            string formName = CommandBlock.GetText(data, index, out index);
                            // The last form created becomes the root returned by ParseForm.
                            _lastParsedForm = CreateForm(formID, formName, (FormType)formType) as Form;
                            break;
                        }
                    default:
                        throw new Exception("The command " + data[index-1].ToString("X2") + " is unknown.");
                }
            }
        }
#endregion

#region IWidgetContainer Members
        /// <summary>
        /// A frontend is the top container, so it has no parent.
        /// </summary>
        Forms.IWidgetContainer Forms.IWidget.Parent
        {
            get { return null; }
        }

        /// <summary>
        /// this method is only here because a subclass of Widget defines it.
        /// </summary>
        public void Destroy() { throw new NotSupportedException(); }
        #endregion
    }
}
