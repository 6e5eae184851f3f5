using System;
using System.Text;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using System.IO;
using System.Windows.Forms;
using GALVONIA.WelraNor;


namespace LANSAVAN.Customers.Galvonia.Helpers
{
    class GalvoniaHelper
    {
        /// Location Addresses
        public enum FirmewareLocations
        {
            BLY_Files = 63 * 0x00001000, // 0x03F000 (258048)
            DESKTOP = 8 * 0x00001000, // 0x008000 (32768)
            FONT = 20 * 0x00001000, // 0x014000 (81920)
            ONLINE_Part1 = 40 * 0x00001000, // 0x028000 (163840)
            ONLINE_Part2 = 56 * 0x00001000, // 0x038000 (229376)
            ONLINE_Part3 = 32 * 0x00001000 // 0x020000 (131072)
        }


        public const byte ESCAPESEQUENCE = 0x1B;
        public const byte FIRMWAREDATASEQUENCE = 0xFB;
        public const byte FIRMWAREWRITESEQUENCE = 0xFC;
        public const byte FIRMWARECOMPRESSIONON = 0x01;
        public const byte FIRMWARECOMPRESSIONOFF = 0x00;
        public const byte MESSAGEBOX = 0x92;
        public const byte FIRMWAREUPDATEFINISHED = 0xFD;
    

        /// Error Codes DI_Error()
        public const int ERR_DI_WIDTH_VIOLATION = -1;     // Try to place image out of printable area
        public const int ERR_DI_PRINTER_NOT_ASSIGNED = -2;     // No printer is assigned (in initialization section)
        public const int ERR_DI_IMAGE_ACCESS = -3;     // file did not open correctly
        public const int ERR_DI_NONE = 0;     // In case we had no errors


        /// <summary>
        /// Reads the whole file in one call. A missing file throws from File.OpenRead, and a file
        /// over int.MaxValue bytes throws in Convert.ToInt32. The finally block closes the stream
        /// on any exception.
        /// </summary>
        public static byte[] GetBytesFromFile(string fullFilePath)
        {
            FileStream fs = File.OpenRead(fullFilePath);

            try
            {
                // the number of bytes to read is the length of the parameter

                byte[] bytes = new byte[fs.Length];

                fs.Read(bytes, 0, Convert.ToInt32(fs.Length));

                fs.Close();

                return bytes;

            }

            finally

            {

                fs.Close();

            }
        }

        /// <summary>
        /// Uploads a 1-bit BMP as image nr, one printer line per BMP row. Returns 0 on success or a
        /// negative ERR_DI_ code. The ILeo2Commands and IMaxCommands overloads repeat the same
        /// logic, so change both together.
        /// </summary>
        public static int defineImage(ILeo2Commands cmds, byte nr, string path)
        {
            if (cmds.BeltPrinter == null) return ERR_DI_PRINTER_NOT_ASSIGNED;

            byte[] codearray = GetBytesFromFile(path);

          

            if (codearray == null || codearray.Length == 0)
                return ERR_DI_IMAGE_ACCESS;

            
            // Check width of image: must be 368 dots for Galvonia display
            int width = codearray[18] + codearray[19] * 256;

            // Width is read little-endian from BMP header bytes 18-19, and only 368-dot images
            // pass.
            if (width != 368)
                return ERR_DI_WIDTH_VIOLATION;

            // Calculate match height
            int height = codearray[22] + 256 * codearray[23];
            // Height comes from header bytes 22-23 and the data offset from byte 10. Only the low
            // two bytes of height and the low byte of the offset are read.
            int basicOffset = codearray[10];  // Offset of image data within the BMP file

            cmds.BeltPrinter.Open();

            // Start data transmission to printer
            cmds.CursorOn(true);  // Switch cursor on to see what is transmitted

            cmds.SendSequence(new byte[] { ESCAPESEQUENCE, 0x41, 20, 0 });

            // build command "Define Image"
            cmds.SendSequence(new byte[] { ESCAPESEQUENCE, (byte)'c', 0 }); // Clear all images

            // Iterate through all matches
            for (int j = 0; j < height; j++)
            {
                // A fresh array is built for each row because the copy and parameter writes below
                // overwrite it. Bytes 11 to 56 are the pixel slot.
                byte[] defineImageCmd = { ESCAPESEQUENCE, 0xAF, 0x06, 0x35, 0xC9, 
                                              0x00, // Line nr
                                              0xFF, 0x70, 0x01, 0xC9, 0x00, 
                                              0xAA, 0xBB, 0xCC, 0xEE, 0xFF, 
                                              0x55, 0x44, 0x33, 0xAA, 0xBB, 
                                              0xCC, 0xEE, 0xFF, 0x55, 0x44, 
                                              0x33, 0xAA, 0xBB, 0xCC, 0xEE, 
                                              0xFF, 0x55, 0x44, 0x33, 0xAA, 
                                              0xBB, 0xCC, 0xEE, 0xFF, 0x55, 
                                              0x44, 0x33, 0xAA, 0xBB, 0xCC, 
                                              0xEE, 0xFF, 0x55, 0x44, 0x33, 
                                              0xAA, 0xBB, 0xCC, 0xEE, 0xFF, 
                                              0x55, ESCAPESEQUENCE, 
                                              0x64, 0x00, 0x30, 0x30, 0x25 };

                // Copy BMP line into the command array
                for (int k = 0; k < 46; k++)
                {
                    // 368 dots at 1 bit per pixel fill 46 bytes. BMP rows are padded to a multiple
                    // of 4, so the stride is 48 and the 2 pad bytes are skipped. BMP stores rows
                    // bottom-up, so j = 0 reads the last stored row, which is the top of the
                    // picture.
                    defineImageCmd[11 + k] = codearray[basicOffset + (height - 1 - j) * 48 + k];
                }



                // Fill in our parameters into the command array
                defineImageCmd[6] = nr;
                // Only the low 8 bits of height and of j + 1 fit in these bytes.
                defineImageCmd[4] = (byte)height;
                defineImageCmd[9] = (byte)height;
                defineImageCmd[5] = (byte)(j + 1);  // This is the line nr which is to be defined


                double a = j; double b = height;
                // Progress digits for the display: j = 50 of height 200 gives 25, written as '2'
                // and '5'. j stays below height, so the value is 0 to 99 and two digits suffice.
                double percent = (a / b) * 100.00;
                int intpercent = (int)percent;


                defineImageCmd[60] = (byte)('0' + (intpercent % 100) / 10);  // 3rd tens digit
                defineImageCmd[61] = (byte)('0' + (intpercent % 10));  // 4th one digit


                // send the 'define line nr_x  
                cmds.SendSequence(defineImageCmd);

            } // for all lines
            // Runs only after every row has been sent, then the printer buffer is cleared.
            cmds.BeltPrinter.PrintOutJob("defining image " + nr, "please wait", Encoding.ASCII);

            cmds.BeltPrinter.ClearBuffer();
            return ERR_DI_NONE;        // Success
        }

        public static int defineImage(IMaxCommands cmds, byte nr, string path)
        {
            if (cmds.BeltPrinter == null) return ERR_DI_PRINTER_NOT_ASSIGNED;

            byte[] codearray = GetBytesFromFile(path);



            if (codearray == null || codearray.Length == 0)
                return ERR_DI_IMAGE_ACCESS;


            // Check width of image: must be 368 dots for Galvonia display
            int width = codearray[18] + codearray[19] * 256;

            if (width != 368)
                return ERR_DI_WIDTH_VIOLATION;

            // Calculate match height
            int height = codearray[22] + 256 * codearray[23];
            int basicOffset = codearray[10];  // Offset of image data within the BMP file

            cmds.BeltPrinter.Open();

            // Start data transmission to printer
            cmds.CursorOn(true);  // Switch cursor on to see what is transmitted

            cmds.SendSequence(new byte[] { ESCAPESEQUENCE, 0x41, 20, 0 });

            // build command "Define Image"
            cmds.SendSequence(new byte[] { ESCAPESEQUENCE, (byte)'c', 0 }); // Clear all images

            // Iterate through all matches
            for (int j = 0; j < height; j++)
            {
                byte[] defineImageCmd = { ESCAPESEQUENCE, 0xAF, 0x06, 0x35, 0xC9, 
                                              0x00, // Line nr
                                              0xFF, 0x70, 0x01, 0xC9, 0x00, 
                                              0xAA, 0xBB, 0xCC, 0xEE, 0xFF, 
                                              0x55, 0x44, 0x33, 0xAA, 0xBB, 
                                              0xCC, 0xEE, 0xFF, 0x55, 0x44, 
                                              0x33, 0xAA, 0xBB, 0xCC, 0xEE, 
                                              0xFF, 0x55, 0x44, 0x33, 0xAA, 
                                              0xBB, 0xCC, 0xEE, 0xFF, 0x55, 
                                              0x44, 0x33, 0xAA, 0xBB, 0xCC, 
                                              0xEE, 0xFF, 0x55, 0x44, 0x33, 
                                              0xAA, 0xBB, 0xCC, 0xEE, 0xFF, 
                                              0x55, ESCAPESEQUENCE, 
                                              0x64, 0x00, 0x30, 0x30, 0x25 };

                // Copy BMP line into the command array
                for (int k = 0; k < 46; k++)
                {
                    defineImageCmd[11 + k] = codearray[basicOffset + (height - 1 - j) * 48 + k];
                }



                // Fill in our parameters into the command array
                defineImageCmd[6] = nr;
                defineImageCmd[4] = (byte)height;
                defineImageCmd[9] = (byte)height;
                defineImageCmd[5] = (byte)(j + 1);  // This is the line nr which is to be defined


                double a = j; double b = height;
                double percent = (a / b) * 100.00;
                int intpercent = (int)percent;


                defineImageCmd[60] = (byte)('0' + (intpercent % 100) / 10);  // 3rd tens digit
                defineImageCmd[61] = (byte)('0' + (intpercent % 10));  // 4th one digit


                // send the 'define line nr_x  
                cmds.SendSequence(defineImageCmd);

            } // for all lines
            cmds.BeltPrinter.PrintOutJob("defining image " + nr, "please wait", Encoding.ASCII);

            cmds.BeltPrinter.ClearBuffer();
            return ERR_DI_NONE;        // Success
        }

        /// <summary>
        /// Defines image 1, then image 2, and returns the first non-zero code. A failure on image 1
        /// skips image 2.
        /// </summary>
        public static int defineImages(IMaxCommands cmds, string path1, string path2)
        {
            int status;
            status = defineImage(cmds, 1, path1);
            if (status != ERR_DI_NONE)
            {
                return status; // Error
            }


            status = defineImage(cmds, 2, path2);
            if (status != ERR_DI_NONE)
            {
                return status; // Error

            }

            return status;

        }

        /// <summary>
        /// Same sequence as the IMaxCommands overload.
        /// </summary>
        public static int defineImages(ILeo2Commands cmds, string path1, string path2)
        {
            int status;
            status = defineImage(cmds, 1, path1);
            if (status != ERR_DI_NONE)
            {
                return status; // Error
            }


            status = defineImage(cmds, 2, path2);
            if (status != ERR_DI_NONE)
            {
                return status; // Error

            }

            return status;

        }

 


    }
}
