using System;

namespace EldaTor
{
	/// <summary>
	/// Beinhaltet ein Funkkanal
	/// </summary>
	internal class Channel
	{
		private int _channel;
		private bool _channel_allowed_within_european_union;

		/// <summary>
		/// RF-Kanal
		/// </summary>
		public int ChannelNumber
		{
			get{ return _channel;}
		}

		/// <summary>
		/// Text des RF-Kanals
		/// </summary>
		/// <returns>Die Chanelnumber im String</returns>
		public override string ToString()
		{
			return _channel.ToString();
		}
		

		/// <summary>
		/// Konstruktor 
		/// </summary>
		/// <param name="channelNumber">Die Kanalnummer (1-64)</param>
		public Channel(int channelNumber)
		{
			_channel = channelNumber;
			// Channels 42 and above count as EU-allowed. The range is not checked.
			if(channelNumber < 42)
			{         
				_channel_allowed_within_european_union = false;
			}
			else 
			{
				_channel_allowed_within_european_union = true;
			}
		}

		/// <summary>
		/// Prüft, ob RF-Kanal in EU erlaubt ist.
		/// </summary>
		public bool ChannelAllowedWithinEuropeanUnion{get{ return _channel_allowed_within_european_union;}}
	}




}
