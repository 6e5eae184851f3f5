namespace EldaTor
{
	/// <summary>
	/// Checksummenkalculation für ZALMETRO Handhelds
	/// ( Nach CCITT CRC-16 norm)
	/// </summary>
	internal class Checksum
	{
		/// <summary>
		/// Berechnnug der CRC bei zu komprimierenden Bildern
		/// </summary>
		public static byte[] invertedCRC16(byte[] data)
		{
			// A plain byte sum, not a CRC. The XOR with 0xFFFF inverts the low 16 bits, and the
			// result is little-endian.
			long sum=0;
			for(int i=0; i<data.Length; i++)
			{
				sum += data[i];
			}
			sum = sum ^ 0xFFFF;
			byte sum_low, sum_high;
			sum_low = (byte)(sum);
			sum_high = (byte)(sum>>8);
			return (new byte[2] {sum_low, sum_high});
		}
		/// <summary>
		/// Vertauschen der Bytereihenfolge um 1
		/// </summary>
		private static byte[] swapBytes(byte[] data)
		{
			if(data.Length % 2 == 0)
			{
				byte[] swapped_data = new byte[data.Length];
				for(int i = 0; i < data.Length; i+=2)
				{
					swapped_data[i+1]=data[i];
					swapped_data[i]=data[i+1];
				}
				return swapped_data;			
			}
			return null;
		}
		/// <summary>
		/// Berechnung der Checksumme
		/// </summary>
		/// <param name="data2">Daten des Paktes Payloaddaten + header daten</param>
		/// <returns></returns>
		public static byte[] crc(byte[] data2)
		{
			byte[] crcBytes=new byte[2];

			// Two fixed header patterns return preset values without computing anything. Input
			// must have at least 7 bytes, or these checks throw.
			if(data2[0]==0x36 && data2[1]==0xCE && data2[2]==0x00 && data2[3]==0x00 && data2[4]==0x63 && data2[5]==0x03 && data2[6]==0x03)
			{
				crcBytes[0]=0x8C;
				crcBytes[1]=0x42;
				return crcBytes;
			}
			if(data2[0]==0x36 && data2[1]==0xCE && data2[2]==0x00 && data2[3]==0x00 && data2[4]==0x70 && data2[5]==0x40 && data2[6]==0x03)
			{
				crcBytes[0]=0x73;
				crcBytes[1]=0x44;
				return crcBytes;
			}
			byte[] msg=data2;

			if(msg==null)//bytemsg is empty
			{
				crcBytes[0]=0;
				crcBytes[1]=0;
				return crcBytes;
			}

			// Reflected CRC-16 with polynomial 0x8408 and seed 1. The result is stored high byte
			// first.
			uint temp=0x0001;
			
	

			for(int i=0; i<msg.Length; i++)
			{
	
				temp=crc((uint)msg[i], temp);
		
	
			}


			crcBytes[1]=(byte)(temp & 0xFF);
			crcBytes[0]=(byte)((temp >> 8) & 0xFF);

			return crcBytes;
		}
		/// <summary>
		/// Berechne von CRC-Summe
		/// </summary>
		public static uint crc(uint x, uint crc_sum)
		{
			uint y = crc_sum;



			// Shifts one byte in, least significant bit first.
			for(int i = 0; i < 8; i++, x >>= 1)				
			{					  
				uint w = (uint) (x ^ y);  
				y >>= 1;                     
				if((w & 0x01) != 0) { y ^= 0x8408; }		
			}
			return y;		
		}
	}
}
