/*
 * Parses one pipe-separated position record into fields and writes it back out as a pipe-separated
 * string. The constructor reads fields 0–9 in a fixed order. It then decides whether field 10
 * holds timb or tiart and sets one type flag from tiart. GetNewStringTisch joins the stored
 * strings back in the same order and ends the record with menge2.
 */
using System;
using System.Text;

namespace KassePelrivexGalvonia {
    public class SplittPosition {
		private string tipos;
		public string Tipos 
		{
		  get{return tipos;}
		  set{tipos = value;}
		}
		
		private string vorz;
		
		private int iMenge=0;
		public int IMenge
		{	get{return iMenge;}
			set{iMenge = value;}
		}
		private string menge;
		public string Menge
		{	get{return menge;}
			set{menge = value;}
		}
		private string tiarnr;
		private string tiarbez;
		private string tipreis;
		private string tibondruck;
		
		private int iMenge2;
		public int IMenge2
		{	get{return iMenge2;}
			set{iMenge2 = value;}
		}
		private string menge2;
		public string Menge2
		{	get{return menge2;}
			set{menge2 = value;}
		}
		
		private string suvorz;
		private string subetrag;
		private string timb;
		private string tiart;
		public bool isNormal=false;
		public bool isBeilage=false;
		public bool isHauptartikel=false;
		private bool isMA=false;
		private string tiposhaupt;
		public string Tiposhaupt
		{	get{return tiposhaupt;}
			set{tiposhaupt = value;}
		}
		
		private int zIndex = 0;
		public int ZIndex
		{	get{return zIndex;}
			set{zIndex = value;}
		}
		
		#region Konstruktor

		public bool isBeilageSplittbar = false;
		
		public SplittPosition(string data)
		{
			string[] arrSplit = data.Split('|');
			tipos = arrSplit[0].Trim();
			vorz = arrSplit[1].Trim();
			menge = arrSplit[2].Trim();
			iMenge = Int32.Parse(arrSplit[2]);
			tiarnr = arrSplit[3].Trim();
			tiarbez = arrSplit[4].Trim();
			tipreis = arrSplit[5].Trim();
			tibondruck = arrSplit[6].Trim();
			suvorz = arrSplit[7].Trim();
			subetrag = arrSplit[8].Trim();
			tiposhaupt = arrSplit[9].Trim();
			// With exactly 13 fields, field 10 must parse as an integer; a value above zero marks
			// timb, e.g. field 10 = "3" gives timb = "3" and tiart from field 11. In every other
			// case field 10 is read as tiart.
			if(arrSplit.Length == 13 && !isMA)
			{
				//NEUNDFÜNFZIG 10.05.2013 zIndex wird zusätzlichangehängt..
				// Abfrage falls zIndex eine Zahl nur sonst ist es ein ma Artikel
				if(Int32.Parse(arrSplit[10].ToString())>0)
				{
					isMA = true;	
				}
			}
			if(isMA)
			{
				timb = arrSplit[10];
				tiart = arrSplit[11];
			}
			else
			{
				tiart = arrSplit[10];
			}
			
			// Only tiart "1", "2" or "0" sets a flag; any other value leaves all three false.
			if(tiart == "1") isHauptartikel = true;
			if(tiart == "2") isBeilage = true;
			if(tiart == "0") isNormal = true;
			
			// The second quantity starts as "00000" and 0 until set through Menge2 or IMenge2.
			menge2 = "00000";
			iMenge2 = 0;
		}
		#endregion
		
		#region Dataprovider
		
		/// <summary>
		/// Appends timb only when isMA and writes menge2 in place of whatever followed tiart.
		/// Quantities come from the Menge and Menge2 strings, so setting IMenge or IMenge2 alone
		/// changes nothing here.
		/// </summary>
		public string GetNewStringTisch()
		{
			StringBuilder buffer = new StringBuilder();
			
			buffer.Append(tipos);
			buffer.Append("|");
			buffer.Append(vorz);
			buffer.Append("|");
			buffer.Append(menge);
			buffer.Append("|");
			buffer.Append(tiarnr);
			buffer.Append("|");
			buffer.Append(tiarbez);
			buffer.Append("|");
			buffer.Append(tipreis);
			buffer.Append("|");
			buffer.Append(tibondruck);
			buffer.Append("|");
			buffer.Append(suvorz);
			buffer.Append("|");
			buffer.Append(subetrag);
			buffer.Append("|");
			buffer.Append(tiposhaupt);
			if(isMA)
			{
				buffer.Append("|");
				buffer.Append(timb);
				
			}
			buffer.Append("|");
			buffer.Append(tiart);
			buffer.Append("|");
			buffer.Append(menge2);
			
			return buffer.ToString();
		}
		#endregion
	}
}
