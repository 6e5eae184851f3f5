/*
 * Parses one pipe-separated table position record into its fields and shows them formatted for
 * display: quantities as whole numbers with an optional minus sign, and prices and amounts stored
 * in hundredths shown with two decimals. The one-argument constructor reads the ordinary layout,
 * with an optional amount in field 10 and an optional sort number in field 11. The constructor
 * taking a Boolean keeps only fields 0 to 6 plus menge2 taken from the last field.
 */
using System;

namespace KassePelrivexGalvonia
{
    public class GalvoniaTischPosition
    {
        private string tipos;
        private string vorz;
        private string menge;
        private string tiarnr;
        private string tiarbez;
        private string tipreis;
        private string tibondruck;         
        private string menge2;
        private string suVorz;
        private string suBetrag;
        private string tibetrag;
        private string tiBonsortierung;
        private string tiBonsortierung2;
        private string tiposHaupt;
        public string TiBonsortierung2
        {
            get { return tiBonsortierung2; }
        }
        
        /// <summary>
        /// Fields 0 to 9 must be present or indexing throws. Field 10 fills tibetrag, and field 11
        /// must parse as an integer because it drives both sort keys. With 11 or fewer fields both
        /// sort keys stay null.
        /// </summary>
        public GalvoniaTischPosition(string data)
        {
            var arr = data.Split('|');
            tipos = arr[0].Trim();
            vorz = arr[1].Trim();
            menge = arr[2].Trim();
            tiarnr = arr[3].Trim();
            tiarbez = arr[4].Trim();
            tipreis = arr[5].Trim();
            tibondruck = arr[6].Trim();  
            menge2 = String.Empty;
            suVorz = arr[7].Trim();
            suBetrag = arr[8].Trim();
            tiposHaupt = arr[9].Trim();
            if (arr.Length > 10)
                tibetrag = arr[10].Trim();
            if (arr.Length > 11)
            {
                var tmp = int.Parse(arr[11].Trim());

                // TiBonsortierung prefers a non-empty bondruck text and falls back to the sort
                // number, while TiBonsortierung2 always takes the sort number; a sort number of 0
                // becomes an empty string. Example: bondruck "" and sort "3" give "3" and "3";
                // bondruck "K" and sort "0" give "K" and "".
                if (!String.IsNullOrEmpty(tibondruck.Trim()))
                    tiBonsortierung = tibondruck;
                else
                {
                    if (tmp == 0)
                        tiBonsortierung = String.Empty;
                    else
                        tiBonsortierung = tmp.ToString(); ; 
                }                                        

                if (tmp == 0)                
                    tiBonsortierung2 = String.Empty;                
                else
                    tiBonsortierung2 = tmp.ToString();
            }
        }

        
        /// <summary>
        /// Only fields 0 to 6 and menge2 are filled here; menge2 comes from field 12 when the line
        /// has 13 fields, otherwise from field 11. The sum, main-position, amount and sort fields
        /// stay null.
        /// </summary>
        public GalvoniaTischPosition(string data, Boolean yesno)
        {
            var arr = data.Split('|');
            tipos = arr[0].Trim();
            vorz = arr[1].Trim();
            menge = arr[2].Trim();
            tiarnr = arr[3].Trim();
            tiarbez = arr[4].Trim();
            tipreis = arr[5].Trim();
            tibondruck = arr[6].Trim();
            if (arr.Length == 13)
            {
                menge2 = arr[12].Trim();
            }
            else
                menge2 = arr[11].Trim();            
        }

        public string TiposHaupt
        {
            get { return tiposHaupt; }
            set { tiposHaupt = value; }
        }
        
        /// <summary>
        /// Sign and amount of the table total joined back with a pipe, e.g. "-" and "1250" give
        /// "-|1250".
        /// </summary>
        public string TischsummeRaw
        {
            get { return suVorz + "|" + suBetrag; }
        }
        public string FMenge
        {
            get
            {
                // A zero quantity shows as empty. Otherwise "0003" formats to "3.00" with a point
                // as separator and is cut to "3", or to "-3" when vorz is "-".
                if (double.Parse(menge) == 0)
                    return string.Empty;
                else
                {
                    var menge_ = String.Format("{0:F}", double.Parse(menge));
                    // The whole-number part is cut at the last decimal separator of the current
                    // culture.
                    string sep = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                    if (clsVariablen.schweiz)
                    {
                        if (vorz == "-")
                            menge_ = vorz + menge_.Substring(0, menge_.LastIndexOf(sep, StringComparison.Ordinal));
                        else
                            menge_ = menge_.Substring(0, menge_.LastIndexOf(sep, StringComparison.Ordinal));
                    }
                    else
                    {
                        if (vorz == "-")
                            menge_ = vorz + menge_.Substring(0, menge_.LastIndexOf(sep, StringComparison.Ordinal));
                        else
                            menge_ = menge_.Substring(0, menge_.LastIndexOf(sep, StringComparison.Ordinal));
                    }

                    return menge_;
                }
            }
        }
        /// <summary>
        /// The same whole-number display for menge2, but without the zero check, so zero shows as
        /// "0". menge2 is empty after the one-argument constructor, and double.Parse throws on an
        /// empty string.
        /// </summary>
        public string FMenge2
        {
            get
            {
                string menge_ = String.Format("{0:F}", double.Parse(menge2));
                string sep = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                if (clsVariablen.schweiz)
                {
                    if (vorz == "-")
                        menge_ = vorz + menge_.Substring(0, menge_.LastIndexOf(sep, StringComparison.Ordinal));
                    else
                        menge_ = menge_.Substring(0, menge_.LastIndexOf(sep, StringComparison.Ordinal));
                }
                else
                {
                    if (vorz == "-")
                        menge_ = vorz + menge_.Substring(0, menge_.LastIndexOf(sep, StringComparison.Ordinal));
                    else
                        menge_ = menge_.Substring(0, menge_.LastIndexOf(sep, StringComparison.Ordinal));
                }
                return menge_;
            }
        }
        /// <summary>
        /// The article number is parsed as a number and shown with two decimals, e.g. "0042" gives
        /// "42.00" in a culture using a point.
        /// </summary>
        public string FArnr
        {
            get { string menge_ = String.Format("{0:F}", double.Parse(tiarnr)); return menge_; }
        }
        public string FArbez
        {
            get { return tiarbez; }
        }
        /// <summary>
        /// The price is stored in hundredths: "1250" becomes "12.50".
        /// </summary>
        public string FPreis
        {
            get { var s = double.Parse(tipreis)/100; return String.Format("{0:F}", s); }
        }

        /// <summary>
        /// Amount in hundredths from field 10, empty when the record had no such field. Any vorz
        /// other than "-" is cleared here, which leaves IsNegativ unchanged.
        /// </summary>
        public string FBetrag
        {
            get 
            {
                if (vorz != "-") vorz = string.Empty;
                if (String.IsNullOrEmpty(tibetrag)) return string.Empty;
                return String.Format("{0:F}", double.Parse(tibetrag)/100); 
            }
        }
        public  Boolean IsNegativ

        {
            get {                
                if (vorz == "-")
                    return true;
                
                else
                    return false;
            }
        }
        public string FBonDruck
        {
            get { return tibondruck; }

        }
        /// <summary>
        /// Settable, so callers can replace the key the constructor chose.
        /// </summary>
        public string TiBonsortierung
        {
            set { tiBonsortierung = value; }
            get { return tiBonsortierung; }
        }
        public string TiPos
        {
            get { return tipos; }
        }
    }
}
