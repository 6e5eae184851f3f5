/*
 * Indexes image resources by the ID parsed from each image file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GALVONIA.WelraNor.Hermes.Data;

namespace GALVONIA.WelraNor.Hermes.Resources
{
    internal class Images
    {
        private ResourcesPathInfo _resInfo;

        private Dictionary<int, Image> _images = new Dictionary<int, Image>();

        internal Images(ResourcesPathInfo resInfo)
        {
            _resInfo = resInfo;
            Init();
        }

        private void Init()
        {

            _images.Clear();

            foreach (FileInfo file in _resInfo.GetImageFiles())
            {
                // The whole file name, extension included, is parsed as hexadecimal; e.g. a file
                // named 1A0 gives ID 416. Other names make int.Parse throw FormatException, and
                // two names with the same value make Add throw.
                int fileID = int.Parse(file.Name, System.Globalization.NumberStyles.HexNumber);
                _images.Add(fileID, new Image(fileID));
            }
        }

        public Image this[int id]
        {
            get
            {
                Image image;
                // Unknown IDs throw, with the ID shown as four hex digits.
                if (_images.TryGetValue(id, out image))
                    return image;
                else
                    throw new InvalidOperationException(
                        String.Format("The image resource with the id 0x{0:X4} does not exist", id));
            }
        }
    }
}
