/*
 * Wraps an image resource ID, limited to 0 through 0xFFFF so it fits the two-byte ID used in icon
 * commands.
 */
using System;

namespace GALVONIA.WelraNor.Hermes.Resources
{
    internal class Image
    {
        private int _id;

        internal Image(int id)
        {
            if (id < 0 || id > 0xffff)
                throw new ArgumentOutOfRangeException("id", "An id must be in [0x0000,0xFFFF]");
            _id = id;
        }

        internal int ID
        {
            get { return _id; }
        }
    }
}
