/*
 * Exception raised when a widget fails to parse a command; it keeps the widget that failed and
 * adds that widget's text to ToString.
 */
using System;


namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal class ParseWidgetException : Exception
    {
        private Widget _source;


        public ParseWidgetException(Widget source, string message) : base(message)
        {
            _source = source;
        }


        public ParseWidgetException(Widget source, string message, Exception innerException) 
            : base(message, innerException)
        {
            _source = source;
        }


        /// <summary>
        /// A null source leaves the base text unchanged.
        /// </summary>
        public override string ToString()
        {
            if (_source != null)
                return base.ToString() + " - from widget " + _source.ToString();

            return base.ToString();
        }
    }
}
