using System.Windows.Forms;

namespace GALVONIA.Windows.Forms
{
    /// <summary>
    /// Runs a <see cref="MethodCallInvoker"/> on the thread that owns the given control.
    /// </summary>
    internal class ControlInvoker
    {
        private Control _control;

        public ControlInvoker(Control control)
        {
            _control = control;
        }

        public void Invoke(MethodCallInvoker method, object[] o)
        {
            if (_control.InvokeRequired)
                _control.Invoke(method, new object[] { o });
            else
                method(o);
        }
    }
}
