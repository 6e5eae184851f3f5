/*
 * KeyboardLayer is one layer of a Keyboard, named and indexed by its position in the definition.
 * Its Enabled setter and Select forward to the owning keyboard, which queues the matching device
 * commands.
 */
namespace GALVONIA.WelraNor.Hermes.Forms
{
	internal class KeyboardLayer
	{
    private Keyboard _kb;
    private int _index;
    private bool _enabled;
    private string _name;

    /// <summary>
    /// Create a new instance of keyboard layer class.
    /// </summary>
    /// <param name="kb"></param>
    /// <param name="name"></param>
    /// <param name="index"></param>
    internal KeyboardLayer(Keyboard kb, string name, int index)
    {
      _kb = kb;
      _name = name;
      _index = index;
      // New layers start enabled, so assigning true sends nothing until the layer has been
      // disabled.
      _enabled = true;
    }

    public string Name { get { return _name; } }

    public bool Enabled
    {
      get { return _enabled; }
      set
      {
        if (_enabled != value)
        {
          _enabled = value;
          _kb.UpdateEnableLayers();
        }
      }
    }

    internal int Index
    {
      get { return _index; }
    }

    public void Select()
    {
      _kb.SelectLayer(this);
    }
	}
}
