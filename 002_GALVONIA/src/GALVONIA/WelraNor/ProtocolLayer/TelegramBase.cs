using System;
using System.Collections.Generic;
using System.Text;
using GALVONIA.Collections;


namespace GALVONIA.WelraNor.ProtocolLayer {
    /// <summary>
    /// The BaseClass for all types of telegramms.
    /// </summary>
    class TelegramBase {

        #region Members
        /// <summary>
        /// The raw data in ZALMETRO protocol.
        /// </summary>
        protected byte[] _rawProtocolData;

        /// <summary>
        /// The calculated inverted checksum(from the data).
        /// </summary>
        protected ushort _checkSumInverted;
        
        /// <summary>
        /// The checksum in the data as inverted(received from serial port).
        /// </summary>
        protected ushort _checkSumReceived;
        
        /// <summary>
        /// The serialnumber.
        /// </summary>
        protected int _serialNumber=0;
        
        /// <summary>
        /// type of the telegram
        /// </summary>
        protected byte _telegramType = 0;
        #endregion
    
    	#region Construction
        internal TelegramBase(byte[] data) {
            //Check minimal size
            if (data.Length >= 9) {

                // The frame is checked for at least 9 bytes before and after the DLE doubling is
                // removed. The length limit applies to the undoubled length.
                this._rawProtocolData = RemoveDLEDoubleing(data);
                // The limit is 247 bytes. An OMB monitor response of 219 data bytes plus a 9-byte
                // frame, 228 in all, fits under it. The message text quotes a limit of 240+9,
                // which the check does not use.
                if (_rawProtocolData.Length > 247) { //OMBTransaction got 219+9 bytes for monitor response
                    throw new System.ArgumentOutOfRangeException("TelegramBase.TelegramBase: Maximal length of a telegram without DLE doubleing is 240 byte data + 9 byte frame. \r\n");
                }
                // The received checksum is read from the raw, still-doubled input, because
                // RemoveDLEDoubleing drops the last two bytes.
                this._checkSumReceived = GetCheckSum(data);
                this._checkSumInverted = CalculateReceivedDataSumCheckSum(_rawProtocolData);
                // Byte 4 holds the telegram type, and bytes 2 and 3 hold the serial number in
                // little-endian order.
                this._telegramType = _rawProtocolData[4];
                this._serialNumber = GetSerialNumber(_rawProtocolData);

            } else {
                throw new System.ArgumentException("TelegramBase.TelegramBase: A correct telegram contains at least 9 bytes.", "TelegramBase.TelegramBase:byte[] data");
            }
        }
        internal TelegramBase() {
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// This method removes the DLE Doubeling in the data.
        /// </summary>
        /// <param name="dataToProcess">The data which should be parsed.</param>
        /// <returns>The data without DLE doubling</returns>
        internal static byte[] RemoveDLEDoubleing(byte[] dataToProcess) {
            if (dataToProcess.Length >= 9) {

                ByteCollection col = new ByteCollection(dataToProcess.Length);
                // The last two bytes are never copied, so the output is the undoubled frame
                // without its trailing checksum bytes. A pair of 0x10 bytes is collapsed to a
                // single 0x10. For example, 10 10 41 becomes 10 41.
                for (int i = 0; i < dataToProcess.Length - 2; i++) {
                    if (dataToProcess[i] == 0x10 && dataToProcess[i + 1] == 0x10) {
                        i++;
                    }
                    col.Add(dataToProcess[i]);
                }
                byte[] newArray = new byte[col.Count];
                col.CopyTo(newArray);
                return newArray;
            }else {
                StringBuilder sb = new StringBuilder();
                bool first = true;
                foreach (byte b in dataToProcess) {
                    if (!first) sb.Append(' ');
                    sb.Append(b.ToString("X2"));
                    first = false;

                }
                throw new System.ArgumentOutOfRangeException(string.Format("TelegramBase.RemoveDLEDoubleing: Minimal length of dataToProcess = 9, but telegram only contains {0} bytes:\n{1}", dataToProcess.Length, sb.ToString()));
            }
        }


        /// <summary>
        /// This converts the data into ZALMETRO protocol (doubles '0x10' in the data).
        /// </summary>
        /// <param name="data">data to send.</param>
        /// <returns></returns>
        internal static byte[] MakeDLEDoubelling(byte[] data) {
            try {
                // The capacity is twice the input length, which is the worst case when every byte
                // is 0x10.
                ByteCollection col = new ByteCollection(data.Length * 2);
                for (int i = 0; i < data.Length; i++) {
                    if (data[i] == 0x10) col.Add(data[i]);
                    col.Add(data[i]);
                }
                return col.GetBytes();
            }catch(Exception e1) {
                System.Diagnostics.Debug.Assert(false, "Exception occured in MakeDLEDoubelling:\r\n\r\nmsg=" + e1.Message);
                return null;
            }
        }

        /// <summary>
        /// This reads the checksum in the data.
        /// </summary>
        /// <param name="data">data to read the checksum</param>
        /// <returns>the checksum</returns>
        internal static ushort GetCheckSum(byte[] data) {
            // The checksum is stored low byte first. With last bytes ...34 12, the result is
            // 0x1234.
            return (ushort)((data[data.Length - 1] << 8) + data[data.Length - 2]);
        }

        /// <summary>
        /// sets the checksum in the rawProtocolData to the 'correct' value.
        /// </summary>
        /// <param name="data">the ProtocolData</param>
        /// <param name="Checksum">the new checksum.</param>
        internal static void SetCheckSum(byte[] data, ushort Checksum) {
            data[data.Length - 1] = (byte)((Checksum & 0xFF00) >> 8);
            data[data.Length - 2] = (byte)(Checksum & 0x00FF);
        }



        /// <summary>
        /// This calculates the sum checksum.
        /// </summary>
        /// <param name="data">the data which should be calculated</param>
        /// <returns>The calculated sum checksum(unsigned 16bit value)</returns>
        internal static ushort CalculateSumCheckSum(byte[] data) {
            ushort sum = 0;
            for (int i = 0; i < data.Length; i++) {
                // The ushort addition wraps around modulo 65536. The masking that follows has no
                // further effect.
                sum += data[i];
            }
            // The constant 3 is added to the sum before the bits are inverted. For bytes 01 02 the
            // sum is 6, and 6 XOR 0xFFFF gives 0xFFF9.
            sum += 3;
            sum &= 0xFFFF;
            sum ^= 0xFFFF;
            return sum;
        }

        /// <summary>
        /// This path is used to calculate the checksum for the received data.
        /// </summary>
        /// <param name="data">the data which should be parsed.</param>
        /// <returns>The calculated sumchecksum</returns>
        internal static ushort CalculateReceivedDataSumCheckSum(byte[] data) {
            ushort sum = 0;
            // Skips the first two bytes and the last two bytes of the array. Callers pass data
            // that has already been undoubled, so how much of the frame this sum covers depends on
            // what RemoveDLEDoubleing dropped.
            for (int i = 2; i < data.Length - 2; i++) {
                sum += data[i];
            }
            sum += 3;
            sum &= 0xFFFF;
            sum ^= 0xFFFF;
            return sum;
        }

        /// <summary>
        /// Calculates the serial number out of the data.
        /// </summary>
        /// <param name="data">data which should be parsed.</param>
        /// <returns></returns>
        protected int GetSerialNumber(byte[] data) {
            // For bytes 2 and 3 equal to 50 C3, the serial number is 0xC350, which is 50000.
            return (data[3] << 8) + data[2];
        }
        #endregion
        
        #region Propeties
        /// <summary>
        /// The checksum received.
        /// </summary>
        internal ushort ReceivedCheckSum {
            get { return this._checkSumReceived; }
        }

        /// <summary>
        /// The inverted checksum.
        /// </summary>
        internal ushort InvertedCheckSum {
            get { return this._checkSumInverted; }
        }
        
        /// <summary>
        /// The raw protocol data.
        /// </summary>
        internal byte[] RawProtocolData {
            get {
                //checksum + \x10\x03(protocol end)
                return this._rawProtocolData;
            }
        }

        /// <summary>
        /// The serialnumber.
        /// </summary>
        public int SerialNumber{
            get { return _serialNumber; }
        }

        /// <summary>
        /// the type of the telegram.
        /// </summary>
        internal byte TelegramType {
            get { return _telegramType; }
        }
        #endregion

    }
}
