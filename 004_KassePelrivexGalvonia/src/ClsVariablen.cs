/*
 * Holds process-wide settings and shared objects in static fields, plus helpers that build
 * directory paths from Path and PathOM. The derived paths take everything in PathOM up to its last
 * backslash, its parent directory, and append a subfolder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace KassePelrivexGalvonia
{
    public class clsVariablen
    {
        public static string Path;
        public static string PathOM;
        public static string Workstation;
        public static bool DoNotCheckKasseStart;
        public static bool schweiz;
        public static string OMLetzteKarte;
        public static string OMLetzteBeilagenKarte;
        public static bool ArtikelNichtVorhanden = false;
        public static List<string> HeaderList;
        public static List<GalvoniaBonierung> KontrollListe;
        public static Hashtable saveInstFile;
        public static bool UseMrtReport = false;
        public static string _GalvoniaIniFileName = string.Empty;
        public static bool useOrdercardReader = false;

        public static bool ShowDboxRedispAlt;

        public static bool readLegicDataSegment;

        public static bool oldVersion;

        public static Hashtable saveLastInst;

        public static int printerHandle;
        public static Hashtable hashPrinterHandles;
        public static Hashtable hashPrinterSNR;

        public static frmOM frmOM;

        public static bool setGetStringInMessageBox = false;

        public static bool showTischplan;

        public static string GetPath
        {
            get
            {
                // Path must be set before first use, because a null value makes Length throw. An
                // empty value falls back to the current directory; either result ends in a
                // backslash.
                if (clsVariablen.Path.Length > 0)
                {
                    return clsVariablen.Path + "\\";
                }
                return System.Environment.CurrentDirectory + "\\";

            }
        }
        public static string GetPathOM
        {
            get
            {
                if (clsVariablen.PathOM.Length > 0)
                {
                    return clsVariablen.PathOM + "\\";
                }
                return System.Environment.CurrentDirectory + "\\";

            }
        }
        public static string GetPathOfWS(string ws)
        {
            // For PathOM "C:\Kasse\OM" and ws "3" this gives "C:\Kasse\WS3\". Without any
            // backslash in PathOM the prefix is empty, and the result "WS3\" is relative.
            return clsVariablen.PathOM.Substring(0, clsVariablen.PathOM.LastIndexOf("\\") + 1) + "WS" + ws + "\\";
        }
        /// <summary>
        /// For PathOM "C:\Kasse\OM" this returns "C:\Kasse" or "C:\Kasse\". Without a backslash in
        /// PathOM, the first form throws because its length is -1, and the second returns an empty
        /// string.
        /// </summary>
        public static string GetPathOfKasse(bool withoutDirDelimiter)
        {
            if (withoutDirDelimiter)
                return clsVariablen.PathOM.Substring(0, clsVariablen.PathOM.LastIndexOf("\\"));
            else
                return clsVariablen.PathOM.Substring(0, clsVariablen.PathOM.LastIndexOf("\\")+1);
        }
        public static string GetPathOfSign()
        {
            // For PathOM "C:\Kasse\OM" this gives "C:\Kasse\SIGN\".
            return clsVariablen.PathOM.Substring(0, clsVariablen.PathOM.LastIndexOf("\\") + 1) + "SIGN\\";
        }
    }
}
