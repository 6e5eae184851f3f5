using System;

namespace KassePelrivexGalvonia
{
    /// <summary>
    /// One handheld terminal. Calls are forwarded to the current IGalvoniaState, and the device
    /// owns one instance of every screen state.
    /// </summary>
    public class GalvoniaDevice
    {
        public enum GalvoniaStatus
        {
            Online,
            Offline
        }

        public enum BUTTONMODE
        {
            MODEMACRO  = 0x0002,
            MODLIST    = 0x0004,
            MODEENTER  = 0x0008,
            MODERESET  = 0x0010,
            MODEEXT    = 0x0020,
            MODEDISABLE= 0x0040            
        }
        public BUTTONMODE ButtonMode;
        

        private GalvoniaDaten _OMDaten;

        private GalvoniaStatus _status;
        private clsPowerOnState _PowerOnState;
        private clsPowerOffState _PowerOffState;
        private clsAnmeldung _Anmeldung;        
        private clsTischplan _Tischplan;
        private clsBelegteTische _belegteTische;
        private clsDbox2Buttons _Dbox2Buttons;
        private clsRekorr _Rekorr;
        private clsBonierfenster _Bonierfenster;
        private clsMessageEmpfangen _MessageEmpfangen;        
        private clsRechnungsDruck _RechnungsDruck;
        private clsRetrZi _RetrZi;
        private clsZimmerList _ZimmerList;
        private clsDboxFunktionen _DboxFunktionen;
        private clsSplitten _DboxSplitten;        
        private clsDboxBeilagen _DboxBeilagen;
        private clsInterneKonten _InterneKonten;        
        private clsDboxHks _dboxhks;        
        private clsGaesteListe _dboxGaList;
        private clsDboxReadChip _dboxReadChip;
        private clsProduktInfo _dboxproduktinfo;
        private clsGang _dboxgang;
        private clsAnmeldungChef _dboxchef;
        private clsDboxTinr _dboxtinr;
        private clsDbox4Buttons _Dbox4Buttons;
        private IGalvoniaState _State;
        private frmOM _frmOM;
        private string _workstation = String.Empty;        
        private int serial = 0;

        public GalvoniaDevice(int serialnr, frmOM frmOM)
        {
            _status = GalvoniaStatus.Online;

            clsReadIni rIni = new clsReadIni(clsVariablen._GalvoniaIniFileName);
            // The workstation is looked up by serial number in the INI mapping. It is null if the
            // serial has no entry.
            _workstation = (string)rIni.HashOMWS[serialnr];
            serial = serialnr;
            _frmOM = frmOM;
            
            _PowerOnState = new clsPowerOnState(this);
            _PowerOffState = new clsPowerOffState(this);
            _Anmeldung = new clsAnmeldung(this);
            _Tischplan = new clsTischplan(this);
            _belegteTische = new clsBelegteTische(this);
            _Dbox2Buttons = new clsDbox2Buttons(this);
            _Rekorr = new clsRekorr(this);
            _Bonierfenster = new clsBonierfenster(this);
            _MessageEmpfangen = new clsMessageEmpfangen(this);            
            _RechnungsDruck = new clsRechnungsDruck(this);
            _RetrZi = new clsRetrZi(this);
            _ZimmerList = new clsZimmerList(this);
            _DboxFunktionen = new clsDboxFunktionen(this);
            _DboxSplitten = new clsSplitten(this);
            _DboxBeilagen = new clsDboxBeilagen(this);
            _InterneKonten = new clsInterneKonten(this);            
            _dboxhks = new clsDboxHks(this);            
            _dboxGaList = new clsGaesteListe(this);
            _dboxReadChip = new clsDboxReadChip(this);
            _dboxproduktinfo  = new clsProduktInfo(this);
            _dboxgang = new clsGang(this);
            _dboxchef = new clsAnmeldungChef(this);
            _dboxtinr = new clsDboxTinr(this);
            _Dbox4Buttons = new clsDbox4Buttons(this);

            // Every device starts in the power-on state. State objects get a reference to this
            // device, so all of them exist before any call is forwarded.
            _State = _PowerOnState;

        }
         
        /// <summary>
        /// Der Status gibt an ob das Gerät online/offline gesetzt ist
        /// </summary>
        public GalvoniaStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }
        
        /// <summary>
        /// Leitet das einschalten der Software ein(publishOM)         
        /// </summary>
        public void PowerOn()
        {
            _State.PowerOn(this);            
        }
        
        /// <summary>
        /// erzeugt die Maske An/AUs, Tisch, Offen oder Belegt 
        /// </summary>
        public void CreateMask()
        {
            _State.CreateMask(this);
        }
            
        public void PowerOff()
        {
            _State.PowerOff(this);
        }

        /// <summary>
        /// Switches which state object handles all later calls.
        /// </summary>
        public void SetState(IGalvoniaState state)
        {
            _State = state;
        }

        public IGalvoniaState GetState()
        {
           return _State;
        }

        public void KasseAnforderungDBOX()
        {
            _State.KasseAnforderungDBOX(this);
        }

        public void KasseAnforderungMBOX()
        {
            _State.KasseAnforderungMBOX(this);
        }

        public void KasseSetMBOX()
        {
            _State.KasseSetMBOX(this);
        }

        public void TouchButtonPressed()
        {
            _State.TouchButtonPressed(this);
        }

        public void NumpadClosed()
        {
            _State.NumpadClosed(this);
        }

        public void HandleDaten()
        {
            _State.HandleDaten(this);
        }

        public void TouchMenuCard()
        {
            _State.TouchMenuCard(this);
        }

        /// <summary>
        /// Gibt die PowerOffState zurück
        /// </summary>
        public clsPowerOffState GetPowerOffState
        {
            get { return _PowerOffState; }
        }

        /// <summary>
        /// Gibt die PowerOnState zurück
        /// </summary>
        public clsPowerOnState GetPowerOnState
        {
            get { return _PowerOnState; }
        }

        /// <summary>
        /// Gibt die Anmeldung zurück
        /// </summary>
        public clsAnmeldung GetAnmeldung
        {
            get { return _Anmeldung; }
        }

        /// <summary>
        /// Gibt die Dbox Tischnummer zurück
        /// </summary>
        public clsDboxTinr GetDboxTischnummer
        {
            get { return _dboxtinr; }
        }

        /// <summary>
        /// Gibt den Tischplan zurück
        /// </summary>
        public clsTischplan GetTischplan
        {
            get { return _Tischplan; }
        }

        /// <summary>
        /// Gibt die belegten Tische zurück
        /// </summary>
        public clsBelegteTische GetBelegteTische
        {
            get { return _belegteTische; }
        }

        /// <summary>
        /// Gibt die Funktion (DBOX 2 Buttons) zurück
        /// </summary>
        public clsDbox2Buttons GetDbox2Buttons
        {
            get { return _Dbox2Buttons; }
        }

        /// <summary>
        /// Gibt die Rekorrektur zurück
        /// </summary>
        public clsRekorr GetRekorr
        {
            get { return _Rekorr; }
        }
        /// <summary>
        /// Gibt die Bonierfenster zurück
        /// </summary>
        public clsBonierfenster GetBonierfenster
        {
            get { return _Bonierfenster; }
        }
        /// <summary>
        /// Gibt die clsMessageEmpfangen zurück
        /// </summary>
        public clsMessageEmpfangen GetMessageEmpfangen
        {
            get { return _MessageEmpfangen; }
        }
        /// <summary>
        /// Gibt die RechnungsDruck zurück
        /// </summary>
        public clsRechnungsDruck GetRechnungsDruck
        {
            get { return _RechnungsDruck; }
        }
        /// <summary>
        /// Gibt RetrZi zurück
        /// </summary>
        public clsRetrZi GetRetrZi
        {
            get { return _RetrZi; }
        }
        /// <summary>
        /// Gibt clsZimmerList zurück
        /// </summary>
        public clsZimmerList GetZimmerList
        {
            get { return _ZimmerList; }
        }
        /// <summary>
        /// Gibt clsDboxFunktionen zurück
        /// </summary>
        public clsDboxFunktionen GetDboxFunktionen
        {
            get { return _DboxFunktionen; }
        }
        
        /// <summary>
        /// Gibt die Dbox Splitten zurück
        /// </summary>
        public clsSplitten GetDboxSplitten
        {
            get { return _DboxSplitten; }
        }

        /// <summary>
        /// Gibt clsDboxBeilagen zurück
        /// </summary>
        public clsDboxBeilagen GetDboxBeilagen
        {
            get { return _DboxBeilagen; }
        }
        /// <summary>
        /// Gibt die Internen Konten zurück
        /// </summary>
        public clsInterneKonten GetInterneKonten
        {
            get { return _InterneKonten; }
        }

        /// <summary>
        /// Gibt die Dbox Hks zurück
        /// </summary>
        public clsDboxHks GetDboxHks
        {
            get { return _dboxhks; }
        }
        /// <summary>
        /// Gibt die Dbox 4 Buttons zurück
        /// </summary>
        public clsDbox4Buttons GetDbox4Buttons
        {
            get { return _Dbox4Buttons;  }
        }
        /// <summary>
        /// Gibt die Produktinfo zurück
        /// </summary>
        public clsProduktInfo GetProduktInfo
        {
            get { return _dboxproduktinfo; }
        }

        /// <summary>
        /// Gibt den Gang zurück
        /// </summary>
        public clsGang GetGang
        {
            get { return _dboxgang; }
        }

        /// <summary>
        /// Gibt die Chef-Anmeldung zurück
        /// </summary>
        public clsAnmeldungChef GetDboxChef
        {
            get { return _dboxchef; }
        }

        /// <summary>
        /// Gibt die Dbox GäList zurück
        /// </summary>
        public clsGaesteListe GetDboxGaList
        {
            get { return _dboxGaList; }
        }

        /// <summary>
        /// Gibt die Dbox ReadChip zurück
        /// </summary>
        public clsDboxReadChip GetDboxReadChip
        {
            get { return _dboxReadChip; }
        }
        
        public int Serial
        {
            get { return serial; }
        }

        public string WS
        {
            get { return _workstation; }
        }

        public frmOM FrmOM
        { 
            get { return _frmOM; } 
        }
        /// <summary>
        /// Not set in the constructor; it stays null until something assigns it.
        /// </summary>
        public GalvoniaDaten OMDaten
        {
            get { return _OMDaten; }
            set { _OMDaten = value; }
        }
    }
}
