/*
 * A base for widgets that contain other widgets. Children are kept in an ordered list and in a
 * name index, and names and IDs must be unique among siblings. Each child takes its ID from the
 * shared IDProvider. Adding a child queues its create command and forwards attachment up to the
 * enclosing Form; removing one reverses this. GetCommands gathers this container's pending output
 * and then each child's, in list order. ParseCommand builds children from CREATE_WIDGET bytes, and
 * incoming event blocks are offered to the children in turn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GALVONIA.WelraNor.Hermes.Resources;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;
using System.Diagnostics;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal abstract class CompositeWidget : Widget, IWidgetContainer
    {
        /// <summary>
        /// Insertion order here sets the order of command output and event decoding.
        /// </summary>
        private List<Widget> _childs = new List<Widget>();
        /// <summary>
        /// This index maps names to children with an ID other than -2, and renames keep it current.
        /// </summary>
        private IDictionary<string, Widget> _childsPerName = new Dictionary<string, Widget>();

        #region [Constructors]
        protected CompositeWidget( IWidgetContainer parent ) : base( parent )
        {
            // Any change to visibility triggers _visible_Modified.
            _visible.Modified += new GALVONIA.Utils.ObjectChangeMonitor<bool>.ModifiedDelegate(_visible_Modified);
           
        }

        internal CompositeWidget( IWidgetContainer parent, int id, string name ) : base( parent, id, name )
        {          
            _visible.Modified += new GALVONIA.Utils.ObjectChangeMonitor<bool>.ModifiedDelegate(_visible_Modified);
        }

        void _visible_Modified(object sender, object oldVal, object newVal)
        {
            // Every pending command of this widget and its children is taken and cleared at that
            // moment, then kept in _fixedOutCmdBLocks so it goes out ahead of later changes on the
            // next GetCommands.
            _fixedOutCmdBLocks.Add(GetCommands(true)); //damit wird auch das send d der ans visibles an den device geschickt!
        }
        #endregion

        #region IDProvider
        override internal IIDProvider IDProvider
        {
            get
            {
                return base.IDProvider;
            }
            set
            {
                // The provider is pushed down to the current children so the whole subtree shares
                // it; AddChild hands it to children added later.
                base.IDProvider = value;

                foreach (Widget widget in _childs)
                {
                    widget.IDProvider = value;
                }
            }
        }
        #endregion IDProvider

        #region Visible
        override public bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
            }
        }
        #endregion  Visible

        #region Size
        /// <summary>
        /// This property is used to determine the size of the client area of the widget (excl. borders, title, etc.)
        /// </summary>
        public Size ClientSize
        {
            get
            {
                return GetClientSize();
            }
        }
        #endregion Size

        /// <summary>
        /// Copies identity and geometry and moves every child onto target by setting each child's
        /// Parent. The source lists are not cleared. A name already present in target makes
        /// Dictionary.Add throw.
        /// </summary>
        internal virtual void CopyTo(CompositeWidget target)
        {
            target.ID = ID;
            target.Name = Name;
            target.Top = Top;
            target.Left = Left;
            target.Width = Width;
            target.Height = Height;
            foreach (Widget child in _childs)
            {
                child.Parent = target;
                target._childs.Add(child);
            }
            foreach (KeyValuePair<string, Widget> pair in _childsPerName)
            {
                pair.Value.Parent = target;
                target._childsPerName.Add(pair.Key, pair.Value);
            }
        }

        #region [Methods]
        /// <summary>
        /// Adds a child to the widget.
        /// </summary>
        /// <param name="widget">Referenz to widget to be added</param>
        virtual public void AddChild(Widget widget)
        {
            // Adding the same instance twice is rejected before any state changes.
            if (_childs.Contains(widget)) throw new Exception("The widget " + widget.ToString() + " can not be added to the container " + this.ToString() + " because the widget IS ALREADY A CHILD of this container.");
            #region initialize child
            // The provider is assigned before any ID is allocated from it.
            widget.IDProvider = this.IDProvider;
            // A child with ID -2 skips ID allocation, name registration, the duplicate checks and
            // frontend attachment, but it still gets a create command and joins the list.
            if( widget.ID != -2 )
            {
                // IDs outside 1 to 0x8FFF, such as 0, -1 or 0x9000, are replaced with a fresh ID.
                // An ID inside that range is reserved as given, and the call throws if the
                // provider refuses it.
                if( ( widget.ID < 1 || widget.ID > 0x8FFF ) ) widget.ID = IDProvider.AllocateID();
                else
                {
                    if (!IDProvider.AllocateID(widget.ID)) throw new Exception("Not able to attach widget with the predefined ID of " + widget.ID);
                }

                if (_childsPerName.ContainsKey(widget.Name))
                {
                    Widget oldWidget=_childsPerName[widget.Name];

                    string error = "OldWidget.ID=" + oldWidget.ID +
                                        " OldWidget.Type=" + oldWidget.ToString() +
                                        " - NewWidget.ID=" + widget.ID +
                                        " NewWidget.Type=" + widget.ToString() +
                                        " - Parent.ID=" + this.ID +
                                        " Parent.Type=" + this.ToString();

                        throw new Exception("You are not allowed to use 2 widgets in the same container with the same .Name property! " + error);
                }
                // The index entry is added only after the duplicate-name check, so an existing
                // entry is never overwritten.
                _childsPerName.Add(widget.Name, widget);
                // Subscribing here keeps the name index in step when the child is renamed.
                widget.NameChanged += new Widget.NameChangedEventHandler(childWidget_NameChanged);
                #region Check ChildWidgets
                foreach (Widget childWidget in _childs)
                {
                    // A matching ID means either the same instance or two widgets sharing an ID;
                    // each case gets its own message.
                    if (widget.ID == childWidget.ID)
                    {
                        if (widget == childWidget) throw new Exception("You are not allowed to add the same widget twice!");
                        throw new Exception("You are not allowed to use 2 widgets with the same .ID property!");
                    }
                }
                #endregion Check ChildWidgets
            }
            #endregion							
            #region [CreateWidgetCommand]
                
            // The create command is queued before the child joins the list and gets this container
            // as its Parent.
            AddCreateWidgetCmd(widget);

            _childs.Add(widget);
            widget.Parent = this;
                
            if( widget.ID != -2 )
            {
                // Attachment happens after Parent is set.
                AttachToFrontend(widget);
            }          
            #endregion CreateWidgetCommand
        }

        /// <summary>
        /// Remove the child from the widget.
        /// </summary>
        /// <param name="widget">Referenz to widget to be removed</param>
        virtual public void RemoveChild( Widget widget )
        {
            // Destroy runs only for a child that still has a parent; the destroy command is built
            // afterwards.
            if (widget.Parent != null) widget.Destroy();
            ICommandBlock cmd = widget.BuildDestroyCommand();

            bool existingCreateCmdFound = false;
            // If the child's create command is still queued, the device has not been told about
            // it. The queued entry is removed, only the first match, and no destroy command is
            // sent.
            for (int i = 0; i < _addCommands.Count; i++)
            {
                ICreateWidgetCommand createCmd = _addCommands[i] as ICreateWidgetCommand;
                if (createCmd != null)
                {
                    if (createCmd.Widget == widget)
                    {
                        //erase list entry
                        _addCommands.RemoveAt(i);
                        existingCreateCmdFound = true;
                        break;
                    }
                }
            }

            if (cmd != null)
            {
                if (!existingCreateCmdFound)
                {
                    // Otherwise the destroy command waits in _fixedOutCmdBLocks for the next
                    // GetCommands.
                    _fixedOutCmdBLocks.Add(cmd);
                }
            }
            _childs.Remove( widget );

            if( widget.ID != -2 )
            {
                _childsPerName.Remove( widget.Name );
            
                DetachFromFrontend( widget );
            
                // The ID goes back to the provider and is reset to -1, which lies outside 1 to
                // 0x8FFF, so re-adding the widget allocates a fresh ID.
                if (IDProvider != null) IDProvider.MarkID( widget.ID );
                widget.ID = -1;
            }
        }

        /// <summary>
        /// Gets the child widget with the given name.
        /// </summary>
        /// <param name="name">Name of the child widget</param>
        /// <returns>The child widget, or null if no child has this name</returns>
        internal Widget GetChild(string name)
        {
            if (!_childsPerName.ContainsKey(name)) return null;
            return _childsPerName[name];
        }
        internal List<Widget> ChildWidgets
        {
            get
            {
                // This returns the live list rather than a copy, so changes to it alter the
                // container directly.
                return _childs;
            }
        }
        internal virtual void AddCreateWidgetCmd(Widget w)
        {
            // Subclasses override this to change which create command is queued.
            AddAddCommand(new CreateWidgetCommand(w));
        }
        /// <summary>
        /// If the parent is composite, the request is handed up recursively. Otherwise the loop
        /// checks only ancestors above Parent and stops at the first Form; if none is found,
        /// nothing happens.
        /// </summary>
        internal virtual void AttachToFrontend(Widget w)
        {
            if (Parent is CompositeWidget) ((CompositeWidget)Parent).AttachToFrontend(w);
            else
            {
                IWidgetContainer temp = Parent;
                if (temp != null)
                {
                    while (temp.Parent != null)
                    {
                        temp = temp.Parent;
                        if ( temp is Form )
                        {
                            ( (Form)temp).AttachToFrontend( w );
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The old key is dropped and the new name added; Dictionary.Add throws if a sibling
        /// already uses the new name.
        /// </summary>
        private void childWidget_NameChanged(object sender, NameChangedEventArgs e)
        {
            _childsPerName.Remove(e.OldName);
            Widget w = (Widget)sender;
            _childsPerName.Add(w.Name, w);
        }

        /// <summary>
        /// This mirrors AttachToFrontend, climbing the same way to the first composite parent or
        /// Form.
        /// </summary>
        virtual internal void DetachFromFrontend(Widget w)
        {
            if (Parent is CompositeWidget) ((CompositeWidget)Parent).DetachFromFrontend(w);
            else
            {
                IWidgetContainer temp = Parent;
                if (temp != null)
                {
                    while (temp.Parent != null)
                    {
                        temp = temp.Parent;
                        if ( temp is Form )
                        {
                            ((Form)temp).DetachFromFrontend(w);
                            break;
                        }
                    }
                }
            }
        }
        #endregion [Methods]
        override public void Destroy()
        {
            // Children are destroyed before the container, always taking the first one. The loop
            // requires each child's Destroy to remove it from ChildWidgets.
            while (ChildWidgets.Count > 0)
            {
                List<Widget>.Enumerator enumer = ChildWidgets.GetEnumerator();
                enumer.MoveNext();
                enumer.Current.Destroy();
            }

            base.Destroy();
        }

        #region Events
        /// <summary>
        /// Event is fired when the Name Property of the attached Widget is changed
        /// </summary>
        /// <param name="sender">the Widget that fired the event (mostly a widget attached to this label)</param>
        /// <param name="e">Standard Event Arguments</param>
        internal void child_OnNameChanged(object sender, EventArgs e)
        {
            // The Widget and the create CommandHandheld are stored in different objects
            // so we have to update also the name in the CreateWidgetCommand
            Widget w = (Widget)sender;
            // Only a CreateWidgetCommand carries a name to update.
            if (w.CreateCmd is CreateWidgetCommand)
            {
                CreateWidgetCommand cw = (CreateWidgetCommand)w.CreateCmd;
                cw.Name = w.Name;
            }
        }
        #endregion Events

        /// <summary>
        /// Holds visibility snapshots and destroy commands waiting to be sent.
        /// </summary>
        ICommandList _fixedOutCmdBLocks = ProtocolFactory.CreateCommandList();

        /// <summary>
        /// Output order is the parked blocks, this widget's own commands, then each child in list
        /// order. The result is always a list, possibly empty, and never null.
        /// </summary>
        internal override ICommand GetCommands(bool clear)
        {
            ICommandList r = ProtocolFactory.CreateCommandList();
            if (_fixedOutCmdBLocks.Count > 0)
            {
                r.Add(_fixedOutCmdBLocks);
                if( clear ) _fixedOutCmdBLocks.Clear();
            }
            ICommand cmd = base.GetCommands(clear);
            if (cmd != null) r.Add(cmd);

            foreach (Widget w in _childs )
            {
                cmd = w.GetCommands(clear);
                if (cmd != null) r.Add(cmd);
            }
            return r;
        }

        internal override  bool ParseCommand(IList<byte> data, int startPos, out int endPos, IResources res)
        {
            bool parsed = base.ParseCommand(data, startPos, out endPos, res);
            if (!parsed)
            {
                endPos = startPos;
                try
                {
                    switch ((HermesFrontendCommand)data[endPos++])
                    {
                        case HermesFrontendCommand.CREATE_WIDGET:
                            // The layout is: opcode, a two-byte ID read without advancing (hence
                            // the manual increase by 2), a one-byte type, then the name. For
                            // example, 3 bytes plus the text bytes follow the opcode.
                            int newID = CommandBlock.GetUShort(data, endPos);
                            endPos += 2;
                            WidgetType newType = (WidgetType)data[endPos++];
                            string newName = CommandBlock.GetText( data, endPos, out endPos );

                            // The widget that CreateChild returns is not used here.
                            CreateChild(newID, newType, newName);

                            parsed = true;
                            break;
                        default:
                            endPos--;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is not rethrown. Debug.Assert reports it and false is
                    // returned, with endPos left where reading stopped.
                    Debug.Assert(false, ex.ToString());
                }
            }
            return parsed;
        }

        virtual internal Widget CreateChild(int id, WidgetType type, string name)
        {
            return CreateChild(this, id, type, name);
        }

        /// <summary>
        /// Constructs a widget of the requested type with the given parent, ID and name, without
        /// calling AddChild. An unlisted type throws NotSupportedException, which ParseCommand
        /// catches.
        /// </summary>
        internal static Widget CreateChild(IWidgetContainer parent, int id, WidgetType type, string name)
        {
            Widget child = null;
            switch (type)
            {
                case WidgetType.BUTTON:
                    child = new Button(parent, id, name);
                    break;
                case WidgetType.TEXTBOX:
                    child = new Textbox(parent, id, name);
                    break;
                case WidgetType.LABEL:
                    child = new Label(parent, id, name);
                    break;
                case WidgetType.PANEL:
                    child = new Panel(parent, id, name);
                    break;
                case WidgetType.PROGRESSBAR:
                    child = new ProgressBar(parent, id, name);
                    break;
                case WidgetType.DROP_DOWN_MENU:
                    child = new DropDownMenu(parent, id, name);
                    break;
                case WidgetType.LIST:
                    child = new List(parent, id, name);
                    break;
                case WidgetType.PAINT_AND_TOUCH:
                    child = new PaintTouch(parent, id, name);
                    break;
                case WidgetType.TABWIDGET:
                    child = new TabWidget(parent, id, name);
                    break;
                case WidgetType.TOGGLEBUTTON:
                    child = new ToggleButton(parent, id, name);
                    break;
                case WidgetType.KEYBOARD:
                    child = new Keyboard(parent, id, name);
                    break;
                case WidgetType.CHECKBOX:
                    child = new CheckBox(parent, id, name);
                    break;
                case WidgetType.RADIOBUTTON:
                    child = new RadioButton(parent, id, name);
                    break;
                case WidgetType.FAX:
                    child = new Fax(parent, id, name);
                    break;
                default:
                    throw new NotSupportedException();
            }
            return child;
        }

        internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
        {
            // Each child is offered the block in list order and the first to claim it stops the
            // search. The container's own ID is not checked, so a block addressed to it returns
            // false.
            foreach (Widget child in _childs)
            {
                if (child.DecodeReceivedCommandBlock(data)) return true;
            }
            return false;
        }
    }
}
