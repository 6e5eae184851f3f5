using System;
using System.Windows.Forms;

namespace GALVONIA.Windows.Forms
{
  /// <summary>
  /// Delegate for a generic method call handling
  /// </summary>
  /// <param name="o">the parameters for the method invokation</param>
  internal delegate void MethodCallInvoker(object[] o);
}
