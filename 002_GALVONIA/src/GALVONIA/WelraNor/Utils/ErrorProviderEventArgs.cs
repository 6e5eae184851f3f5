/*
 * Carries an exception and a message for an error event, filling in whichever is missing so both
 * are available.
 */
using System;
using System.Text;

namespace GALVONIA.WelraNor.Utils
{
  internal class ErrorProviderEventArgs : EventArgs
  {
    private Exception _ex;
    private string _errorMessage = "none";

    public ErrorProviderEventArgs (Exception exception)
    {
      Init (exception, "");
    }

    public ErrorProviderEventArgs (Exception exception, string ErrorMessage)
    {
      Init (exception, ErrorMessage);
    }

    private void Init (Exception exception, string ErrorMessage)
    {
      // A null exception is replaced by a new Exception, so the Exception property and ToString do
      // not dereference null.
      if (exception == null)
        exception = new Exception ();

      _ex = exception;

      // A null or empty message falls back to the exception's own message.
      if (string.IsNullOrEmpty (ErrorMessage))
        _errorMessage = exception.Message;
      else
        _errorMessage = ErrorMessage;
    }

    public string ErrorMessage
    {
      get { return _errorMessage; }
    }

    public Exception Exception
    {
      get { return _ex; }
    }

    public override string ToString ()
    {
      // Produces "Error: <message>|<exception message>", plus "|<inner message>" when an inner
      // exception exists.
      StringBuilder temp = new StringBuilder ();
      temp.Append ("Error: ");
      temp.Append (ErrorMessage);
      temp.Append ('|');
      temp.Append (Exception.Message);
      if (Exception.InnerException != null)
      {
        temp.Append ('|');
        temp.Append (Exception.InnerException.Message);
      }

      return temp.ToString ();
    }
  }
}
