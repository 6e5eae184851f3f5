using System;
using System.Collections.Generic;


namespace KassePelrivexGalvonia
{
	/// <summary>
	/// One order line for the register; the constructor used decides which fields are set, and the
	/// Write methods turn it into a pipe-separated record under the key BONIERUNG or UPDATETI.
	/// </summary>
	public class GalvoniaBonierung
	{
		private int multiplier; // Multiplikator Menge
		private int index; // Index in der Bonierliste des Artikel bzw. der Sparte
		private string arnr; // Artikelnummer des Artikels
		private string sparte = string.Empty; // Sparte des Artikels
		private string tipos;
		private bool beilage;
		private string posHauptAr;
		private bool fixBeil = false;
		private string m_sparteFromListe = string.Empty;
		private string bonsortierung = string.Empty;

		/// <summary>
		/// Konstruktor für Fixbeilagen 
		/// </summary>
		/// <param name="menge"></param>
		/// <param name="arnr"></param>
		/// <param name="beilage"></param>
		/// <param name="posHaupt"></param>
		/// <param name="bFixBeil"></param>
		/// <param name="beilSparte">wird nur beim Fixbeilagengericht benötigt wegen Prüfung im "BONIERUNG"</param>
		public GalvoniaBonierung(int menge, string arnr, bool beilage, string posHaupt, bool bFixBeil, string beilSparte)
		{
			multiplier = menge;
			this.arnr = arnr;
			this.beilage = beilage;
			this.posHauptAr = posHaupt;
			this.fixBeil = bFixBeil;
			// Only the side-dish group code "DBBE" sets a group on the record; any other value
			// leaves it empty, so WriteBonierungBeilage writes four blanks in that field.
			if (beilSparte == "DBBE")	// aus "DBBE" wird "BEIL"
			{
				this.m_sparteFromListe = "BEIL";
			}
		}

		/// <summary>
		/// Konstruktor für BONIERUNG ohne Norm || Beil
		/// </summary>
		/// <param name="menge"></param>
		/// <param name="arnr"></param>
		/// <param name="beilage"></param>
		public GalvoniaBonierung(int menge, string arnr, bool beilage)
		{
			multiplier = menge;
			this.arnr = arnr;
			this.beilage = beilage;
			m_sparteFromListe = string.Empty;
		}

		/// <summary>
		/// Konstruktor für BONIERUNG mit Normal || Beil
		/// </summary>
		/// <param name="index"></param>
		/// <param name="multiplier"></param>
		/// <param name="bonierliste"></param>
		public GalvoniaBonierung(int index, int multiplier, List<string> bonierliste)
		{
			this.multiplier = multiplier;
			this.index = index;

			// Reads fixed positions 0, 3 and 6 of the list row, so a row with fewer than seven
			// fields throws here.
			string[] datensatz = bonierliste[index].Split('|');
			// A "J" in field 6 clears tipos, which makes WriteBonierungToFileFromDisplay write a
			// new BONIERUNG line instead of an UPDATETI for an existing position.
			if (datensatz[6] == "J")
			{
				tipos = "";
			}
			else
			{
				tipos = datensatz[0].Trim();
			}

			arnr = datensatz[3].Trim();
			m_sparteFromListe = string.Empty;

			// The sort field is optional in the row; without a twelfth field the sort stays empty.
			if (datensatz.Length > 11)
			{
				this.bonsortierung = datensatz[11];
			}
		}

		/// <summary>
		/// Konstruktor für Bonierung ohne Norm || Beil || NachBon
		/// </summary>
		/// <param name="menge"></param>
		/// <param name="arnr"></param>
		public GalvoniaBonierung(int menge, string arnr)
		{
			multiplier = menge;
			this.arnr = arnr;
			// This fixed group is not expected among the HashArtikel keys, and
			// WriteBonierungToFile writes nothing unless its group is a key there.
			this.sparte = "QQQQ";
			m_sparteFromListe = string.Empty;
		}

		/// <summary>
		/// Konstruktor für BONIERUNG mit normal || Beil || NachBon
		/// </summary>
		/// <param name="index"></param>
		/// <param name="multiplier"></param>
		/// <param name="bonierliste"></param>
		public GalvoniaBonierung(int index, int multiplier, int bonsortierung, List<string> bonierliste)
		{
			this.multiplier = multiplier;
			this.index = index;

			string[] datensatz = bonierliste[index].Split('|');
			if (datensatz[6] == "J")
			{
				tipos = "";
			}
			else
			{
				tipos = datensatz[0].Trim();
			}

			arnr = datensatz[3].Trim();
			m_sparteFromListe = string.Empty;
			// Two-digit zero-padded sort key, e.g. 3 becomes "03"; values of 100 or more give
			// three digits.
			this.bonsortierung = string.Format("{0:D2}", bonsortierung);
		}

		/// <summary>
		/// Konstruktor für BONIERUNG für Sparte + Artikel || Nachbon
		/// </summary>
		/// <param name="index"></param>
		/// <param name="multiplier"></param>
		public GalvoniaBonierung(int index, int multiplier, string sparte)
		{
			this.sparte = sparte;
			this.multiplier = multiplier;
			this.index = index;
			this.arnr = string.Empty;
			m_sparteFromListe = sparte;
		}

		public int Index
		{
			get { return index; }
		}

		public int Multiplier
		{
			get { return multiplier; }
		}

		public string Sparte
		{
			get { return sparte; }
		}

		public bool Beilage
		{
			get { return beilage; }
		}

		public string Arnr
		{
			// Pads to five digits, e.g. "42" becomes "00042"; longer numbers are left unchanged.
			// The Write methods use the unpadded field.
			get { return arnr.PadLeft(5, '0'); }
		}

		public string PosHauptArtikel
		{
			get { return posHauptAr; }
		}

		public bool IsFixBeil
		{
			get { return fixBeil; }
		}

		/// <summary>
		/// Anlege einer Boniernung der BEILAGEN zum Surveiller
		/// |T03                | -          Sparte + Artikelnummer Filet Steinbutt
		/// </summary>
		public void WriteBonierungBeilage(GalvoniaDevice OD)
		{
			try
			{
				string tiposZeile, hauptArtikel;

				// Is -1 when the list is empty, but it is only used inside the non-empty branch.
				int intermedia = OD.GetBonierfenster.BonierListe.Count - 1;
				if (OD.GetBonierfenster.BonierListe.Count > 0)
				{
					// Tiposzeile aus Bonierliste holen
					string[] arrTiposZeile = OD.GetBonierfenster.BonierListe[0].Split('|');
					tiposZeile = arrTiposZeile[0];

					// Nebengericht + Hauptartikel aus Bonierliste holen
					string[] arrHauptArtikel = OD.GetBonierfenster.BonierListe[intermedia].Split('|');
					// A fixed side dish refers to the main dish position passed in and closes the
					// order window; otherwise the last list row is taken as the main dish.
					if (fixBeil == true)
					{
						hauptArtikel = posHauptAr;
						OD.GetBonierfenster.BonierfensterAktiv = false;
					}
					else
						hauptArtikel = arrHauptArtikel[0].Trim();
				}
				else
				{
					if (fixBeil == true)
					{
						hauptArtikel = posHauptAr;
						// "00000" stands for no position whenever the list is empty.
						tiposZeile = "00000";
					}
					else
					{
						tiposZeile = "00000";
						hauptArtikel = "00000";
					}
				}

				// The sign goes in its own field while the quantity keeps its sign, so -3 is
				// written as "-|-003". The other methods write absolute values.
				string vorzeichen = "+";
				if (multiplier < 0)
				{
					vorzeichen = "-";
				}

				string dataString;
				// Only a record built by the fixed-side-dish constructor from "DBBE" gets the
				// group "BEIL" here.
				if (m_sparteFromListe == "BEIL")	// für Fixbeilagen im Norm-Geo-Mode 25.09.2012
				{
					dataString = tiposZeile + "|" +
						vorzeichen + "|" +
						string.Format("{0:d4}", multiplier) + "|" +
						arnr + "|" +
						hauptArtikel + "|" +
						m_sparteFromListe + "|" +
						"0";
				}
				else
				{
					dataString = tiposZeile + "|" +
						vorzeichen + "|" +
						string.Format("{0:d4}", multiplier) + "|" +
						arnr + "|" +
						hauptArtikel + "|    |" +
						"0";
				}

				// Boniersatz schreiben
				GalvoniaFilePCOM.WriteGalvoniaFile("BONIERUNG", dataString, OD.WS);
			}
			catch (System.Exception e)
			{
				WriteLog.WriteLogFile(e.Message);
			}
		}


		/// <summary>
		/// Anlege einer Bonierung zum Surv
		/// </summary>
		/// <param name="OD"></param>
		/// <param name="einfg">0 = Normalartikel, 11 = Gang_1 oder 12 = Gang_2</param>
		public void WriteBonierungGang(GalvoniaDevice OD, string einfg)
		{
			try
			{
				string tiposZeile, hauptArtikel;

				int intermedia = OD.GetBonierfenster.BonierListe.Count - 1;
				if (OD.GetBonierfenster.BonierListe.Count > 0)
				{
					// Tiposzeile aus Bonierliste holen
					string[] arrTiposZeile = OD.GetBonierfenster.BonierListe[0].Split('|');
					tiposZeile = arrTiposZeile[0];

					// Nebengericht + Hauptartikel aus Bonierliste holen
					string[] arrHauptArtikel = OD.GetBonierfenster.BonierListe[intermedia].Split('|');

					if (fixBeil == true)
					{
						hauptArtikel = posHauptAr;
						OD.GetBonierfenster.BonierfensterAktiv = false;
					}
					else
						hauptArtikel = arrHauptArtikel[0].Trim();
				}
				else
				{
					if (fixBeil == true)
					{
						hauptArtikel = posHauptAr;
						tiposZeile = "00000";
					}
					else
					{
						tiposZeile = "00000";
						hauptArtikel = "00000";
					}
				}

				// Gänge Artikel haben normale PosNR - 09.09.2016
				if (OD.OMDaten.IsGangEnabled && OD.OMDaten.IsGangVisible)
				{
					hauptArtikel = posHauptAr;
				}

				string vorzeichen = "+";
				if (multiplier < 0)
				{
					vorzeichen = "-";
				}

				string dataString = tiposZeile +
					"|" + vorzeichen +
					"|" + string.Format("{0:d4}", multiplier) +
					"|" + arnr + "|" + hauptArtikel + "|    |" + einfg; //11.07.2012 einfg statt "0"

				GalvoniaFilePCOM.WriteGalvoniaFile("BONIERUNG", dataString, OD.WS);
			}
			catch (System.Exception e)
			{
				WriteLog.WriteLogFile(e.Message);
			}
		}

		/// <summary>
		/// Bonierungsset zusammenbauen und zum Komm schicken
		/// für Normalartikel und Artikel von der Combo (nur Beilage)
		/// </summary>
		public void WriteBonierungMenuCardToFile(GalvoniaDevice OD)
		{
			try
			{
				string tiposZeile, hauptArtikel;

				string[] arrSplit;
				int zindex = 0;
				//NEUNDFÜNFZIG ermittlung ob PosNr Hauptartikel ist
				if (OD.OMDaten.TiposHauptBeilageIndex >= 0 && OD.OMDaten.TiposHauptBeilageIndex < OD.GetBonierfenster.BonierListe.Count)
				{
					arrSplit = OD.GetBonierfenster.BonierListe[OD.OMDaten.TiposHauptBeilageIndex].Split('|');

					// Throws if field 9 is not a number; the exception ends up in the log and no
					// record is written.
					zindex = int.Parse(arrSplit[9].Trim());
					if (zindex > 0)
						hauptArtikel = arrSplit[9].Trim();  // Hauptarikel holen
					else
						hauptArtikel = arrSplit[0].Trim();  // im BonourMode wir es der eigentliche Artikel (=Hauptartikel)
				}
				else
				{
					hauptArtikel = "00000"; // ggfs. Beilagen zum BonourHauptArtikel 
				}

				if (OD.GetBonierfenster.BonierListe.Count > 0)
				{
					arrSplit = OD.GetBonierfenster.BonierListe[0].Split('|');
					tiposZeile = arrSplit[0];
				}
				else
					tiposZeile = "00000";

				// Multiplier darf in diesem Bonierungsfall nicht negativ sein !!!!!!!!!!!!!!
				string vorzeichen = "+";
				if (multiplier < 0)
				{
					// The field is negated permanently, so a second call on the same object writes
					// "+" with the positive quantity.
					multiplier = multiplier * -1;
					vorzeichen = "-";
				}

				string dataString = tiposZeile +
					"|" + vorzeichen +
					"|" + string.Format("{0:d4}", multiplier) +
					"|" + arnr + "|" + hauptArtikel + "|    |" +
					"0";

				GalvoniaFilePCOM.WriteGalvoniaFile("BONIERUNG", dataString, OD.WS);

			}
			catch (System.Exception e)
			{
				WriteLog.WriteLogFile(e.Message);
			}
		}

		/// <summary>
		/// Bonierungsset zusammenbauen und zum Komm schicken
		/// für Normalartikel
		/// </summary>
		public void WriteBonierungToFileFromDisplay(GalvoniaDevice OD)
		{
			try
			{
				// Multplier für Korrektur anpassen
				string vorzeichen = "+";
				if (multiplier < 0)
				{
					multiplier = multiplier * -1;
					vorzeichen = "-";
				}

				// Tiposzeile holen
				string tiposZeile;
				if (OD.GetBonierfenster.BonierListe.Count > 0)
				{
					string[] arrTiposZeile = OD.GetBonierfenster.BonierListe[0].Split('|');
					tiposZeile = arrTiposZeile[0];
				}
				else
					tiposZeile = "00000";

				string dataTI;
				// Normalarikel aus Bonierliste übernehmen
				if (tipos == string.Empty)
				{
					dataTI = tiposZeile + //neue Oberfläche
						"|" + vorzeichen +
						"|" + string.Format("{0:d4}", multiplier) +
						"|" + arnr + "|";

					GalvoniaFilePCOM.WriteGalvoniaFile("BONIERUNG", dataTI, OD.WS);
				}
				else
				{
					if (OD.OMDaten.Bonsortierung)
					{
						dataTI = vorzeichen +
							"|" + string.Format("{0:d4}", multiplier) +
							"|" + arnr + "|" + tipos +
							"|" + OD.OMDaten.Tipos1Zeile + "|" + bonsortierung;

						GalvoniaFilePCOM.WriteGalvoniaFile("UPDATETI", dataTI, OD.WS);

					}
					else
					{
						dataTI = vorzeichen +
							"|" + string.Format("{0:d4}", multiplier) +
							"|" + arnr + "|" + tipos +
							"|" + OD.OMDaten.Tipos1Zeile;

						GalvoniaFilePCOM.WriteGalvoniaFile("UPDATETI", dataTI, OD.WS);
					}
				}
			}
			catch (System.Exception e)
			{
				WriteLog.WriteLogFile(e.Message);
			}
		}

		public void WriteBonierungToFile(GalvoniaDevice OD)
		{
			int zindex = 0;
			try
			{
				// Writes nothing if the group is not a key of HashArtikel.
				if (OD.OMDaten.HashArtikel.Contains(sparte))
				{
					// Prüfung vom Hauptartikel von den Beilagen
					string hauptArtikel = "00000"; // Wahrscheinlich nachBon
					if (OD.OMDaten.TiposHauptBeilageIndex >= 0 && OD.GetBonierfenster.BonierListe.Count > 0)
					{
						//PRÜFUNG FALLS LETZTEN INDEX HAUPTARTIKEL GEBONIERT WURDE KANN ES NICHT STIMMEN.
						// DESHALB ARTIKEL ANHAND DER POSITIONSNUMMER IN INDEX SUCHEN.
						#region PosArtikelindex
						if (OD.OMDaten.TiposHauptBeilageIndex >= OD.GetBonierfenster.BonierListe.Count)
						{
							if (OD.OMDaten.usePositionOfList)
							{
								if (!string.IsNullOrEmpty(OD.GetBonierfenster.posOfArtikel))
									hauptArtikel = OD.GetBonierfenster.posOfArtikel;

								int x = 0; // neuer index
								foreach (string entry in OD.GetBonierfenster.BonierListe)
								{
									string[] splitted = entry.Split('|');
									if (splitted[0] == hauptArtikel)
									{
										OD.OMDaten.TiposHauptBeilageIndex = x;
										break;
									}
									x++;
								}
							}
						}
						else
						{
							#region 10.05.2013
							string[] arrSplit = OD.GetBonierfenster.BonierListe[OD.OMDaten.TiposHauptBeilageIndex].Split('|');
							zindex = int.Parse(arrSplit[9].Trim());
							if (zindex > 0)
								// Hauptarikel holen
								hauptArtikel = arrSplit[9].Trim();
							else
								// im BonourMode wir der Artikel(=Hauptartikel)
								// selber geholt
								hauptArtikel = arrSplit[0].Trim();

							if (OD.OMDaten.usePositionOfList)
							{
								// Moves the stored index to the first row whose position equals
								// the main dish found, so later side dishes point to the same row.
								int x = 0; // neuer index
								foreach (string entry in OD.GetBonierfenster.BonierListe)
								{
									string[] splitted = entry.Split('|');
									if (splitted[0] == hauptArtikel)
									{
										OD.OMDaten.TiposHauptBeilageIndex = x;
										break;
									}
									x++;
								}
							}
							#endregion
						}
						#endregion
					}
					else // hängt irgenwas fest z.B. bei einem Gang??? Norm wird immer als HA geboniert !
					{
						if (!string.IsNullOrEmpty(OD.GetBonierfenster.posOfArtikel))
						{
							hauptArtikel = OD.GetBonierfenster.posOfArtikel;
							// Cleared after use so that the next line does not reuse this main
							// dish.
							OD.GetBonierfenster.posOfArtikel = string.Empty;
						}
						else
						{
							hauptArtikel = "00000";
						}
					}

					List<string> arrLi = (List<string>)OD.OMDaten.HashArtikel[sparte];
					// index points into this group's article list, not into the order list.
					string[] split = arrLi[index].Split('|');	// bedeutet --> Artikelzeile --> Bonierliste

					// Multiplier für Korrektur anpassen
					string vorzeichen = "+";
					// Uses a copy, unlike the other Write methods, so the stored multiplier keeps
					// its sign.
					int multi = multiplier;
					if (multi < 0)
					{
						vorzeichen = "-";
						multi = multi * -1;
					}

					// Tiposzeile holen
					string tiposZeile;
					if (OD.GetBonierfenster.BonierListe.Count > 0)
					{	// aus der Bonierliste den ersten Tipos holen!
						string[] arrTiposZeile = OD.GetBonierfenster.BonierListe[0].Split('|');
						tiposZeile = arrTiposZeile[0];
					}
					else
						tiposZeile = "00000";

					// Bonierungszeile erzeugen
					string dataString;
					if (string.IsNullOrEmpty(m_sparteFromListe))
						dataString = tiposZeile + "|" +
							vorzeichen + "|" +
							string.Format("{0:d4}", multi) + "|" +
							split[0].Trim() + "|" + hauptArtikel;
					else
						dataString = tiposZeile + "|" +
							vorzeichen + "|" +
							string.Format("{0:d4}", multi) + "|" +
							split[0].Trim() + "|" + hauptArtikel + "|" + m_sparteFromListe;

					// Boniersatz schreiben
					GalvoniaFilePCOM.WriteGalvoniaFile("BONIERUNG", dataString, OD.WS);
				}
			}
			catch (System.Exception e)
			{
				WriteLog.WriteLogFile(e.Message);
			}
		}


	}
}
