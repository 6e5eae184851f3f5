using System;

namespace KassePelrivexGalvonia
{
    /// <summary>
    /// A screen state of a terminal. GalvoniaDevice forwards every event of the terminal and every
    /// request of the till to its current state.
    /// </summary>
    public interface IGalvoniaState
    {
        void PowerOn(GalvoniaDevice OD);
        void PowerOff(GalvoniaDevice OD);
        void CreateMask(GalvoniaDevice OD);
        IGalvoniaState ReturnState();
        void KasseAnforderungMBOX(GalvoniaDevice OD);
        void KasseAnforderungDBOX(GalvoniaDevice OD);
        void KasseSetMBOX(GalvoniaDevice OD);
        void TouchButtonPressed(GalvoniaDevice OD);
        void NumpadClosed(GalvoniaDevice OD);
        void HandleDaten(GalvoniaDevice OD);
        void TouchMenuCard(GalvoniaDevice OD);
    }
}
