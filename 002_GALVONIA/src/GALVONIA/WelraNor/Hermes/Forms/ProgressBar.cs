/*
 * Progress bar widget whose value, a percentage from 0 to 100, is held in a change monitor and
 * sent to the frontend as a two-byte set-value command. Setting Value queues that command through
 * AddSetCommand. ParseCommand reads the same two-byte form back from a byte stream and applies it
 * through the same setter, so a parsed value is also range-checked and queued.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Resources;

using GALVONIA.Utils;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// A progress bar widget.
    /// </summary>
    [WidgetType(WidgetType.PROGRESSBAR)]
    internal class ProgressBar : Widget
    {
        private ObjectChangeMonitor<int> _value;


        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressBar"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public ProgressBar(IWidgetContainer parent) : base(parent) 
        {
            _value = new ObjectChangeMonitor<int>(this.OnModifiedObject, 0);
        }

        
        internal ProgressBar(IWidgetContainer parent, int id, string name)
            : base(parent, id, name) 
        {
            _value = new ObjectChangeMonitor<int>(this.OnModifiedObject, 0);
        }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public int Value
        {
            get { return _value.Value; }
            set
            {
                // The range is inclusive: 0 and 100 pass, while -1 or 101 throw, which keeps the
                // later byte cast lossless.
                if (value < 0 || value > 100)
                    throw new ArgumentOutOfRangeException("ProgressBar.Value", "Allowed values are from 0 to 100.");

                // An unchanged value queues nothing.
                if (value != _value.Value)
                {
                    _value.Value = value;
                    this.SetValue((byte)this.Value);
                }
            }
        }


        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, IResources res)
        {

            // The base class gets the first try; only bytes it does not recognise are handled
            // here.
            bool ok = base.ParseCommand(data, startPos, out endPos, res);
            if (ok)
                return true;

            endPos = startPos;

            try
            {
                HermesFrontendCommand cmd = (HermesFrontendCommand)data[endPos++];
                switch (cmd)
                {
                    case HermesFrontendCommand.SET_VALUE:
                        // Example: bytes [SET_VALUE, 40] at startPos p set Value to 40 and leave
                        // endPos at p+2; a value above 100 throws and is wrapped below.
                        this.Value = data[endPos++];
                        ok = true;
                        break;

                    default:
                        // For an unknown command, step back so endPos equals startPos, and return
                        // false so the caller knows nothing was consumed.
                        endPos--;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Index errors from a stream that ends too early and range errors from the setter
                // both come out as ParseWidgetException.
                throw new ParseWidgetException(this, "The command cannot be parsed --> UNKNOWN. ex=" + ex.ToString());
            }

            return ok;
        }


        private void SetValue(byte value)
        {
            this.AddSetCommand(CreateSetValueCommand(value));
        }


        /// <summary>
        /// Layout is the command ID byte followed by the value byte.
        /// </summary>
        internal static IList<byte> CreateSetValueCommand(byte value)
        {
            List<byte> ret = new List<byte>();

            ret.Add((byte)HermesFrontendCommand.SET_VALUE);
            ret.Add(value);

            return ret;
        }

    }
}
