/*
 * Lays out table groups, or a single multi-line text, as printed pages through DruckAusgabe. Each
 * print method copies the layout flags into the print options and passes Drucken to DruckAusführen
 * as the layout callback. Drucken builds the fonts and lists, then for each group writes a page
 * header, the group text above, every table and the group text below. Column widths are computed
 * per table by berechneBreiten according to platznutzung. Rows are collected in tl, turned into
 * table output by ausgeben, and finished blocks are stacked in ausgabe. aktHoehe tracks the height
 * used on the current page; when a row passes the page height, neueSeite closes the page and the
 * table header is repeated.
 */
using Cairo;
using System;
using System.Collections.Generic;
using System.Text;
using Utils;

namespace DruckSystem
{
    /// <summary>
    /// Druckt eine oder mehrere Tabellen.
    /// Druckoptionen und TabellenGruppe muss mitgegeben werden.
    /// </summary>
    public class TabellenDruck
    {
        /// <summary>
        /// The group list. The constructor that takes a list keeps the caller's list object itself,
        /// so AddGruppe and RemoveGruppen then change that caller's list too.
        /// </summary>
        private readonly List<TabellenGruppe> tabellenGruppe;
        /// <summary>
        /// Table currently being laid out. Drucken sets it before berechneBreiten, and every width,
        /// header and row method reads it.
        /// </summary>
        private Tabelle aktTabelle;
        private DruckAusgabe da;
        /// <summary>
        /// Table layout object. It is cleared at each table header, handed to AddTabLine after each
        /// row, and passed to TabelleAusgeben in ausgeben.
        /// </summary>
        private TabellenAusgabe tab;
        /// <summary>
        /// Blocks collected for the current page; neueSeite stacks them and places them on the
        /// page. DruckeAktuelleTabelleOhneSeitenumbruch temporarily swaps in a separate list.
        /// </summary>
        private TeilListe ausgabe;
        /// <summary>
        /// Working list for the parts of the current text block or table row before they are moved
        /// into ausgabe.
        /// </summary>
        private TeilListe tl;
        private Teil t;
        /// <summary>
        /// Column widths of the current table. When the table has SpaltenAnteile this is that same
        /// array, so the computed widths are written back into it.
        /// </summary>
        private double[] breite;
        /// <summary>
        /// Width of the numbering column, set by getAktBreite from the text width of the highest
        /// row count.
        /// </summary>
        private double breiteNum;
        public string[] LaengsteTexte;       //breiteste Texte in jeder Spalte
        /// <summary>
        /// Font for each entry of LaengsteTexte. While it is null, homogen measures with sdTabelle
        /// instead.
        /// </summary>
        private SchriftDefinition[] LaengsteTexteSd;
        private SchriftDefinition sdTabellenKopf;
        private SchriftDefinition sdTabelle;
        public DruckOptionen dOpt;
        public string ueberschrift;
        private readonly StringBuilder einzeltext;
        /// <summary>
        /// Width for the last column in homogenAutomatisch mode: the widest last-column text plus
        /// any width left on the page, as computed by LaengsteTexteEintragen.
        /// </summary>
        private double automatikBreiteLetzteSpalte;
        /// <summary>
        /// Height already used on the current page. Every block added to ausgabe adds to it,
        /// neueSeite resets it to 0, and page breaks are decided by comparing it with
        /// da.SeitenHoehe.
        /// </summary>
        private double aktHoehe = 0;
        /// <summary>
        /// Next running number for numbered tables. Drucken resets it to 1, so numbering starts
        /// afresh with each print run.
        /// </summary>
        private int lfdNr = 1;

        /// <summary>
        /// Reads and writes the scale of seUeberschrift. The value takes effect at the next print
        /// run, when Drucken rebuilds the fonts.
        /// </summary>
        public double scaleÜberschrift
        {
            get { return seUeberschrift.Scale; }
            set { seUeberschrift.Scale = value; }
        }

        /// <summary>
        /// Setzt auch die Scale für den Text, die Überschriften etc.
        /// </summary>
        public double scaleDatum
        {
            get { return seDatum.Scale; }
            // Sets the same scale on six of the seven font settings; seUeberschrift keeps its own
            // scale.
            set
            {
                seDatum.Scale = value;
                seTextDruck.Scale = value;
                seUeberTabGruppe.Scale = value;
                seUnterTabGruppe.Scale = value;
                seUeberTab.Scale = value;
                seUnterTab.Scale = value;
            }
        }

        public Ausrichtung datumAusrichtung
        {
            get { return seDatum.Ausrichtung; }
            set { seDatum.Ausrichtung = value; }
        }

        public Ausrichtung ueberschriftAusrichtung
        {
            get { return seUeberschrift.Ausrichtung; }
            set { seUeberschrift.Ausrichtung = value; }
        }

        /// <summary>
        /// Holds size factor, bold flag and alignment for one kind of text. Sd stays null until
        /// SetSchriftDefinition builds the font from these values.
        /// </summary>
        public class Schrifteinstellungen
        {
            public Schrifteinstellungen(double scaleDef, bool fettDef = false, Ausrichtung ausrichtungDef = Ausrichtung.Links)
            {
                Scale = scaleDef;
                Fett = fettDef;
                Ausrichtung = ausrichtungDef;
            }

            public SchriftDefinition Sd { get; private set; }

            public double Scale { get; set; }
            public bool Fett { get; set; }
            public Ausrichtung Ausrichtung { get; set; }

            public void SetSchriftDefinition(DruckAusgabe da, SchriftDefinition sdStandard)
            {
                // The font size is the standard size times Scale, so a standard of 10 with Scale
                // 1.33 gives 13.3. The family comes from the print options, not from sdStandard.
                Sd = da.GetFont(da.dOpt.SchriftName, sdStandard.FontSize * Scale, Fett, false, false, false);
            }
        }

        /// <summary>
        /// Default settings: the title is 1.33 times the table font and centered. Dates and the
        /// texts above and below groups and tables are 0.66 times the table font and left-aligned.
        /// </summary>
        public Schrifteinstellungen seUeberschrift = new Schrifteinstellungen(1.33, false, Ausrichtung.Zentriert);
        public Schrifteinstellungen seDatum = new Schrifteinstellungen(0.66, false, Ausrichtung.Links);
        public Schrifteinstellungen seTextDruck = new Schrifteinstellungen(0.66, false, Ausrichtung.Links);
        public Schrifteinstellungen seUeberTabGruppe = new Schrifteinstellungen(0.66, false, Ausrichtung.Links);
        public Schrifteinstellungen seUnterTabGruppe = new Schrifteinstellungen(0.66, false, Ausrichtung.Links);
        public Schrifteinstellungen seUeberTab = new Schrifteinstellungen(0.66, false, Ausrichtung.Links);
        public Schrifteinstellungen seUnterTab = new Schrifteinstellungen(0.66, false, Ausrichtung.Links);

        /// <summary>
        /// Steuert ob der Titel gedruckt wird
        /// </summary>
        public bool isZeigeUeberschrift = true;

        /// <summary>
        /// Steuert ob das Datum gedruckt wird
        /// </summary>
        public bool isZeigeDatum = true;

        /// <summary>
        /// Read only after a row overflows the page in printTabZeile. When set, the title and date
        /// are printed again before the repeated table header.
        /// </summary>
        public bool isZeigeSeitenKopfAufJederSeite = false;

        /// <summary>
        /// Extra skip added after the group text above the tables, and only when that text is not
        /// empty.
        /// </summary>
        public double skipUeberTabelle = 0;

        /// <summary>
        /// Steuert ob automatisch vor/hinter überTabelle, unterTabelle, Tabelle ein Standardskip eingefügt wird.
        /// </summary>
        public bool skipsGenerellEinbauen = false;

        /// <summary>
        /// Breite der Tabellenlinien
        /// </summary>
        public double lineW = 0.1;

        //skipX gibt klaffung zwischen Text und Linie an
        /// <summary>
        /// Umrandung zwischen Tabelleninhalt und Linie
        /// </summary>
        public double skipW = 1;

        /// <summary>
        /// While true, SkipH and SkipV both return skipW. The first assignment to either property
        /// clears it.
        /// </summary>
        private bool skipHoVeGleich = true;
        /// <summary>
        /// Own values used once the flag is cleared. Setting only SkipH makes SkipV return 1 from
        /// then on rather than skipW.
        /// </summary>
        private double skipH = 1, skipV = 1;

        /// <summary>
        /// Umrandung zwischen Tabelleninhalt und Linie horizontal
        /// Bei einem manuellen Set auf SkipH, SkipV und skipW wird die Gleichheit  von horizontal und Vertikal aufgehoben.
        /// </summary>
        public double SkipH { get { return skipHoVeGleich ? skipW : skipH; } set { skipHoVeGleich = false; skipH = value; } }

        /// <summary>
        /// Umrandung zwischen Tabelleninhalt und Linie vertikal.
        /// Bei einem manuellen Set auf SkipH, SkipV und skipW wird die Gleichheit  von horizontal und Vertikal aufgehoben.
        /// </summary>
        public double SkipV { get { return skipHoVeGleich ? skipW : skipV; } set { skipHoVeGleich = false; skipV = value; } }

        /// <summary>
        /// Gibt an, ob für jeder TabellenGruppe eine Neue Seite begonnen wird
        /// </summary>
        public bool NeueSeiteJeGruppe { get; set; }

        /// <summary>
        /// Selects how berechneBreiten computes the column widths of each table.
        /// </summary>
        public Platznutzung platznutzung = Platznutzung.laengstesVerkl;
        /// <summary>
        /// Fraction of a column's excess over the average width that verkleinern removes in each
        /// pass.
        /// </summary>
        public double verkleinerungsFaktor = 0.025;
        public DruckStil druckStil = DruckStil.tabellen;
        //Senkrechter Druck
        public bool isQuerformat = false;
        public bool isSenkrecht = false;

        /// <summary>
        /// Für jede Gruppe wird eine neue Seite begonnen.
        /// </summary>
        /// <param name="dOpt">DruckOptionen</param>
        public TabellenDruck(DruckOptionen dOpt)
        {
            // Every other constructor chains here, so each instance starts with an empty group
            // list and a new page per group.
            da = new DruckAusgabe { dOpt = dOpt };
            this.dOpt = dOpt;
            tabellenGruppe = new List<TabellenGruppe>();
            NeueSeiteJeGruppe = true;
        }

        public TabellenDruck(DruckOptionen dOpt, List<TabellenGruppe> tabellenGruppe) : this(dOpt)
        {
            this.tabellenGruppe = tabellenGruppe;
        }

        public TabellenDruck(DruckOptionen dOpt, TabellenGruppe tabellenGruppe) : this(dOpt)
        {
            this.tabellenGruppe.Add(tabellenGruppe);
        }

        /// <summary>
        /// Only this constructor sets einzeltext, which textdruck needs when druckStil is text.
        /// </summary>
        public TabellenDruck(DruckOptionen dOpt, StringBuilder einzeltext) : this(dOpt)
        {
            this.einzeltext = einzeltext;
        }

        public void AddGruppe(TabellenGruppe tabellenGruppe)
        {
            this.tabellenGruppe.Add(tabellenGruppe);
        }

        public void RemoveGruppen()
        {
            tabellenGruppe.Clear();
        }

        /// <summary>
        /// Startet den Druckvorgang
        /// </summary>
        /// <param name="jobName">Dateiname</param>
        /// <param name="Vorschau">Wird eine Vorschau erwünscht?</param>
        /// <param name="zeigeOptionsDialog">Wird OptionsDialog angezeigt?</param>
        public void print(string jobName, bool Vorschau, bool zeigeOptionsDialog = true)
        {
            // Falls back to the job name as the title. The flags are copied into the options
            // before DruckAusführen, which receives Drucken as the layout callback.
            if (string.IsNullOrEmpty(ueberschrift))
            {
                ueberschrift = jobName;
            }
            da.dOpt.HatSchrift2 = true;
            da.dOpt.Querdruck = isQuerformat;
            da.dOpt.SenkrechteKöpfe = isSenkrecht;
            da.dOpt.SenkrechteKöpfeVerfügbar = true;
            da.dOpt.Ziel = Vorschau ? AusgabeZiel.DruckVorschau : AusgabeZiel.Druck;
            da.DruckAusführen(Drucken, zeigeOptionsDialog, true, jobName, true);
        }

        public void printSchulung(string jobname)
        {
            if (string.IsNullOrEmpty(ueberschrift))
            {
                ueberschrift = jobname;
            }
            da.dOpt.HatSchrift2 = true;
            da.dOpt.Querdruck = isQuerformat;
            da.dOpt.SenkrechteKöpfe = isSenkrecht;
            da.dOpt.SenkrechteKöpfeVerfügbar = true;
            da.dOpt.Ziel = AusgabeZiel.Druck;
            // Unlike print, this passes false for the options dialog and for the third flag, and
            // always targets the printer.
            da.DruckAusführen(Drucken, false, false, jobname, true);
        }

        public void printPDF(string jobName, bool Vorschau)
        {
            if (string.IsNullOrEmpty(ueberschrift))
            {
                ueberschrift = jobName;
            }
            da.dOpt.HatSchrift2 = true;
            da.dOpt.Querdruck = isQuerformat;
            da.dOpt.SenkrechteKöpfe = isSenkrecht;
            da.dOpt.SenkrechteKöpfeVerfügbar = true;
            // With Vorschau the target is the print preview, otherwise the PDF preview. Vorschau
            // also fills the argument position where print passes zeigeOptionsDialog.
            da.dOpt.Ziel = Vorschau ? AusgabeZiel.DruckVorschau : AusgabeZiel.PdfVorschau;
            da.DruckAusführen(Drucken, Vorschau, true, jobName, true);
        }

        public void print(string jobName)
        {
            // Shorthand for a preview run with the options dialog shown.
            print(jobName, true, true);
        }

        private void Drucken(DruckAusgabe d)
        {
            // Takes over the DruckAusgabe handed to the callback and resets numbering, so each run
            // numbers rows from 1.
            da = d;
            lfdNr = 1;
            sdTabellenKopf = da.fSchrift2;
            sdTabelle = da.fNormal;
            // Builds all seven fonts from the normal font. This must happen before any text is
            // added, because each Sd is null until then.
            seUeberschrift.SetSchriftDefinition(da, sdTabelle);
            seDatum.SetSchriftDefinition(da, sdTabelle);
            seTextDruck.SetSchriftDefinition(da, sdTabelle);
            seUeberTabGruppe.SetSchriftDefinition(da, sdTabelle);
            seUnterTabGruppe.SetSchriftDefinition(da, sdTabelle);
            seUeberTab.SetSchriftDefinition(da, sdTabelle);
            seUnterTab.SetSchriftDefinition(da, sdTabelle);
            // Creates a fresh page, table layout object and the two lists for this run; all later
            // steps add to these.
            da.CurPage = new MetaFile(da);
            tab = da.NewTab();
            ausgabe = da.NewList();
            tl = da.NewList();
            // From here on, isSenkrecht follows the options of this run; the width and header code
            // read it.
            isSenkrecht = da.dOpt.SenkrechteKöpfe;
            // Text mode prints einzeltext line by line and ignores the groups.
            if (druckStil == DruckStil.text)
            {
                textdruck();
                return;
            }
            foreach (TabellenGruppe g in tabellenGruppe)
            {
                printSeitenkopf();
                // The group text above the tables is added only when it is not empty, and its
                // height counts into aktHoehe.
                if (!string.IsNullOrEmpty(g.ueberTabellen.ToString()))
                {
                    tl.AddText(g.ueberTabellen.ToString(), seUeberTabGruppe.Sd, DruckAusgabe.Schwarz, da.SeitenBreite - da.HeftRand, seUeberTabGruppe.Ausrichtung);
                    if (skipUeberTabelle > 0)
                        tl.AddSkip(skipUeberTabelle);
                    aktHoehe += GetHoeheTeilliste(tl);
                    t = tl.SetzeUntereinander();
                    ausgabe.AddTeil(t);
                    if (skipsGenerellEinbauen)
                        AddStandardSkip();
                }
                // Tables that were filled row by row get their cell array built first, so zellen
                // is set before the width code reads it.
                foreach (Tabelle tabelle in g.tabellen)
                {
                    if (tabelle.ZeilenHinzugefuegt && tabelle.zellen == null)
                    {
                        tabelle.ZeilenZuZellenKonvertieren();
                    }
                }
                // In this mode the widest texts are collected once per group, so all tables of the
                // group share column widths.
                if (platznutzung == Platznutzung.homogenAutomatisch)
                {
                    LaengsteTexteEintragen(g);
                }

                int lfd = 0;
                foreach (Tabelle tabelle in g.tabellen)
                {
                    aktTabelle = tabelle;
                    // Without SpaltenAnteile, a zeroed array with one slot per column is used, and
                    // berechneBreiten fills it.
                    breite = aktTabelle.SpaltenAnteile == null
                        ? new double[aktTabelle.zellen.GetLength(1)]
                        : aktTabelle.SpaltenAnteile;
                    berechneBreiten();
                    // NichtTrennen tables are first tried as one block; the other tables may break
                    // between rows.
                    if (aktTabelle.NichtTrennen)
                    {
                        DruckeAktuelleTabelleOhneSeitenumbruch();
                    }
                    else
                    {
                        einzelDruck();
                    }

                    AddStandardSkip();
                    // Continues unless EinzelSeiten is set and this is not the last table. With
                    // three tables and EinzelSeiten, a break follows only the first and second
                    // table. Each break closes with the group text below, starts a new page, and
                    // repeats the page header and the group text above.
                    if (!(da.dOpt.EinzelSeiten & (lfd < g.tabellen.Count - 1)))
                    {
                        lfd++;
                        continue;
                    }

                    tl.AddText(g.unterTabellen.ToString(), seUnterTabGruppe.Sd, DruckAusgabe.Schwarz,
                                    da.SeitenBreite - da.HeftRand, seUnterTabGruppe.Ausrichtung);
                    aktHoehe += GetHoeheTeilliste(tl);
                    t = tl.SetzeUntereinander();
                    ausgabe.AddTeil(t);
                    neueSeite();
                    printSeitenkopf();
                    tl.AddText(g.ueberTabellen.ToString(), seUeberTabGruppe.Sd, DruckAusgabe.Schwarz,
                                    da.SeitenBreite - da.HeftRand, seUeberTabGruppe.Ausrichtung);
                    aktHoehe += GetHoeheTeilliste(tl);
                    t = tl.SetzeUntereinander();
                    ausgabe.AddTeil(t);
                    lfd++;
                }
                // After the last table the group text below is added, even when it is empty.
                tl.AddText(g.unterTabellen.ToString(), seUnterTabGruppe.Sd, DruckAusgabe.Schwarz, da.SeitenBreite - da.HeftRand, seUnterTabGruppe.Ausrichtung);
                aktHoehe += GetHoeheTeilliste(tl);
                t = tl.SetzeUntereinander();
                ausgabe.AddTeil(t);
                // Each group either ends its own page or follows the previous group after a
                // standard skip.
                if (NeueSeiteJeGruppe)
                {
                    neueSeite();
                }
                else
                {
                    AddStandardSkip();
                }
            }
            // Without per-group pages the last page is still open at this point, so it is closed
            // here.
            if (!NeueSeiteJeGruppe)
                neueSeite();
        }

        //TextDruck
        private void textdruck()
        {
            // Splits only on \n and keeps empty entries, so blank lines become empty text lines
            // and a preceding \r stays in the line.
            string[] zeilen = einzeltext.ToString().Split(new[] { "\n" }, StringSplitOptions.None);
            foreach (string zeile in zeilen)
            {
                tl.AddText(zeile, seTextDruck.Sd, DruckAusgabe.Schwarz, da.SeitenBreite - da.HeftRand, seTextDruck.Ausrichtung);
                // The page counts as full when the output so far plus the new line exceed the page
                // height minus 10. The new page is started before the line is added, so the line
                // moves to the next page.
                bool seiteVoll = ausgabe.SumLänge() + tl.SumLänge() > da.SeitenHoehe - 10;
                Teil zeilenTeil = tl.SetzeUntereinander();
                if (seiteVoll)
                    neueSeite();
                ausgabe.AddTeil(zeilenTeil);
            }
            // Closes the last page even if it holds only a few lines.
            neueSeite();
        }

        private void einzelDruck()
        {
            // Used for tables that may break: rows move to the next page inside
            // TabelleninhaltHinzufuegen as needed.
            UeberTabHinzufuegen();
            TabelleninhaltHinzufuegen();
            UnterTabHinzufuegen();
        }

        private void UeberTabHinzufuegen()
        {
            if (string.IsNullOrEmpty(aktTabelle.ueberTabelle.ToString()))
                return;

            // A font named on the table replaces the default for the text above, and an alignment
            // set on the table likewise wins over seUeberTab.
            SchriftDefinition seUeberTab =
                             string.IsNullOrEmpty(aktTabelle.schriftUeberTabelle)
                                  ? this.seUeberTab.Sd
                                  : da.GetFont(aktTabelle.schriftUeberTabelle);
            tl.AddText(aktTabelle.ueberTabelle.ToString(), seUeberTab,
                       DruckAusgabe.Schwarz, da.SeitenBreite - da.HeftRand, aktTabelle.ausrichtungUeberTabelleGesetzt
                                                               ? aktTabelle.ausrichtungUeberTabelle
                                                               : this.seUeberTab.Ausrichtung);
            aktHoehe += GetHoeheTeilliste(tl);
            t = tl.SetzeUntereinander();
            ausgabe.AddTeil(t);
            if (skipsGenerellEinbauen) AddStandardSkip();
        }

        private void TabelleninhaltHinzufuegen(bool aOhneUmbruch = false)
        {
            printTabKopf(aOhneUmbruch);
            // Row 0 is the header, printed by printTabKopf, so the body rows start at 1.
            for (int row = 1; row < aktTabelle.zellen.GetLength(0); row++)
            {
                printTabZeile(row, aOhneUmbruch);
            }
            // Turns the rows still collected into table output in ausgabe.
            ausgeben();
        }

        private void UnterTabHinzufuegen()
        {
            if (string.IsNullOrEmpty(aktTabelle.unterTabelle.ToString()))
                return;
            SchriftDefinition seUnterTab =
                                string.IsNullOrEmpty(aktTabelle.schriftUnterTabelle)
                                     ? this.seUnterTab.Sd
                                     : da.GetFont(aktTabelle.schriftUnterTabelle);
            // Here the standard skip comes before the text below, while in UeberTabHinzufuegen it
            // follows the text above.
            if (skipsGenerellEinbauen) AddStandardSkip();
            tl.AddText(aktTabelle.unterTabelle.ToString(), seUnterTab,
                       DruckAusgabe.Schwarz, da.SeitenBreite - da.HeftRand, aktTabelle.ausrichtungUnterTabelleGesetzt
                                                               ? aktTabelle.ausrichtungUnterTabelle
                                                               : this.seUnterTab.Ausrichtung);
            aktHoehe += GetHoeheTeilliste(tl);
            t = tl.SetzeUntereinander();
            ausgabe.AddTeil(t);
        }

        /// <summary>
        /// Builds the table in a separate list with its own height count and no page breaks, then
        /// picks one of three placements. Example with page height 800 and 600 already used: a
        /// block of 150 joins the current page (750). A block of 300 closes the current page and
        /// starts the next with it, leaving aktHoehe at 300. A block taller than 800 is discarded,
        /// and the table is printed again with breaks through einzelDruck.
        /// </summary>
        private void DruckeAktuelleTabelleOhneSeitenumbruch()
        {

            // Saves the page list and height so that any of the three cases can restore them.
            TeilListe aktAusgabe = ausgabe;
            double aktHöheGes = aktHoehe;
            ausgabe = da.NewList();
            aktHoehe = 0;
            UeberTabHinzufuegen();
            TabelleninhaltHinzufuegen(true);
            UnterTabHinzufuegen();
            if (aktHoehe > da.SeitenHoehe)//zu groß um auf einer Seite ausgegeben zu werden
            {
                // The trial list is dropped, and einzelDruck then works on the restored page list.
                ausgabe = aktAusgabe;
                aktHoehe = aktHöheGes;
                einzelDruck();
                return;
            }
            else if (aktHöheGes + aktHoehe > da.SeitenHoehe)//nicht auf dieselbe Seite ausgebar
            {
                TeilListe aktMerk = ausgabe;
                ausgabe = aktAusgabe;
                double neueHoehe = aktHoehe;
                aktHoehe = aktHöheGes;
                // Flushes the remaining table parts into the page list before the page is closed.
                ausgeben();
                neueSeite();
                ausgabe.AddList(aktMerk);
                aktHoehe += neueHoehe;
            }
            else // auf dieselbe Seite ausgabar
            {
                aktAusgabe.AddList(ausgabe);
                ausgabe = aktAusgabe;
                aktHoehe += aktHöheGes;
            }
        }

        //Neue Seite beginnen Tabellen weiterleiten
        private void neueSeite()
        {
            // Moves what is left in tl into ausgabe, stacks all of ausgabe into one part, and
            // places it at da.vPos on the current page before ejecting.
            t = tl.SetzeUntereinander();
            ausgabe.AddTeil(t);
            t = ausgabe.SetzeUntereinander();
            da.CurPage.AddData(((DA_Teil)t).mf, 0, da.vPos);
            da.Eject();
            aktHoehe = 0;
            // Each page gets its own MetaFile, and aktHoehe restarts at 0.
            da.CurPage = new MetaFile(da);
        }

        /// <summary>
        /// Teilliste in Tabelle umwandeln und auf Seite drucken.
        /// </summary>
        private void ausgeben()
        {
            // The line width and both inner margins are converted with da.mm. The table's flags
            // decide which inner, first and last lines are drawn.
            tl.TabelleAusgeben(tab, da.mm(lineW), da.mm(SkipV), da.mm(SkipH), DruckAusgabe.Schwarz, aktTabelle.hasHLines, aktTabelle.hasVLines, aktTabelle.hasHFirst, aktTabelle.hasVFirst, aktTabelle.hasHLast, aktTabelle.hasVLast, false, false, 1, 0);
            t = tl.SetzeUntereinander();
            ausgabe.AddTeil(t);
        }

        private void printSeitenkopf()
        {
            // The title and the date are each followed by a standard skip.
            if (isZeigeUeberschrift)
            {
                tl.AddText(ueberschrift, seUeberschrift.Sd, DruckAusgabe.Schwarz, da.SeitenBreite - da.HeftRand, seUeberschrift.Ausrichtung);
                tl.AddSkip(GetStandardSkip());
            }
            if (isZeigeDatum)
            {
                // Today's date in the long format of the current culture.
                tl.AddText("Stand: " + DateTime.Today.ToLongDateString(), seDatum.Sd, DruckAusgabe.Schwarz, da.SeitenBreite - da.HeftRand, seDatum.Ausrichtung);
                tl.AddSkip(GetStandardSkip());
            }

            // Adds the height of the page header just placed.
            aktHoehe += GetHoeheTeilliste(tl);
            t = tl.SetzeUntereinander();
            ausgabe.AddTeil(t);
        }

        private double GetStandardSkip(double faktor = 1)
        {
            // The standard skip is the height of a short sample text in the date font, scaled by
            // faktor, so it follows scaleDatum.
            return da.TextHeight(seDatum.Sd, "text") * faktor;
        }

        private void AddStandardSkip(double faktor = 1)
        {
            double skip = GetStandardSkip(faktor);
            ausgabe.AddSkip(skip);
            // Added to aktHoehe so that page-break checks see the gap.
            aktHoehe += skip;
        }

        private void printTabKopf(bool aOhneUmbruch = false)
        {
            // Clears the table layout before the header, so each table and each repeated header
            // starts a new tab.
            tab.Clear();
            if (aktTabelle.zellen.GetLength(0) > 0)
            {
                for (int col = 0; col < aktTabelle.zellen.GetLength(1); col++)
                {
                    // 1. Zeile
                    if (col == 0 && aktTabelle.hasNummerierung)
                    {
                        // With numbering, a "Nr." header cell precedes column 0. It has width
                        // breiteNum, or is added through AddString when isSenkrecht is set.
                        if (isSenkrecht)
                        {
                            tl.AddString("Nr.", sdTabellenKopf, true, DruckAusgabe.Schwarz);
                        }
                        else
                        {
                            tl.AddText("Nr.", sdTabellenKopf, DruckAusgabe.Schwarz, breiteNum, Ausrichtung.Links);
                        }
                    }
                    // White cells are added directly. Other cells are wrapped in their own part so
                    // that the background color can be set on it.
                    if (aktTabelle.zellen[0, col].hgFarbe.Gleich(DruckAusgabe.Weiss))
                    {
                        if (isSenkrecht)
                        {
                            tl.AddString(aktTabelle.zellen[0, col].inhalt, GetSchriftFuerZelle(aktTabelle.zellen[0, col], sdTabellenKopf), true, aktTabelle.zellen[0, col].vgFarbe);
                        }
                        else
                        {
                            tl.AddText(aktTabelle.zellen[0, col].inhalt, GetSchriftFuerZelle(aktTabelle.zellen[0, col], sdTabellenKopf), aktTabelle.zellen[0, col].vgFarbe, breite[col], aktTabelle.zellen[0, col].ausrichtung);
                        }
                    }
                    else
                    {
                        TeilListe l = da.NewList();
                        if (isSenkrecht)
                        {
                            l.AddString(aktTabelle.zellen[0, col].inhalt, GetSchriftFuerZelle(aktTabelle.zellen[0, col], sdTabellenKopf), true, aktTabelle.zellen[0, col].vgFarbe);
                        }
                        else
                        {
                            l.AddText(aktTabelle.zellen[0, col].inhalt, GetSchriftFuerZelle(aktTabelle.zellen[0, col], sdTabellenKopf), aktTabelle.zellen[0, col].vgFarbe, breite[col], aktTabelle.zellen[0, col].ausrichtung);
                        }
                        Teil teil = l.SetzeNebeneinander();
                        ((DA_Teil)teil).mf.SetHintergrund(aktTabelle.zellen[0, col].hgFarbe);
                        tl.AddTeil(teil);
                    }
                }
            }
            // The header height is the tallest cell plus margins and lines, as computed by
            // GetMaxHoeheTeilliste.
            aktHoehe += GetMaxHoeheTeilliste(tl);

            // If the header no longer fits, it is set aside in tlalt, the current page is closed,
            // and the header's height starts the new page. aOhneUmbruch suppresses this during the
            // trial in DruckeAktuelleTabelleOhneSeitenumbruch.
            if (!aOhneUmbruch && aktHoehe > da.SeitenHoehe)//neueseite
            {
                TeilListe tlalt = da.NewList();
                tlalt.AddList(tl);
                tl.Clear();
                ausgeben();
                neueSeite();
                aktHoehe = GetMaxHoeheTeilliste(tlalt);
                tlalt.AddTabLine(tab, true);
            }
            else
            {
                tl.AddTabLine(tab, true);
            }
        }

        private SchriftDefinition GetSchriftFuerZelle(Zelle aZelle, SchriftDefinition aDefault)
        {
            // A cell with its own font name passes size 0. Otherwise the family and size of
            // aDefault are used. The bold flag is taken from the cell in both cases.
            string name = "";
            double size = 0;
            bool fett = false;

            if (!string.IsNullOrEmpty(aZelle.schrift))
            {
                name = aZelle.schrift;
            }
            else
            {
                name = aDefault.FontFamily;
                size = aDefault.FontSize;
            }
            fett = aZelle.Fettschrift;
            return da.GetFont(name, size, fett);
        }

        /// <summary>
        /// Rows start at index 1 because row 0 is printed by printTabKopf. lfdNr is reset only at the
        /// start of each print run, so numbering continues across tables and groups.
        /// </summary>
        private void printTabZeile(int row, bool aOhneUmbruch = false)
        {
            for (int col = 0; col < aktTabelle.zellen.GetLength(1); col++)
            {
                if (col == 0 && aktTabelle.hasNummerierung)
                {
                    // The running number is read before it is incremented, so the first body row
                    // of a run prints 1.
                    tl.AddText((lfdNr++).ToString(), sdTabelle, DruckAusgabe.Schwarz, breiteNum, Ausrichtung.Links);
                }
                if (aktTabelle.zellen[row, col].hgFarbe.Gleich(DruckAusgabe.Weiss))
                {
                    tl.AddText(aktTabelle.zellen[row, col].inhalt, GetSchriftFuerZelle(aktTabelle.zellen[row, col], sdTabelle), aktTabelle.zellen[row, col].vgFarbe, breite[col], aktTabelle.zellen[row, col].ausrichtung);
                }
                else
                {
                    TeilListe l = da.NewList();
                    l.AddText(aktTabelle.zellen[row, col].inhalt, GetSchriftFuerZelle(aktTabelle.zellen[row, col], sdTabelle), aktTabelle.zellen[row, col].vgFarbe, breite[col], aktTabelle.zellen[row, col].ausrichtung);
                    Teil teil = l.SetzeNebeneinander();
                    ((DA_Teil)teil).mf.SetHintergrund(aktTabelle.zellen[row, col].hgFarbe);
                    tl.AddTeil(teil);
                }
            }
            aktHoehe += GetMaxHoeheTeilliste(tl);
            // On overflow the row waits in tlalt while the page is closed. The new page gets the
            // optional page header and the table header again, and then the row's height is added
            // to the header's.
            if (!aOhneUmbruch && aktHoehe > da.SeitenHoehe)//neueseite
            {
                TeilListe tlalt = da.NewList();
                tlalt.AddList(tl);
                tl.Clear();
                ausgeben();
                neueSeite();
                if (isZeigeSeitenKopfAufJederSeite)
                    printSeitenkopf();
                printTabKopf(false);//mit Umbruch
                aktHoehe += GetMaxHoeheTeilliste(tlalt);
                tlalt.AddTabLine(tab, true);
            }
            else
            {
                tl.AddTabLine(tab, true);
            }
        }

        private void berechneBreiten()
        {
            int anzahlSpalten = breite.Length;
            // A table with no columns leaves the width array empty and computes nothing.
            if (anzahlSpalten <= 0)
                return;
            // Available width and its per-column average. For 4 columns, lineW 0.1 and SkipH 1,
            // the available width is the page width minus mm(0.5), minus mm(4), minus 1.
            double inhaltbreiteGes = GetInhaltbreiteGes(anzahlSpalten);
            double inhaltbreiteDurchschn = inhaltbreiteGes / anzahlSpalten;
            switch (platznutzung)
            {
                case Platznutzung.gleich:
                    for (int j = 0; j < anzahlSpalten; j++)
                    {
                        breite[j] = inhaltbreiteDurchschn;
                    }
                    break;
                case Platznutzung.laengstesVerkl:
                case Platznutzung.alleVerkl:
                    verkleinern(anzahlSpalten, inhaltbreiteGes, inhaltbreiteDurchschn);
                    break;
                case Platznutzung.homogen:
                    homogen(anzahlSpalten);
                    break;
                case Platznutzung.homogenAutomatisch:
                    homogen(anzahlSpalten, true);
                    break;
                // keinUmbruch keeps each column's widest text width unchanged.
                case Platznutzung.keinUmbruch:
                    getAktBreite(anzahlSpalten);
                    break;
                case Platznutzung.seiteFuellen:
                case Platznutzung.seiteFuellenLetzteSpalte:
                    SeiteFuellen(anzahlSpalten, inhaltbreiteGes);
                    break;
                case Platznutzung.manuell:
                    manuell();
                    break;
            }
        }

        private void SeiteFuellen(int aAnzahlSpalten, double aVerfuegbareBreite)
        {
            // faktor is the natural width divided by the available width. Example: natural 300 and
            // available 400 give 0.75. seiteFuellen then divides every column by 0.75, while
            // seiteFuellenLetzteSpalte adds the 100 to the last column. A table wider than the
            // page (faktor 1 or more) is scaled down in both modes.
            double aktTabBreite = getAktBreite(aAnzahlSpalten);
            double faktor = aktTabBreite / aVerfuegbareBreite;
            if (platznutzung == Platznutzung.seiteFuellen || faktor >= 1)
            {
                for (int i = 0; i < breite.Length; i++)
                {
                    breite[i] /= faktor;
                }
            }
            else
            {
                breite[breite.Length - 1] += (aVerfuegbareBreite - aktTabBreite);
            }
        }

        /// <summary>
        /// Column i takes the width of the widest text collected for that column. In automatic mode
        /// the last column takes automatikBreiteLetzteSpalte instead. LaengsteTexte must already be
        /// filled. Entries beyond the length of breite are ignored.
        /// </summary>
        private void homogen(int anzahlSpalten, bool automatisch = false)
        {
            double sumBreite = 0;
            MetaFile m = new MetaFile(da);
            // A table with fewer columns than LaengsteTexte stops early. In automatic mode its
            // last column is then measured instead of getting automatikBreiteLetzteSpalte.
            for (int i = 0; i < Math.Min(LaengsteTexte.Length, breite.Length); i++)
            {
                if (!automatisch || (i < LaengsteTexte.Length - 1))
                {
                    breite[i] = m.TextWidth(LaengsteTexteSd == null ? sdTabelle : LaengsteTexteSd[i], LaengsteTexte[i]);
                }
                else
                {
                    breite[i] = automatikBreiteLetzteSpalte;
                }
                sumBreite += breite[i];
            }
            // Outside automatic mode, if the widths fit the page, they are replaced by the table's
            // own widths from getAktBreite.
            if (!automatisch && da.SeitenBreite > sumBreite)
            {
                getAktBreite(anzahlSpalten);
            }
        }

        //breiteste Texte ermitteln
        private void LaengsteTexteEintragen(TabellenGruppe tg)
        {
            int maxAnzahlSpaltenInAlleTabellenInTabellenGruppe = 0;
            // Tables without cells are skipped, and the column count is the largest in the group.
            foreach (Tabelle tab in tg.tabellen)
            {
                if (tab.zellen == null)
                    continue;
                maxAnzahlSpaltenInAlleTabellenInTabellenGruppe = Math.Max(tab.zellen.GetLength(1), maxAnzahlSpaltenInAlleTabellenInTabellenGruppe);
            }
            LaengsteTexte = new string[maxAnzahlSpaltenInAlleTabellenInTabellenGruppe];
            LaengsteTexteSd = new SchriftDefinition[maxAnzahlSpaltenInAlleTabellenInTabellenGruppe];

            double[] summenBreite = new double[maxAnzahlSpaltenInAlleTabellenInTabellenGruppe];
            double maxSummenBreite = GetInhaltbreiteGes(maxAnzahlSpaltenInAlleTabellenInTabellenGruppe);
            //len einmal durch array gehen und symmetrisches array schreiben, in dem jeweils der längste String steht
            for (int j = 0; j < maxAnzahlSpaltenInAlleTabellenInTabellenGruppe; j++)
            {
                LaengsteTexte[j] = "";
                LaengsteTexteSd[j] = sdTabelle;
            }
            foreach (Tabelle tab in tg.tabellen)
            {
                if (tab.zellen == null)
                    continue;
                for (int j = 0; j < tab.zellen.GetLength(0); j++)
                {
                    for (int i = 0; i < tab.zellen.GetLength(1); i++)
                    {
                        Zelle z = tab.zellen[j, i];
                        // Row 0 is measured in the header font and the other rows in the body
                        // font. The widest cell of each column decides that column's text and
                        // font.
                        SchriftDefinition sd = GetSchriftFuerZelle(z, j == 0 ? sdTabellenKopf : sdTabelle);
                        double breiteZelle = da.TextWidth(sd, z.inhalt);
                        if (breiteZelle > summenBreite[i])
                        {
                            summenBreite[i] = breiteZelle;
                            LaengsteTexte[i] = z.inhalt;
                            LaengsteTexteSd[i] = sd;
                        }
                    }
                }
            }
            // Whatever is left after subtracting all widest widths goes to the last column.
            // Example: available 500 and widest widths 100, 150 and 80 leave 170, so the last
            // column gets 250. With nothing left, it keeps 80.
            foreach (double w in summenBreite) maxSummenBreite -= w;
            if (maxSummenBreite > 0 && summenBreite.Length > 0)
            {
                automatikBreiteLetzteSpalte = maxSummenBreite + summenBreite[summenBreite.Length - 1];
            }
            else
            {
                automatikBreiteLetzteSpalte = summenBreite.Length > 0 ? summenBreite[summenBreite.Length - 1] : 0;
            }
        }

        /// <summary>
        /// Versucht die Tabelle bei Bedarf zu verkleinern, bis sie auf die Seite passt
        /// </summary>
        /// <param name="anzahlSpalten"></param>
        /// <param name="inhaltBreiteGes"></param>
        /// <param name="inhaltBreiteDurchschn"></param>
        private void verkleinern(int anzahlSpalten, double inhaltBreiteGes, double inhaltBreiteDurchschn)
        {
            // Starts from each column's widest text and narrows until the total fits
            // inhaltBreiteGes. Example with average 80 and widths 200, 40, 40: laengstesVerkl
            // takes (200-80)*0.025 = 3 from the widest column per pass. alleVerkl takes that share
            // from every column wider than the average.
            double gesbreite = getAktBreite(anzahlSpalten);
            // The counter is decremented before the check, so at most 999 passes run.
            int maxAnzDurchlaeufe = 1000;
            var onlySmaller = false;
            double verkleinerung = 0;
            while (true)
            {
                if ((--maxAnzDurchlaeufe) == 0)
                {
                    onlySmaller = true;
                    break;
                }
                if (gesbreite > inhaltBreiteGes)
                {
                    if (platznutzung == Platznutzung.laengstesVerkl)
                    {
                        int laengstePosition = getLaengste();
                        verkleinerung = (breite[laengstePosition] - inhaltBreiteDurchschn) * verkleinerungsFaktor;
                        breite[laengstePosition] -= verkleinerung;
                        gesbreite -= verkleinerung;
                    }
                    else if (platznutzung == Platznutzung.alleVerkl)
                    {
                        double sumverkleinerung = 0;
                        for (int i = 0; i < anzahlSpalten; i++)
                        {
                            if (breite[i] > inhaltBreiteDurchschn)
                            {
                                verkleinerung = (breite[i] - inhaltBreiteDurchschn) * verkleinerungsFaktor;
                                breite[i] -= verkleinerung;
                                sumverkleinerung += verkleinerung;
                            }
                        }
                        gesbreite -= sumverkleinerung;
                        verkleinerung = sumverkleinerung;
                    }
                    // A pass that removes less than 0.5 ends the loop. This also covers the case
                    // where the widest column is no wider than the average, since the reduction is
                    // then not positive.
                    if (verkleinerung < 0.5)//breitenverkleinerung zu klein um breiter als gegeben zu machen.
                    {
                        onlySmaller = true;
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            // When shrinking stops this way, getAktBreite recomputes each column's natural width,
            // so the reductions are not kept.
            if (onlySmaller)
            {
                getAktBreite(anzahlSpalten);
            }
        }

        //manuelle Breitenanpassung an die vorhandene Seite
        private void manuell()
        {
            // Scales the given proportions to the available width less 1. Example: proportions 1,
            // 1, 2 with an available width of 401 give 100, 100 and 200.
            double gesBreite = 0;
            foreach (double b in breite)
            {
                gesBreite += b;
            }
            for (int i = 0; i < breite.Length; i++)
            {
                breite[i] = breite[i] / gesBreite * (GetInhaltbreiteGes(breite.Length) - 1);
            }
        }

        //ermittelt die aktuelle Breite (wenn bei der Umbruchfunktion ausgewählt, dann keine Verkleinerung bzw. Verbreiterung vornehmen.
        private double getAktBreite(int anzahlSpalten)
        {
            // Fills breite with natural widths and returns their sum plus the numbering column
            // width.
            double ges = 0;
            MetaFile m = new MetaFile(da);
            // With upright headers, each column first gets the width of the sample "987" in the
            // header font; body cells can still widen it afterwards.
            if (isSenkrecht)
            {
                double breiteFuerSenkrichtliegendeZeile = m.TextWidth(sdTabellenKopf, "987");
                for (int i = 0; i < anzahlSpalten; i++)
                {
                    breite[i] = breiteFuerSenkrichtliegendeZeile;
                }
            }
            else
            {
                if (aktTabelle.zellen.GetLength(0) > 0)
                {
                    for (int i = 0; i < Math.Min(anzahlSpalten, breite.Length); i++)
                        if (i.VonBis(0, aktTabelle.zellen.GetUpperBound(1)))
                        {
                            breite[i] = m.TextWidth(GetSchriftFuerZelle(aktTabelle.zellen[0, i], sdTabellenKopf), aktTabelle.zellen[0, i].inhalt);
                        }
                }
            }
            // anzZeilen counts the header row plus each body row, and its digits size the
            // numbering column. For example, 99 body rows give anzZeilen 100 and the width of
            // "100".
            int anzZeilen = 1;
            for (int j = 1; j < aktTabelle.zellen.GetLength(0); j++)
            {
                for (int i = 0; i < anzahlSpalten; i++)
                {
                    breite[i] = Math.Max(breite[i], m.TextWidth(GetSchriftFuerZelle(aktTabelle.zellen[j, i], sdTabelle), aktTabelle.zellen[j, i].inhalt));
                }
                anzZeilen++;
            }
            if (aktTabelle.hasNummerierung)
            {
                breiteNum = m.TextWidth(sdTabelle, anzZeilen.ToString());
                ges = breiteNum;
            }
            for (int i = 0; i < anzahlSpalten; i++)
            {
                ges += breite[i];
            }
            return ges;
        }

        //findet längste TextBreite des array und gibt den index an
        private int getLaengste()
        {
            // Returns the first index of the largest width. With ties the earlier column wins, and
            // if all widths are 0 it returns 0.
            double maxwert = 0;
            int maxindex = 0;
            for (int i = 0; i < breite.GetLength(0); i++)
            {
                if (breite[i] > maxwert)
                {
                    maxwert = breite[i];
                    maxindex = i;
                }
            }
            return maxindex;
        }

        //Aktuelle Breite quasi von da.SeitenBreite abziehen
        private double GetInhaltbreiteGes(int anzahlSpalten)
        {
            //lineW * (anzahlSpalten + 1)(Linienstärke * (2 äußere + (anzahlspalten-1) innere)) + SkipH * anzahlSpalten (aber da SkipH nur die Seitenlänge (breite ohne Länge der vertikalen Linien) des Quadrades beinhaltet * 2 = mm)
            return (da.SeitenBreite - da.mm(lineW * (anzahlSpalten + 1)) - da.mm(SkipH * anzahlSpalten)) - 1;// Rand
        }

        private double GetHoeheTeilliste(TeilListe tl)
        {
            // Sum of the part lengths in the list, used for stacked text blocks.
            return tl.SumLänge();
        }

        private double GetMaxHoeheTeilliste(TeilListe tl)
        {
            // Used for table headers and rows. With SkipV 1 and lineW 0.1, the tallest part gets
            // 2*(2*mm(1)+mm(0.1)) added for margins and lines.
            return tl.MaxLänge() + (2 * da.mm(SkipV) + da.mm(lineW)) * 2;
        }
    }
}
