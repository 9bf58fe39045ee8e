/*
 * Collects the output of a report generator as page metafiles and writes them out as a PDF file, a
 * set of PDF files per page group, an HTML file, or a serialized byte block. DruckAusführen stores
 * the generator delegate, calls Vorbereitung to clamp the margins, compute paper sizes in points
 * and create fresh page lists, and then calls Abschluss, which dispatches on dOpt.Ziel. The PDF
 * and HTML paths set up a Cairo context with KontextEinrichten and invoke the generator, which
 * feeds parts into Dump. Dump stacks parts vertically into CurPage, and Eject cuts CurPage into
 * tiles the size of the printable area, storing them in AusgabeSeiten with a page-number and
 * background overlay at the same index in AusgabeZusatz. SeiteAusgeben later plots one stored page
 * with optional rotation and a watermark, and fonts are shared through fontCache and fontIDX.
 */
using Cairo;
using System;
using System.Collections.Generic;
using System.IO;
using Utils;
using Path = System.IO.Path;

namespace DruckSystem
{
    /// <summary>
    /// Die Klasse kapselt einen Druckauftrag (Instanz des Druckreports)
    /// </summary>
    public sealed class DruckAusgabe :IDisposable
    {
        /// <summary>
        /// Die Schriftendefinitionen muessen ein IDisposable-Interface anbieten
        /// Muss durch generieren des Druckreports befuellt werden
        /// </summary>
        public List<IDisposable> DisposeList = new List<IDisposable>() ;

        /// <summary>
        /// Die globalen Optionen aus dem Builder
        /// </summary>
        public DruckOptionen dOpt = null ;

        /// <summary>
        /// Generator delegate set by DruckAusführen; PDFAusgabe and HTMLAusgabe invoke it with ?.,
        /// so a null value just produces no content.
        /// </summary>
        private DruckAusführung da = null ;
        /// <summary>
        /// Non-null only while HTMLAusgabe runs; Dump and the NewTeil, NewList and NewTab factories
        /// check it to switch between HTML and page output.
        /// </summary>
        private StreamWriter html = null ;
        /// <summary>
        /// Set at the start of HTML output and cleared by the first Dump, so TitelGenerator runs
        /// exactly once, before the first HTML part.
        /// </summary>
        private bool HTMLTitel = false ;
        public bool MitAuswahl = true ;
        /// <summary>
        /// SeiteAusgeben asks SeiteGedreht only when this is set; otherwise every page is drawn
        /// unrotated.
        /// </summary>
        public bool MitAutoRotation = false ;
        /// <summary>
        /// When true, the private PDFAusgabe enlarges the paper to fit the largest stored page;
        /// Meta2PDF turns it on.
        /// </summary>
        public bool PDFGrößeAnpassen = false ;

        /// <summary>
        /// Colour and font of the page number; Eject draws numbers only when SeitenNummer_Font is
        /// non-null.
        /// </summary>
        public Color SeitenNummer_fg ;
        public SchriftDefinition SeitenNummer_Font = null ;
        /// <summary>
        /// Schriftforderungen (um mehrfach benutzte Schriften nicht mehrfach aufbauen zu muessen)
        /// Index: Stringversion der gesamten Schriftdefinition
        /// </summary>
        public Dictionary<string , SchriftDefinition> fontCache = new Dictionary<string , SchriftDefinition>() ;

        /// <summary>
        /// Schriftforderungen verkettet in Reihenfolge ihrer Spezifierung
        /// </summary>
        public Set<SchriftDefinition> fontIDX = new Set<SchriftDefinition>() ;

        public double ZeilenAbstand = 1 ;

        /// <summary>
        /// Printable width and height in points (1/72 inch), i.e. the paper size minus the margins,
        /// recomputed by PapierGroesseAktualisieren.
        /// </summary>
        public double SeitenBreite ;
        public double SeitenHoehe ;
        /// <summary>
        /// Binding margin in points; Dump uses it as the left inset of every part and line.
        /// </summary>
        public double HeftRand ;
        /// <summary>
        /// Paper size in points, already swapped for landscape printing.
        /// </summary>
        public double PapierBreite ;
        public double PapierHoehe ;
        /// <summary>
        /// Page-number anchor in page coordinates; Eject interprets the x value according to
        /// SeitenNummer_Ausrichtung.
        /// </summary>
        public double SeitenNummer_xPos = 0 ;
        public double SeitenNummer_yPos = 0 ;

        public Ausrichtung SeitenNummer_Ausrichtung = Ausrichtung.Zentriert ;
        /// <summary>
        /// Both are refetched by name on every KontextEinrichten, from dOpt.SchriftName and
        /// dOpt.SchriftName2.
        /// </summary>
        public SchriftDefinition fNormal ;
        public SchriftDefinition fSchrift2 ;
        /// <summary>
        /// Snapshot of the transform after DPI scaling and margin translation; SeiteAusgeben starts
        /// every page from it, so rotations of earlier pages do not accumulate.
        /// </summary>
        private Matrix NormalMatrix ;

        /// <summary>
        /// Shared fallback options; Vorbereitung adopts this same instance when dOpt is null, so
        /// its margin scaling is then applied to it, whereas Meta2PDF works on a clone.
        /// </summary>
        public static DruckOptionen stdOpt = new DruckOptionen() ;

        /// <summary>
        /// Ausgabeobjekt in fpGui-Versionen
        /// </summary>
        public Context cc ;

        /// <summary>
        /// Referenz auf Funktion, welche beim Anlegen einer neuen Druckseite
        /// (bzw. zu Beginn der HTML-Ausgabe) den Titel ausgibt
        /// </summary>
        public TitelAusgabe TitelGenerator ;

        /// <summary>
        /// Referenz auf Nachbearbeitungsroutine, welche fertigen Druck manipulieren kann
        /// </summary>
        public PostProcessor SeitenProc ;

        /// <summary>
        /// Referenz auf Nachbearbeitungsroutine, welche der Zusatz-Ausgabe manipulieren kann
        /// </summary>
        public PostProcessor ZusatzProc ;

        /// <summary>
        /// Content of the current logical page, which may be larger than one sheet; Eject cuts it
        /// into sheets and then resets it to null.
        /// </summary>
        public MetaFile CurPage = null ;
        /// <summary>
        /// Background gathered by DatenFix; Eject merges it into the overlay of the first sheet it
        /// emits and then clears it.
        /// </summary>
        public MetaFile CurBG = null ;
        /// <summary>
        /// Vertical write position in points inside CurPage, where Dump places the next part.
        /// </summary>
        public double vPos = 0 ;
        /// <summary>
        /// Number given to the next emitted sheet; Eject increments it once per vertical step.
        /// </summary>
        public int SeitenNummer = 1 ;

        private const string DemoSchrift = "Arial" ;
        private const double DemoSchriftGroesse = 70 ;
        private const string DemoText = "M U S T E R" ;
        /// <summary>
        /// When true, SeiteAusgeben draws a diagonal text watermark on every page.
        /// </summary>
        public static bool DemoKennung = true ; // true, Generator muss abgeschaltet werden
        public static Color Schwarz = new Color(0, 0, 0) ;
        public static Color Weiss = new Color(1, 1, 1) ;
        public static Color Rot = new Color(1, 0, 0) ;

        // Liste zur Ausgabe, formatiert
        private class MetaFileList
        {
            /// <summary>
            /// A named, contiguous index range VonIndex..BisIndex into listGes; its name becomes
            /// the PDF file name when page groups are written separately.
            /// </summary>
            public class Gruppe
            {
                private MetaFileList mfList ;

                public Gruppe(MetaFileList mfList , int vonIndex)
                {
                    this.mfList = mfList ;
                    VonIndex = vonIndex ;
                }

                /// <summary>
                /// Copies a group from another list and shifts both bounds; for example, a group
                /// 0..2 appended after 5 existing pages becomes 5..7.
                /// </summary>
                public Gruppe(MetaFileList mfList , Gruppe gruppe , int verschiebung)
                {
                    this.mfList = mfList ;
                    Bez = gruppe.Bez ;
                    VonIndex = gruppe.VonIndex + verschiebung ;
                    BisIndex = gruppe.BisIndex + verschiebung ;
                }

                public string Bez { get ; set ; }
                /// <summary>
                /// The getters are private, so the bounds leave the group only through GetDaten,
                /// which validates them.
                /// </summary>
                public int VonIndex { private get ; set ; }
                public int BisIndex { private get ; set ; }

                /// <summary>
                /// Looks for an unused file name and validates the range. For Bez "Rechnung", the
                /// candidates are Rechnung.pdf, then Rechnung1.pdf, Rechnung2.pdf and so on until
                /// one does not exist; an empty name uses "_". It returns false when the range lies
                /// outside the list or is empty, so the caller skips that group.
                /// </summary>
                public bool GetDaten(string ordner , out FileInfo fi , out int vonIndex , out int bisIndex)
                {
                    int idx = 0 ;
                    string bez = Bez ;
                    if(string.IsNullOrEmpty(bez))
                        bez = "_" ;

                    do
                    {
                        string fn = Path.Combine(ordner , bez) ;
                        // The first candidate carries no number; the counter is appended only from
                        // the second try on.
                        if(idx > 0)
                            fn += idx.ToString() ;

                        idx++ ;
                        fn = Path.ChangeExtension(fn , ".pdf") ;
                        fi = new FileInfo(fn) ;
                    } while(fi.Exists) ;

                    vonIndex = VonIndex ;
                    bisIndex = BisIndex ;
                    // A group opened by AddGruppe and closed without any page gets BisIndex =
                    // VonIndex - 1, so it fails the vonIndex <= bisIndex check.
                    return vonIndex >= 0 && vonIndex < mfList.listGes.Count
                                         && vonIndex <= bisIndex
                                         && bisIndex >= 0 && bisIndex < mfList.listGes.Count ;
                }
            }

            /// <summary>
            /// Group currently being extended; UpdateAktGruppe moves its end to the last list
            /// index.
            /// </summary>
            private Gruppe aktGruppe ;
            private List<MetaFile> listGes = new List<MetaFile>() ;
            private List<Gruppe> listGruppen = new List<Gruppe>() ;
            public MetaFileList() { }

            public int Count { get { return listGes.Count ; } }
            public Gruppe[] Gruppen { get { return listGruppen.ToArray() ; } }

            public MetaFile this[int index]
            {
                get { return listGes[index] ; }
                set { listGes[index] = value ; }
            }

            /// <summary>
            /// Only the upper bound is clamped to the list size; iVon must already be non-negative.
            /// </summary>
            public List<MetaFile> Get(int iVon , int iBis)
            {
                List<MetaFile> result = new List<MetaFile>() ;
                for(int i = iVon ; i <= iBis && i < listGes.Count ; i++)
                {
                    result.Add(listGes[i]) ;
                }

                return result ;
            }

            /// <summary>
            /// After every append, the end of the current group moves to the new last index; the
            /// first page also creates an implicit unnamed group starting at 0.
            /// </summary>
            public void Add(MetaFile item)
            {
                listGes.Add(item) ;
                UpdateAktGruppe() ;
            }

            /// <summary>
            /// UpdateAktGruppe runs before appending, so the current group ends at the old last
            /// index. The copied groups are then shifted by startIndex to point into the combined
            /// list. aktGruppe stays unchanged, so a later Add would stretch it over the appended
            /// pages.
            /// </summary>
            public void AddRange(MetaFileList mfList)
            {
                int startIndex = listGes.Count ;
                UpdateAktGruppe() ;
                listGes.AddRange(mfList.listGes) ;
                foreach(Gruppe gruppe in mfList.Gruppen)
                {
                    listGruppen.Add(new Gruppe(this , gruppe , startIndex)) ;
                }
            }

            /// <summary>
            /// Clearing also drops all groups and the current group, so the next Add starts a fresh
            /// implicit group at 0.
            /// </summary>
            public void Clear()
            {
                listGes.Clear() ;
                listGruppen.Clear() ;
                aktGruppe = null ;
            }

            /// <summary>
            /// Closes the previous group at the current end and opens a new one at the next page
            /// index; a null or empty name keeps Bez null, which GetDaten turns into "_".
            /// </summary>
            public void AddGruppe(string bez = null)
            {
                UpdateAktGruppe() ;
                aktGruppe = new Gruppe(this , listGes.Count) ;
                if(!string.IsNullOrEmpty(bez))
                    aktGruppe.Bez = bez ;

                listGruppen.Add(aktGruppe) ;
            }

            /// <summary>
            /// Forces an implicit group even on an empty list, with BisIndex -1, so a name can be
            /// given before any page exists.
            /// </summary>
            public void SetAktGruppeBez(string bez)
            {
                UpdateAktGruppe(true) ;
                aktGruppe.Bez = bez ;
            }

            /// <summary>
            /// On an empty list without force it does nothing, so the implicit group is only
            /// created once a page arrives.
            /// </summary>
            private void UpdateAktGruppe(bool force = false)
            {
                if(listGes.Count == 0 && !force)
                    return ;

                if(aktGruppe == null)
                {
                    aktGruppe = new Gruppe(this , 0) ;
                    listGruppen.Add(aktGruppe) ;
                }

                aktGruppe.BisIndex = listGes.Count - 1 ;
            }
        }

        /// <summary>
        /// Emitted sheets; null until Vorbereitung runs, which MetaBlockDrucken checks.
        /// </summary>
        private MetaFileList AusgabeSeiten ;
        /// <summary>
        /// Side buffer used by SeitenSpeicherLöschen and SeitenReaktivieren.
        /// </summary>
        private MetaFileList AusgabeSeiten2 ;
        /// <summary>
        /// Overlay per sheet (page number and background) at the same index as AusgabeSeiten;
        /// entries may be null, and pages added through AddPage or MetaBlockDrucken have no entry
        /// here.
        /// </summary>
        private List<MetaFile> AusgabeZusatz ;
        private List<MetaFile> AusgabeZusatz2 ;

        // Druck mit Standardeinstellungen (inkl. OptionsDialog bei Hardcopy)
        public bool DruckAusführen(DruckAusführung da , bool OptionsDialog , string JobName)
        {
            // Shorthand that enables the closing message and the print dialog.
            return DruckAusführen(da , OptionsDialog , true , JobName, true) ;
        }

        public bool DruckAusführen(DruckAusführung da , bool OptionsDialog , bool AbschlussMeldung , string JobName,bool DruckDialogAnzeigen = true)
        {
            // The delegate has to be stored before Abschluss, because the output methods invoke it
            // when no pages exist yet.
            this.da = da ;
            if(!Vorbereitung(OptionsDialog))
                return false ;

            Abschluss(AbschlussMeldung , JobName , DruckDialogAnzeigen) ;
            return true ;
        }

        /// <summary>
        /// Disposes in reverse order of registration, so in InitDummySurface the Context is
        /// released before its PdfSurface; clearing the list makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            for(int i = (DisposeList.Count - 1) ; i >= 0 ; i--)
            {
                // Disposable-Objekt entsorgen
                DisposeList[i].Dispose() ;
            }

            DisposeList.Clear() ;
        }
        ~DruckAusgabe() { Dispose() ; }

        // Schrift generieren ohne Referenz (wird nicht im Schriftencache abgelegt)
        public SchriftDefinition GetFont(string fName , double fSize , bool Fett = false , bool Kursiv = false ,
                                         bool Unterstrichen = false , bool Durchgestrichen = false)
        {
            // The key joins all six attributes with '|', so bold 10-point Arial gives
            // "Arial|10|True|False|False|False". A newly built font is stored neither in fontCache
            // nor in fontIDX, so FontValid would reject it.
            string fKey = string.Format("{0}|{1}|{2}|{3}|{4}|{5}" , fName , fSize , Fett , Kursiv , Unterstrichen , Durchgestrichen) ;
            if(!fontCache.TryGetValue(fKey , out SchriftDefinition result))
            {
                result = new SchriftDefinition(this , fName , fSize , true , Kursiv , Fett , Unterstrichen , Durchgestrichen) ;
            }

            // Every font handed out, cached or new, is re-initialised against this output before
            // use.
            result.ReInit(false , this) ;
            return result ;
        }

        // Referenz holen
        public SchriftDefinition GetFont(string fName)
        {
            // The whole string is the key; the first request creates the font and registers it in
            // both fontCache and fontIDX in request order, and later requests return the same
            // instance.
            if(!fontCache.TryGetValue(fName , out SchriftDefinition result))
            {
                result = new SchriftDefinition(this , fName) ;
                fontCache[fName] = result ;
                fontIDX.Add(result) ;
            }

            result.ReInit(false , this) ;
            return result ;
        }

        /// <summary>
        /// Only instances registered through GetFont(string) pass this check.
        /// </summary>
        public void FontValid(SchriftDefinition font)
        {
            if(!fontIDX.Contains(font))
                throw new Exception("Ungültige Schrioftdefinition") ;
        }

        // generische Druckvorbereitungsroutine
        public bool Vorbereitung(bool OptionsDialog)
        {
            // falls noch nicht gesetzt keine Optionen vom Berichtsgenerator verfuegbar
            if(dOpt == null)
                dOpt = stdOpt ;

            // Schaltfunktion zur automatischen Werteanpassung
            double Hsumme = dOpt.Rand_Links + dOpt.Rand_Rechts + dOpt.Rand_HeftRand ;
            // Landscape swaps the axes, so the paper height is the horizontal extent. If the
            // horizontal margins leave less than 50 mm, all three are scaled so that exactly 50 mm
            // remain. For example, 210 mm width with 100 + 80 + 20 mm margins gives f = 160 / 200
            // = 0.8, so the margins become 80 + 64 + 16 = 160 mm.
            double Realwert = dOpt.Querdruck ? dOpt.PapierHoehe : dOpt.PapierBreite ;
            if(Hsumme > 0 && Realwert - Hsumme < 50)
            {
                double f = (Realwert - 50) / Hsumme ;
                dOpt.Rand_Links *= f ;
                dOpt.Rand_Rechts *= f ;
                dOpt.Rand_HeftRand *= f ;
            }

            // The same clamp applies vertically to the top and bottom margins, leaving at least 50
            // mm of height.
            double Vsumme = dOpt.Rand_Oben + dOpt.Rand_Unten ;
            Realwert = dOpt.Querdruck ? dOpt.PapierBreite : dOpt.PapierHoehe ;
            if(Vsumme > 0 && Realwert - Vsumme < 50)
            {
                double f = (Realwert - 50) / Vsumme ;
                dOpt.Rand_Oben *= f ;
                dOpt.Rand_Unten *= f ;
            }

            // The conversion to points happens only after clamping, so SeitenBreite and
            // SeitenHoehe already reflect the reduced margins.
            PapierGroesseAktualisieren() ;

            HeftRand = mm(dOpt.Rand_HeftRand) ;
            // Each preparation starts with empty page, overlay and side-buffer lists, discarding
            // any earlier output.
            AusgabeSeiten = new MetaFileList() ;
            AusgabeSeiten2 = new MetaFileList() ;
            AusgabeZusatz = new List<MetaFile>() ;
            AusgabeZusatz2 = new List<MetaFile>() ;
            return true ;
        }

        /// <summary>
        /// Converts millimetres to points and swaps for landscape. A4 at 210 × 297 mm gives 595.3 ×
        /// 841.9 points, or 841.9 × 595.3 in landscape; the printable size then subtracts the
        /// margins.
        /// </summary>
        public void PapierGroesseAktualisieren()
        {
            if(dOpt.Querdruck)
            {
                PapierBreite = mm(dOpt.PapierHoehe) ;
                PapierHoehe = mm(dOpt.PapierBreite) ;
            }
            else
            {
                PapierBreite = mm(dOpt.PapierBreite) ;
                PapierHoehe = mm(dOpt.PapierHoehe) ;
            }
            SeitenHoehe = PapierHoehe - mm(dOpt.Rand_Oben + dOpt.Rand_Unten) ;
            SeitenBreite = PapierBreite - mm(dOpt.Rand_Links + dOpt.Rand_Rechts) ;
        }

        // generischer Ausgabeabschluss, ggfl. ganze Berichtsaufbereitung etc.
        public void Abschluss(bool AbschlussMeldung , string JobName,bool DruckDialogAnzeigen = true)
        {
            // HTML and PDF are produced here; the preview branch and any other target do nothing.
            if(dOpt.Ziel == AusgabeZiel.HTMLDatei)
            {
                HTMLAusgabe(JobName) ;
            }
            else
            {
                if(dOpt.Ziel == AusgabeZiel.PDFDatei)
                {
                    PDFAusgabe() ;
                }
                else if(dOpt.Ziel == AusgabeZiel.Vorschau)
                {
                }
            }
        }

        /// <summary>
        /// Reports the extents of the first stored sheet only, or 0 × 0 when there are none.
        /// </summary>
        public void GetPrintSize(out double Hoehe , out double Breite)
        {
            if(AusgabeSeiten.Count == 0)
            {
                Hoehe = 0 ;
                Breite = 0 ;
            }
            else
            {
                MetaFile mf = AusgabeSeiten[0] ;
                Hoehe = mf.maxy ;
                Breite = mf.maxx ;
            }
        }

        /// <summary>
        /// Creates a PDF surface without a file name, so nothing is written; it only provides a
        /// Cairo context for font setup and text measurement while pages are generated. Both
        /// objects are released in Dispose.
        /// </summary>
        public void InitDummySurface()
        {
            PdfSurface header = new PdfSurface(null , PapierBreite , PapierHoehe) ;
            DisposeList.Add(header) ;
            Context hcc = new Context(header) ;
            DisposeList.Add(hcc) ;
            KontextEinrichten(hcc , 1 , 72 , 72) ;
        }

        /// <summary>
        /// Hands each stored sheet by reference together with its 1-based number and the total
        /// count; a processor may replace the object, which is stored back at the same index.
        /// </summary>
        public void SeitenNachbearbeitung()
        {
            if(SeitenProc != null)
            {
                for(int i = 0 ; i < AusgabeSeiten.Count ; i++)
                {
                    MetaFile mf = AusgabeSeiten[i] ;
                    SeitenProc(this , ref mf , i + 1 , AusgabeSeiten.Count) ;
                    AusgabeSeiten[i] = mf ;
                }
            }

            // The overlay processor receives the AusgabeZusatz entry of the same index and the
            // same numbering as the sheets.
            if(ZusatzProc != null)
            {
                for(int i = 0 ; i < AusgabeSeiten.Count ; i++)
                {
                    MetaFile mf = AusgabeZusatz[i] ;
                    ZusatzProc(this , ref mf , i + 1 , AusgabeSeiten.Count) ;
                    AusgabeZusatz[i] = mf ;
                }
            }
        }

        public void PDFAusgabe()
        {
            // With page groups enabled, DateiName names a folder that is created if needed, and
            // each valid group is written to its own PDF. Without groups, a single file is written
            // with the extension forced to .pdf.
            if(dOpt.MitSeitengruppen)
            {
                DirectoryInfo di = new DirectoryInfo(dOpt.DateiName) ;
                if(!di.Exists)
                {
                    try
                    {
                        di.Create() ;
                    }
                    catch(Exception)
                    {
                        throw new IOException("Der Ordner '" + di.FullName + "' kann nicht erstellt werden, da die entsprechende Berechtigung im Dateisystem fehlt.") ;
                    }
                }

                // If no pages exist yet, the generator runs once on a file-less surface so that
                // its groups exist before they are iterated.
                if(AusgabeSeiten.Count == 0)
                {
                    InitDummySurface() ;
                    da?.Invoke(this) ;
                    SeitenNachbearbeitung() ;
                }

                foreach(MetaFileList.Gruppe gruppe in AusgabeSeiten.Gruppen)
                {
                    if(!gruppe.GetDaten(di.FullName , out FileInfo fi , out int iVon , out int iBis))
                        continue ;

                    PDFAusgabe(fi.FullName , iVon , iBis) ;
                }
            }
            else
            {
                dOpt.DateiName = Path.ChangeExtension(dOpt.DateiName , ".pdf") ;
                PDFAusgabe(dOpt.DateiName) ;
            }
        }

        /// <summary>
        /// Writes sheets iVon..iBis to a temporary file and then replaces the target; -1/-1 means
        /// all sheets. If nothing was generated yet, the generator runs against this very context.
        /// </summary>
        private bool PDFAusgabe(string dateiname , int iVon = -1 , int iBis = -1)
        {
            List<MetaFile> ausgabe ;
            // erst in temporaere Datei schreiben, danach loeschen & umbenennen
            string temp = Utils.Tools.GetTempName("pdf") ;
            using(PdfSurface psf = new PdfSurface(temp , PapierBreite , PapierHoehe))
            {
                using(Context ctx = new Context(psf))
                {
                    KontextEinrichten(ctx , 1 , 72 , 72) ;

                    if(AusgabeSeiten.Count == 0)
                    {
                        da?.Invoke(this) ;
                        SeitenNachbearbeitung() ;
                    }

                    if(iVon == -1 && iBis == -1)
                    {
                        iVon = 0 ;
                        iBis = AusgabeSeiten.Count - 1 ;
                    }

                    ausgabe = AusgabeSeiten.Get(iVon , iBis) ;
                    // The paper only grows, starting from the configured size, up to the largest
                    // page extent. ko turns points back into millimetres for SetPaperSize, and
                    // PapierGroesseAktualisieren converts back; for example, maxx 700 points
                    // becomes about 246.9 mm. The surface is resized before the first page is
                    // drawn.
                    if(PDFGrößeAnpassen)
                    {
                        double maxX = PapierBreite ;
                        double maxY = PapierHoehe ;

                        foreach(MetaFile mf in ausgabe)
                        {
                            maxX = Math.Max(maxX , mf.maxx) ;
                            maxY = Math.Max(maxY , mf.maxy) ;
                        }

                        dOpt.SetPaperSize(ko(maxX) , ko(maxY)) ;
                        PapierGroesseAktualisieren() ;
                        psf.SetSize(PapierBreite , PapierHoehe) ;
                    }

                    // Each sheet is emitted with eject, so every sheet becomes one PDF page.
                    for(int i = iVon ; i <= iBis ; i++)
                        SeiteAusgeben(true , i) ;

                    // Finish flushes the PDF before the usings close, so the temporary file is
                    // complete before it is moved.
                    psf.Finish() ;
                }
            }

            // An empty range leaves the target untouched and still returns true.
            if(ausgabe.Count == 0)
            {
                // keine Seiten, also kein Inhalt fuer temporaeren Datei
                File.Delete(temp) ;
            }
            else
            {
                // An existing target is deleted first because File.Move does not overwrite; on
                // failure the error is logged, the temporary file is removed if possible, and
                // false is returned.
                try
                {
                    if(File.Exists(dateiname))
                        File.Delete(dateiname) ;

                    File.Move(temp , dateiname) ;
                }
                catch(Exception ex)
                {
                    Utils.Tools.LogException(ex , true , true , "") ;
                    try
                    {
                        // sicher ist sicher
                        File.Delete(temp) ;
                    }
                    catch(Exception)
                    {
                    }

                    return false ;
                }
            }

            return true ;
        }

        // analog Ausgabe mit Preview, ohne tatsächlichen Drucker etc.
        public void HTMLAusgabe(string JobName)
        {
            dOpt.DateiName = Path.ChangeExtension(dOpt.DateiName , ".html") ;
            using(Surface CairoFont = new PdfSurface(null , PapierBreite , PapierHoehe))
            {
                using(Context kctx = new Context(CairoFont))
                {
                    KontextEinrichten(kctx , 1 , 72 , 72) ;
                    html = new StreamWriter(Path.ChangeExtension(dOpt.DateiName , ".html")) ;
                    html.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD HTML 3.2//EN\">") ;
                    html.WriteLine("<html>") ;
                    html.WriteLine("<head>") ;
                    html.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">") ;
                    html.WriteLine("<title>{0}</title>" , JobName) ;
                    html.WriteLine("</head>") ;
                    html.WriteLine("<body>") ;
                    // Armed so that the first Dump emits the title.
                    HTMLTitel = true ;
                    da?.Invoke(this) ;
                    html.WriteLine("</body>") ;
                    html.WriteLine("</html>") ;
                    // Closing and nulling the writer returns Dump and the factories to page mode.
                    html.Close() ;
                    html = null ;
                }
            }
        }

        /// <summary>
        /// Makes ctx the active context for drawing and measuring. The scale is scale × DPI / 72,
        /// so 144 dpi doubles coordinates, and the origin moves to the top-left corner of the left
        /// and top margins. The binding margin is applied separately in Dump. All fonts known so
        /// far are re-initialised for the new context.
        /// </summary>
        public void KontextEinrichten(Context ctx , double scale , double DpiX = 72 , double DpiY = 72)
        {
            cc = ctx ;
            ctx.IdentityMatrix() ;
            ctx.Scale(scale * DpiX / 72 , scale * DpiY / 72) ;
            ctx.Translate(mm(dOpt.Rand_Links) , mm(dOpt.Rand_Oben)) ;
            NormalMatrix = (Matrix)ctx.Matrix.Clone() ;
            // bei Gelegenheit bereits jede verfuegbare Schriftdefinition initialisieren
            foreach(SchriftDefinition sd in fontIDX.asArray(false))
                sd.ReInit(true , this) ;

            fNormal = GetFont(dOpt.SchriftName) ;
            fSchrift2 = GetFont(dOpt.SchriftName2) ;
        }

        /// <summary>
        /// Counts emitted sheets only; content still pending in CurPage is not included.
        /// </summary>
        public int SeitenZahl()
        {
            return AusgabeSeiten.Count ;
        }

        #region Seitenspeicher

        // Seitenspeicher löschen, optional auf zweite Liste beiseite legen:
        // Das Dialogergebnis "Schließen" loescht auch aktuelle Druckdaten
        // Dagegen soll "Nach hinten" und "Nach vorne" optional auf die Seitenpufferliste
        // kopiert werden, welche nur vom 'Vorlagen'-Button userinteraktiv geleert wird.
        public void SeitenSpeicherLöschen(bool BeiseiteLegen = false)
        {
            // The side buffer keeps its earlier content and gets the current pages appended, with
            // their groups shifted.
            if(BeiseiteLegen)
            {
                AusgabeSeiten2.AddRange(AusgabeSeiten) ;
                AusgabeZusatz2.AddRange(AusgabeZusatz) ;
            }

            AusgabeSeiten.Clear() ;
            AusgabeZusatz.Clear() ;
        }

        // Seiten wiederherstellen wird bei Druckauftrags-Neuanlage verwendet
        // Dabei wird auch die Seitenpuffereliste geleert
        public void SeitenReaktivieren()
        {
            // First moves the current pages behind the buffered ones, then copies the whole buffer
            // back and empties it, so the result is the buffered pages followed by the current
            // ones.
            SeitenSpeicherLöschen(true) ;
            AusgabeSeiten.AddRange(AusgabeSeiten2) ;
            AusgabeZusatz.AddRange(AusgabeZusatz2) ;
            AusgabeSeiten2.Clear() ;
            AusgabeZusatz2.Clear() ;
        }

        /// <summary>
        /// Stellt sicher, dass alle Bereiche des Hintergrundes aktuell sind
        /// </summary>
        public void DatenFix()
        {
            // Folds non-empty CurPage content into the background: the first time it becomes CurBG
            // itself, and later it is plotted onto CurBG. The fresh CurPage inherits the
            // background height, so SetVPos can position content below it.
            if(CurPage != null && !CurPage.IstLeer())
            {
                if(CurBG == null)
                {
                    CurBG = CurPage ;
                }
                else
                {
                    CurPage.Plot(CurBG , 0 , 0 , null) ;
                }

                CurPage = new MetaFile(this) ;
                CurPage.maxy = CurBG.maxy ;
            }
        }
        #endregion

        // Datenreferenz Seite abholen
        public MetaFile SeitenDaten(int nr)
        {
            // Out-of-range numbers return null instead of throwing.
            if(nr < 0 || nr >= AusgabeSeiten.Count)
                return null ;
            else
                return AusgabeSeiten[nr] ;
        }

        /// <summary>
        /// Rotates only when the sheet overflows the printable area, its orientation differs from
        /// the area's, and the overflow as is exceeds the overflow when turned. Example: area 500 ×
        /// 750, sheet 800 × 400; as is the overflow is 300 + 0 = 300, turned it is 0 + 50 = 50, so
        /// 300 &gt; 50 means rotate.
        /// </summary>
        public bool SeiteGedreht(int nr)
        {
            MetaFile mf = AusgabeSeiten[nr] ;
            return ((mf.maxx > SeitenBreite || mf.maxy > SeitenHoehe)
                       && (SeitenBreite < SeitenHoehe) != (mf.maxx < mf.maxy)
                       && Math.Max(SeitenBreite , mf.maxx) - SeitenBreite
                                          + Math.Max(SeitenHoehe , mf.maxy) - SeitenHoehe
                                          >
                                          Math.Max(SeitenBreite , mf.maxy) - SeitenBreite
                                          + Math.Max(SeitenHoehe , mf.maxx) - SeitenHoehe) ;
        }

        public void SeiteAusgeben(bool eject , int nr , bool ImmerAufrecht = false)
        {
            double sBr = SeitenBreite ;
            double sHo = SeitenHoehe ;
            Drucker prn = new Drucker(cc , this) ;
            MetaFile mf = AusgabeSeiten[nr] ;
            MetaFile mfA = nr < AusgabeZusatz.Count ? AusgabeZusatz[nr] : null ;
            // Starting from NormalMatrix keeps transforms of earlier pages from leaking into this
            // one.
            cc.Matrix = (Matrix)NormalMatrix.Clone() ;
            if(MitAutoRotation && SeiteGedreht(nr))
            {
                // Rotation by -90° plus the shift places the turned sheet inside the page. With
                // ImmerAufrecht the transform is skipped, but width and height are still swapped,
                // so clip and watermark use the turned dimensions.
                if(!ImmerAufrecht)
                {
                    cc.Rotate(Math.PI / -2) ;
                    cc.Translate(-sHo , 0) ;
                }

                sHo = SeitenBreite ;
                sBr = SeitenHoehe ;
            }

            // Ausgabekontetxt definieren
            Matrix AltMatrix = (Matrix)cc.Matrix.Clone() ;
            // The main content is clipped to the printable rectangle, while the clip is reset
            // before the overlay, so page numbers placed outside it still appear.
            cc.ResetClip() ;
            cc.MoveTo(0 , 0) ;
            cc.LineTo(sBr , 0) ;
            cc.LineTo(sBr , sHo) ;
            cc.LineTo(0 , sHo) ;
            cc.ClosePath() ;
            cc.Clip() ;
            // Save und Restore kapseln Schriftendarstellung
            cc.Save() ;
            mf.Plot(prn , 0 , 0 , null) ;
            cc.Restore() ;
            cc.ResetClip() ;
            if(mfA != null)
            {
                cc.Save() ;
                mfA.Plot(prn , 0 , 0 , null) ;
                cc.Restore() ;
            }

            if(DemoKennung)
            {
                cc.Save() ;
                cc.SetSourceRGB(0 , 0 , 0) ;
                cc.SelectFontFace(DemoSchrift , FontSlant.Normal , FontWeight.Bold) ;
                cc.SetFontSize(DemoSchriftGroesse) ;
                // Zeichnen- Postion und Ausrichtung ermitteln
                double x , y , h , l ;
                // The text box is rotated by -45° and its corner points are transformed, so that
                // the midpoint of the rotated box can be placed at the centre of the printable
                // area.
                TextExtents te = cc.TextExtents(DemoText) ;
                h = te.Height ;
                l = te.Width ;
                Matrix TextMatrix = new Matrix() ;
                TextMatrix.Rotate(Math.PI / -4) ;
                double left = 0 ;
                double right = l ;
                double top = 0 ;
                double bottom = h ;
                // Eckpunkte des gedrehten Textes bestimmen
                TextMatrix.TransformPoint(ref left , ref top) ;
                double urx = right ;
                double ury = 0 ;
                TextMatrix.TransformPoint(ref urx , ref ury) ;
                double ulx = right ;
                double uly = bottom ;
                TextMatrix.TransformPoint(ref ulx , ref uly) ;
                double lrx = 0 ;
                double lry = bottom ;
                TextMatrix.TransformPoint(ref lrx , ref lry) ;
                x = sBr / 2 - (left + ulx) / 2 ;
                y = sHo / 2 - (ury + lry) / 2 ;
                // Zeichnen
                cc.Matrix = (Matrix)AltMatrix.Clone() ;
                cc.Translate(x , y) ;
                cc.Rotate(Math.PI / -4) ;
                cc.Translate(0 , 0.5 * h) ;
                cc.MoveTo(0 , 0) ;
                cc.ShowText(DemoText) ;
                cc.Restore() ;
            }

            // Without eject the caller can still draw on the same page before emitting it.
            if(eject)
                cc.ShowPage() ;
        }

        public double mm(double mmWert)
        {
            // Millimetres to points: 25.4 mm gives 72 points, so 1 mm is about 2.835 points.
            return mmWert * 72 / 25.4 ;
        }

        public double ko(double koWert)
        {
            // Inverse of mm; 72 points give 25.4 mm.
            return koWert / 72 * 25.4 ;
        }

        // einfache Funktion fuer Ausrichtungszwecke
        public double TextWidth(SchriftDefinition Font , string Text)
        {
            double result ;
            double hoehe ;
            TextAusmessen(Font , Text , out result , out hoehe) ;
            return result ;
        }

        // einfache Funktion fuer Ausrichtungszwecke
        public double TextHeight(SchriftDefinition Font , string Text)
        {
            double breite ;
            double result ;
            TextAusmessen(Font , Text , out breite , out result) ;
            return result ;
        }

        /// <summary>
        /// Measures text through the font's Pango layout, whose units are divided by PangoScale to
        /// get points. Empty or null text gives width 0 and the font's line height. On Windows,
        /// single-line text without tabs takes its width from the glyph advances on cc instead, so
        /// an active context is needed.
        /// </summary>
        public void TextAusmessen(SchriftDefinition Font , string Text , out double Breite , out double Hoehe)
        {
            if(string.IsNullOrEmpty(Text))
            {
                Breite = 0 ;
                Hoehe = Font.ZeichenHöhe ;
            }
            else
            {
                Font.ReInit(false , this) ;
                Font.layout.SetText(Text) ;
                Pango.Rectangle ink , log ;
                Font.layout.GetExtents(out ink , out log) ;
                Hoehe = log.Height / Pango.Scale.PangoScale ;
                Breite = log.Width / Pango.Scale.PangoScale ;
                if(Utils.Tools.MSWindows && !Text.ContainsOne(new string[] { "\n" , "\r" , "\t" }))
                {
                    // Längenberechnung unter MS-Windows zu knapp.
                    // Daher hier die Breite über die Glyphen ermitteln
                    Breite = CairoWrapper.TextGlyphsExtents(cc , Font , Text).XAdvance ;
                }
            }
        }


        // Druckrepoertelemente und Auswurf
        public void Dump(Teil tl , bool EinzelSeitenAuswurfPunkt = true)
        {
            // In HTML mode the part must be an HT_Teil; any other type makes the cast throw.
            if(html != null)
            {
                if(HTMLTitel && TitelGenerator != null)
                {
                    HTMLTitel = false ;
                    TitelGenerator(this) ;
                }

                html.WriteLine(((HT_Teil)tl).Text) ;
            }
            else
            {
                // Generator will Seite in jedem Fall ausgeben.
                if(EinzelSeitenAuswurfPunkt && dOpt.EinzelSeiten && ((CurPage != null && !CurPage.IstLeer()) || (CurBG != null && !CurBG.IstLeer())))
                    Eject() ;
                DA_Teil tl0 = (DA_Teil)tl ;
                if(tl0.Laenge > 0)
                {
                    // A part that fits on one sheet but not below vPos ejects first. With
                    // SeitenHoehe 700, vPos 650 and Laenge 80, 730 > 700 forces an Eject, and the
                    // part starts at vPos 0. Taller parts are not pre-ejected and are later split
                    // by Eject.
                    if(tl0.Laenge <= SeitenHoehe)
                    {
                        if(vPos + tl0.Laenge > SeitenHoehe)
                            Eject() ;
                    }

                    // A new logical page runs the title generator first, so the title precedes the
                    // part.
                    if(CurPage == null)
                    {
                        CurPage = new MetaFile(this) ;
                        if(TitelGenerator != null)
                            TitelGenerator(this) ;
                    }

                    // A line reserves three times its width above and below; width 0.5 adds 1.5
                    // points before and 1.5 points after.
                    if(tl0.Linie)
                    {
                        vPos += tl0.LineWidth * 3 ;
                        CurPage.DrawLine(HeftRand , vPos , SeitenBreite - HeftRand , 0 , tl0.LineWidth , tl0.LineColor) ;
                        vPos += tl0.LineWidth * 3 ;
                    }
                    else
                    {
                        // Parts with zero width add nothing and do not advance vPos.
                        if(tl0.Breite > 0)
                        {
                            CurPage.AddData(tl0.mf , HeftRand , vPos) ;
                            vPos += tl0.Laenge ;
                        }
                    }
                }
            }
        }

        // Auswurf einer Seite erzwingen
        public void Eject()
        {
            // Returns without effect when there is neither content nor background.
            if((CurPage == null || CurPage.IstLeer()) && CurBG == null)
                return ;
            double h , w ;
            double ofs = 0 ;
            // Cuts CurPage into tiles of the printable area: the outer loop steps down by ofs, the
            // inner loop steps right by ofsx. Every tile is clipped by a ClipRegion and plotted,
            // shifted, into a new MetaFile.
            do
            {
                double ofsx = 0 ;
                int mg = 1 ;
                ClipRegion CurPageFormatter = new ClipRegion(SeitenBreite , SeitenHoehe) ;
                CurPage.LinesToRegion(-ofsx , -ofs , CurPageFormatter) ;
                do
                {
                    ClipRegion tmp = new ClipRegion(SeitenBreite , SeitenHoehe) ;
                    CurPage.LinesToRegion(-ofsx , -ofs , tmp) ;
                    MetaFile PageData = new MetaFile(this) ;
                    CurPage.Plot(PageData , -ofsx , -ofs , tmp) ;
                    AusgabeSeiten.Add(PageData) ;
                    if(SeitenNummer_Font != null)
                    {
                        PageData = new MetaFile(this) ;
                        string pn = String.Format("{0}" , SeitenNummer) ;
                        // Horizontal continuation tiles are numbered with a suffix, so page 4
                        // spanning two widths yields "4" and "4-2".
                        if(mg > 1)
                            pn += "-" + mg ;

                        TextAusmessen(SeitenNummer_Font , pn , out w , out h) ;
                        double xp ;
                        switch(SeitenNummer_Ausrichtung)
                        {
                            case Ausrichtung.Links:
                                xp = SeitenNummer_xPos ;
                                break ;
                            case Ausrichtung.Rechts:
                                xp = SeitenNummer_xPos - w ;
                                break ;
                            case Ausrichtung.Zentriert:
                                xp = SeitenNummer_xPos - w / 2 ;
                                break ;
                            default:
                                xp = 0 ;
                                break ;
                        }

                        PageData.DrawText(SeitenNummer_Font , false , SeitenNummer_fg , xp , SeitenNummer_yPos , w , h , pn) ;
                    }
                    else
                    {
                        PageData = null ;
                    }

                    // The background is attached only to the first tile's overlay, because CurBG
                    // is cleared right after.
                    if(CurBG != null)
                    {
                        if(PageData == null)
                        {
                            PageData = CurBG ;
                        }
                        else
                        {
                            CurBG.Plot(PageData , 0 , 0 , null) ;
                        }

                        CurBG = null ;
                    }

                    // The overlay is stored even when it is null, keeping AusgabeZusatz aligned
                    // with AusgabeSeiten.
                    AusgabeZusatz.Add(PageData) ;
                    // When the rest fits in one width, ofsx jumps past maxx to end the loop.
                    // Otherwise it advances by the x limit reported by the tile region; a limit of
                    // at most 1/20 of the width is replaced by the full width so the loop always
                    // progresses.
                    if(ofsx + SeitenBreite >= CurPage.maxx)
                    {
                        // Ende des eingentlichen OutputChunks erzwingen
                        ofsx = CurPage.maxx + 1 ;
                    }
                    else
                    {
                        // hat sich der OutputChunk wirklich ueber die Seite vorgearbeitet ?
                        w = tmp.GetXLimit() ;
                        if(w <= SeitenBreite / 20)
                            w = SeitenBreite ;
                        // auf breite der Seite fortschreiten (optimal waere naturgemaess Endebreite OutputChunk
                        ofsx += w ;
                    }

                    mg++ ;
                    // und zur ChunkOperation zurueckkehren
                } while(ofsx <= CurPage.maxx) ;
                // nächste Seite notwendig ?
                if(ofs + SeitenHoehe >= CurPage.maxy)
                {
                    // Ende
                    ofs = CurPage.maxy + 1 ;
                }
                else
                {
                    // hat sich der OutputChunk wirklich ueber die Seite vorgearbeitet ?
                    h = CurPageFormatter.GetYLimit() ;
                    if(h <= SeitenHoehe / 20)
                        h = SeitenHoehe ;
                    // auf Hoehe der Seite fortschreiten (optimal waere naturgemaess Endehoehe OutputChunk
                    ofs += h ;
                }

                // Konvention: Nummer wird für neue Druckseite um einen erhoeht
                SeitenNummer++ ;
            } while(ofs <= CurPage.maxy) ;
            // After ejecting, a new CurPage is created by the next Dump, which also calls the
            // title generator again.
            CurPage = null ;
            // Druckposition nach Auswurf erstmal nicht im SeitenBereich
            vPos = 0 ;
        }

        /// <summary>
        /// vPos is absolute within CurPage, so the offset is counted from the current content
        /// height, or from 0 when no page is open.
        /// </summary>
        public void SetVPos(double offset = 0)
        {
            // Hintergrund auf aktuelle Hoehe bringen
            if(CurPage == null)
            {
                vPos = offset ;
            }
            else
            {
                vPos = CurPage.maxy + offset ;
            }
        }

        public void AddPage(MetaFile mf)
        {
            // Bypasses Eject, so no overlay entry is added and SeitenNummer does not change.
            AusgabeSeiten.Add(mf) ;
        }

        /// <summary>
        /// The factories pick the HTML variant only while HTMLAusgabe is running the generator.
        /// </summary>
        public Teil NewTeil()
        {
            if(html != null)
                return new HT_Teil() ;
            else
                return new DA_Teil() ;
        }

        public TeilListe NewList()
        {
            if(html != null)
                return new HT_TeilListe(this) ;
            else
                return new DA_TeilListe(this) ;
        }

        public TabellenAusgabe NewTab()
        {
            if(html != null)
                return new HT_TabellenAusgabe(this) ;
            else
                return new DA_TabellenAusgabe(this) ;
        }

        // nach Abschluss einer Druckausstellung entsprechenden Datenblock zurueckgeben
        public byte[] SeitenMetaBlock()
        {
            using(MemoryStream ms = new MemoryStream())
            {
                int cnt = AusgabeSeiten.Count ;
                // The header is the negated page count; 3 pages give -3. MetaBlockDrucken reads a
                // negative header as this metafile format.
                ms.Write(BitConverter.GetBytes(0 - cnt) , 0 , 4) ;
                for(int i = 0 ; i < cnt ; i++)
                    if(AusgabeZusatz.Count > i && AusgabeZusatz[i] != null)
                    {
                        MetaFile mf = new MetaFile(this) ;
                        AusgabeSeiten[i].Plot(mf , 0 , 0 , null) ;
                        AusgabeZusatz[i].Plot(mf , 0 , 0 , null) ;
                        mf.Save(ms) ;
                    }
                    else
                        AusgabeSeiten[i].Save(ms) ;

                byte[] result = new byte[ms.Length] ;
                ms.Seek(0 , SeekOrigin.Begin) ;
                ms.Read(result , 0 , (int)ms.Length) ;
                return result ;
            }
        }

        // obiges Verfahren in umgekehrter Richtung verwenden, um Datenbloecke zu empfangen
        // und eine mehrschichtige Reportgenerierung zu ermoeglichen.
        public void MetaBlockDrucken(byte[] data)
        {
            // Returns without effect if Vorbereitung has not created the page list yet.
            if(AusgabeSeiten == null) return ;
            MemoryStream ms = new MemoryStream(data) ;
            ms.Seek(0 , SeekOrigin.Begin) ;
            byte[] v = new byte[4] ;
            ms.Read(v , 0 , 4) ;
            int ecnt = BitConverter.ToInt32(v , 0) ;
            // A negative header means up to -ecnt saved metafiles, read until the stream ends.
            if(ecnt < 0)
            {
                for(int i = 0 ; i < 0 - ecnt && ms.Position < ms.Length ; i++)
                {
                    MetaFile mf = new MetaFile(this) ;
                    mf.Load(ms) ;
                    AusgabeSeiten.Add(mf) ;
                }
            }
            else
            {
                // A non-negative header counts records of a 4-byte length followed by EMF bytes,
                // each drawn at paper size. Reading stops at a truncated length or a length beyond
                // the remaining data, and zero-length records are skipped.
                for(int i = 0 ; i < ecnt ; i++)
                {
                    if(ms.Read(v , 0 , 4) < 4)
                        break ;
                    int emf = BitConverter.ToInt32(v , 0) ;
                    if(emf > ms.Length - ms.Position)
                        break ;
                    if(emf > 0)
                    {
                        byte[] m0 = new byte[emf] ;
                        ms.Read(m0 , 0 , emf) ;
                        MetaFile mf = new MetaFile(this) ;
                        mf.DrawEMFPage(m0 , PapierBreite , PapierHoehe) ;
                        AusgabeSeiten.Add(mf) ;
                    }
                }
            }
        }


        // Wrapper nach V2 zur Umrechnung im TDruckMonitor (Datenbasis: Metafiles)
        public static bool Meta2PDF(string opts , byte[] data , string fName)
        {
            // Builds a throwaway output from cloned defaults plus the option string, targeted at
            // PDF with size adjustment. The dummy surface gives fonts a context, the loaded pages
            // mean the generator is never needed, and Abschluss writes the file.
            using(DruckAusgabe da = new DruckAusgabe())
            {
                da.PDFGrößeAnpassen = true ;
                da.dOpt = stdOpt.Clone() ;

                da.dOpt.PutString(opts) ;
                da.dOpt.Ziel = AusgabeZiel.PDFDatei ;
                da.dOpt.DateiName = fName ;
                da.Vorbereitung(false) ;
                da.InitDummySurface() ;
                da.MetaBlockDrucken(data) ;
                da.Abschluss(false , "PDF") ;
            }

            // The result only reports whether the file exists afterwards.
            return File.Exists(fName) ;
        }


        public static byte[] Meta2PDF(string opts , byte[] data)
        {
            // Renders into a temporary file, returns its bytes and deletes it; returns null when
            // no file was produced.
            string ofName = Utils.Tools.GetTempName("pdf") ;
            if(Meta2PDF(opts , data , ofName))
            {
                byte[] result = File.ReadAllBytes(ofName) ;
                File.Delete(ofName) ;
                return result ;
            }
            else
                return null ;
        }

        public void NeueSeitengruppe(string bez = null)
        {
            // Opens a new group at the next sheet index; sheets emitted afterwards by Eject belong
            // to it.
            AusgabeSeiten.AddGruppe(bez) ;
        }

        public void AktSeitengruppeBenennen(string bez)
        {
            // Names the current group, creating an implicit one starting at 0 if no group exists
            // yet.
            AusgabeSeiten.SetAktGruppeBez(bez) ;
        }
    }
}
