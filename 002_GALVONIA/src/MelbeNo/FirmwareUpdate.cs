/*
 * Turns a firmware, font or BLY image file into the ordered list of datagrams the handheld needs
 * to update its flash. doitjimmy picks the file, size limit, flash target and file slice from the
 * requested update type, cuts the slice into 128-byte pieces, and wraps each piece in an
 * address-tagged write datagram. It keeps a running 16-bit checksum and closes the list with one
 * write command that carries the byte count, checksum and target. The nested RLE class can merge
 * several piece datagrams into one shorter packet; its static buffers carry over between calls
 * until it is flushed.
 */
using EldaTor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MelbeNo
{
    class FirmwareUpdate
    {
        private EldaTor.Device _eldaTorDevice;
        public enum WasSollIchUpdatenEnum
        {
            nothing,
            Desktop,
            Font,
            Online,
            Online2,
            Online3,
            BLY,
            SuccessfullyUpdatedMessage
        }
        /// <summary>
        /// Static, so it outlives a single update. If doitjimmy gets a type that matches none of
        /// its checks, the value left by an earlier call stays in effect; at start it is nothing.
        /// </summary>
        public static WasSollIchUpdatenEnum was_soll_ich_updaten;
        /// <summary>
        /// Adds the data as big-endian 16-bit words, modulo 65536. For example, bytes {0x12, 0x34,
        /// 0x00, 0x01} give 0x1234 + 0x0001 = 0x1235. The length must be even, or reading Xval[i +
        /// 1] goes past the end.
        /// </summary>
        private static int chk(ref byte[] Xval)//calculate checksum
        {
            int summe = 0;
            int cntr = 0;
            for (int i = 0; i < Xval.Length; i += 2)
            {
                cntr++;
                byte x1 = Xval[i + 1];
                byte x2 = Xval[i];

                summe = (summe + (x1 + x2 * 256)) % 65536;
            }

            return summe;
        }
        private string _firmwarePath = "";
        private bool _forceFirmwareUpdate = false;
        private EldaTor.EldaTor.Codepages _codepage = EldaTor.EldaTor.Codepages.CODEPAGE_852;
        public FirmwareUpdate(EldaTor.EldaTor eldaTor, EldaTor.Device device, string firmwarePath, bool forceFirmwareUpdate, EldaTor.EldaTor.Codepages codepage)
        {
            _eldaTorDevice = device;
            _firmwarePath = firmwarePath;
            _forceFirmwareUpdate = forceFirmwareUpdate;
            _codepage = codepage;
        }
        #region creating datagram for the dams
        /// <summary>
        /// Builds the 8-byte command that tells the device to commit the uploaded data. It is
        /// appended as the last datagram of every file update.
        /// </summary>
        private static byte[] createFirmwareWriteDatagram(int numberofbytes,
                                                          int checksum,
                                                          int targetblock)
        {
            // Rejects target values below 16 and those from 52 to 63 before anything is built.
            if (targetblock < 16 || (targetblock > 51 && targetblock < 64))
            {
                throw new Exception("Du überschreibst grad wichtige Sachen!");
            }
            // Rounded up, so a trailing partial block is written too: 98,304 bytes give 24
            // blocks, 4,000 bytes give 1.
            int anz_4k_bloecken = (numberofbytes + 4095) / 4096;
            byte[] t = new byte[8];
            t[0] = 0x1B;//ESC
            t[1] = 0xFC;
            // Block count and checksum are each sent low byte first.
            t[2] = (byte)anz_4k_bloecken;
            t[3] = (byte)(anz_4k_bloecken >> 8);
            t[4] = (byte)checksum;
            t[5] = (byte)(checksum >> 8);
            // Only the quotient by 2048 is sent, in a single byte. For example, target 0x08000
            // (32,768) gives 16, and 0x28000 (163,840) gives 80.
            t[6] = (byte)(targetblock / 2048);
            t[7] = 0x00;

            Logger.log(Logger.Type.FirmewareWriteDatagramm, "Firmeware WRITE Datagram (1B FC ANZ_BLÖCKE ANZ_BLÖCKE CHK CHK TARGET TARGET)");
            Logger.log(Logger.Type.FirmewareWriteDatagramm, t);
            return t;
        }
        /// <summary>
        /// sends a messagebox to the display
        /// </summary>
        /// <param name="mode">0=info, 1=warning, 2=error, 3=question</param>
        /// <param name="caption">shown caption</param>
        /// <param name="text">shown textfield</param>
        /// <returns></returns>
        private static byte[] createMessageBoxDatagram(byte mode, String caption, String text)
        {
            int i = 0;
            // Layout: ESC, 0x92, mode, caption bytes, 0, text bytes, 0. For example, caption "Hi"
            // and text "OK" give 3 + 2 + 1 + 2 + 1 = 9 bytes.
            byte[] t = new byte[3 + caption.Length + 1 + text.Length + 1];
            t[i++] = 0x1B;//ESC
            t[i++] = 0x92;
            //modus setzen
            t[i++] = mode;//0->info, 1->warning, 2->error, 3->question
            //caption
            char[] c = caption.ToCharArray();
            for (int j = 0; j < c.Length; j++)
            {
                // Each char keeps only its low 8 bits, so one byte is written per character.
                t[i++] = (byte)c[j];
            }
            t[i++] = 0x00;//null-terminierung!
            //text
            char[] tx = text.ToCharArray();
            for (int j = 0; j < tx.Length; j++)
            {
                t[i++] = (byte)tx[j];
            }
            t[i++] = 0x00;//null-terminierung!

            return t;
        }

        /// <summary>
        /// sends a message box back to the firmware telling that the firmware update was successful
        /// </summary>
        public static byte[] showFirmwareUpdatedFinishedMessagebox()
        {
            // The whole command is just ESC 0xFD with no parameters.
            byte[] t = new byte[2];
            t[0] = 0x1B;//ESC
            t[1] = 0xFD;

            Logger.log(Logger.Type.FirmwareUpdateFinishedMessage, t);

            return t;
        }
        /// <summary>
        /// create dam to write to flash
        /// </summary>
        /// <param name="adress">target address in flash</param>
        /// <param name="data">128 bytes max payload</param>
        /// <returns></returns>
        static private byte[] createFirmwareUpdateDatagram(int adress, byte[] data)
        {
            //ESC FB [ADRESS] [DATA]
            byte[] result = new byte[8 + 127];
            // Layout: ESC, 0xFB, a 4-byte little-endian address, a zero byte at index 6, then the
            // payload from index 7. With 128 payload bytes this fills all 135 bytes.
            result[0] = 0x1B;//ESC
            result[1] = 0xFB;

            result[2] = (byte)adress;
            result[3] = (byte)(adress >> 8);
            result[4] = (byte)(adress >> 16);
            result[5] = (byte)(adress >> 24);
            result[6] = (byte)0x00;

            //data muss swapped werden
            for (int i = 0; i < data.Length; i += 2)
            {
                // Each pair of bytes is written in swapped order, so data must have an even length
                // of at most 128. A shorter payload leaves the trailing bytes of result at zero.
                result[i + 7] = data[i + 1];
                result[i + 8] = data[i];
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Returns a new array of exactly length bytes, copying the input and filling the rest with
        /// zeros; longer input is cut off at length.
        /// </summary>
        public byte[] padWithZero(byte[] byteArray, int length)
        {
            byte[] pay = new byte[length];
            for (int i = 0; i < length; i++)
            {
                if (byteArray.Length > i)
                {
                    pay[i] = byteArray[i];
                }
                else
                {
                    pay[i] = 0;
                }
            }

            return pay;
        }

        /// <summary>
        /// True when every byte from index 7 on is zero. In that case dataZero receives the first
        /// six bytes of data, followed by 0x01 and 0x00; otherwise dataZero is left untouched.
        /// dataZero must have room for 8 bytes.
        /// </summary>
        bool isZero(byte[] data, ref byte[] dataZero)
        {
            int i;
            for (i = 7; i < data.Length; i++)
            {
                if (data[i] != 0)
                    break;
            }
            bool isZero = (i >= data.Length);
            if (isZero)
            {
                for (i = 0; i < 6; i++)
                    dataZero[i] = data[i];
                dataZero[6] = 0x01;
                dataZero[7] = 0x00;
            }
            return isZero;
        }

        /// <summary>
        /// Joins all pending arrays in dataZero into one datagram, appends it to dataList, and
        /// empties dataZero.
        /// </summary>
        void flushZeros(LinkedList<byte[]> dataList, List<byte[]> dataZero)
        {
            MemoryStream stream = new MemoryStream();
            foreach (byte[] line in dataZero)
            {
                stream.Write(line, 0, line.Length);
            }
            stream.Flush();
            byte[] byteple = stream.ToArray();
            dataList.AddLast(byteple);
            dataZero.Clear();
        }

        /// <summary>
        /// When true, every piece datagram goes through RLE.compress instead of being appended as
        /// it is.
        /// </summary>
        private static bool USECOMPRESSION = true;

        /// <summary>
        /// writefirmware in 128byte-packages to the LinkedList
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <param name="updateableFirmwareVersionType"></param>
        /// <returns></returns>
        public LinkedList<byte[]> doitjimmy(object sender, EventArgs args, FirmwareVersion.firmwareVersionTypes updateableFirmwareVersionType)
        {

            Logger.log(Logger.Type.FirmewareUpdateInfo, "baue firmware update pakete ...");

            LinkedList<byte[]> datagramme = new LinkedList<byte[]>();

            // The checks are independent ifs, and the last one that matches wins. Each update type
            // has its own enum value.
            if (updateableFirmwareVersionType == FirmwareVersion.firmwareVersionTypes.Desktop)
                was_soll_ich_updaten = WasSollIchUpdatenEnum.Desktop;
            if (updateableFirmwareVersionType == FirmwareVersion.firmwareVersionTypes.Font)
                was_soll_ich_updaten = WasSollIchUpdatenEnum.Font;
            if (updateableFirmwareVersionType == FirmwareVersion.firmwareVersionTypes.Online)
                was_soll_ich_updaten = WasSollIchUpdatenEnum.Online;
            if (updateableFirmwareVersionType == FirmwareVersion.firmwareVersionTypes.Online2)
                was_soll_ich_updaten = WasSollIchUpdatenEnum.Online2;
            if (updateableFirmwareVersionType == FirmwareVersion.firmwareVersionTypes.Online3)
                was_soll_ich_updaten = WasSollIchUpdatenEnum.Online3;
            if (updateableFirmwareVersionType == FirmwareVersion.firmwareVersionTypes.BLYMenuCard)
                was_soll_ich_updaten = WasSollIchUpdatenEnum.BLY;
            if (updateableFirmwareVersionType == FirmwareVersion.firmwareVersionTypes.FirmwareUpdatedSuccessfullyMessage)
                was_soll_ich_updaten = WasSollIchUpdatenEnum.SuccessfullyUpdatedMessage;

            if (was_soll_ich_updaten != WasSollIchUpdatenEnum.nothing)
            {
                //erstmal schauen, was denn überhaupt zu updaten ist
                Logger.log(Logger.Type.FirmewareUpdateInfo, "updating: " + was_soll_ich_updaten.ToString());

                int anz_4k_bloecken = 0;
                int targetblock = 0;
                string firmwarefilename = "";

                bool isPadEvery4Kbytes = true;

                int payloadsize = 224;
                int cs = 0;

                int _fileoffset = 0;
                long _filelength = 0;

                // Each case sets the file, its maximum size in 4 KB blocks, the target value, and
                // the device status. A zero _filelength means the whole file from _fileoffset on.
                // The success-message case returns its single datagram at once and reads no file.
                switch (was_soll_ich_updaten)
                {
                    case WasSollIchUpdatenEnum.BLY:
                        firmwarefilename = EldaTor.ClassicFWUpdater.BLYFileName;
                        anz_4k_bloecken = 1;
                        targetblock = 0x3F000;

                        Logger.log(Logger.Type.FirmewareUpdateInfo, "Updating BLY");
                        _eldaTorDevice.Status = Device.Stati.bly_updating;
                        break;
                    case WasSollIchUpdatenEnum.Desktop:
                        firmwarefilename = _firmwarePath + "/desktop.bin";
                        anz_4k_bloecken = 24;
                        targetblock = 0x08000;
                        Logger.log(Logger.Type.FirmewareUpdateInfo, "Updating desktop");
                        _eldaTorDevice.Status = Device.Stati.desktop_updating;
                        break;
                    case WasSollIchUpdatenEnum.Font:
                        firmwarefilename = _firmwarePath + "/" +
                            EldaTor.FirmwareVersion.getFontFilename(_codepage, _eldaTorDevice.Devicetype);
                        anz_4k_bloecken = 12;
                        Logger.log(Logger.Type.FirmewareUpdateInfo, "Updating FONT");
                        _eldaTorDevice.Status = Device.Stati.fonts_updating;
                        targetblock = 0x14000;
                        break;
                    case WasSollIchUpdatenEnum.Online:
                        firmwarefilename = _firmwarePath + "/online.BIN";
                        Logger.log(Logger.Type.FirmewareUpdateInfo, "Updating ONLINE Part I");
                        _eldaTorDevice.Status = Device.Stati.online_updating;
                        anz_4k_bloecken = 61;
                        targetblock = 0x28000;
                        _fileoffset = 0;
                        _filelength = 0x20000;
                        break;
                    case WasSollIchUpdatenEnum.Online2:
                        firmwarefilename = _firmwarePath + "/online.BIN";
                        Logger.log(Logger.Type.FirmewareUpdateInfo, "Updating ONLINE Part II");
                        _eldaTorDevice.Status = Device.Stati.online2_updating;
                        anz_4k_bloecken = 61;
                        targetblock = 0x38000;
                        _fileoffset = 0x20000;
                        _filelength = 0xD000;
                        break;
                    case WasSollIchUpdatenEnum.Online3:
                        firmwarefilename = _firmwarePath + "/online.BIN";
                        Logger.log(Logger.Type.FirmewareUpdateInfo, "Updating ONLINE Part III");
                        _eldaTorDevice.Status = Device.Stati.online3_updating;
                        anz_4k_bloecken = 61;
                        targetblock = 0x20000;
                        _fileoffset = 0x2D000;
                        _filelength = 0x10000;
                        break;
                    case WasSollIchUpdatenEnum.SuccessfullyUpdatedMessage:
                        _eldaTorDevice.Status = Device.Stati.successfullyUpdatedMessagebox;
                        datagramme.AddLast(showFirmwareUpdatedFinishedMessagebox());
                        return datagramme;
                    default:
                        throw new Exception("Unbekannter Updatetyp");
                }

                //PARAMETERISIEREN ======================

                byte[] dataChunk = new byte[135];
                byte[] data128 = new byte[128];
                int datagramcounter = 0;
                int bytecounter = 0;
                byte[] data128eva = new byte[8];
                int blockoffset = 0;

                List<byte[]> dataZero = new List<byte[]>();


                //END PARAMETERISIEREN ==================

                if (!File.Exists(firmwarefilename))
                {
                    throw new Exception("ERROR: Cannot open file: " + firmwarefilename + ". File does not exist!");
                }

                Logger.log(Logger.Type.FirmewareUpdateInfo, "opening: " + firmwarefilename);
                BinaryReader fileReader = new BinaryReader(File.Open(firmwarefilename, FileMode.Open, FileAccess.Read));//read in binary
                // Integer division, so only whole 4 KB blocks count. Desktop (24 blocks) accepts
                // 98,304 bytes and even 102,399, but 102,400 bytes give 25 and throw.
                if (fileReader.BaseStream.Length / 4096 > anz_4k_bloecken)
                {
                    throw new Exception("File too big!");
                }

                if (was_soll_ich_updaten == WasSollIchUpdatenEnum.BLY)
                {
                    // Together with the 1-block limit above, a BLY file must be at least 600 bytes
                    // and under 8,192 bytes to get past both checks.
                    if (fileReader.BaseStream.Length >= 600 && fileReader.BaseStream.Length <= 1024 * 1024 * 4)
                    {
                        //ok
                    }
                    else
                    {
                        throw new Exception("BLY file does not fulfill one of these conditions: 1. Filesize > 600 Bytes and Filesize < 4kBytes");
                    }
                }

                // Advances the reader past the bytes of earlier parts; a short read means the file
                // ends before this part starts.
                byte[] byteBuffer = fileReader.ReadBytes(_fileoffset);//support für mehrere blocks
                if (byteBuffer.Length != _fileoffset)
                {
                    throw new Exception("could not seek forward in file ... ");
                }
                Logger.log(Logger.Type.FirmewareFileInfo, "skipped: " + _fileoffset + " bytes");

                if (was_soll_ich_updaten == WasSollIchUpdatenEnum.BLY)//special handling
                {
                    // Always sends 32 × 128 = 4,096 bytes at addresses 0 to 3,968, whatever the
                    // file size. Reads past the end of the file come back short and are padded
                    // with zeros. The checksum covers the padding too.
                    for (int blyz = 0; blyz < 32; blyz++)
                    {
                        data128 = fileReader.ReadBytes(128);
                        data128 = padWithZero(data128, 128);
                        cs = (cs + chk(ref data128)) % 65536;
                        dataChunk = createFirmwareUpdateDatagram(datagramcounter * 128, data128);
                        if (USECOMPRESSION)
                            RLE.compress(datagramme, dataChunk);
                        else
                            datagramme.AddLast(dataChunk);
                        datagramcounter++;
                    }
                    if(USECOMPRESSION)
                        RLE.flush(datagramme);
                }
                else//ansonsten wirds hier behandelt
                {
                    //so lange man nicht am fileösende ist

                    if (_filelength == 0)
                    {
                        // Desktop and Font set no length, so the whole file is used.
                        _filelength = fileReader.BaseStream.Length;
                    }

                    // Stops at the end of the file or at the end of this part's slice, whichever
                    // comes first. The last read may be shorter than 128 bytes.
                    while ((fileReader.BaseStream.Position < fileReader.BaseStream.Length) && (fileReader.BaseStream.Position < (_fileoffset + _filelength)))
                    {
                        data128 = fileReader.ReadBytes(128);
                        cs = (cs + chk(ref data128)) % 65536;
                        // Addresses count from 0 for every part, in steps of 128, no matter what
                        // _fileoffset is.
                        dataChunk = createFirmwareUpdateDatagram(datagramcounter * 128, data128);
                        if (USECOMPRESSION) {
                            RLE.compress(datagramme, dataChunk);
                        } else {
                            datagramme.AddLast(dataChunk);
                        }

                        datagramcounter++;
                    }

                    // Pushes out any packet RLE is still holding, so nothing from this file
                    // carries over into the next call.
                    if (USECOMPRESSION)
                        RLE.flush(datagramme);

                    Logger.log(Logger.Type.FirmewareFileInfo, "wrote until from position: " + fileReader.BaseStream.Position);
                    Logger.log(Logger.Type.FirmewareFileInfo, "fileOffset + fileLength: " + _fileoffset + _filelength);
                    Logger.log(Logger.Type.FirmewareFileInfo, "zeroBlocks: " + blockoffset);
                }
                fileReader.Close();

                Logger.log(Logger.Type.FirmewareUpdateInfo, "End Checksumme: 0x" + cs.ToString("X"));
                Console.WriteLine("datagramcounter*128:" + (datagramcounter * 128));
                Console.WriteLine("bytecounter:" + bytecounter);
                // The byte count is datagramcounter × 128, even when the last read was short. For
                // example, 100 pieces announce 12,800 bytes, which the write datagram rounds to 4
                // blocks of 4 KB.
                dataChunk = createFirmwareWriteDatagram((datagramcounter) * 128, cs, targetblock);
                datagramme.AddLast(dataChunk);//am schluss, schreibe die daten

                DeviceHandheld dh = (DeviceHandheld)_eldaTorDevice;

            }//kein update notwendig
            return datagramme;
        }

        /// <summary>
        /// Packs runs of 135-byte write datagrams whose payload uses few distinct values. Encoded
        /// pieces are gathered in the static _out list behind a 6-byte header, and a packet is
        /// emitted whenever the next piece would push it past 128 bytes. All state is static and
        /// shared, so one file's datagrams must end with flush(LinkedList) before another file
        /// starts.
        /// </summary>
        private class RLE
        {
            private static byte[] _data;

            private static List<byte> _stat = new List<byte>();
            private static List<byte[]> _out = new List<byte[]>();

            private static int bytes(List<byte[]> arr) {
                int sum = 0;
                foreach (byte[] list in arr) {
                    sum += list.Length;
                }
                return sum;
            }

            /// <summary>
            /// Picks the encoding from the number of distinct payload values. For 128-byte payloads
            /// the sizes are: 1 value, 2 bytes; 2 values, 3 + 16 = 19; 3 or 4 values, 5 + 32 = 37;
            /// 5 to 16 values, 1 + 16 + 64 = 81. For example, the sixth header byte plus two
            /// 81-byte pieces would be 168, so the first is emitted alone.
            /// </summary>
            public static void compress(LinkedList<byte[]> dataList, byte[] data) {
                _data = data;
                calc();
                switch (_stat.Count)
                {
                    case 1:
                        if (bytes(_out) + 2 > 128) //noch 126 byte platz
                            dataList.AddLast(flush(_out));
                        method1();
                        break;
                    case 2:
                        if (bytes(_out) + 19 > 128)
                            dataList.AddLast(flush(_out));
                        method2();
                        break;
                    case 3:
                    case 4:
                        if (bytes(_out) + 37 > 128)
                            dataList.AddLast(flush(_out));
                        method3();
                        break;
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                    case 16:
                        if (bytes(_out) + 81 > 128)
                            dataList.AddLast(flush(_out));
                        method4();
                        break;
                    // More than 16 distinct values: the pending packet is emitted first so order
                    // is kept, then the datagram goes out unchanged.
                    default:
                        if(_out.Count > 0) dataList.AddLast(flush(_out));
                        dataList.AddLast(_data);
                        break;
                }
            }

            /// <summary>
            /// Emits the pending packet, if there is one, onto the output list.
            /// </summary>
            public static void flush(LinkedList<byte[]> dataList) {
                if (_out.Count > 0)
                    dataList.AddLast(flush(_out));
            }

            /// <summary>
            /// Concatenates the pieces into one array and clears the list for the next packet.
            /// </summary>
            private static byte[] flush(List<byte[]> list)
            {
                MemoryStream stream = new MemoryStream();
                foreach (byte[] line in list) {
                    stream.Write(line, 0, line.Length);
                }
                stream.Flush();
                list.Clear();
                return stream.ToArray();
            }

            /// <summary>
            /// Only the first piece of a packet copies bytes 0 to 5 (ESC, command and address) of
            /// its datagram, so a packet carries the address of its first piece.
            /// </summary>
            private static void fillHeader()
            {
                if (_out.Count == 0)
                {
                    byte[] dataNew = new byte[6];
                    for (int d = 0; d < 6; d++) dataNew[d] = _data[d];
                    _out.Add(dataNew);
                }
            }
            
            /// <summary>
            /// Header {2, a, b}, then one bit per payload byte, most significant bit first: 0 for
            /// a, 1 for b. Only full groups of 8 bits are emitted, so 128 bytes give 16.
            /// </summary>
            private static void method2()
            {
                fillHeader();
                //mode
                _out.Add(new byte[] { 0x02, _stat[0], _stat[1] });
                List<byte> dataList = new List<byte>();
                StringBuilder builder = new StringBuilder();
                for (int d = 7; d < _data.Length; d++)
                {
                    builder.Append(_data[d] == _stat[0] ? "0" : "1");
                    if (builder.Length >= 8)
                    {
                        dataList.Add(Convert.ToByte(builder.ToString(), 2));
                        builder = new StringBuilder();
                    }
                }
                _out.Add(dataList.ToArray());
            }

            /// <summary>
            /// Header {3, v0, v1, v2, v3} with missing values as 0, then two bits per byte: 00, 01,
            /// 10, or 11 for any other value. For example, a payload starting with v1, v0, v3, v2
            /// packs into 0b01001110.
            /// </summary>
            private static void method3()
            {
                fillHeader();
                //mode
                byte st0 = _stat[0];
                byte st1 = _stat[1];
                byte st2 = _stat.Count > 2 ? _stat[2] : (byte)0;
                byte st3 = _stat.Count > 3 ? _stat[3] : (byte)0;
                _out.Add(new byte[] { 0x03, st0, st1, st2, st3 });
                List<byte> dataList = new List<byte>();
                StringBuilder builder = new StringBuilder();
                for (int d = 7; d < _data.Length; d++)
                {
                    builder.Append(_data[d] == st0 ? "00" : _data[d] == st1 ? "01" : _data[d] == st2 ? "10" : "11");
                    if (builder.Length >= 8)
                    {
                        dataList.Add(Convert.ToByte(builder.ToString(), 2));
                        builder = new StringBuilder();
                    }
                }
                _out.Add(dataList.ToArray());
            }

            /// <summary>
            /// Mode byte 4, then a 16-entry table padded with zeros, then each byte as the 4-bit
            /// index of its first match in the table, two bytes per output byte.
            /// </summary>
            private static void method4()
            {
                fillHeader();
                byte[] stats = new byte[16];
                for (int i = 0; i < 16; i++) {
                    stats[i] = _stat.Count > i ? _stat[i] : (byte)0;
                }
                _out.Add(new byte[] { 0x04 });
                _out.Add(stats);
                List<byte> dataList = new List<byte>();
                StringBuilder builder = new StringBuilder();
                for (int d = 7; d < _data.Length; d++)
                {
                    for (int s = 0; s < 16; s++) {
                        if (_data[d] == stats[s]) {
                            builder.Append(Convert.ToString(s, 2).PadLeft(4, '0'));
                            break;
                        }
                    }
                    if (builder.Length >= 8)
                    {
                        dataList.Add(Convert.ToByte(builder.ToString(), 2));
                        builder = new StringBuilder();
                    }
                }
                _out.Add(dataList.ToArray());
            }

            /// <summary>
            /// A single-value payload shrinks to just the mode byte and that value.
            /// </summary>
            private static void method1()
            {
                fillHeader();
                _out.Add(new byte[] { 0x01, _stat[0] });
            }

            /// <summary>
            /// Collects each distinct value from index 7 on, in order of first appearance, so the
            /// header bytes are skipped.
            /// </summary>
            private static void calc()
            {
                _stat.Clear();
                for (int i = 7; i < _data.Length; i++)
                {
                    if (!_stat.Contains(_data[i]))
                        _stat.Add(_data[i]);
                }
            }
        }

    }
}
