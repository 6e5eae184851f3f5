using System;

namespace GALVONIA.Utils.Statistics
{
  /// <summary>
  /// Delegate handling for 'ValueChanged' event.
  /// </summary>
  internal delegate void ValueChangedEventHandler(object sender, EventArgs e);
}
