namespace GALVONIA.WelraNor.Hermes.Forms
{
  using System.Collections.Generic;
  using GALVONIA.WelraNor.Hermes.Commands;
  using GALVONIA.WelraNor.Hermes.Resources;

	internal class KeyboardLayers : IEnumerable<KeyboardLayer>
	{
    List<KeyboardLayer> _layers = new List<KeyboardLayer>(5);
    Dictionary<string, KeyboardLayer> _layersName = new Dictionary<string, KeyboardLayer>(5);


    /// <summary>
    /// Create a new instance of the keyboard layers collection.
    /// </summary>
    internal KeyboardLayers()
    {
    }

    /// <summary>
    /// Replaces all layers. Indices follow LayerNames order, and a duplicate name makes
    /// Dictionary.Add throw, leaving the collection partly filled.
    /// </summary>
    internal void Set(Keyboard kb, KeyboardDefinition definition)
    {
      _layers.Clear();
      _layersName.Clear();
      int i = 0;
      foreach (string name in definition.LayerNames)
      {
        KeyboardLayer layer = new KeyboardLayer(kb, name, i++);
        _layers.Add(layer);
        _layersName.Add(name, layer);
      }
    }

    /// <summary>
    /// Number of layers of the keyboard.
    /// </summary>
    public int Count
    {
      get { return _layers.Count; }
    }

		/// <summary>
    /// Get the layer with the specified index.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public KeyboardLayer this[int index]
		{
			get { return _layers[index]; }
		}

    /// <summary>
    /// Get the layer with the specified name.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public KeyboardLayer this[string name]
    {
      // An unknown name throws KeyNotFoundException.
      get { return _layersName[name]; }
    }

    #region IEnumerable<KeyboardLayer> Members

    public IEnumerator<KeyboardLayer> GetEnumerator()
    {
      return _layers.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return _layers.GetEnumerator();
    }

    #endregion
  }
}
