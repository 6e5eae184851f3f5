/*
 * Holds a widget's children: an ordered list, a name index and a queue of pending frontend
 * commands. AddChild checks and numbers a child, queues its creation command from
 * BuildCreateWidgetCmdDelegate, links it here and attaches it to the enclosing Form. RemoveChild
 * undoes those steps and either cancels the queued creation or queues a destroy command.
 * GetCommands puts the queue into one block addressed to the parent widget's ID, followed by each
 * child's commands. The delegate must be set before the first AddChild, which invokes it
 * unconditionally.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal class SimpleContainer : IWidgetContainer
    {
        /// <summary>
        /// Commands queued since the last GetCommands(true); TabPage also adds, edits and removes
        /// entries here directly.
        /// </summary>
        internal ICommandList _commands = ProtocolFactory.CreateCommandList();
        private List<Widget> _childs = new List<Widget>();
        /// <summary>
        /// Keyed by Name and kept in step with renames through w_NameChanged, so names stay unique
        /// within one container.
        /// </summary>
        private IDictionary<string, Widget> _childsPerName = new Dictionary<string, Widget>();
        private BuildCreateWidgetCommand _createWidgetCmdBuilder;
        private IIDProvider _idProvider;
        private IWidgetContainer _parent;
        private object _tag = null;



        internal SimpleContainer(IWidgetContainer parent, IIDProvider idProvider)
        {
            _idProvider = idProvider;
            _parent = parent;
        }

        internal BuildCreateWidgetCommand BuildCreateWidgetCmdDelegate
        {
            get { return _createWidgetCmdBuilder; }
            set { _createWidgetCmdBuilder = value; }
        }


        internal Widget GetChild(string name)
        {
            if (!_childsPerName.ContainsKey(name))
                return null;

            return _childsPerName[name];
        }


        internal List<Widget> ChildWidgets
        {
            get { return _childs; }
        }


        internal IIDProvider IDProvider
        {
            get { return _idProvider; }
        }


        #region IWidgetContainer Members

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }


        public virtual void AddChild(Widget w)
        {
            if (_childs.Contains(w))
            {
                throw new Exception("The widget " + w.ToString() + " can not be added to the container " + this.ToString() +
                    " because the widget IS ALREADY A CHILD of this container.");
            }

            // new ids can be given by the app (they are already inside).
            // These id numbers have to be inside a given boundery.
            w.IDProvider = this.IDProvider;
            // IDs from 1 to 0x8FFF set by the caller are reserved as given; any other value, such
            // as 0 or 0x9000, is replaced by a newly allocated ID.
            if (w.ID < 1 || w.ID > 0x8FFF)
                w.ID = this.IDProvider.AllocateID();
            else
            {
                // A predefined ID that the provider refuses to allocate aborts the add.
                if (!this.IDProvider.AllocateID(w.ID))
                    throw new Exception("Not able to attach widget with the predefined ID of " + w.ID.ToString());
            }

            // check if one of this container's childs already contains a widget 
            // with the name w.Name
            if (_childsPerName.ContainsKey(w.Name))
            {
                Widget oldWidget = _childsPerName[w.Name];
                string tabPart =
                    "OldWidget.ID=" + oldWidget.ID.ToString() + " OldWidget.Type=" + oldWidget.ToString() +
                    " - NewWidget.ID=" + w.ID.ToString() + " NewWidget.Type=" + w.ToString() +
                    " - Parent.ID=" + ((Widget)this.Parent).ID.ToString() + " Parent.Type=" + this.ToString();

                throw new Exception("You are not allowed to use 2 widgets in the same container with the same .Name property! " + tabPart);
            }

            _childsPerName.Add(w.Name, w);
            // Subscribing here lets the name index follow later renames of this child.
            w.NameChanged += new Widget.NameChangedEventHandler(this.w_NameChanged);

            // A separate ID check over existing children catches the same widget added twice or
            // two children sharing an ID.
            foreach (Widget c in _childs)
            {
                if (w.ID == c.ID)
                {
                    if ((object)c == (object)w)
                        throw new Exception("You are not allowed to add the same widget twice!");
                    else
                        throw new Exception("You are not allowed to use 2 widgets with the same .ID property!");
                }
            }

            // The creation command is queued here, so GetCommands sends this container's block,
            // creation included, ahead of the child's own commands.
            _commands.Add(_createWidgetCmdBuilder.Invoke(w));
            _childs.Add(w);
            w.Parent = this;
            // The Form is looked up only after the parent link is set, since GetForm walks upward
            // from w.Parent.
            Form form = SimpleContainer.GetForm(w);
            if (form != null)
                form.AttachToFrontend(w);
        }


        /// <summary>
        /// The loop moves up before each Form test, so w.Parent itself is never returned; testing
        /// starts at its parent, and null comes back when no higher ancestor is a Form.
        /// </summary>
        internal static Form GetForm(IWidget w)
        {
            IWidgetContainer wc = w.Parent;

            if (wc != null)
            {
                while (wc.Parent != null)
                {
                    wc = wc.Parent;

                    if (wc is Form)
                        return (Form)wc;
                }
            }

            return null;
        }


        internal static Frontend GetFrontend(IWidget w)
        {
            IWidgetContainer wc = w.Parent;

            if (wc != null)
            {
                while (wc.Parent != null)
                {
                    wc = wc.Parent;

                    if (wc is Frontend)
                        return (Frontend)wc;
                }
            }

            return null;
        }


        /// <summary>
        /// Re-keys the index under the new name; Dictionary.Add throws ArgumentException if a
        /// sibling already uses that name.
        /// </summary>
        private void w_NameChanged(object sender, Widget.NameChangedEventArgs e)
        {
            _childsPerName.Remove(e.OldName);

            Widget w = (Widget)sender;
            _childsPerName.Add(w.Name, w);
        }


        public virtual void RemoveChild(Widget widget)
        {
            if (widget.Parent != null)
                widget.Destroy();

            // A negative ID marks a widget that an earlier RemoveChild already finished, since its
            // last step sets ID to -1.
            if (widget.ID < 0)
                return;

            // if the widget was created on frontend, then destroy it,
            // unless its create command is still waiting in the command list.

            ICommandBlock destroyCmd = widget.BuildDestroyCommand();

            bool hasSeenCreateCmd = false;

            // Only the first queued creation command for this widget is removed.
            for (int i = 0; i < _commands.Count; i++)
            {
                ICreateWidgetCommand createCmd = _commands[i] as ICreateWidgetCommand;
                if (createCmd != null)
                {
                    if ((object)createCmd.Widget == (object)widget)
                    {
                        _commands.RemoveAt(i);
                        hasSeenCreateCmd = true;
                        break;
                    }
                }
            }

            if (destroyCmd != null)
            {
                // If the creation was still pending, the frontend never saw the widget, so
                // cancelling that command is enough and no destroy is queued.
                if (!hasSeenCreateCmd)
                {
                    _commands.Add(destroyCmd);
                }
            }

            _childs.Remove(widget);
            _childsPerName.Remove(widget.Name);

            Form f = this.Parent as Form;
            if (f == null)
                f = SimpleContainer.GetForm(this);
            if (f != null)
                f.DetachFromFrontend(widget);

            // The widget's ID is handed to the provider's MarkID before it is reset to -1.
            if (this.IDProvider != null)
                this.IDProvider.MarkID(widget.ID);

            widget.ID = -1;
        }


        public IWidgetContainer Parent
        {
            get { return _parent; }
            // The parent is fixed by the constructor; assignment always throws.
            set { throw new NotSupportedException(); }
        }


        internal ICommand GetCommands(bool clear)
        {
            ICommandList commands = ProtocolFactory.CreateCommandList();

            // An empty queue produces no block, but children are still asked for their commands.
            if (_commands.Count > 0)
            {
                commands.Add(HermesCommandBuilder.CreateCMDBlock(
                    Hermes.Commands.HermesService.FRONTEND,
                    ((Widget)this.Parent).ID,
                    _commands));

                if (clear)
                    _commands.Clear();
            }

            foreach (Widget w in _childs)
            {
                ICommand c = w.GetCommands(clear);
                if (c != null)
                    commands.Add(c);
            }

            return commands;
        }


        public virtual void Destroy()
        {
            // Walking from the last index down keeps the loop valid even if a child's Destroy
            // removes it from ChildWidgets.
            for (int i = this.ChildWidgets.Count - 1; i > -1; i--)
            {
                this.ChildWidgets[i].Destroy();
            }
        }

        #endregion

        /// <summary>
        /// Supplies the creation command that AddChild queues; TabPage plugs in one that records
        /// its tab index.
        /// </summary>
        internal delegate ICommand BuildCreateWidgetCommand(Widget w);
    }
}
