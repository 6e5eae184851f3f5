/*
 * Builds, serializes and parses framed telegrams for a DLE/STX … DLE/ETX protocol. A telegram
 * holds the low and high bytes of a serial number, a type, a telegram number, an instruction code
 * and a data payload. getBytes frames these fields, doubles every DLE byte inside the frame, and
 * appends a two-byte checksum computed over the unescaped fields plus ETX. Parsing reverses this:
 * buildTelegramFromRawdataButIgnoreChecksum strips the frame and undoubles DLEs, and
 * buildTelegramFromRawdata then recomputes the checksum and compares it with the last two raw
 * bytes. The checksum routine is chosen from ZalmetroProtocol.ChecksumMethod on every calculation,
 * so both sides must use the same setting.
 */
using System;
using System.Collections.Generic;
using AlroVo;

namespace AllaVik
{
    public class Telegram
    {
        /// <summary>
        /// Payload bytes after the instruction code. buildTelegramFromPayload stores the caller's
        /// array as given, while parsing builds a new array from a list.
        /// </summary>
        private byte[] _data;
        private byte _type;

        /// <summary>
        /// Low and high bytes of the serial number; SerialNumber combines them.
        /// </summary>
        private byte _snrl;
        private byte _snrh;
        private byte _telNumber;
        private byte _instructionCode;

        /// <summary>
        /// Selects which Checksum routine CSumL, CSumH and buildTelegramFromRawdata use; inv16 has
        /// the value 0.
        /// </summary>
        public enum ChecksumMethods
        {
            inv16 = 0,
            crc
        }
        /// <summary>
        /// Framing bytes. DLE (0x10) introduces STX or ETX, and a DLE inside the frame is sent
        /// twice so it cannot be taken for a frame marker.
        /// </summary>
        public enum Delimiter : byte
        {
          DLE = 16,
          STX = 2,
          ETX = 3
        }

        public byte[] Data
        {
          get
          {
              return _data;
          }
        }

        public byte[] getBytes()
        {
            byte[] rawData = getBytesWithoutChecksumDLEEscaped();
            // enlarge adds two zero bytes, which are then overwritten with the checksum. The
            // checksum lands after DLE ETX and is not DLE-escaped.
            rawData = ByteArray.enlarge(rawData, 2);
            // CSumL and CSumH each recompute the whole checksum from the unescaped fields.
            rawData[rawData.Length - 2] = CSumL;
            rawData[rawData.Length - 1] = CSumH;
            return rawData;
        }

        /// <summary>
        /// Wire order is DLE STX, SNR low, SNR high, type, telegram number, instruction code, data,
        /// DLE ETX. Every field byte equal to DLE is followed by a second DLE, so a serial low byte
        /// 0x10 becomes 0x10 0x10, while the framing pairs stay single.
        /// </summary>
        public byte[] getBytesWithoutChecksumDLEEscaped()
        {
            List<byte> one = new List<byte>();

            one.Add((byte)Delimiter.DLE);
            one.Add((byte)Delimiter.STX);
            one.Add(_snrl); if (_snrl == (byte)Delimiter.DLE) { one.Add((byte)Delimiter.DLE); }
            one.Add(_snrh); if (_snrh == (byte)Delimiter.DLE) { one.Add((byte)Delimiter.DLE); }

            one.Add(_type); if (_type == (byte)Delimiter.DLE) { one.Add((byte)Delimiter.DLE); }
            one.Add(_telNumber); if (_telNumber == (byte)Delimiter.DLE) { one.Add((byte)Delimiter.DLE); }
            one.Add(_instructionCode); if (_instructionCode == (byte)Delimiter.DLE) { one.Add((byte)Delimiter.DLE); }

            //copy TeleData
            for (int i = 0; i < _data.Length; i++)
            {
                one.Add(_data[i]);
                if (_data[i] == (byte)Delimiter.DLE)
                {
                    one.Add((byte)Delimiter.DLE);
                }
            }
            one.Add((byte)Delimiter.DLE);
            one.Add((byte)Delimiter.ETX);

            // Copies the list into an array of exactly the escaped length.
            byte[] two = new byte[one.Count];
            int i2 = 0;
            foreach (byte b in one)
            {
                two[i2++] = b;
            }

            return two;
        }

        /// <summary>
        /// Builds the reply to this telegram: the same serial bytes and telegram number, type 0,
        /// instruction code 0x70 and a single data byte 0x40, held in a new array.
        /// </summary>
        public Telegram getAck()
        {
            Telegram ret = new Telegram();
            ret._snrl = this.SnrL;
            ret._snrh = this.SnrH;
            ret._type = 0x00;
            ret._telNumber = this.TelNumber;
            ret._instructionCode = 0x70;
            ret._data = new byte[] { 0x40 };
            
            return ret;
        }
        public byte Type
        {
            get { return _type; }
        }

        public byte SnrL
        {
            get
            {
                return _snrl;
            }
        }
        public byte SnrH
        {
          get
          {
            return _snrh;
          }
        }

        /// <summary>
        /// The only header field with a setter. buildTelegramFromPayload leaves it at 0, so callers
        /// set it afterwards.
        /// </summary>
        public byte TelNumber
        {
            get
            {
                return _telNumber;
            }
            set
            {
                _telNumber = value;
            }
        }

        public byte InstructionCode
        {
            get { return _instructionCode; }
        }

        /// <summary>
        /// Serial number as a 16-bit value with the high byte on top: SnrH 0x12 and SnrL 0x34 give
        /// 0x1234 (4660).
        /// </summary>
        public int SerialNumber
        {
          get
          {
            return SnrH << 8 | SnrL;
          }
        }

        /// <summary>
        /// Low byte of the checksum over getBytesRelevantForChecksumCalculation; the routine is
        /// read from ZalmetroProtocol.ChecksumMethod on each call.
        /// </summary>
        public byte CSumL
        {
            get
            {
                byte[] s = null;
                if (ZalmetroProtocol.ChecksumMethod == ChecksumMethods.inv16)
                {
                    s = Checksum.invGalvoniaTele16(getBytesRelevantForChecksumCalculation());
                }
                else if (ZalmetroProtocol.ChecksumMethod == ChecksumMethods.crc)
                {
                    s = Checksum.crc(getBytesRelevantForChecksumCalculation(), 0x00);
                }

                return s[0];
            }
        }
        /// <summary>
        /// High byte of the same checksum as CSumL, computed again from scratch.
        /// </summary>
        public byte CSumH
        {
            get
            {
                byte[] s = null;
                if (ZalmetroProtocol.ChecksumMethod == ChecksumMethods.inv16)
                {
                    s = Checksum.invGalvoniaTele16(getBytesRelevantForChecksumCalculation());
                }
                else if (ZalmetroProtocol.ChecksumMethod == ChecksumMethods.crc)
                {
                    s = Checksum.crc(getBytesRelevantForChecksumCalculation(), 0x00);
                }

                return s[1];
            }
        }

        /// <summary>
        /// Serializes the full telegram with its checksum and then drops the last two bytes, so the
        /// result is the escaped frame ending in DLE ETX.
        /// </summary>
        public byte[] getTelegramWithoutChecksumBytes()
        {
            byte[] withChecksum = getBytes();
            byte[] withoutChecksum = new byte[withChecksum.Length - 2];
            Buffer.BlockCopy(withChecksum, 0, withoutChecksum, 0, withChecksum.Length - 2);
            return withoutChecksum;
        }

        /// <summary>
        /// Checksum input is the five header bytes unescaped, then the data, then an ETX byte, with
        /// no DLE, STX or doubling. With 3 data bytes the array holds 5 + 3 + 1 = 9 bytes.
        /// </summary>
        private byte[] getBytesRelevantForChecksumCalculation()
        {
          byte[] raw = new byte[5 + _data.Length + 1];
          raw[0] = SnrL;
          raw[1] = SnrH;
          raw[2] = Type;
          raw[3] = TelNumber;
          raw[4] = InstructionCode;
          Buffer.BlockCopy(_data, 0, raw, 5, _data.Length);

          // add ETX to data
          raw[raw.Length - 1] = 3;

          return raw;
        }

        /// <summary>
        /// The telegram number stays 0, and data is kept by reference, so later changes to the
        /// caller's array change this telegram.
        /// </summary>
        public static Telegram buildTelegramFromPayload(byte snrl, byte snrh, byte type, byte instructionCode, byte[] data)
        {
            Telegram one = new Telegram();
            one._snrl = snrl;
            one._snrh = snrh;
            one._type = type;
            one._instructionCode = instructionCode;
            one._data = data;

            return one;
        }

        /// <summary>
        /// Returns null when the frame cannot be parsed or when the recomputed checksum differs
        /// from the last two bytes of rawdata (low byte first). Those two bytes are taken at fixed
        /// positions from the end, so rawdata must end with the checksum.
        /// </summary>
        public static Telegram buildTelegramFromRawdata(byte[] rawdata)
        {
            Telegram one = Telegram.buildTelegramFromRawdataButIgnoreChecksum(rawdata);
            if (one == null)
            {
                return null;
            }

            byte[] cs = null;

            if (ZalmetroProtocol.ChecksumMethod == ChecksumMethods.inv16)
            {
                cs = Checksum.invGalvoniaTele16(one.getBytesRelevantForChecksumCalculation());
            }
            if (ZalmetroProtocol.ChecksumMethod == ChecksumMethods.crc)
            {
                cs = Checksum.crc(one.getBytesRelevantForChecksumCalculation(), 0x00);
            }

            if (cs[0] == rawdata[rawdata.Length - 2] && cs[1] == rawdata[rawdata.Length - 1])
            {
                return one;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reads one logical byte. A plain byte is returned as is, and DLE DLE yields one DLE. DLE
        /// followed by any other byte (such as DLE ETX) consumes both bytes and returns false with
        /// ret 0; an empty queue or a lone trailing DLE does the same.
        /// </summary>
        private static bool getOneByteFromRawDataAndRemoveDLEIfNecessary(Queue<byte> rawdata, out byte ret)
        {
          if (rawdata.Count > 0)
          {
            ret = rawdata.Dequeue();
            
            if (ret == (byte)Delimiter.DLE)
            {
              if (rawdata.Count > 0)
              {
                byte zw = rawdata.Dequeue();
                if (zw == (byte)Delimiter.DLE)
                {
                  return true;
                }
              }
            }
            else
            {
              return true;
            }
          }
          ret = 0;
          return false;

        }

        public static Telegram buildTelegramFromRawdataButIgnoreChecksum(byte[] rawdata)
        {
            // DLE $10 STX $02 SNR_low SNR_high Typ Telegrammnr. d3 d2 d1 d0 CSUM_low CSUM_high DLE $10 ETX $03 
            Queue<byte> rawd = new Queue<byte>(rawdata);
            Telegram one = new Telegram();

            byte zw;
            // Checks the leading DLE and STX. An empty queue skips these checks and then fails at
            // the instruction code below.
            if (rawd.Count > 0 && rawd.Dequeue() != (byte)Delimiter.DLE)
            {
                return null;
            }
            if (rawd.Count > 0 && rawd.Dequeue() != (byte)Delimiter.STX)
            {
                return null;
            }
            // Serial, type and telegram number stay 0 when they cannot be read; only a missing
            // instruction code rejects the frame.
            if (getOneByteFromRawDataAndRemoveDLEIfNecessary(rawd, out zw)) //SNR_low
            {
                one._snrl = zw;
            }
            if (getOneByteFromRawDataAndRemoveDLEIfNecessary(rawd, out zw)) //SNR_high
            {
                one._snrh = zw;
            }
            if (getOneByteFromRawDataAndRemoveDLEIfNecessary(rawd, out zw))  //Type
            {
                one._type = zw;
            }
            if (getOneByteFromRawDataAndRemoveDLEIfNecessary(rawd, out zw))  //Telegrammnr.
            {
                one._telNumber = zw;
            }
            if (getOneByteFromRawDataAndRemoveDLEIfNecessary(rawd, out zw))  //Instruktion
            {
                one._instructionCode = zw;
            }
            else
            {
                return null;
            }

            List<byte> data;
            data = new List<byte>();
            // Data ends at the first DLE not followed by DLE, normally the closing DLE ETX, so the
            // checksum bytes after it are left unread here.
            while (getOneByteFromRawDataAndRemoveDLEIfNecessary(rawd, out zw))  //Data
            {
                data.Add(zw);
            }
            one._data = data.ToArray();

            return one;
        }


        public void debug(string text)
        {
            ByteArray.debug(text, getBytes());
        }
        /// <summary>
        /// Returns a timestamp in "yyyy-MM-dd" form, then the long time, a dot, three-digit
        /// milliseconds and a trailing space.
        /// </summary>
        internal static String TestTime()
        {
            return DateTime.Now.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToLongTimeString() + "." + DateTime.Now.Millisecond.ToString("000") + " ";
        }
    }
}
