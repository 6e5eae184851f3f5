using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GALVONIA.WelraNor.Devices.Hermes;
using System.Collections.ObjectModel;
using System.IO;
using GALVONIA.WelraNor.Hermes.Data;

namespace GALVONIA.WelraNor.Hermes.Messaging
{
    /// <summary>
    /// Implements a list of message text snippets that is stored as a text
    /// file on the device and methods to manage the text snippets
    /// </summary>
    internal class TextSnippets : Collection<string>, GALVONIA.WelraNor.Hermes.Data.IDataObject
    {
        #region Constants

        /// <summary>
        /// First line of the file; each snippet then follows as one '\n'-terminated line.
        /// </summary>
        private const string HEADER = "V1.0\n";

        #endregion


        #region Constructor

        /// <summary>
        /// Standard constructor
        /// </summary>
        public TextSnippets() { }

        /// <summary>
        /// Constructor that initialize the list of snippets
        /// </summary>
        /// <param name="snippets">Snippets to add</param>
        public TextSnippets(IEnumerable<string> snippets)
        {
            foreach (string snip in snippets)
            {
                Add(snip);
            }
        }

        #endregion

        #region Implements IDataObject

        /// <summary>
        /// Each read builds a new stream from the current snippets, rewound to the start; the
        /// caller owns it.
        /// </summary>
        public Stream SourceStream
        {
            get
            {
                MemoryStream stream = new MemoryStream();
                Save(stream);
                stream.Position = 0;
                return stream;
            }
        }


        public string DeviceDataPath
        {
            get 
            {
                // Fixed file name on the device under which the snippets are stored.
                return "MessageTexts.txt"; 
            }
        }

        #endregion


        /// <summary>
        /// Verify the passed string, if it is a valid snippet
        /// </summary>
        /// <param name="index">Index of the insert</param>
        /// <param name="item">Item to add</param>
        protected override void InsertItem(int index, string item)
        {
            VerifySnippet(item);
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Verify the passed string, if it is a valid snippet
        /// </summary>
        /// <param name="index">position of the data object to set</param>
        /// <param name="item">item to set</param>
        protected override void SetItem(int index, string item)
        {
            VerifySnippet(item);
            base.SetItem(index, item);
        }

        /// <summary>
        /// Verify the that a text snippet is a valid message committet to the device
        /// </summary>
        /// <param name="item">Message to verify</param>
        private void VerifySnippet(string item)
        {
            // One snippet per line in the saved file, so an embedded newline would split it into
            // two on reading. A null item throws NullReferenceException here.
            if (item.IndexOf('\n') != -1)
            {
                throw new InvalidOperationException("A text snippet must not contain a newline character");
            }
        }



        /// <summary>
        /// Save the message text snippets line by line to the passed stream
        /// </summary>
        /// <param name="stream">Stream to which the snippets are written</param>
        private void Save(MemoryStream stream)
        {
            // UTF8.GetBytes emits no byte order mark, so the stream starts straight with the
            // header bytes.
            Encoding enc = Encoding.UTF8;

            WriteString(stream, enc, HEADER);
            foreach (String msg in Items)
            {
                WriteString(stream, enc,((String)msg) + '\n');
            }
            stream.Flush();
           
        }

        /// <summary>
        /// Writes a string with the passed encoding redion to the passed
        /// stream
        /// </summary>
        /// <param name="stream">Stream to which the passed string is written</param>
        /// <param name="enc">Encoding region of the string to write</param>
        /// <param name="str">String to write</param>
        private void WriteString(MemoryStream stream, Encoding enc, String str)
        {
          
            byte[] data = enc.GetBytes(str);
            stream.Write(data, 0, data.Length);
        }
    }
}
