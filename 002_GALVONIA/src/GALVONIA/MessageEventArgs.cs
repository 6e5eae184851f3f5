/*
 * Carries an exception, a message text and a severity level to handlers that show messages. Every
 * constructor goes through Init, which rejects a null exception and uses the exception's own
 * message when no text is given. The fields are read only through the get-only properties, and
 * ToString joins them into a multi-line report.
 */
using System;
using System.Text;

namespace GALVONIA
{
	/// <summary>
	/// Event argument class for message boxes
	/// </summary>
	internal class MessageEventArgs : EventArgs
	{
		#region MessageLevel enum

		/// <summary>
		/// MessageLevel
		/// </summary>
		public enum MessageLevel
		{
			FATAL,
			WARNING,
			INFO
		}

		#endregion MessageLevel enum

		/// <summary>
		/// Assigned only by Init. The initializers hold only until Init runs, because Init either
		/// sets all three fields or throws.
		/// </summary>
		private Exception _ex = null;
		private string _message = "";
		private MessageLevel _msgLevel = MessageLevel.FATAL;

		public MessageEventArgs(Exception exception)
		{
			// An empty message makes Init copy exception.Message, so new MessageEventArgs(new
			// Exception("x")) yields Message "x" and Level FATAL.
			Init(exception, "", MessageLevel.FATAL);
		}
		public MessageEventArgs(Exception exception, MessageLevel level)
		{
			Init(exception, "", level);
		}
		public MessageEventArgs(Exception exception, string message, MessageLevel level)
		{
			Init(exception, message, level);
		}
		/// <summary>
		/// initialize the class
		/// </summary>
		private void Init(Exception exception, string message, MessageLevel level)
		{
			if(exception!=null)
			{
				_ex = exception;
				// An empty string means "use the exception text". A null message has no Length, so
				// it throws a NullReferenceException here instead of falling back.
				if(message.Length == 0)
					_message = exception.Message;
				else
					_message = message;
				_msgLevel = level;
			}
			else
				throw new ArgumentNullException("exception","MessageEventArgs.MessageEventArgs(Exception), exception must not be null!");
		}
		/// <summary>
		/// get Level
		/// </summary>
		public MessageLevel Level
		{
			get {return _msgLevel;}
		}
		/// <summary>
		/// get Message
		/// </summary>
		public string Message
		{
			get {return _message;}
		}
		/// <summary>
		/// get Exception
		/// </summary>
		public Exception Exception
		{
			get {return _ex;}
		}
		/// <summary>
		/// ToString: converts properties to a structured string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			StringBuilder msg = new StringBuilder(512);
			// Lines are separated by CRLF, and Level is appended by its enum name, giving for
			// example "Level:WARNING" with no space after the colon.
			msg.Append("MessageEventArgs:\r\nLevel:");
			msg.Append(this.Level);
			msg.Append("\r\nMessage: ");
			msg.Append(this.Message);
			// Init never leaves _ex null, so this block runs for every instance. The inner
			// exception is appended first through its ToString (type, message and stack trace) and
			// then by its Message alone.
			if (this.Exception != null)
			{
				msg.Append("\r\n*****Exception:*****\r\nMessage: ");
				msg.Append(this.Exception.Message);
				if (this.Exception.InnerException != null)
				{
					msg.Append("\r\nInnerExcepion: ");
					msg.Append(this.Exception.InnerException);
					msg.Append("\r\nInnerExcepionMessage: ");
					msg.Append(this.Exception.InnerException.Message);
				}
			}
			return msg.ToString();
		}
	}
}
