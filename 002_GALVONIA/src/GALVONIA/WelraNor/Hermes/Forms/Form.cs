namespace GALVONIA.WelraNor.Hermes.Forms
{
  using System;
  using System.Collections.Generic;
	using System.Drawing;
	using GALVONIA.WelraNor.Hermes.Commands;
	using GALVONIA.WelraNor.Hermes.Resources;
  using System.Diagnostics;
  using System.Reflection;
  using GALVONIA.WelraNor.Utils;
  using GALVONIA.Utils;
  using NLog;

	/// <summary>
	/// Marks this class as a plain form. FormTypeAttribute.GetAttribute reads this back and
	/// includes inherited attributes.
	/// </summary>
	[FormType(FormType.Form)]
	internal class Form : CompositeWidget
	{
    private static Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.Hermes.Forms.Form");

    #region internal struct IDWidgetPair
    /// <summary>
    /// The id widget pair structure is used to describe an ID the referenced widget.
    /// </summary>
    internal struct IDWidgetPair : IComparable<IDWidgetPair>, IComparable<int>
    {
      /// <summary>
      /// Pairs a widget address with its widget, so the form's sorted address list can be ordered
      /// and searched by address alone.
      /// </summary>
      public int _ID;
      public Widget _widget;

      public IDWidgetPair(int ID, Widget widget)
      {
        _ID = ID;
        _widget = widget;
      }

      /// <summary>
      /// Compares this ID with another and returns the compare result.
      /// </summary>
      /// <param name="other"></param>
      /// <returns></returns>
      public int CompareTo(IDWidgetPair other)
      {
        // Only the address counts for ordering. Two pairs with the same address compare equal even
        // when their widgets differ.
        return _ID.CompareTo(other._ID);
      }
      /// <summary>
      /// Compares this ID pair with another id and returns the compare result.
      /// </summary>
      /// <param name="other"></param>
      /// <returns></returns>
      public int CompareTo(int other)
      {
        return _ID.CompareTo(other);
      }
    }
    #endregion

    #region Form2

    public event EventHandler Load;
    public event EventHandler Loaded;
    public event EventHandler Hidden;
    public event EventHandler Shown;
    public event EventHandler Disposed;
    private const string POSTBACK_COMPLETE_EVENT_TYPE = "POSTBACK_COMPLETE";
    public event EventHandler PostbackComplete;

    #endregion

    /// <summary>
    /// Kept sorted by address, so Max yields the highest address used inside this form.
    /// </summary>
    private SortedLinkedList<IDWidgetPair> _internalUsedIDs = new SortedLinkedList<IDWidgetPair>();
    private ObjectChangeMonitor<string> _theme;
    private string _formRessourcePath;
    private bool _isCreated = false;

    /// <summary>
    /// The name comes from GetResourceFormName, which returns empty here. A subclass that does not
    /// override it becomes a dynamically created form. The device must be a HermesDevice or the
    /// cast throws.
    /// </summary>
    public Form(IHermesDevice device) : base(((Devices.Hermes.HermesDevice)device).Frontend, 0, "")
    {
      Init(GetResourceFormName());
    }

    protected internal Form(IHermesDevice device, string name) : base(((Devices.Hermes.HermesDevice)device).Frontend, 0, "")
    {
      Init(name);
    }

    private void Init(string name)
    {
      // Subscribed before Name is set and components are built, so visibility changes made during
      // initialization already raise Shown or Hidden.
      _visible.Modified +=new ObjectChangeMonitor<bool>.ModifiedDelegate(_visible_Modified);
      _theme = new ObjectChangeMonitor<string>();
      Name = name;
      InitializeComponents();
    }

    protected virtual string GetResourceFormName()
    {
      return string.Empty;
    }

    private void InitializeComponents()
    {
      // An empty name means no resource backs this form. The frontend creates it directly and no
      // fields are bound.
      if (Name == string.Empty)
      {
        // this is a dynamically created form
        _logger.Debug("Form.InitializeComponents --> dynamically created form");
        Parent.CreateForm(this);
      }
      else
      {
        // this form bases on an resource form
        _logger.Debug("Form.InitializeComponents --> based on the resource form " + Name);
        // get the interface intated using the given resource file
        Form theForm = ((ResourcesImpl)Device.Resources).LoadForm(Name);
        // An unknown resource name stops construction here, before anything is attached to the
        // frontend.
        if(theForm == null) throw new Exception("A form with the name " + Name + " does not exist in the provided resources.");
        // The resource content is copied into this instance before attaching, so the frontend sees
        // the complete widget tree and address list.
        theForm.CopyTo(this);
        try
        {
          ((Frontend)((Devices.Hermes.HermesDevice)Device).Frontend).AttacheForm(this);
        }
        catch(Frontend.AttachException ae)
        {
          // A resource-bound form may be attached only once at a time. A second instance fails
          // here with the AttachException as inner exception.
          throw new Exception("Only a single instance of the resource bound form " + Name + " can be used at once.", ae);
        }
        // get all child elements an bind them to the member variables
        AutoBindResouceWidgets();
      }
    }

    /// <summary>
    /// Bind the child widgets with the with suitable member variables.
    /// </summary>
    private void AutoBindResouceWidgets()
    {
      if(Name != string.Empty)
        AutoBindResourceWidgets(ChildWidgets);
    }

    /// <summary>
    /// Bind the widgets in the provided container to the with the name
    /// suitable member variables.
    /// </summary>
    /// <param name="source"></param>
    private void AutoBindResourceWidgets(List<Widget> source)
    {
      foreach (Widget w in source)
      {
        // The lookup covers only fields declared by the concrete form class, not its bases. A
        // widget is bound only when the field type equals its exact runtime type, so a field typed
        // as a base class stays unbound.
        FieldInfo field = this.GetType().GetField(w.Name,
          BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        if(field != null && field.FieldType == w.GetType())
          field.SetValue(this, w);
        /// if this is a container object (container, tab widget) run the method recursive
        if (w is CompositeWidget)
          AutoBindResourceWidgets(((CompositeWidget)w).ChildWidgets);
        // Tab pages are walked in addition to the composite children above, so a TabWidget that is
        // also composite has both lists visited.
        if (w is TabWidget)
        {
          foreach (TabPage child in ((TabWidget)w).Pages)
          {
            AutoBindResourceWidgets(child.ChildWidgets);
          }
        }
      }
    }

    /// <summary>
    /// Bind a single widget to the suitable member variable.
    /// </summary>
    /// <param name="child"></param>
    private void BindWidget(Widget child)
    {
      FieldInfo field = this.GetType().GetField(child.Name,
        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
      if(field != null && field.FieldType == child.GetType())
        field.SetValue(this, child);
    }

    /// <summary>
    /// Protected external constructor, which is used to create a form instance from a remote instance,
    /// like the new form function..
    /// </summary>
    /// <param name="frontend"></param>
    /// <param name="id"></param>
    /// <param name="name"></param>
    internal Form(IFrontend frontend, int id, string name) : base(frontend, id, name)
    {
      _visible.Modified += new ObjectChangeMonitor<bool>.ModifiedDelegate(_visible_Modified);
      _theme = new ObjectChangeMonitor<string>();
    }

    protected IHermesDevice Device
    {
      get
      {
        return this.Parent.Device;
      }
    }

    /// <summary>
    /// Forms start hidden, so the first Visible = true is what raises Load and Loaded.
    /// </summary>
    internal override bool GetInitialVisibility()
    {
      return false;
    }

    internal override System.Drawing.Size InitialSize
    {
      get { return new Size(MAX_WIDTH_HERMES, MAX_HEIGHT_HERMES); }
    }

    /// <summary>
    /// Copies all properties of the panel-instance to the target instance.
    /// </summary>
    /// <param name="target"></param>
    internal override void CopyTo(CompositeWidget target)
    {
      base.CopyTo(target);
      if (target is Form)
      {
        Form frm = (Form)target;
        frm.CreateCmd = this.CreateCmd;
        frm.IDProvider = this.IDProvider;
        frm.RessourcePath = this.RessourcePath;
        frm.Visible = this.Visible;
        frm.Style = this.Style;
        frm.Tag = this.Tag;

        frm.Theme = this.Theme;
        // Cleared first so the target ends up with exactly the source's address list rather than a
        // merge.
        frm._internalUsedIDs.Clear();
        frm._internalUsedIDs.Add(this._internalUsedIDs);
      }
    }


    public override void Destroy()
    {
      if (Parent != null)
      {
        // Only dynamically created forms (empty resource path) hand their address back. It is only
        // marked here and is freed at the next ReleaseMarkedIDs.
        if(IDProvider != null && string.IsNullOrEmpty(RessourcePath))
          IDProvider.MarkID(ID);

        // make sure all changes are send to the device.
        GetCommands(true);

        // Pending changes were flushed just above, so DESTROY is the last command sent for this
        // address.
        Parent.DestroyForm(this, HermesCommandBuilder.CreateCMDBlock(HermesService.FRONTEND, ID,
          new byte[] { (byte)HermesFrontendCommand.DESTROY }));
      }
      // Runs even without a parent, so Disposed is raised in every case.
      base.Destroy();
      OnDisposed();
    }

    internal new Frontend Parent
    {
      get { return (Frontend)_parent;  }
      set
      {
        if (value == null || value is Frontend)
          _parent = value;
        else
          throw new ArgumentException("The parent's type of a widget must be derived from CompositeWidget.");
      }
    }

    /// <summary>
    /// A specialized enumerator, which returns all used ids of the sub widgets.
    /// </summary>
    /// <returns></returns>
    internal IEnumerable<IDWidgetPair> GetAllSubWidgets()
    {
      return _internalUsedIDs;
    }

    /// <summary>
    /// Tell the parent that a new child was added to the widget tree
    /// of this form. This is used to update the address.
    /// </summary>
    /// <param name="w"></param>
    internal override void AttachToFrontend(Widget w)
    {
      IDWidgetPair iwp = new IDWidgetPair(w.ID, w);
      // Addresses must be unique within a form. A duplicate is caught only by this assert in debug
      // builds.
      Debug.Assert(!_internalUsedIDs.Contains(iwp));
      _internalUsedIDs.AddID(iwp);
      Parent.AddChild(w);
    }

    /// <summary>
    /// Tell the parent that a child was removed from the widget
    /// tree of this form. This is used to update the internal
    /// adress table.
    /// </summary>
    /// <param name="w"></param>
    internal override void DetachFromFrontend(Widget w)
    {
      IDWidgetPair iwp = new IDWidgetPair(w.ID, w);
      Debug.Assert(_internalUsedIDs.Contains(iwp));
      _internalUsedIDs.RemoveID(iwp);
      Parent.RemoveChild(w);
    }

    /// <summary>
    /// Returns the id which was as last added for an widget.
    /// </summary>
    /// <returns></returns>
    internal int GetMaxUsedInternalID()
    {
      // With no sub widget added, Max holds no value and reading Value fails.
      return _internalUsedIDs.Max.Value._ID;
    }

    /// <summary>
    /// Get or Set Theme Name.
    /// </summary>
    public string Theme
    {
      get { return _theme.Value; }
      set
      {
        // Only a real change emits SET_THEME. Assigning the same name again sends nothing.
        if (_theme.Value != value)
        {
          _theme.Value = value;
          SetTheme(value);
        }
      }
    }

    /// <summary>
    /// Change the theme of the form..
    /// </summary>
    /// <param name="themeName"></param>
    private void SetTheme(String themeName)
    {
      List<byte> cmd = new List<byte>();
      cmd.Add((byte)HermesFrontendCommand.SET_THEME);
      CommandBlock.AddText(cmd, themeName);
      AddSetCommand(cmd);
    }

    internal override bool DecodeReceivedCommandBlock(ICommandBlock data)
    {
      // Blocks addressed to another widget return false so the caller can offer them elsewhere.
      if (ID != data.ID)
        return false;

      DataPackageView dpv = data.CommandData;
      // The first payload byte selects the command. Unrecognised commands are still reported as
      // handled.
      byte typeCmd = dpv[0];
      switch ((HermesFrontendEvent)typeCmd)
      {
        case HermesFrontendEvent.POSTBACK_COMPLETE:
          if(PostbackComplete!=null) PostbackComplete(this, new EventArgs());
          break;
      }
      return true;
    }

    internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, Resources.IResources res)
    {
      bool parsed = base.ParseCommand(data, startPos, out endPos, res);
      if (!parsed)
      {
        // The base consumed nothing, so parsing restarts at startPos.
        endPos = startPos;
        try
        {
          switch ((HermesFrontendCommand)data[endPos++])
          {
            case HermesFrontendCommand.SET_THEME:
              Theme = CommandBlock.GetText(data, endPos, out endPos);
              parsed = true;
              break;
            default:
              Debug.Assert(false, "Unknown command detected...");
              // Steps back over the unrecognised command byte so endPos equals startPos and
              // nothing counts as consumed.
              endPos = endPos - 1;
              break;
          }
        }
        catch (Exception ex)
        {
          _logger.Fatal("Form.ParseCommand - The command cannot be parsed --> UNKNOWN. ex=" + ex.ToString());
          throw new Exception("The command cannot be parsed --> HForm", ex);
        }
      }
      return parsed;
    }

    internal string RessourcePath
    {
      get { return _formRessourcePath; }
      set { _formRessourcePath = value; }
    }

    public override bool Visible
    {
      get { return base.Visible; }
      set
      {
        if (base.Visible != value)
        {
          // Load fires before the first show and Loaded after it. _isCreated is set only after the
          // first show, so later hide/show cycles raise only Shown and Hidden.
          if (!_isCreated && value) OnLoad();
          base.Visible = value;
          if (!_isCreated && value)
          {
            OnLoaded();
            _isCreated = true;
          }
        }
      }
    }

    public virtual void Show()
    {
      this.Visible = true;
    }

    public virtual void Hide()
    {
      this.Visible = false;
    }

    /// <summary>
    /// Requests a postback from the device.
    /// </summary>
    public void DoPostback()
    {
      // Queued as an add command. The device answers with POSTBACK_COMPLETE, which raises
      // PostbackComplete in DecodeReceivedCommandBlock.
      AddAddCommand(new byte[] { (byte)HermesFrontendCommand.DO_POSTBACK });
    }

    void _visible_Modified(object sender, object oldVal, object newVal)
    {
      bool newVisible = (bool)newVal;
      if(newVisible) OnShown();
      else OnHidden();
    }

    #region FormEvents

    protected virtual void OnLoad()
    {
      if(Load!=null) Load(this, EventArgs.Empty);
    }
    protected virtual void OnLoaded()
    {
      if(Loaded != null) Loaded(this, EventArgs.Empty);
    }
    protected virtual void OnShown()
    {
      if(Shown != null) Shown(this, EventArgs.Empty);
    }
    protected virtual void OnHidden()
    {
      if(Hidden != null) Hidden(this, EventArgs.Empty);
    }
    protected virtual void OnDisposed()
    {
      if(Disposed != null) Disposed(this, EventArgs.Empty);
    }
    #endregion

  }
	
  /// <summary>
  /// This class represents the do postback command, which will be sent by the device.
  /// </summary>
  internal class PostbackCompleteCommand : GALVONIA.WelraNor.Utils.ICommand, GALVONIA.WelraNor.Serialization.ISerialization
  {
    const byte _postbackCompleteCmd = (byte)HermesFrontendEvent.POSTBACK_COMPLETE;

    #region ICommand Members

    /// <summary>
    /// A fixed single-byte command. The setter rejects any replacement.
    /// </summary>
    byte[] _rawData = new byte[] { _postbackCompleteCmd };
    public byte[] RawData
    {
      get { return _rawData; }
      set { throw new NotSupportedException(); }
    }

    public int RawDataLength
    {
      get { return _rawData.Length; }
    }

    #endregion

    #region ISerialization Members

    public bool InitFromXmlNode(System.Xml.XmlElement node)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public System.Xml.XmlElement ToXmlNode(bool bEncodeBinToBase64)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    #endregion
  }

	/// <summary>
	/// Specify the type of the form.
	/// </summary>
	internal class FormTypeAttribute : Attribute
	{
		private FormType _type;

		/// <summary>
		/// Search in the provided type (class) the form attribute and
		/// return it to the caller.
		/// </summary>
		/// <param name="typeToSearchIn"></param>
		/// <returns></returns>
		public static FormTypeAttribute GetAttribute(Type typeToSearchIn)
		{
			object[] customAttributes = typeToSearchIn.GetCustomAttributes(typeof(FormTypeAttribute), true);
			if (customAttributes.Length > 0)
			{
				// Scans from the end, so the last matching entry in the returned array wins.
				for (int i = customAttributes.Length - 1; i >= 0; i--)
				{
					object obj = customAttributes[i];
					if (obj is FormTypeAttribute) return (FormTypeAttribute)obj;
				}
			}
			return null;
		}

		public FormTypeAttribute(FormType type)
		{
			this._type = type;
		}

		/// <summary>
		/// Get the type of the form, which is represented by the associated field.
		/// </summary>
		public FormType FormType
		{
			get { return _type; }
		}
	}
}
