using Cairo;
using System;


namespace DruckSystem
{
    // Interface für SeitenMerker
    public interface Ausgabe
    {
        void DrawText(SchriftDefinition Font, bool Senkrecht, Color Farbe,
            double x, double y, double Breite, double Hoehe,
            String Text);

        void DrawText(SchriftDefinition Font, bool Senkrecht, Color Farbe,
            double x, double y, double Breite, double Hoehe,
            double cLeft, double cRicht, double cTop, double cBotton,
            String Text);

        void DrawLine(double x, double y,
            double dx, double dy,
            double wd, Color Farbe);

        void DrawRect(double x, double y,
            double dx, double dy,
            Color Farbe);

        /// <summary>
        /// callerDispose says who frees the surface. Cached surfaces are passed with true so the
        /// page does not dispose them.
        /// </summary>
        void DrawImage(ImageSurface im, double x, double y, double w, double h, bool callerDispose = true);

        void DrawEMF(byte[] bEMF, double x, double y, double w, double h);

        /// <summary>
        /// Plays a whole page metafile at the given page size, unlike DrawEMF, which places it into
        /// a box.
        /// </summary>
        void DrawEMFPage(byte[] bEMF, double w, double h);
    }

    public enum Ausrichtung
    {
        Links = 0,
        Rechts = 1,
        Zentriert = 2
    }

    public enum Platznutzung
    {
        gleich = 0,                     // alle Werte auf gleiche Größe, sonst rel. Breite Spalten
        laengstesVerkl = 1,             // die längsten Zeilen verkleinern
        alleVerkl = 2,                  // alle verkleinern
        homogen = 3,                    // homogene Zeilenabstände (WPF und PDF ...)
        homogenAutomatisch = 4,         // homogene Zeilenabstände falls erreichbar
        keinUmbruch = 5,                // nie Umbruch - auf teiltransparentem Papier bzw Folgeblatt
        seiteFuellen = 6,               // Schrift immer seitenfüllend, spaltenweise
        seiteFuellenLetzteSpalte = 7,   // Schrift immer seitenfüllend, nur letzte Spalte
        manuell = 8,                    // andere Größen verwenden
    }

    /// <summary>
    /// Values identify recorded item kinds and should keep their numbers.
    /// </summary>
    public enum PageItemType
    {
        Text = 1,
        Line = 2,
        Rect = 3,
        Image = 4,
        EMF = 5,
        Font = 6,
        ClipText = 7
    }

    public enum DruckStil
    {
        tabellen = 0,   // Standard: Tabellen
        text = 1,       // Textseiten ohne Tabellen
    }

    public enum AusgabeZiel
    {
        Druck = 0,
        Vorschau = 1,
        PDFDatei = 2,
        HTMLDatei = 3,
        DruckVorschau = Vorschau,
        PdfVorschau = PDFDatei,
        PDF = PDFDatei
    }

    public delegate void DruckAusführung(DruckAusgabe ds); // zum Erzeugen einer beliebigen Ausgabe
    /// <summary>
    /// mf is passed by ref so a post processor can replace the page object as well as change it.
    /// </summary>
    public delegate void PostProcessor(DruckAusgabe da, ref MetaFile mf, int PageNum, int PageMax); // zum Bearbeiten eines Seitenobjektes
    public delegate void TitelAusgabe(DruckAusgabe da); // zum Erzeugen einer Titelseite im Kontext des Druckers

}
