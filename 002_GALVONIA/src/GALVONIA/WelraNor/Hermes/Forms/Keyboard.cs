/*
 * Keyboard is a widget that holds a keyboard definition and the layers built from it. Setting
 * Definition queues a set-definition command and rebuilds the layer collection. Each KeyboardLayer
 * calls back into SelectLayer or UpdateEnableLayers, which queue select-layer or enable-layers
 * commands. ParseCommand replays received commands through the same properties. A select or enable
 * command that arrives before any layers exist is stored, and SetKeyboardDefinition applies it
 * once a definition supplies layers.
 */
namespace GALVONIA.WelraNor.Hermes.Forms
{
  using System;
  using System.Collections.Generic;
  using GALVONIA.WelraNor.Hermes.Resources;
  using GALVONIA.WelraNor.Hermes.Commands;
  using GALVONIA.WelraNor.Utils;
  using GALVONIA.Utils;

	[WidgetType(WidgetType.KEYBOARD)]
	internal class Keyboard : CompositeWidget
	{
    #region Keyboard2

    /// <summary>
    /// Cached result of LastSelectedLayer, which SelectLayer sets.
    /// </summary>
    KeyboardLayer _lastSelectedLayer = null;

    KeyboardLayers _layers = new KeyboardLayers();

    /// <summary>
    /// Values from select-layer and enable-layers commands parsed while no layers existed; -1 means
    /// nothing is pending.
    /// </summary>
    int _loadedSelectedIndex = -1;
    int _loadedEnabledLayerMask = -1;

    ObjectChangeMonitor<KeyboardDefinition> _keyboardDefinition;

    #region Command methods

    internal static IList<byte> CreateSetKeyboardDefinitionCommand(string path)
    {
      List<byte> cmd = new List<byte>();
      cmd.Add((byte)HermesFrontendCommand.KEYBOARD_SET_KEYBOARD_DEFINITION);
      CommandBlock.AddText(cmd, path);
      return cmd;
    }
    /// <summary>
    /// The mask has one bit per layer: bit i stands for the layer whose Index is i, so layers 0 and
    /// 2 enabled give 0b101 = 5. It is sent as an unsigned 16-bit value.
    /// </summary>
    internal static IList<byte> CreateEnableLayersCommand(short layersMask)
    {
      List<byte> cmd = new List<byte>();
      cmd.Add((byte)HermesFrontendCommand.KEYBOARD_ENABLE_LAYERS);
      CommandBlock.AddShort((UInt16)layersMask, cmd);
      return cmd;
    }
    /// <summary>
    /// The opcode is followed by the layer index as a single byte.
    /// </summary>
    internal static IList<byte> CreateSelectLayerCommand(byte indexLayer)
    {
      return new List<byte>() { (byte)HermesFrontendCommand.KEYBOARD_SELECT_LAYER, indexLayer };
    }

    #endregion Command methods

    #endregion Keyboard2

    public Keyboard(IWidgetContainer parent)
      : base(parent)
		{
      _keyboardDefinition = new ObjectChangeMonitor<KeyboardDefinition>(OnModifiedObject, null);
      _enabledLayers = new ObjectChangeMonitor<short>(OnModifiedObject, -1);
    }

		internal Keyboard(IWidgetContainer parent, int id, string name) : base(parent, id, name)
		{
      _keyboardDefinition = new ObjectChangeMonitor<KeyboardDefinition>(OnModifiedObject, null);
      _enabledLayers = new ObjectChangeMonitor<short>(OnModifiedObject, -1);
    }

    /// <summary>
    /// Get the collection of layers of this keyboard, which are specified in the definition file.
    /// </summary>
    public KeyboardLayers Layers
    {
      get { return _layers; }
    }

    /// <summary>
    /// Get or Set the definition of the keyboard, as known it into the underlying resource.
    /// </summary>
    public KeyboardDefinition Definition
    {
      get { return _keyboardDefinition.Value; }
      set
      {
        // Only a changed definition queues a command and rebuilds the layers, so assigning the
        // current value again sends nothing.
        if (value != _keyboardDefinition.Value)
        {
          _keyboardDefinition.Value = value;
          SetKeyboardDefinition(value);
        }
      }
    }

    internal KeyboardLayer LastSelectedLayer
    {
      get
      {
        // Until a layer has been selected, the first layer counts as selected; with no layers the
        // result is null.
        if (_lastSelectedLayer == null && _layers.Count > 0)
          _lastSelectedLayer = _layers[0];
        return _lastSelectedLayer;
      }
    }

    /// <summary>
    /// Select one of the layers of this keyboard.
    /// </summary>
    /// <param name="layer"></param>
    internal void SelectLayer(KeyboardLayer layer)
    {
      AddSetCommand(CreateSelectLayerCommand((byte)layer.Index));
      _lastSelectedLayer = layer;
    }

    internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, IResources res)
    {
      bool parsed = base.ParseCommand(data, startPos, out endPos, res);
      if (!parsed)
      {
        // The base class did not recognise the command, so parsing starts again at its first byte,
        // the opcode.
        endPos = startPos;
        try
        {
          switch ((HermesFrontendCommand)data[endPos++])
          {
            #region Keyboard2

            case HermesFrontendCommand.KEYBOARD_SET_KEYBOARD_DEFINITION:
              string keyboardName = CommandBlock.GetText(data, endPos, out endPos);
              if (res != null && res.KeyboardDefinitions != null)
              {
                // The name is looked up in the resources. Without resources, a definition with no
                // layer names is built, so no layers exist afterwards.
                Definition = res.KeyboardDefinitions[keyboardName];
              }
              else
              {
                Definition = new KeyboardDefinition(keyboardName, new List<string>());
              }
              parsed = true;
              break;
            case HermesFrontendCommand.KEYBOARD_SELECT_LAYER:
              int selIndex = (int)data[endPos++];
              // With no layers yet, the index is kept for SetKeyboardDefinition to apply later.
              if (_layers.Count > 0)
              {
                _layers[selIndex].Select();
              }
              else
              {
                _loadedSelectedIndex = selIndex;
              }
              parsed = true;
              break;
            case HermesFrontendCommand.KEYBOARD_ENABLE_LAYERS:
              short layerMask = CommandBlock.GetShort(data, ref endPos);
              if (_layers.Count > 0)
              {
                foreach (KeyboardLayer kl in Layers)
                {
                  // Each layer whose state changes calls UpdateEnableLayers through its Enabled
                  // setter, so every change queues a new enable-layers command. Mask 5 enables
                  // layers 0 and 2 and disables layer 1.
                  kl.Enabled = (1 << kl.Index & layerMask) > 0 ? true : false; ;
                }
              }
              else
              {
                _loadedEnabledLayerMask = layerMask;
              }
              parsed = true;
              break;

            #endregion Keyboard2

            default:
              // Steps back over the opcode so that endPos equals startPos and the caller sees that
              // nothing was consumed.
              endPos = endPos - 1;
              break;
          }
        }
        catch (Exception ex)
        {
          throw new ParseWidgetException(this, "The command cannot be parsed --> HKeyboard", ex);
        }
      }
      return parsed;
    }

    #region Keyboard2

    /// <summary>
    /// Sets the keyboard definition, known by the underlying device.
    /// </summary>
    /// <param name="definition"></param>
    void SetKeyboardDefinition(KeyboardDefinition definition)
    {
      AddSetCommand(CreateSetKeyboardDefinitionCommand(definition.Name));
      // Layers are rebuilt from the definition's names and get indexes 0, 1, 2 in that order.
      _layers.Set(this, definition);
      /// if there was an select layer command executed before the
      /// layers were known, we try to catch this
      if (_loadedSelectedIndex >= 0 && _layers.Count > _loadedSelectedIndex)
      {
        _layers[_loadedSelectedIndex].Select();
        _loadedSelectedIndex = -1;
      }
      /// same thing happens with the layer mask
      if (_loadedEnabledLayerMask >= 0 && _layers.Count > 0)
      {
        foreach (KeyboardLayer kl in Layers)
        {
          kl.Enabled = (1 << kl.Index & _loadedEnabledLayerMask) > 0 ? true : false; ;
        }
      }
    }

    /// <summary>
    /// Updates the enabled layers of this keyboard.
    /// </summary>
    internal void UpdateEnableLayers()
    {
      // The mask is rebuilt from every layer, not only the one that changed.
      int layerMask = 0;
      foreach (KeyboardLayer kl in _layers)
      {
        if (kl.Enabled) layerMask |= (1 << kl.Index);
      }
      AddSetCommand(CreateEnableLayersCommand((short)layerMask));
    }

    private ObjectChangeMonitor<short> _enabledLayers;

    #endregion Keyboard2


    EventActions _selectedActions = null;
    internal EventActions OnSelectedActions
    {
      get { return _selectedActions; }
    }

  }
}
