/*
 * Holds the state that the IGalvoniaState classes read and write for one GalvoniaDevice, reached
 * there as OMDaten. It keeps the incoming strings Daten and Daten2, the chosen ListIndex and
 * KeyCode, the lists shown on the display and the bookings collected from them. Almost every
 * member is a plain get/set pair over a private field, so values change only when a caller assigns
 * them. Bedienername is the exception that normalizes on read, and BonCounter can only be moved
 * through IncrBonCounter and DecrBonCounter. clsDboxBeilagen splits OMList entries on '|' and
 * indexes them with ListIndex, so whoever fills these must keep the list and the index consistent.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using EldaTor;
namespace KassePelrivexGalvonia
{
   public class GalvoniaDaten
   {
      #region In out Datafields
      /// <summary>
      /// Exposed as Daten; clsDboxBeilagen compares it with "BEILAGENGRUPPE" and clsDboxReadChip
      /// with "LEGIC" and "ISO" to choose a branch, and any other value takes their default path or
      /// none.
      /// </summary>
      private string OMDaten;                                     //inputdatafield
      /// <summary>
      /// Exposed as Daten2; "DBGR" here sends clsDboxBeilagen.HandleDaten into the group branch,
      /// while clsDboxReadChip takes it as the chip number and treats null or empty as no chip
      /// read.
      /// </summary>
      private string OMDaten2;                                    //second inputdatafield

      /// <summary>
      /// The three checksums start at 0 and are stored exactly as assigned; nothing in this class
      /// computes or compares them.
      /// </summary>
      private int checksumme1 = 0;                                //Checksumme artikellisten WG
      private int checksumme2 = 0;                                //Checksumme artikellisten ARTICLE
      private int checksumme3 = 0;                                //Checksumme artikellisten MENU

      /// <summary>
      /// Exposed as MSGBoxDaten; each KasseAnforderungMBOX handler writes it back unchanged through
      /// GalvoniaFilePCOM.WriteGalvoniaFile.
      /// </summary>
      private string OMDaten3;                                    //Outputdata for MessageBox

      private string _OMDatenListExit;

      private bool omBeilageWGaktiv = false;                      //Omanker aktiv einer OMBeilage, 
                                                                  // nachdem Warengruppe übergeben wurde                                                                                                      // Warengruppenartikel für die BeilagenListe
      private string _omLetzteWarengruppe = string.Empty;         //Omanker aktiv einer Beilage wurde letzte WG übergeben
                                                                  //zum zurück in WAGRZOM
      private string retr = string.Empty;                         //Retr wenn Chip nicht gültig
      #endregion

      #region FilenameSign
      //--  Prozessverwaltung steckt das jeweils aktuell angezeigt PNG File (bzw. den String) in diese Klassenvariable  --
      private string filenameSign = string.Empty;
      private string signStream = string.Empty;
      #endregion

      /// <summary>
      /// Has no initializer, so it reads null until set; clsDboxBeilagen.HandleDaten copies it into
      /// a new GalvoniaBonierung and then empties it, so one value goes into one booking only.
      /// </summary>
      private string m_OMKartenZuOrdnung;

      private bool bshowArtikelNummerInList = false;

      /// <summary>
      /// IsoCardReader and LegicCardReader are independent: clsDboxReadChip.CreateMask enables each
      /// reader whose flag is true, so both, one or neither may be armed.
      /// </summary>
      private bool isoCardReader = false;

      private bool legicCardReader = false;

      //für Boniersystem wenn mit Betrag
      private bool showBetragBoniersystem = false;

      private bool _useOrdercardReader = false;

      public int Checksumme1
      {
         get { return checksumme1; }
         set { checksumme1 = value; }
      }
      public int Checksumme2
      {
         get { return checksumme2; }
         set { checksumme2 = value; }
      }
      public int Checksumme3
      {
         get { return checksumme3; }
         set { checksumme3 = value; }
      }
      public string OMDatenListExit
      {
         get { return _OMDatenListExit; }
         set { _OMDatenListExit = value; }
      }
      //Omanker aktiv einer OMBeilage, 
      // nachdem Warengruppe übergeben wurde
      public bool OmBeilageWGaktiv
      {
         get { return omBeilageWGaktiv; }
         set { omBeilageWGaktiv = value; }
      }
      public string OmLetzteWarengruppe
      {
         get { return _omLetzteWarengruppe; }
         set { _omLetzteWarengruppe = value; }
      }
      //
      //zum zurück in WAGRZOM
      public string Retr
      {
         get { return retr; }
         set { retr = value; }
      }
      //Für Boniersystem wenn mit Betrag angezeigt wird
      public bool ShowBetragBoniersystem
      {
         get { return showBetragBoniersystem; }
         set { showBetragBoniersystem = value; }
      }
      public bool UseOrdercardReader
      {
         get { return _useOrdercardReader; }
         set { _useOrdercardReader = value; }
      }
      #region Boniersortierung
      private bool _bonsortierung = false;  //true Bonierungen nach Artikelgruppe zusammenfassen 
      private int _bonSortierungBegrenzung = 30; //wenn mehr als bonSortierungBegrenzung in der Bonierliste dann keine Sortierung mehr machen!?
      //Fax Artikel
      private string _faxArtikel = string.Empty;

      //Wenn länger als 1 Minute im Tisch dann wird der Tisch nach zurückkehren verlassen und wieder geöffnet!!
      private bool _tischNachEinerMinuteVerlassen = false;
      public bool Bonsortierung
      {
         get { return _bonsortierung; }
         set { _bonsortierung = value; }
      }
      public int BonSortierungBegrenzung
      {
         get { return _bonSortierungBegrenzung; }
         set { _bonSortierungBegrenzung = value; }
      }
      public string FaxArtikel
      {
         get { return _faxArtikel; }
         set { _faxArtikel = value; }
      }
      public bool TischNachEinerMinuteVerlassen
      {
         get { return _tischNachEinerMinuteVerlassen; }
         set { _tischNachEinerMinuteVerlassen = value; }
      }

      /// <summary>
      /// GaList and BdList start null and no constructor creates them, so every reader has to check
      /// for null before enumerating.
      /// </summary>
      private List<string> _gaList = null;
      private List<string> _bdList = null;

      public List<string> GaList
      {
         get { return _gaList; }
         set { _gaList = value; }
      }

      public List<string> BdList
      {
         get { return _bdList; }
         set { _bdList = value; }
      }
      #endregion
      /// <summary>
      /// These lookup tables start null; once assigned, a Hashtable returns null for a missing key
      /// instead of throwing, so a lookup result needs a null check too.
      /// </summary>
      private Hashtable hashBeilproWg;
      private Hashtable hashKarteBeilage;
      private Hashtable hashBeilGruppe;
      /// <summary>
      /// Being sorted by its int key, DicGaenge enumerates in ascending key order, unlike the
      /// Hashtables, whose order is undefined.
      /// </summary>
      private SortedDictionary<int, string> dicGaenge;
      public Hashtable HashBeilproWg
      {
         get { return hashBeilproWg; }
         set { hashBeilproWg = value; }
      }

      public Hashtable HashKarteBeilage
      {
         get { return hashKarteBeilage; }
         set { hashKarteBeilage = value; }
      }
      public Hashtable HashBeilGruppe
      {
         get { return hashBeilGruppe; }
         set { hashBeilGruppe = value; }
      }
      public SortedDictionary<int, string> DicGaenge
      {
         get { return dicGaenge; }
         set { dicGaenge = value; }
      }
      public string TiposGang
      {
         get { return tiposGang; }
         set { tiposGang = value; }
      }

      public Hashtable HashGaListen
      {
         get { return hashGaListen; }
         set { hashGaListen = value; }
      }
      public int IMengeStorno
      {
         get { return iMengeStorno; }
         set { iMengeStorno = value; }
      }

      /// <summary>
      /// Kept as text: clsDboxBeilagen left-pads it with zeros to five characters for group entries
      /// and runs int.Parse on it for single bookings, where an empty or non-numeric value throws.
      /// </summary>
      private string boniermenge = string.Empty;              //Bonierungsmenge

      private int boncounter = 0;                             //Anzahl der Bonierungen 
                                                              // um die Menge im Display beim Schreiben
                                                              // auf 0 setzen zu können.
      private int keycode = 0;
      /// <summary>
      /// Separate from keycode, so assigning KeyCode leaves SaveKeyCode unchanged.
      /// </summary>
      private int savedKeyCode = 0;

      private int msgboxmode = 0;

      /// <summary>
      /// Exposed as ListIndex; clsDboxBeilagen.HandleDaten reads OMList[ListIndex] without a range
      /// check, so an index outside the list throws ArgumentOutOfRangeException there, which its
      /// catch logs.
      /// </summary>
      private int listindex = 0;

      private bool messageempfangen = false;

      private long tischnummer = 0;

      private string tipos1Zeile = string.Empty;
      /// <summary>
      /// Starts as five zeros and is only stored; TiposGang gives access to it.
      /// </summary>
      private string tiposGang = "00000";

      public bool CreateMaskOK = false;                   // In Tiposmank. wird um zu verhindern das beim Druck drauf ein 
                                                          // Touch auf dem Display sich im nach hinein ein 
                                                          //CREATEMASk nicht ausgeführt wird

      public bool AbortGalvonia = false;                  // In der Version 7.8.4 mussten beim Galvoniaker die Chips 2 mal gerlesen werden
                                                          //-- Setting: false = Verhalte wie bei 7.8.4,
                                                          //--          true = solange warten bis wieder Void oder Chipdaten kommt bevor
                                                          //--                 der nächste TOUCH Event abgearbeitet wird
      public bool ShowButtonChipRetr = false;             //--  Setting für Button Chip Repeat für Event ChipReaderEvent      --
      #region Beilagenarray
      //Hashtable für die Beilagen (key=WGKurz, artikel=Resultkey für andere Hashtables)
      private Hashtable hashBeilagen;
      #endregion
      private Hashtable hashGaListen = null;
      private int iMengeStorno = 0;
      private bool _refreshBonierListe = false;
      private bool isProduktInfo = false;
      private bool isFaxAktiv = false;
      private bool isGangVisible = false;
      private bool isGangFunktion = false;
      private bool isGangEnabled = false;
      private bool isFAxBeilage = false;
      private string fileFaxBeilage = string.Empty;
      public bool usePositionOfList = false;
      private bool exitList = false;
      private bool bonFromList = false;
      private bool _isAnzahlGaeste = false;
      /// <summary>
      /// Besides the shared defaults this constructor resets bedienername, boniermenge,
      /// messageempfangen and ShowButtonChipRetr, but their field initializers already give the
      /// same values, so all three constructors differ only in Daten and Daten2.
      /// </summary>
      public GalvoniaDaten()
      {
         OMDaten = string.Empty;
         OMDaten2 = string.Empty;
         OMDaten3 = string.Empty;
         boniermenge = string.Empty;
         keycode = 0;
         msgboxmode = 0;
         listindex = 0;
         tischnummer = 0;
         omList = new List<string>();
         omlistWG = new List<GalvoniaDatenArtikel>();
         // The literal 0 converts to the enum's zero value whether or not TOUCH_TYPES declares a
         // member for it.
         touchtypes = 0;
         bedienername = string.Empty;
         messageempfangen = false;
         ShowButtonChipRetr = false;
      }
      /// <summary>
      /// Daten takes the argument as given, null included, while Daten2 and the message text start
      /// empty.
      /// </summary>
      public GalvoniaDaten(string daten)
      {
         OMDaten = daten;
         OMDaten2 = string.Empty;
         OMDaten3 = string.Empty;
         keycode = 0;
         msgboxmode = 0;
         listindex = 0;
         tischnummer = 0;
         omList = new List<string>();
         omlistWG = new List<GalvoniaDatenArtikel>();
         touchtypes = 0;
      }
      public GalvoniaDaten(string daten, string daten2)
      {
         OMDaten = daten;
         OMDaten2 = daten2;
         OMDaten3 = string.Empty;
         keycode = 0;
         msgboxmode = 0;
         listindex = 0;
         tischnummer = 0;
         omList = new List<string>();
         omlistWG = new List<GalvoniaDatenArtikel>();
         touchtypes = 0;
      }
      public int SaveKeyCode
      {
         get { return savedKeyCode; }
         set { savedKeyCode = value; }
      }
      public string FilenameSign
      {
         get { return filenameSign; }
         set { filenameSign = value; }
      }

      /// <summary>
      /// Its backing field is declared further down without an initializer, so it reads null until
      /// set, unlike FilenameSign, which starts empty.
      /// </summary>
      public string FilenameSignWithoutPath
      {
         get { return filenameSignWithoutPath; }
         set { filenameSignWithoutPath = value; }
      }
      public string SignStream
      {
         get { return signStream; }
         set { signStream = value; }
      }

      public bool RefreshBonierListe
      {
         get { return _refreshBonierListe; }
         set { _refreshBonierListe = value; }
      }

      public bool IsProduktInfo
      {
         get { return isProduktInfo; }
         set { isProduktInfo = value; }
      }

      public bool IsFAxBeilage
      {
         get { return isFAxBeilage; }
         set { isFAxBeilage = value; }
      }

      public bool IsFaxAktiv
      {
         get { return isFaxAktiv; }
         set { isFaxAktiv = value; }
      }
      public bool IsGangVisible
      {
         get { return isGangVisible; }
         set { isGangVisible = value; }
      }
      public bool IsGangFunktion
      {
         get { return isGangFunktion; }
         set { isGangFunktion = value; }
      }

      public bool IsGangEnabled
      {
         get { return isGangEnabled; }
         set { isGangEnabled = value; }
      }

      public string FileFaxBeilage
      {
         get { return fileFaxBeilage; }
         set { fileFaxBeilage = value; }
      }

      /// <summary>
      /// Read-only; the count moves only through IncrBonCounter and DecrBonCounter.
      /// </summary>
      public int BonCounter
      {
         get { return boncounter; }
      }
      public void IncrBonCounter()
      {
         boncounter++;
      }
      public void DecrBonCounter()
      {
         // The check keeps the counter from going negative: calling DecrBonCounter at 0 leaves it
         // at 0.
         if (boncounter > 0)
            boncounter--;
      }

      public bool ShowArtikelNummerInList
      {
         get { return bshowArtikelNummerInList; }
         set { bshowArtikelNummerInList = value; }
      }
      public bool IsoCardReader
      {
         get { return isoCardReader; }
         set { isoCardReader = value; }
      }
      public bool LegicCardReader
      {
         get { return legicCardReader; }
         set { legicCardReader = value; }
      }


      private string bedienername = string.Empty;
      public string Bedienername
      {
         // The stored value stays untrimmed and only the read is normalized: " ab " reads as "AB",
         // and a whitespace-only value such as "   " has Length 3 but reads back as empty after
         // Trim; a null value makes the getter throw NullReferenceException because Length is read
         // first.
         get { if (bedienername.Length > 0) return bedienername.Trim().ToUpper(); else return string.Empty; }
         set { bedienername = value; }
      }
      public bool MessageEmpfangen
      {
         get { return messageempfangen; }
         set { messageempfangen = value; }
      }
      public string Daten
      {
         get { return OMDaten; }
         set { OMDaten = value; }
      }
      public string Daten2
      {
         get { return OMDaten2; }
         set { OMDaten2 = value; }
      }

      public int KeyCode
      {
         get { return keycode; }
         set { keycode = value; }
      }

      public bool ExitList
      {
         get { return exitList; }
         set { exitList = value; }
      }
      public bool BonFromList
      {
         get { return bonFromList; }
         set { bonFromList = value; }
      }

      public bool IsAnzahlGaeste
      {
         get { return _isAnzahlGaeste; }
         set { _isAnzahlGaeste = value; }
      }
      public int MsgBoxMode
      {
         get { return msgboxmode; }
         set { msgboxmode = value; }
      }
      public string MSGBoxDaten
      {
         get { return OMDaten3; }
         set { OMDaten3 = value; }
      }

      public string OMKartenZuOrdnung
      {
         get { return m_OMKartenZuOrdnung; }
         set { m_OMKartenZuOrdnung = value; }
      }
      public int ListIndex
      {
         get { return listindex; }
         set { listindex = value; }
      }
      /// <summary>
      /// Every constructor creates this list empty; each entry is a '|'-separated record, and
      /// clsDboxBeilagen reads fields 0 and 1 of every entry, field 3 of a booked entry and fields
      /// 5 and 6 of the first entry.
      /// </summary>
      private List<string> omList;

      public List<string> OMList
      {
         get { return omList; }
         set { omList = value; }
      }

      public Hashtable HashBeilagen
      {
         get { return hashBeilagen; }
         set { hashBeilagen = value; }
      }

      /// <summary>
      /// No constructor creates this list; clsDboxBeilagen.HandleDaten adds a booking only when it
      /// is non-null and otherwise drops the booking.
      /// </summary>
      private List<GalvoniaBonierung> listBonierung;
      public List<GalvoniaBonierung> ListBonierung
      {
         get { return listBonierung; }
         set { listBonierung = value; }
      }

      //Für Anzeige aller Artikel einer Warengruppe
      private List<GalvoniaDatenArtikel> omlistWG;
      public List<GalvoniaDatenArtikel> omListWG
      {
         get { return omlistWG; }
         set { omlistWG = value; }
      }

      public long Tischnummer
      {
         get { return tischnummer; }
         set { tischnummer = value; }
      }


      private TOUCH_TYPES touchtypes;
      public TOUCH_TYPES TouchTypes
      {
         get { return touchtypes; }
         set { touchtypes = value; }
      }
      /// <summary>
      /// Null until assigned, like the other lookup tables.
      /// </summary>
      private Hashtable hashArtikel;
      private Hashtable hashMenuArtikel;
      public Hashtable HashArtikel
      {
         get { return hashArtikel; }
         set { hashArtikel = value; }
      }
      public Hashtable HashMenuArtikel
      {
         get { return hashMenuArtikel; }
         set { hashMenuArtikel = value; }
      }

      /// <summary>
      /// Starts null, as OMZaList below does; no constructor creates either list.
      /// </summary>
      private List<string> omlistneuebonierartikel = null;

      public List<string> OMListNeueBonierArtikel
      {
         get { return omlistneuebonierartikel; }
         set { omlistneuebonierartikel = value; }
      }

      private string filenameSignWithoutPath;

      private string sutisch;
      public string SuTisch
      {
         get { return sutisch; }
         set { sutisch = value; }
      }

      private List<string> omZaList = null;

      public List<string> OMZaList
      {
         get { return omZaList; }
         set { omZaList = value; }
      }

      public string Tipos1Zeile
      {
         get { return tipos1Zeile; }
         set { tipos1Zeile = value; }
      }

      #region Boniernummern-Schalter

      public string BonierMenge
      {
         get { return boniermenge; }
         set { boniermenge = value; }
      }
      #endregion
      private int tiposHauptBeilageIndex;

      public int TiposHauptBeilageIndex
      {
         get { return tiposHauptBeilageIndex; }
         set { tiposHauptBeilageIndex = value; }
      }
   }

}
