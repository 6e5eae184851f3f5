/*
 * Holds the working state for splitting a table's positions between a first quantity (menge) and a
 * second quantity (menge2). The constructor appends a menge2 of 0000 to each input line and keeps
 * the lines in modiList, one SplittPosition per position number in dicSpPos, and one booked flag
 * per line in CheckIfBookedList at the same index. SplittToRight and SplittToRightWithSorting move
 * units into menge2, and SplittToLeft moves them back; each rewrites the line through
 * GetNewStringTisch, and the Beilage entries in dicSpPos are carried along with their main
 * article. GetSumme totals both sides, ListTischPosUmbuchen turns the result into
 * position|quantity pairs, and PageUp and PageDown show eight lines at a time through
 * BlaetterList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace KassePelrivexGalvonia
{
    public class GalvoniaTischSplittPosition
    {
        //interne trennung
        private string tipos;
        /// <summary>
        /// Column values of the line last parsed. GetSumme and ListTischPosUmbuchen overwrite them
        /// on every loop step, so they describe a split line only right after a split call.
        /// </summary>
        private string vorz;
        private string menge;
        private string tiarnr;
        private string tiarbez;
        private string tipreis;
        private string tibondruck;        
        private string menge2;
        private string suvorz;
        private string subetrag;
        private string timb;
        private string tiart;
        private string tiposhaupt;
        /// <summary>
        /// One flag per input line, at the same index as modiList; it is true while that line's
        /// menge2 is nonzero after a split, and ListTischPosUmbuchen reads it.
        /// </summary>
        private List<Boolean> CheckIfBookedList;
        public GalvoniaDaten _OMDaten;
        /// <summary>
        /// Working lines, each being the input line plus a four-digit menge2, updated in place by
        /// the split methods.
        /// </summary>
        private List<string> modiList;
        /// <summary>
        /// Current page of at most eight modiList lines, refilled by the constructor, PageUp and
        /// PageDown.
        /// </summary>
        private List<string> blList;
        private List<string> beilList;

        /// <summary>
        /// Set when any twelve-field input line has a positive field 10. It decides whether
        /// GetNewStringTisch writes timb, which yields 13 fields instead of 12.
        /// </summary>
        private bool isMA = false;
        private bool _isMB = false;
        private double tisumme1 = 0;
        private double tisumme2 = 0;

        /// <summary>
        /// Index of the first modiList line on the current page, moved in steps of 8.
        /// </summary>
        private int aktposition = 0;
        private int origposition = 0;

        /// <summary>
        /// Set true when a split moves a main article's Beilage quantities along with it; in this
        /// class only the property setter sets it back to false.
        /// </summary>
        private Boolean refreshBeilagen = false;

        private Hashtable hashbeil = null;
        /// <summary>
        /// Keyed by position number; for duplicate numbers only the first line is kept.
        /// </summary>
        private Dictionary<string, SplittPosition> dicSpPos = null;
        /// <summary>
        /// Changing it after construction changes the layout that GetNewStringTisch writes.
        /// </summary>
        public bool IsMA
        {
            get { return isMA; }
            set { isMA = value; }
        }
        public List<string> BeilList
        {
            get { return beilList; }
        }

        
    	public GalvoniaTischSplittPosition(List<string> list, GalvoniaDaten ODaten)
        {
            blList = new List<string>();
            modiList = new List<string>();
            beilList = new List<string>();

            CheckIfBookedList = new List<bool>();
            hashbeil = new Hashtable();
            _OMDaten = ODaten;
            dicSpPos = new Dictionary<string, SplittPosition>();
            foreach (string s in list)
            {
                var arr = s.Split('|');                
                tipos = arr[0].Trim();               
                CheckIfBookedList.Add(false);
                if (arr.Length == 12)
                {
                    if (!isMA)
                    {
                        if (int.Parse(arr[10].ToString()) > 0)
                        {
                            isMA = true;
                        }
                    }
                }
                // Appending "|0000" turns a 12-field line into 13 fields (timb at 10, tiart at 11,
                // menge2 at 12) and an 11-field line into 12 fields (tiart at 10, menge2 at 11).
                // The other methods tell the two layouts apart by this field count.
                string news = s+"|"+String.Format("{0:D4}", int.Parse("0"));
                modiList.Add(news);
                // Later lines with an already seen position number are in modiList but have no
                // entry of their own in dicSpPos.
                if (!dicSpPos.ContainsKey(tipos))
                    dicSpPos.Add(tipos, new SplittPosition(news));              
            }
            aktposition = list.Count - 8;
            aktposition = 0;
            origposition = 0;
            if (aktposition != 0)
            {
                origposition = aktposition;
                aktposition = 0;
            }
            blList.Clear();
            // Fills the first page with indices 0 to 7, stopping early when there are fewer lines.
            for (int i = aktposition; i <= aktposition + 7; i++)
            {
                if (i < modiList.Count)
                    blList.Add(modiList[i]);                
            }
           
        }
        public bool RefreshBeilagen
        {
            get { return refreshBeilagen; }
            set { refreshBeilagen = value; }
        }
        /// <summary>
        /// Replaceable; the split methods check it for null before use.
        /// </summary>
        public Dictionary<string, SplittPosition> DicSpPos
        {
            get { return dicSpPos; }
            set { dicSpPos = value; }
        }
        public void ClearBeilListe()
        {
            if (beilList != null) beilList.Clear();
        }
        /// <summary>
        /// Moves splMenge units of position pos from menge to menge2, or one unit when splMenge is
        /// 0 or less, and returns the rebuilt line. It returns "BL" for a Beilage not marked
        /// splittable, "MB" for a 13-field line with a positive timb, and an empty string when pos
        /// is not in modiList. zeileIndex is the row after which moved Beilage rows are numbered in
        /// ZIndex.
        /// </summary>
        public string SplittToRight(string pos, int splMenge, int zeileIndex)
        {
            var ret = String.Empty;
            bool isMA = false;
            bool isMB = false;
            SplittPosition spPosition = null;

            if (dicSpPos != null)
            {
                if (dicSpPos.ContainsKey(pos))
                {

                    spPosition = dicSpPos[pos];
                    //beilagen bleiben
                    if (spPosition.isBeilage && !spPosition.isBeilageSplittbar)
                    {
                        return "BL";
                    }
                }
            }
            // Only the first line with this position number is changed, because the loop returns
            // on that match.
            for (int i = 0; i < modiList.Count; i++)
            {
                var arr = modiList[i].Split('|');
                int menge_i = 0;
                if (arr[0].Trim() == pos)
                {
                    tipos = arr[0].Trim();
                    vorz = arr[1].Trim();
                    menge = arr[2].Trim();
                    menge_i = int.Parse(arr[2].Trim());
                    suvorz = arr[7].Trim();
                    subetrag = arr[8].Trim();
                    tiposhaupt = arr[9].Trim();
                    tiarnr = arr[3].Trim();
                    tiarbez = arr[4].Trim();
                    tipreis = arr[5].Trim();
                    tibondruck = arr[6].Trim();

                    if (arr.Length == 13)
                    {
                        if (int.Parse(arr[10].Trim()) > 0)
                        {
                            return "MB";
                        }
                        menge2 = arr[12].Trim();
                        tiart = arr[11].Trim();
                        timb = arr[10].Trim();
                    }
                    else
                    {
                        menge2 = arr[11].Trim();
                        tiart = arr[10].Trim();
                    }

                    int m1 = int.Parse(menge);
                    int m2 = int.Parse(menge2);

                    // The request is capped at what is left in menge. Example: menge 0005, menge2
                    // 0000 and splMenge 7 give 0000 and 0005; with splMenge 0 the same line gives
                    // 0004 and 0001.
                    if (splMenge > 0)
                    {
                        if (splMenge > m1)
                        {
                            splMenge = m1;
                        }
                        m1 = m1 - splMenge;
                        m2 = m2 + splMenge;
                    }
                    else
                    {
                        if (m1 != 0)
                        {
                            m1 = m1 - 1;
                            m2 = m2 + 1;
                        }
                    }

                    // The booked flag for this index follows whether menge2 is nonzero.
                    if (m2 == 0) CheckIfBookedList[i] = false;
                    else CheckIfBookedList[i] = true;

                    // Quantities are stored as four-digit strings, e.g. 5 becomes "0005".
                    menge = String.Format("{0:D4}", int.Parse(m1.ToString()));
                    menge2 = String.Format("{0:D4}", int.Parse(m2.ToString()));                                       
                    

                    if (dicSpPos != null)
                    {
                        if (dicSpPos.ContainsKey(pos))
                        {
                            // spPosition.IMenge still holds the value from before this move, so
                            // this branch is taken when the main article had one unit left or its
                            // whole remaining amount moves. Its Beilage entries then move
                            // completely: IMenge is added to IMenge2 and set to 0, their modiList
                            // lines are rewritten, and they get ZIndex values zeileIndex+1,
                            // zeileIndex+2 and so on in enumeration order.
                            if (spPosition.isHauptartikel && 
                                    (spPosition.IMenge == 1 || spPosition.IMenge == splMenge))
                            {
                                spPosition.Menge = menge;
                                spPosition.Menge2 = menge2;
                                spPosition.IMenge = int.Parse(menge);
                                spPosition.IMenge2 = int.Parse(menge2);

                                int cnt = 0;
                                int zeileCnt = zeileIndex;

                                //auch die Beilagen mit umbuchen
                                foreach (KeyValuePair<string, SplittPosition> kv in dicSpPos)
                                {
                                    if (kv.Value.isBeilage && kv.Value.Tiposhaupt == pos)
                                    {
                                        zeileCnt++;
                                        refreshBeilagen = true;
                                        kv.Value.IMenge2 += kv.Value.IMenge;
                                        kv.Value.IMenge = 0;
                                        kv.Value.Menge = String.Format("{0:D4}", kv.Value.IMenge);
                                        kv.Value.Menge2 = String.Format("{0:D4}", kv.Value.IMenge2);
                                        // FindIndex gives -1 when no line has this number, and
                                        // then modiList is left as it is.
                                        int beilIdx = modiList.FindIndex(l => l.Split('|')[0].Trim() == kv.Key);
                                        if (beilIdx >= 0) modiList[beilIdx] = kv.Value.GetNewStringTisch();
                                        kv.Value.ZIndex = zeileCnt;
                                        cnt++;
                                    }
                                    else
                                        cnt++;
                                }
                            }
                            else if(spPosition.isHauptartikel &&
                                    (spPosition.IMenge > 1 || spPosition.IMenge != splMenge))
                            {
                                spPosition.Menge = menge;
                                spPosition.Menge2 = menge2;
                                spPosition.IMenge = int.Parse(menge);
                                spPosition.IMenge2 = int.Parse(menge2);

                                int cnt = 0;
                                int zeileCnt = zeileIndex;

                                //auch die Beilagen mit umbuchen
                                foreach (KeyValuePair<string, SplittPosition> kv in dicSpPos)
                                {
                                    if (kv.Value.isBeilage && kv.Value.Tiposhaupt == pos)
                                    {
                                        zeileCnt++;
                                        kv.Value.isBeilageSplittbar = true;
                                        kv.Value.ZIndex = zeileCnt;
                                        cnt++;
                                    }
                                    else
                                        cnt++;
                                }
                            }
                            else if (spPosition.isHauptartikel)
                            {
                                spPosition.Menge = menge;
                                spPosition.Menge2 = menge2;
                                spPosition.IMenge = int.Parse(menge);
                                spPosition.IMenge2 = int.Parse(menge2);
                            }


                            // A splittable Beilage keeps its SplittPosition quantities in step
                            // with the line.
                            if (spPosition.isBeilage && spPosition.isBeilageSplittbar)
                            {
                                spPosition.Menge = menge;
                                spPosition.Menge2 = menge2;
                                spPosition.IMenge = int.Parse(menge);
                                spPosition.IMenge2 = int.Parse(menge2);
                            }
                        }
                    }



                    // The rebuilt line uses the column fields loaded above for this line, so
                    // nothing may reload them before this point.
                    modiList[i] = GetNewStringTisch();
                    ret = GetNewStringTisch();
                    return ret;
                }
            }
            return ret;
        }
        /// <summary>
        /// Hier wird mit Sortierung geschaut, falls es sich um Massenartikel mit Beilage handelt.
        /// </summary>
        public bool SplittToRightWithSorting(List<string> list, string pos)
        {
            // Finds the positive timb of the 13-field line for pos. That group number then selects
            // every line to move; if none is found, mbpos stays empty.
            var ret = String.Empty;
            string mbpos = String.Empty;
            var tmp = 0;
            for (int i = 0; i < modiList.Count; i++)
            {
                var arr = modiList[i].Split('|');
              
                if (arr[0].Trim() == pos)
                {
                    if (arr.Length == 13)
                    {
                        if (int.Parse(arr[10].Trim()) > 0)
                        {
                            mbpos = arr[10].Trim();
                            break;
                        }                         
                    }
                }
            }

            var cnt = 0;
            var hasMA = false;
            // hasMA turns true at the line of pos, so only group lines from that index onward are
            // moved.
            for (int i = 0; i < modiList.Count; i++)
            {
                var arr = modiList[i].Split('|');

                if (arr[0].Trim() == pos)
                {
                    if (!hasMA)
                    {
                        hasMA = true;
                    }
                }
                // Field 10 is read on every line before hasMA is checked, so each line needs at
                // least 11 fields.
                if (arr[10].Trim() == mbpos && hasMA)
                {                    
                    cnt++;
                    tipos = arr[0].Trim();
                    suvorz = arr[7].Trim();
                    subetrag = arr[8].Trim();
                    tiposhaupt = arr[9].Trim();
                    vorz = arr[1].Trim();
                    menge = arr[2].Trim();
                    tiarnr = arr[3].Trim();
                    tiarbez = arr[4].Trim();
                    tipreis = arr[5].Trim();
                    tibondruck = arr[6].Trim();                                     
                    if (arr.Length == 13)
                    {
                        // For a 13-field line tmp takes the full menge, so the whole quantity
                        // moves. A 12-field line keeps tmp from the line before, and while tmp is
                        // 0 one unit moves. Example: group lines with menge 0002 and 0003 end as
                        // menge 0000 with menge2 0002 and 0003.
                        tmp = int.Parse(menge);
                        menge2 = arr[12].Trim();
                        tiart = arr[11].Trim();
                        timb = arr[10].Trim();
                    }
                    else
                    {
                        menge2 = arr[11].Trim();                        
                        tiart = arr[10].Trim();
                    }

                    int m1 = int.Parse(menge);
                    int m2 = int.Parse(menge2);

                        if (tmp > 0)
                        {
                            if (tmp > m1)
                            {
                                tmp = m1;
                            }
                            m1 = m1 - tmp;                                                       
                            m2 = m2 + tmp;
                        }
                        else
                        {
                            if (m1 != 0)
                            {
                                m1 -= 1;                                
                                m2 = m2 + 1;                                
                            }
                        }

                        if (m2 == 0) CheckIfBookedList[i] = false;
                        else CheckIfBookedList[i] = true;

                        menge = String.Format("{0:D4}", int.Parse(m1.ToString()));
                        menge2 = String.Format("{0:D4}", int.Parse(m2.ToString()));

                        modiList[i] = GetNewStringTisch();
                        // The caller's list is kept in step: the first entry with this position
                        // number gets the rebuilt line.
                        for (int j = 0; j < list.Count; j++)
                        {
                            var arr2 = list[j].Split('|');
                            if (arr2[0].Trim() == tipos)
                            {
                                list[j] = GetNewStringTisch();
                                break;
                            }
                        }
                }                                
            }
            // True only when more than one line of the group was moved.
            if (cnt > 1)
                return true;
            else
                return false;
        }
        
        /// <summary>
        /// Moves units from menge2 back to menge, capped at menge2, or one unit when splMenge is 0
        /// or less. It returns "BL" for a Beilage not marked splittable or for a position whose
        /// main article has IMenge 0, and an empty string when pos is not found. The loop does not
        /// stop at the first match, so every line with this number is moved and the last rebuilt
        /// line is returned.
        /// </summary>
        public string SplittToLeft(string pos, int splMenge, int zeileIndex)
        {
            var ret = String.Empty;

            SplittPosition spPosition = null;
            if (dicSpPos != null)
            {
                if (dicSpPos.ContainsKey(pos))
                {
                    spPosition = dicSpPos[pos];
                    //beilagen bleiben
                    if (spPosition.isBeilage && !spPosition.isBeilageSplittbar)
                    {
                        return "BL";
                    }
                    // A position cannot return while the main article it belongs to (Tipos equal
                    // to its Tiposhaupt) has nothing left in IMenge.
                    foreach (KeyValuePair<string, SplittPosition> kv in dicSpPos)
                    {
                        if (kv.Value.isHauptartikel && kv.Value.Tipos == spPosition.Tiposhaupt)
                        {
                            if (kv.Value.IMenge == 0) return "BL";
                        }
                    }
                    
                }
            }

            for (int i = 0; i < modiList.Count; i++)
            {
                var m1 = 0;
                var m2 = 0;
                var arr = modiList[i].Split('|');
                if (arr[0].Trim() == pos)
                {
                    tipos = arr[0].Trim();
                    vorz = arr[1].Trim();
                    menge = arr[2].Trim();
                    var menge1 = int.Parse(arr[2].Trim());
                    tiposhaupt = arr[9].Trim();
                    tiarnr = arr[3].Trim();
                    tiarbez = arr[4].Trim();
                    tipreis = arr[5].Trim();
                    tibondruck = arr[6].Trim();
                    suvorz = arr[7].Trim();
                    subetrag = arr[8].Trim();

                    if (arr.Length == 13)
                    {
                        menge2 = arr[12].Trim();
                        var menge2_ = int.Parse(arr[12].Trim());
                        timb = arr[10].Trim();
                        tiart = arr[11].Trim();
                    }
                    else
                    {
                        menge2 = arr[11].Trim();

                        m2 = int.Parse(arr[11].Trim());
                        tiart = arr[10].Trim();
                    }

                    m1 = int.Parse(menge);
                    m2 = int.Parse(menge2);

                        // Example: menge 0001, menge2 0004 and splMenge 2 give 0003 and 0002.
                        if (splMenge > 0)
                        {
                            if (splMenge > m2)
                            {
                                splMenge = m2;
                            }
                            m1 = m1 + splMenge;
                            m2 = m2 - splMenge;                            
                        }
                        else
                        {
                            if (m2 != 0)
                            {
                                m1 = m1 + 1;
                                m2 = m2 - 1;
                            }
                        }

                        if (m2 == 0) CheckIfBookedList[i] = false;
                        else CheckIfBookedList[i] = true;

                        menge = String.Format("{0:D4}", int.Parse(m1.ToString()));
                        menge2 = String.Format("{0:D4}", int.Parse(m2.ToString()));

                        if (dicSpPos != null)
                        {
                            if (dicSpPos.ContainsKey(pos))
                            {                                
                                // IMenge2 still holds the value from before the move. When the
                                // main article's whole menge2, or its last unit, comes back, its
                                // Beilage entries return fully to menge and lose the splittable
                                // mark, so later split calls on them return "BL" again; they also
                                // get new ZIndex values.
                                if (spPosition.isHauptartikel && 
                                        (spPosition.IMenge2 == 1 || spPosition.IMenge2 == splMenge))
                                {
                                    spPosition.Menge = menge;
                                    spPosition.Menge2 = menge2;
                                    spPosition.IMenge = int.Parse(menge);
                                    spPosition.IMenge2 = int.Parse(menge2);

                                    int cnt = 0;
                                    int zeileCnt = zeileIndex;

                                    //auch die Beilagen mit umbuchen
                                    foreach (KeyValuePair<string, SplittPosition> kv in dicSpPos)
                                    {
                                        if (kv.Value.isBeilage && kv.Value.Tiposhaupt == pos)
                                        {
                                            zeileCnt++;
                                            refreshBeilagen = true;
                                            kv.Value.IMenge += kv.Value.IMenge2;
                                            kv.Value.IMenge2 = 0;
                                            kv.Value.Menge = String.Format("{0:D4}", kv.Value.IMenge);
                                            kv.Value.Menge2 = String.Format("{0:D4}", kv.Value.IMenge2);
                                            kv.Value.isBeilageSplittbar = false;
                                            int beilIdx = modiList.FindIndex(l => l.Split('|')[0].Trim() == kv.Key);
                                            if (beilIdx >= 0) modiList[beilIdx] = kv.Value.GetNewStringTisch();
                                            kv.Value.ZIndex = zeileCnt;
                                            cnt++;
                                        }
                                        else
                                            cnt++;
                                    }
                                }
                                else if (spPosition.isHauptartikel && 
                                        (spPosition.IMenge2 > 1 || spPosition.IMenge2 != splMenge))
                                {
                                    spPosition.Menge = menge;
                                    spPosition.Menge2 = menge2;
                                    spPosition.IMenge = int.Parse(menge);
                                    spPosition.IMenge2 = int.Parse(menge2);

                                    int cnt = 0;
                                    int zeileCnt = zeileIndex;

                                    //auch die Beilagen mit umbuchen
                                    foreach (KeyValuePair<string, SplittPosition> kv in dicSpPos)
                                    {
                                        if (kv.Value.isBeilage && kv.Value.Tiposhaupt == pos)
                                        {
                                            zeileCnt++;                                            
                                            kv.Value.isBeilageSplittbar = true;
                                            kv.Value.ZIndex = zeileCnt;
                                            cnt++;
                                        }
                                        else
                                            cnt++;
                                    }
                                }
                                else if (spPosition.isHauptartikel)
                                {
                                    spPosition.Menge = menge;
                                    spPosition.Menge2 = menge2;
                                    spPosition.IMenge = int.Parse(menge);
                                    spPosition.IMenge2 = int.Parse(menge2);
                                }                               
                            }
                        }
                        modiList[i] = GetNewStringTisch();
                        ret = GetNewStringTisch();
                }                
            }

            return ret;
        }

        /// <summary>
        /// Sums price times quantity for both sides, with price in hundredths and the product
        /// negated when vorz is "-". Example: price 250, menge 0002 and menge2 0001 give
        /// "5.00|2.50" in a culture using a point. ListTischPosUmbuchen reads tisumme1.
        /// </summary>
        public string GetSumme()
        {
            var summe1 = 0.00;
            var summe2 = 0.00;
            for (int i = 0; i < modiList.Count; i++)
            {
                var arr = modiList[i].Split('|');
                tipos = arr[0].Trim();
                vorz = arr[1].Trim();
                menge = arr[2].Trim();
                tiarnr = arr[3].Trim();
                tiarbez = arr[4].Trim();
                tipreis = arr[5].Trim();
                tibondruck = arr[6].Trim();
                suvorz = arr[7].Trim();
                subetrag = arr[8].Trim();
                
                if (arr.Length == 13)
                {
                    menge2 = arr[12].Trim();
                }
                else
                {
                    menge2 = arr[11].Trim();                    
                }

                if (vorz == "-")
                {
                    summe1 = summe1 + ((double.Parse(tipreis) / 100) * (int.Parse(menge))) *- 1;
                    summe2 = summe2 + ((double.Parse(tipreis) / 100) * (int.Parse(menge2))) *- 1;
                }
                else
                {
                    summe1 = summe1 + ((double.Parse(tipreis) / 100) * (int.Parse(menge)));
                    summe2 = summe2 + ((double.Parse(tipreis) / 100) * (int.Parse(menge2)));                    
                }

            }
            tisumme1 = summe1;
            tisumme2 = summe2;
            return String.Format("{0:F}", summe1)+ "|" +String.Format("{0:F}", summe2);
        }
            
    

        /// <summary>
        /// Returns "position|quantity" pairs, such as "0003|0002", for lines whose chosen quantity
        /// is nonzero.
        /// </summary>
        public List<string> ListTischPosUmbuchen()
        {
            List<String> lstTischPosUmbuchen = new List<String>();

            bool b = false;
            // b ends true only when there are flags and none of them is set; with no flags at all
            // it stays false.
            foreach (bool tmp in CheckIfBookedList)
            {
                if (tmp)
                {
                    b = false;
                    break;
                }
                else
                    b = true;
            }
            //alles umbuchen, tischposUmbuchenRueckflussliste ist leer
            if (b)
            {
                // In this branch the pairs take field 2 (menge), and SuTisch is set from tisumme1
                // of the last GetSumme call, or 0.00 if GetSumme was never called.
                for (int i = 0; i < modiList.Count; i++)
                {
                    var arr = modiList[i].Split('|');
                    tipos = arr[0].Trim();
                    menge2 = arr[2].Trim();
                    var m2 = int.Parse(menge2);
                    if (m2 != 0)
                    {
                        lstTischPosUmbuchen.Add(tipos + "|" + menge2);
                    }
                }
                _OMDaten.SuTisch = (string.Format("{0:F}", tisumme1));
            }
            else
            {
                // In this branch the pairs take menge2 from the last field, at index 12 or 11
                // depending on the layout.
                for (int i = 0; i < modiList.Count; i++)
                {
                    var arr = modiList[i].Split('|');
                    tipos = arr[0].Trim();

                    if (arr.Length == 13)
                    {
                        menge2 = arr[12].Trim();
                    }
                    else
                        menge2 = arr[11].Trim();

                    var m2 = int.Parse(menge2);
                    if (m2 != 0)
                    {
                        lstTischPosUmbuchen.Add(tipos + "|" + menge2);
                    }
                }
            }

            return lstTischPosUmbuchen;
        }

        public List<string> BlaetterList
        {
            get { return blList; }
        }
        /// <summary>
        /// Steps back one page of eight and returns false when already on the first page.
        /// </summary>
        public bool PageUp()
        {
            if (aktposition == 0)
                return false;
            else
            {
                aktposition = aktposition - 8;
                blList.Clear();
                for (int i = aktposition; i <= aktposition + 7; i++)
                {
                    blList.Add(modiList[i]);
                }
                return true;
            }
        }
        public bool PageDown()
        {            
            if (!(modiList.Count > 8))
                return false;
            else if (modiList.Count < (aktposition + 8 + 1))
                return false;
            else        
            {
                aktposition = aktposition + 8;
                blList.Clear();
                for (int i = aktposition; i < aktposition + 8 && i < modiList.Count; i++)
                {
                    blList.Add(modiList[i]);
                }
                
                return true;
            }
        }
        /// <summary>
        /// Joins the loaded fields with pipes in this order: tipos, vorz, menge, tiarnr, tiarbez,
        /// tipreis, tibondruck, suvorz, subetrag, tiposhaupt, then timb only when IsMA, then tiart
        /// and menge2. This is the 12- or 13-field layout that the split methods parse.
        /// </summary>
        public string GetNewStringTisch()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(tipos);
            sb.Append("|");
            sb.Append(vorz);
            sb.Append("|");
            sb.Append(menge);
            sb.Append("|");
            sb.Append(tiarnr);
            sb.Append("|");
            sb.Append(tiarbez);
            sb.Append("|");
            sb.Append(tipreis);
            sb.Append("|");
            sb.Append(tibondruck);
            sb.Append("|");
            sb.Append(suvorz);
            sb.Append("|");
            sb.Append(subetrag);
            sb.Append("|");
            sb.Append(tiposhaupt);

            if (IsMA)
            {
                sb.Append("|");
                sb.Append(timb);
            }

            sb.Append("|");
            sb.Append(tiart);
            sb.Append("|");
            sb.Append(menge2);

            return sb.ToString();
        }

        /// <summary>
        /// Shows menge as a whole number with "-" in front when vorz is "-", e.g. "0004" gives "4"
        /// or "-4". Unlike GalvoniaTischPosition.FMenge, a zero shows as "0".
        /// </summary>
        public string FMenge
        {
            get
            {
                // The whole-number part is cut at the last decimal separator of the current
                // culture.
                string menge_ = String.Format("{0:F}", double.Parse(menge));
                string sep = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
                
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
        /// The article number is shown with two decimals, e.g. "0042" gives "42.00".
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
        /// The price is formatted as stored, without the division by 100 used in GetSumme, so "250"
        /// shows as "250.00".
        /// </summary>
        public string FPreis
        {
            get { return String.Format("{0:F}", double.Parse(tipreis)); }
        }
        public string FBonDruck
        {
            get { return tibondruck; }
        }
        public string TiPos
        {
            get { return tipos; }
        }
    }
}
