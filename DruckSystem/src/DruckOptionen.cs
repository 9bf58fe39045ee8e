/*
 * Holds the print settings a caller hands in (pages, orientation, paper, margins, fonts, output
 * target and file names) and converts them to one pipe-separated string and back. GetString writes
 * a fixed sequence of fields, and PutString reads them in the same order, so the two must change
 * together. New fields belong at the end so that shorter strings still read correctly. Clone
 * relies on this round trip. SetPaperSize picks the nearest A size and passes it to SetPaper,
 * which stores portrait dimensions and leaves orientation to Querdruck.
 */
using System;
using System.Linq;
using System.Text;
using Utils;

namespace DruckSystem
{
    public sealed class DruckOptionen
    {
        // PUBLIC
        #region - - - - - - Druck Optionen nach Aussen - - - - - -

        public bool EinzelSeiten = false; // Einzelseiten oder Serie?
        public bool EinzelSeitenVerfügbar = true; // EinzelSeiten als Option anbieten oder fix!
        //==========|
        public string ExportName;
        public bool ExportVerfügbar = false;
        //==========|
        public bool SenkrechteKöpfe = false; // selbsterklärend...

        public bool SenkrechteKöpfeVerfügbar;
        public bool Querdruck = false; // Papier Querformat? ====| für DruckAufruf
        public bool QuerdruckVerfuegbar = true; // Soll Querdruck anwählbar sein
        public string PapierFormat = "A4";
        //==========|
        public double PapierBreite = 210;
        public double PapierHoehe = 297;
        //==========|
        public bool PapierFormatVerfuegbar = true;

        /// <summary>
        /// These initializers copy StandardSchrift at construction, so changing that static later
        /// affects only objects created afterwards.
        /// </summary>
        public string SchriftName = StandardSchrift; // Schriftart für alle Drucke
        public string SchriftName2 = StandardSchrift;
        public AusgabeZiel Ziel; // Vorschau, Export oder Drucken
        //==========|
        public double Rand_Oben = 10d; // In mm
        public double Rand_Unten = 10d; // In mm
        public double Rand_Links = 10d; // In mm
        public double Rand_Rechts = 10d; // In mm
        public double Rand_HeftRand = 0d; // In mm
        public bool RandVerfuegbar = true;
        //==========|
        public bool HatSchrift1 = true;
        public bool HatSchrift2 = false;
        //==========|
        public string DateiName = "";

        public bool HatHTML = false;

        #endregion - - - - - - Druck Optionen nach Aussen - - - - - -


        public static string StandardSchrift = "Arial 12"; // Standard für DruckAufruf Optionen

        public DruckOptionen()
        {
        }

        /// <summary>
        /// A null or whitespace string leaves every field at its default, because PutString returns
        /// at once.
        /// </summary>
        public DruckOptionen(string s) : this()
        {
            PutString(s);
        }

        //-------------------------------------------------------------------------------------------- SeitengruppenMoeglich
        public static bool SeitengruppenMoeglich
        {
            get
            {
                return !Tools.isBroadway;
            }
        }

        private bool mitSeitengruppen;
        //-------------------------------------------------------------------------------------------- MitSeitengruppen
        public bool MitSeitengruppen
        {
            get { return mitSeitengruppen; }
            // A requested true is kept only if SeitengruppenMoeglich holds at the moment of
            // assignment; otherwise false is stored.
            set { mitSeitengruppen = value && SeitengruppenMoeglich; }
        }


        //-------------------------------------------------------------------------------------------- GetString
        public string GetString()
        {
            StringBuilder x = new StringBuilder();

            // Writes twenty fields, each followed by '|', so splitting the result yields a
            // trailing empty element that PutString never reads. Booleans become '1' or '0'.
            // MitSeitengruppen, HatSchrift1/2, HatHTML and the availability flags other than
            // PapierFormatVerfuegbar and ExportVerfügbar are not written.
            x.Append(EinzelSeiten ? '1' : '0').Append('|');
            x.Append(Querdruck ? '1' : '0').Append('|');
            // Ziel is stored as three separate flags; a target other than these three writes all
            // of them as '0', which PutString reads back as Druck.
            x.Append(Ziel == AusgabeZiel.Vorschau ? '1' : '0').Append('|');
            x.Append(Ziel == AusgabeZiel.PDFDatei ? '1' : '0').Append('|');
            // Text values must not contain '|', since PutString splits on it and every later field
            // would shift.
            x.Append(DateiName).Append('|');
            x.Append(PapierFormat).Append('|');
            x.Append(PapierBreite.ToString()).Append('|');
            x.Append(PapierHoehe.ToString()).Append('|');
            x.Append(Rand_Oben.ToString()).Append('|');
            x.Append(Rand_Unten.ToString()).Append('|');
            x.Append(Rand_Links.ToString()).Append('|');
            x.Append(Rand_Rechts.ToString()).Append('|');
            x.Append(Rand_HeftRand.ToString()).Append('|');
            x.Append(SchriftName).Append('|');
            x.Append(SenkrechteKöpfe ? '1' : '0').Append('|');
            x.Append(Ziel == AusgabeZiel.HTMLDatei ? '1' : '0').Append('|');
            x.Append(SchriftName2).Append('|');
            x.Append(PapierFormatVerfuegbar ? '1' : '0').Append('|');
            x.Append(ExportVerfügbar ? '1' : '0').Append('|');
            // A null ExportName appends nothing, so it comes back as an empty string.
            x.Append(ExportName).Append('|');

            return x.ToString();
        }

        public void PutString(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return;

            string[] a = s.Split('|');
            // b is the read position. A field is read only while b is inside the array, so a
            // shorter string sets the leading fields and leaves the rest unchanged. For example,
            // "1|0" sets EinzelSeiten true and Querdruck false, though Ziel is still recomputed as
            // Druck.
            int b = 0;
            bool Vorschau = false;
            bool PDF = false;
            bool HTML = false;

            // Only the exact text "1" counts as true.
            if (b < a.Length) EinzelSeiten = (a[b++] == "1");
            if (b < a.Length) Querdruck = (a[b++] == "1");
            if (b < a.Length) Vorschau = (a[b++] == "1");
            if (b < a.Length) PDF = (a[b++] == "1");
            if (b < a.Length) DateiName = a[b++];
            if (b < a.Length) PapierFormat = a[b++];
            if (b < a.Length) PapierBreite = Tools.Str2Float(a[b++], false);
            if (b < a.Length) PapierHoehe = Tools.Str2Float(a[b++], false);
            if (b < a.Length) Rand_Oben = Tools.Str2Float(a[b++], false);
            if (b < a.Length) Rand_Unten = Tools.Str2Float(a[b++], false);
            if (b < a.Length) Rand_Links = Tools.Str2Float(a[b++], false);
            if (b < a.Length) Rand_Rechts = Tools.Str2Float(a[b++], false);
            if (b < a.Length) Rand_HeftRand = Tools.Str2Float(a[b++], false);
            if (b < a.Length) SchriftName = a[b++];
            if (b < a.Length) SenkrechteKöpfe = (a[b++] == "1");
            if (b < a.Length) HTML = (a[b++] == "1");
            if (b < a.Length) SchriftName2 = a[b++];
            if (b < a.Length) PapierFormatVerfuegbar = (a[b++] == "1");
            if (b < a.Length) ExportVerfügbar = (a[b++] == "1");
            if (b < a.Length) ExportName = a[b++];

            // HTML takes precedence over PDF, PDF over preview, and with no flag set the target is
            // Druck.
            if (HTML) Ziel = AusgabeZiel.HTMLDatei;
            else if (PDF) Ziel = AusgabeZiel.PDFDatei;
            else if (Vorschau) Ziel = AusgabeZiel.Vorschau;
            else Ziel = AusgabeZiel.Druck;

            //Schriften?
            if (string.IsNullOrWhiteSpace(SchriftName))
                SchriftName = StandardSchrift;

            // This runs after the first font's fallback, so a blank second font takes the already
            // resolved first font name.
            if (string.IsNullOrWhiteSpace(SchriftName2))
                SchriftName2 = SchriftName;
        }

        /// <summary>
        /// Only the fields GetString writes are carried over; the copy's other fields, such as
        /// MitSeitengruppen or QuerdruckVerfuegbar, keep their constructor defaults.
        /// </summary>
        public DruckOptionen Clone()
        {
            DruckOptionen x = new DruckOptionen();
            x.PutString(GetString());
            return x;
        }

        private double sqr(double d)
        {
            return d * d;
        }

        //-------------------------------------------------------------------------------------------- SetPaperSize
        public void SetPaperSize(double Breite, double Hoehe)
        {
            // Compares squared distances to A6 portrait through A0 landscape, starting from A6
            // portrait, and keeps the smallest. A strict < lets an exact tie keep the earlier
            // candidate. Example: 300 × 212 is 9 + 4 = 13 from A4 landscape (297 × 210), the
            // smallest distance, so the result is "A4" with Querdruck true.
            string fName = "A6";
            double z1 = sqr(Breite - 105) + sqr(Hoehe - 148);
            double z2 = sqr(Breite - 148) + sqr(Hoehe - 210);

            // Each winning candidate sets Querdruck, but if A6 stays closest, Querdruck keeps its
            // previous value.
            if (z2 < z1) { fName = "A5"; Querdruck = false; z1 = z2; }
            z2 = sqr(Breite - 210) + sqr(Hoehe - 148);
            if (z2 < z1) { fName = "A5"; Querdruck = true; z1 = z2; }
            z2 = sqr(Breite - 210) + sqr(Hoehe - 297);
            if (z2 < z1) { fName = "A4"; Querdruck = false; z1 = z2; }
            z2 = sqr(Breite - 297) + sqr(Hoehe - 210);
            if (z2 < z1) { fName = "A4"; Querdruck = true; z1 = z2; }
            z2 = sqr(Breite - 297) + sqr(Hoehe - 420);
            if (z2 < z1) { fName = "A3"; Querdruck = false; z1 = z2; }
            z2 = sqr(Breite - 420) + sqr(Hoehe - 297);
            if (z2 < z1) { fName = "A3"; Querdruck = true; z1 = z2; }

            z2 = sqr(Breite - 420) + sqr(Hoehe - 594);
            if (z2 < z1) { fName = "A2"; Querdruck = false; z1 = z2; }
            z2 = sqr(Breite - 594) + sqr(Hoehe - 420);
            if (z2 < z1) { fName = "A2"; Querdruck = true; z1 = z2; }
            z2 = sqr(Breite - 594) + sqr(Hoehe - 841);
            if (z2 < z1) { fName = "A1"; Querdruck = false; z1 = z2; }
            z2 = sqr(Breite - 841) + sqr(Hoehe - 594);
            if (z2 < z1) { fName = "A1"; Querdruck = true; z1 = z2; }
            z2 = sqr(Breite - 841) + sqr(Hoehe - 1189);
            if (z2 < z1) { fName = "A0"; Querdruck = false; z1 = z2; }
            z2 = sqr(Breite - 1189) + sqr(Hoehe - 841);
            if (z2 < z1) { fName = "A0"; Querdruck = true; z1 = z2; }

            // SetPaper stores portrait dimensions, so 300 × 212 ends as PapierBreite 210 and
            // PapierHoehe 297, with the orientation only in Querdruck.
            SetPaper(fName);
        }

        //-------------------------------------------------------------------------------------------- SetPaper
        public void SetPaper(string fName)
        {
            // The name is stored even when no case matches, and the dimensions then stay
            // unchanged. Matching is case-sensitive, so "a4" is not recognised.
            PapierFormat = fName;

            // Einstellungen aus Papierformat
            switch (fName)
            {
                case "A0":
                    PapierBreite = 841;
                    PapierHoehe = 1189;
                    break;
                case "A1":
                    PapierBreite = 594;
                    PapierHoehe = 841;
                    break;
                case "A2":
                    PapierBreite = 420;
                    PapierHoehe = 594;
                    break;
                case "A3":
                    PapierBreite = 297;
                    PapierHoehe = 420;
                    break;
                case "A4":
                    PapierBreite = 210;
                    PapierHoehe = 297;
                    break;
                case "A5":
                    PapierBreite = 148;
                    PapierHoehe = 210;
                    break;
                case "A6":
                    PapierBreite = 105;
                    PapierHoehe = 148;
                    break;
            }
        }
    } // DruckOptionen
} // DruckSystem
