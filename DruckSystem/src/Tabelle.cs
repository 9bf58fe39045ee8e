/*
 * Holds tables before output: Zelle carries a cell's text and formatting, Tabelle a
 * two-dimensional Zelle grid plus text above and below, line flags and column shares. The grid is
 * passed in directly, built from an object array with an optional header row, or built from rows
 * added by AddKopfzeile and AddZeile, which ZeilenZuZellenKonvertieren must then turn into cells
 * before zellen is used; header rows become bold cells.
 */
using System.Collections.Generic;
using System.Text;

namespace DruckSystem
{
    public class Zelle
    {
        /// <summary>
        /// Shared instance; getArray puts this same object in every slot, so a cell is customized
        /// by assigning a new Zelle rather than changing the one found there.
        /// </summary>
        public static Zelle Dummy = new Zelle();
        public string inhalt;
        public Cairo.Color vgFarbe = DruckAusgabe.Schwarz;
        public Cairo.Color hgFarbe = DruckAusgabe.Weiss;
        public string schrift = "";
        public bool Fettschrift = false;
        public Ausrichtung ausrichtung = Ausrichtung.Links;

        public Zelle()
        {
            inhalt = "";
        }

        public Zelle(string ZellenInhalt)
        {
            // Null content becomes an empty string.
            if (ZellenInhalt == null)
                inhalt = "";
            else
                inhalt = ZellenInhalt;
        }

        public Zelle SetAusrichtung(Ausrichtung aAusrichtung)
        {
            this.ausrichtung = aAusrichtung;
            // Returns the cell itself so calls can be chained.
            return this;

        }
        public static Zelle[,] getArray(int rows, int cols)
        {
            Zelle[,] res = new Zelle[rows, cols];
            for (int i = rows - 1; i >= 0; i--)
            {
                for (int j = cols - 1; j >= 0; j--)
                {
                    res[i, j] = Dummy;
                }
            }
            return res;
        }

    }
    public class Tabelle
    {
        public class Zeile
        {
            public List<string> inhalt = new List<string>();
            public bool header = false;
            public Zeile(params string[] inhalt)
            {
                this.inhalt.AddRange(inhalt);
            }
        }
        public StringBuilder ueberTabelle;     // Text über der Tabelle
        public StringBuilder unterTabelle;     // Text hinter der Tabelle
		public string schriftUeberTabelle;
		public string schriftUnterTabelle;
		public bool ausrichtungUeberTabelleGesetzt = false;
		public bool ausrichtungUnterTabelleGesetzt = false;
		private Ausrichtung ausrichtungUeberTab = Ausrichtung.Links;    // Ausrichtung von Text unter bzw. über der Tabelle
		private Ausrichtung ausrichtungUnterTab = Ausrichtung.Links;    // Ausrichtung von Text unter bzw. über der Tabelle
        public Zelle[,] zellen;
        public Platznutzung platznutzung;
        public bool hasNummerierung = false;
        public bool hasHLines = true;
        public bool hasVLines = true;
        public bool hasHFirst=true;
        public bool hasVFirst=true;
        public bool hasHLast=true;
        public bool hasVLast=true;
		/// <summary>
		/// Anteile der Spaltenbreite an der gesamten zur Verfügung stehenden Breite
		/// </summary>
        public double [] SpaltenAnteile{get;set; }
        /// <summary>
        /// Write-only: sets all six line flags at once.
        /// </summary>
        public bool Trennlinien
        {
            set
            {
                hasHLines=value;
                hasVLines=value;
                hasHFirst=value;
                hasVFirst=value;
                hasHLast=value;
                hasVLast=value;
            }
        }
		/// <summary>
		/// Wert: falls platznutzung kleiner gefordert, breite, höhe und Schriften etwas vergrößern
        /// true :   in Seitenhöhe (und in Seitenbreite) bleiben
		/// </summary>
        public bool NichtTrennen{get;set;}
        /// <summary>
        /// Setting records that the alignment was chosen explicitly.
        /// </summary>
        public Ausrichtung ausrichtungUeberTabelle { set { ausrichtungUeberTabelleGesetzt=true; ausrichtungUeberTab=value; }
                                                                get { return ausrichtungUeberTab; }}
        public Ausrichtung ausrichtungUnterTabelle { set { ausrichtungUnterTabelleGesetzt=true; ausrichtungUnterTab=value; }
                                                                get { return ausrichtungUnterTab; }}
        public Tabelle()
        {
            ueberTabelle = new StringBuilder();
            unterTabelle = new StringBuilder();
        }

        public Tabelle(Zelle[,] zellen)
            : this()
        {
            this.zellen = zellen;
        }

        public Tabelle(string[] ErsteZeile, object[,] zData, int Spalten)
            : this()
		{
			// One extra row for the header; columns are limited by Spalten when positive and by
			// the header length. Example: data 3 x 5, Spalten 4, 3 header names gives a 4 x 3
			// grid.
			int Zeilen = zData.GetLength( 0 );
			int Cols = zData.GetLength( 1 );
			if (Spalten > 0 && Cols > Spalten) Cols = Spalten;
			if (ErsteZeile != null)
            {
				Zeilen += 1;
				Cols = System.Math.Min( Cols, ErsteZeile.Length );
			}
			zellen = new Zelle[Zeilen, Cols];
			int Start = 0;
			if (ErsteZeile != null)
            {
				for (int j = 0; j < Cols; j++)
				{
					zellen[Start, j] = new Zelle( ErsteZeile[j] );
				}
				// Zeilen goes back to the data row count, and Start points to the first row below
				// the header.
				Zeilen -= 1;
				Start += 1;
			}
			for (int i = 0; i < Zeilen; i++)
            {
				for (int j = 0; j < Cols ; j++)
				{
					zellen[Start, j] = new Zelle( Utils.Tools.o2s( zData[i, j] ) );
				}
				Start += 1;
			}
		}
        public Tabelle(string[] ErsteZeile, object[,] zData)
            : this(ErsteZeile, zData , 0)
        {
        }

        public Tabelle(object[,] zData)
            : this(null, zData, 0)
        {
        }
        /// <summary>
        /// Tabelle erstellen, bei der die einzelnen zeilen spaltenweise hinzugefügt werden
        ///             Anteile an der Gesamtbreite;     erstelle Speicher, wenn Anzahl Spalten in anteile und Aufrufparameter-Array bekannt ist
        /// </summary>
        /// <param name="spaltenAnteile"></param>
        public Tabelle(params double[] spaltenAnteile)
            : this()
        {
            SpaltenAnteile=spaltenAnteile;
        }
        public void AddKopfzeile(params string[]bez)
        {
            Zeile z = new Zeile(bez);
            z.header = true;
            zeilen.Add(z );
        }
        public void AddZeile(params string[] inhalt)
        {
            zeilen.Add(new Zeile(inhalt));
        }
        public bool ZeilenHinzugefuegt{get{return zeilen.Count>0;}}
        private List<Zeile> zeilen=new List<Zeile>();
        public void ZeilenZuZellenKonvertieren()
        {
            // Requires at least one row; the column count comes from the first row, so no later
            // row may be longer, and shorter rows leave null cells.
            zellen=new Zelle[zeilen.Count,zeilen[0].inhalt.Count];
            for (int i = 0; i < zeilen.Count; i++)
            {
                Zeile z = zeilen[i];
                for (int j = 0; j < z.inhalt.Count; j++)
                {
                    Zelle zz = new Zelle(z.inhalt[j]);
                    zz.Fettschrift = z.header;
                    zellen[i, j] = zz;
                }
            }

        }
    }
}
