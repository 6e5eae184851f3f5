using System;

namespace KassePelrivexGalvonia
{
    /// <summary>
    /// Macro numbers of the terminal: each is the character code of the letter the macro is
    /// recorded under (opendevice(serial, 44) followed by the letter) in clsHelpFunc.
    /// </summary>
    internal enum Makros
    {
        Letzter = 'h',                  // KeylinkMacro, the last one recorded
        MenuCard = 'S',                 // InitMenuCardMacro: toolbar and menu card
        BasicInitMacro = 'H',           // LeerZeilen: clear screen and touch areas
        Boniermodul = 'A',              // CreateBonierFenster: keyboard table of the ordering window
        Tischeingabe = '3',             // CreateTischplan
        DboxRetourControl = '7',        // CreateDBOXRetrZi
        Alphanumerictastatur = 'E',     // CreateAlphNumericKeyboard
        fremdwwaehrungeingabe = 'I',    // CreateFremdwaehrungEingabeMacro
        Anmeldungchef = 'q'             // CreateAnmeldungChefMacro
    }
}
