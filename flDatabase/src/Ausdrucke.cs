/*
 * Renders reports into a DruckAusgabe and returns them as a page metablock byte array, optionally
 * mirroring each table into a Recordset export. Each public report calls Vorbereiten first. It
 * then builds every table from header cells added with AddStringU and closed by EndTitel, and from
 * data cells closed row by row with EndZeile. It prints each table with TabelleAusgeben and ends
 * with Abschluss. The static fields da, lSpalten, lZeile, rsExport, Übergeordnet and dSelect carry
 * state between these helpers, so one report has to finish before another starts. Header labels
 * gathered in lSpalten become the export's field names, and cell texts gathered in lZeile, led by
 * a row identifier, become its rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Cairo;
using Path = System.IO.Path;
using DBTools;
using DruckSystem;
using flInterface;
using Utils;

namespace flDatabase
{
    /// <summary>
    /// Static report collection. The private helpers read the output through the static da rather
    /// than a parameter, so all of them act on whatever output the last Vorbereiten call installed.
    /// </summary>
    public static class Ausdrucke
    {
        /// <summary>
        /// Output of the report currently being built. Vorbereiten assigns it, and AddStringU,
        /// TabelleAusgebenA, EndTitel, Abschluss and AddFormularKopf use it even where the caller
        /// passed its own da argument.
        /// </summary>
        static DruckAusgabe da;
        /// <summary>
        /// Resets all shared state for a new report. Stand defaults to now and is printed under the
        /// title. A null Titel skips the heading block entirely, which TeilnehmerListe relies on
        /// because its form supplies the heading. übergeordnet becomes the label of export column
        /// 0.
        /// </summary>
        static void Vorbereiten(DruckAusgabe da, string Titel, DateTime? Stand = null, string übergeordnet = null)
        {
            // Label of the first export column, which EndZeile fills with the row identifier;
            // without an argument it is "Übergeordnet".
            Übergeordnet = übergeordnet ?? "Übergeordnet";
            if (Stand == null) Stand = DateTime.Now;
            Ausdrucke.da = da;
            // Options are filled in only when the caller supplied none. Cloning stdOpt keeps the
            // shared defaults unchanged while this report switches on the second font, PDF output
            // and single-page availability.
            if (da.dOpt == null)
            {
                da.dOpt = DruckAusgabe.stdOpt.Clone();
                da.dOpt.HatSchrift2 = true;
                da.dOpt.Ziel = AusgabeZiel.PDF;
                da.dOpt.EinzelSeitenVerfügbar = true;
            }
            // Output preparation and the dummy surface are set up before the title list is built,
            // because every later list and table is created and measured through da.
            da.Vorbereitung(false);
            da.InitDummySurface();
            if (Titel != null)
            {
                // The title is printed 1.5 times the size of the second font, followed by a 4 mm
                // gap, the "Stand:" line and another 4 mm gap, all stacked vertically.
                SchriftDefinition fT = da.fSchrift2.GetScaled(1.5);
                TeilListe c = da.NewList();
                c.AddString(Titel, fT, false, DruckAusgabe.Schwarz);
                c.AddSkip(da.mm(4));
                c.AddString(string.Format("Stand: {0}", Tools.Date2Str(Stand)), da.fSchrift2, false, DruckAusgabe.Schwarz);
                c.AddSkip(da.mm(4));
                da.Dump(c.SetzeUntereinander(), true);
            }
            // A recordset left over from a previous report is closed and dropped, so its columns
            // and rows cannot leak into this one.
            if (rsExport != null)
            {
                rsExport.Close();
                rsExport = null;
            }
            // lSpalten starts with the column-0 label so header cells line up after it. lZeile
            // starts with an empty placeholder that EndZeile later overwrites with the row
            // identifier.
            lSpalten.Clear();
            lSpalten.Add(Übergeordnet);
            lZeile.Clear();
            lZeile.Add("");
        }
        /// <summary>
        /// Ends the report. Outside single-page mode the final page is ejected here; in single-page
        /// mode TabelleAusgebenA has already ejected after every table. If an export recordset
        /// exists it is written to ExportName under the sheet name "Data". The returned bytes come
        /// from SeitenMetaBlock.
        /// </summary>
        static byte[] Abschluss()
        {
            if (!da.dOpt.EinzelSeiten) da.Eject();
            if (rsExport != null) rsExport.Export(da.dOpt.ExportName, "Data", true, true);
            return da.SeitenMetaBlock();
        }
        /// <summary>
        /// Adds one single-line cell to tab and mirrors its text into lZeile, keeping the export
        /// row in step with the printed columns. A null s gives an empty cell, but null is still
        /// appended to lZeile so later columns keep their positions. senkrecht is passed through to
        /// AddString.
        /// </summary>
        static void AddString(TabellenAusgabe tab, string s, bool senkrecht = false, Color? col = null, SchriftDefinition schrift = null)
        {
            TeilListe teil = tab.da.NewList();
            if (s != null) teil.AddString(s, schrift ?? tab.da.fNormal, senkrecht, DruckAusgabe.Schwarz);
            // The cast to DA_Teil exposes the cell's MetaFile, which is needed to paint an
            // optional background colour.
            DA_Teil sp = (DA_Teil)teil.SetzeNebeneinander();
            if (col.HasValue) sp.mf.SetHintergrund(col.Value);
            tab.AddItem(sp);
            lZeile.Add(s);
        }
        /// <summary>
        /// Like AddString, but the text is wrapped to the width breite. RaumListe uses it to split
        /// the page 28/70 between its two columns.
        /// </summary>
        static void AddText(TabellenAusgabe tab, string s, double breite, bool senkrecht = false, Color? col = null, SchriftDefinition schrift = null)
        {
            TeilListe teil = tab.da.NewList();
            if (s != null) teil.AddText(s, schrift ?? tab.da.fNormal, DruckAusgabe.Schwarz, breite);
            DA_Teil sp = (DA_Teil)teil.SetzeNebeneinander();
            if (col.HasValue) sp.mf.SetHintergrund(col.Value);
            tab.AddItem(sp);
            lZeile.Add(s);
        }
        /// <summary>
        /// Puts several lines into a single cell, stacked with SetzeUntereinander. The export
        /// receives them joined by newlines, for example {"A","B"} becomes "A\nB". LetzterKontakt
        /// uses it to list all members of a family in one cell.
        /// </summary>
        static void AddString(TabellenAusgabe tab, string[] sList, bool senkrecht = false, Color? col = null, SchriftDefinition schrift = null)
        {
            TeilListe teil = tab.da.NewList();
            if (sList != null)
            {
                foreach (string s in sList)
                    teil.AddString(s, schrift ?? tab.da.fNormal, senkrecht, DruckAusgabe.Schwarz);
            }
            DA_Teil sp = (DA_Teil)teil.SetzeUntereinander();
            if (col.HasValue) sp.mf.SetHintergrund(col.Value);
            tab.AddItem(sp);
            lZeile.Add(string.Join("\n", sList));
        }
        /// <summary>
        /// Adds a header cell in the second font. Only non-blank labels are recorded in lSpalten,
        /// so spacer headers such as " " or "" produce no export field. Callers that fill such
        /// columns with t.AddItem directly add nothing to lZeile either.
        /// </summary>
        static void AddStringU(TabellenAusgabe tab, string s, bool senkrecht = false, Color? col = null)
        {
            TeilListe teil = tab.da.NewList();
            if (s != null) teil.AddString(s, da.fSchrift2, senkrecht, DruckAusgabe.Schwarz);
            DA_Teil sp = (DA_Teil)teil.SetzeNebeneinander();
            if (col.HasValue) sp.mf.SetHintergrund(col.Value);
            tab.AddItem(sp);
            if (!string.IsNullOrWhiteSpace(s)) lSpalten.Add(s);
        }
        /// <summary>
        /// Prints zero as an empty cell, so count tables show only non-zero entries; for example 0
        /// prints "" and 7 prints "7".
        /// </summary>
        static void AddInt(TabellenAusgabe tab, int n)
        {
            AddString(tab, n == 0 ? "" : n.ToString());
        }
        /// <summary>
        /// Writes a whole line of cells and ends it with tab.EndLine instead of EndZeile. No export
        /// row is written and lZeile is not reset.
        /// </summary>
        static void AddLine(TabellenAusgabe tab, params string[] sl)
        {
            foreach (var s in sl) AddString(tab, s);
            tab.EndLine();
        }
        /// <summary>
        /// Closes the header row. If an open recordset's field names differ from the collected
        /// labels (compared case-insensitively), it is closed and dropped. A new recordset with the
        /// collected labels is created only if export is enabled, ExportName is non-blank, its
        /// directory exists and none is open. Consecutive tables with identical headers therefore
        /// keep feeding one recordset.
        /// </summary>
        static void EndTitel(TabellenAusgabe tab)
        {
            tab.EndLine();
            if (rsExport != null && !Tools.GleichCI(rsExport.FieldNames(), lSpalten.ToArray()))
            {
                rsExport.Close();
                rsExport = null;
            }
            if (da.dOpt.ExportVerfügbar && !string.IsNullOrWhiteSpace(da.dOpt.ExportName)
                && Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(da.dOpt.ExportName))) && rsExport == null)
            {
                rsExport = new Recordset(lSpalten.ToArray());
            }
            // The label list is reset to just the column-0 label, ready for the next table's
            // header.
            lSpalten.Clear();
            lSpalten.Add(Übergeordnet);
        }
        /// <summary>
        /// Ends a data row and hands it to the export. identifier replaces the placeholder in slot
        /// 0, so exported rows can be traced to their group, for example an Unterkunft's address.
        /// Short rows are padded with "" to the recordset's column count: with 4 columns,
        /// ["X","a","b"] becomes ["X","a","b",""]. lZeile is then reset to a single placeholder.
        /// </summary>
        static void EndZeile(TabellenAusgabe tab, string identifier)
        {
            tab.EndLine();
            lZeile[0] = identifier;
            if (rsExport != null)
            {
                while (lZeile.Count < rsExport.ColumnCount()) lZeile.Add("");
                rsExport.AddRow(lZeile.ToArray());
            }
            lZeile.Clear();
            lZeile.Add("");
        }
        /// <summary>
        /// Convenience wrapper that turns a single title into the one-element array
        /// TabelleAusgebenA expects; a null title stays null.
        /// </summary>
        static void TabelleAusgeben(TabellenAusgabe tab, string titel = null, bool Linien = true, double hSkip = 1, double vSkip = 1, SchriftDefinition sdTitel = null, SchriftDefinition sdFusszeile = null, params string[] Fusszeilen)
        {
            TabelleAusgebenA(tab, titel == null ? null : new string[] { titel }, Linien, hSkip, vSkip, sdTitel, sdFusszeile, Fusszeilen);
        }
        /// <summary>
        /// Prints a finished table. Title lines go into teilT before DumpTab. Linien switches all
        /// outer and inner grid lines on or off together. hSkip and vSkip are cell paddings in
        /// millimetres, and the grid line is 0.1 mm wide.
        /// </summary>
        static void TabelleAusgebenA(TabellenAusgabe tab, string[] titel = null, bool Linien = true, double hSkip = 1, double vSkip = 1, SchriftDefinition sdTitel = null, SchriftDefinition sdFusszeile = null, params string[] Fusszeilen)
        {
            TeilListe teilT = da.NewList();
            if (titel != null) foreach (string s in titel) teilT.AddString(s, sdTitel ?? da.fNormal, false, DruckAusgabe.Schwarz);
            tab.hFirst = tab.hLast = tab.hLines = Linien;
            tab.vFirst = tab.vLast = tab.vLines = Linien;
            tab.LineWidth = da.mm(0.1);
            tab.hSkip = da.mm(hSkip);
            tab.vSkip = da.mm(vSkip);
            tab.DumpTab(teilT);
            // Footer lines and a trailing empty line, which gives spacing before the next block,
            // are added after the table and dumped as one stacked block. The footer font defaults
            // to the normal font.
            if (Fusszeilen != null)
                foreach (string fs in Fusszeilen) teilT.AddString(fs, sdFusszeile ?? da.fNormal, false, DruckAusgabe.Schwarz);
            teilT.AddString("", sdFusszeile ?? da.fNormal, false, DruckAusgabe.Schwarz);
            da.Dump(teilT.SetzeUntereinander(), true);
            // In single-page mode every table ends its page, which is why Abschluss does not eject
            // again in that mode.
            if (da.dOpt.EinzelSeiten) da.Eject();
        }
        /// <summary>
        /// Lists residents waiting for a language course, one table per language level. Only
        /// residents whose current placement points to an Unterkunft with a positive id are
        /// considered. In prognosis mode, a resident in a current course is listed under that
        /// course's target level, dated at its end, and counted as waiting regardless of the
        /// waiting-list flag.
        /// </summary>
        public static byte[] SprachKursBedarf(DruckAusgabe da, IFlueMa fm, bool prognose)
        {
            Vorbereiten(da, prognose ? "Sprachkursbedarf - nach Abschluss der laufenden Kurse" : "Sprachkursbedarf - aktuell", null, "Sprachniveau");

            var lt = new List<Tuple<string, string, string, DateTime>>();
            foreach (var f in fm.GetFluechtlinge(DateTime.Today))
            {
                var ub = f.AktUnterbringung;
                if (ub?.Unterkunft != null)
                {
                    // Accommodation records with id 0 or below are excluded from the demand list.
                    if (ub.Unterkunft.id > 0)
                    {
                        string niv = Tools.NoNull(f.SprachNiveau);
                        DateTime dt = Tools.GetDate(f.WarteListeAb);
                        bool aw = Tools.GetBool(f.AufWarteliste);
                        // The prognosis replaces the resident's own level and waiting date with
                        // those of the active course. Residents without an active course keep
                        // their own values and flag.
                        if (prognose)
                        {
                            var fk = f.AktKurs(fm, false);
                            if (fk?.Kurs != null)
                            {
                                niv = fk.Kurs.ZielNiveau;
                                dt = Tools.GetDate(fk.Kurs.Ende);
                                aw = true;
                            }
                        }
                        // A row needs both the waiting flag and a non-blank level; residents
                        // without a recorded level never appear.
                        if (aw && !string.IsNullOrWhiteSpace(niv))
                        {
                            lt.Add(new Tuple<string, string, string, DateTime>(niv, f.NameVorname, ub.Unterkunft.Name, dt));
                        }
                    }
                }
            }
            // Sorts by level text first and, within a level, by waiting date ascending, so the
            // longest-waiting residents come first in each table.
            lt.Sort((Tuple<string, string, string, DateTime> x, Tuple<string, string, string, DateTime> y) =>
            {
                int c = x.Item1.CompareTo(y.Item1);
                if (c == 0) c = x.Item4.CompareTo(y.Item4);
                return c;
            });
            // Group change detection. Blank levels were filtered out, so the first entry always
            // differs from the initial "" and opens the first table. The t != null check prevents
            // printing before any table exists.
            string cKat = "";
            TabellenAusgabe t = null;
            foreach (var ls in lt)
            {
                if (ls.Item1 != cKat)
                {
                    if (t != null) TabelleAusgeben(t, "Sprachniveau: " + cKat);
                    cKat = ls.Item1;
                    t = da.NewTab();
                    AddStringU(t, "Name");
                    AddStringU(t, "Unterkunft");
                    AddStringU(t, "Warteliste");
                    EndTitel(t);
                }
                AddString(t, ls.Item2);
                AddString(t, ls.Item3);
                AddString(t, Tools.ShortDate(ls.Item4));
                // The level is used as the export identifier, so exported rows keep their group
                // even though the level only appears in the table title.
                EndZeile(t, cKat);
            }
            // The last group has no following change of level, so it is printed after the loop.
            if (t != null) TabelleAusgeben(t, "Sprachniveau: " + cKat);
            return Abschluss();
        }

        /// <summary>
        /// For each Unterkunft, lists its residents together with the courses they attend. An empty
        /// or null ul means every Unterkunft from fm. Each course of a resident gives its own row.
        /// Residents without courses add nothing, and a table is printed only if at least one row
        /// was written.
        /// </summary>
        public static byte[] WerImKurs(DruckAusgabe da, IFlueMa fm, IUnterkunft[] ul)
        {
            Vorbereiten(da, "Wer sollte im Sprachkurs sein?", null, "Anschrift");
            if (ul == null || ul.Length == 0) ul = fm.GetUnterkuenfte(false);
            foreach (var u in ul)
            {
                TabellenAusgabe t = da.NewTab();
                AddStringU(t, "Raum");
                AddStringU(t, "Name");
                AddStringU(t, "Wochentage");
                AddStringU(t, "Zeit");
                AddStringU(t, "Ort");
                EndTitel(t);
                bool hatKurse = false;
                var lst = CleanUpUB(u.GetUnterbringungen(fm, true, false));
                // Orders placements by resident name; a null resident compares through
                // Tools.Compare with a null name.
                lst.Sort((x, y) => Tools.Compare(x.Fluechtling?.NameVorname, y.Fluechtling?.NameVorname));
                foreach (var ub in lst)
                {
                    var fl = ub.Fluechtling;
                    var fk = fl.GetKurse(fm, true);
                    foreach (var f in fk)
                    {
                        hatKurse = true;
                        var k = f.Kurs;
                        AddString(t, ub.Raum == null ? "" : ub.Raum.rName(fm));
                        AddString(t, fl.NameVorname);
                        // A course entry without a Kurs object yields a row holding only room and
                        // name; EndZeile pads the missing export cells.
                        if (k != null)
                        {
                            AddString(t, string.Join(",", k.WochenTageStr));
                            AddString(t, Tools.ShortTime(k.AnfangsZeit) + "-" + Tools.ShortTime(k.EndZeit));
                            AddString(t, k.Ortsangabe);
                        }
                        EndZeile(t, u.Anschrift);
                    }
                }
                if (hatKurse) TabelleAusgeben(t, "Unterkunft: " + u.Name);
            }
            return Abschluss();
        }
        /// <summary>
        /// Builds one row per Unterkunft counting current residents by course situation, plus one
        /// total row. Each resident falls into exactly one bucket, checked in this order: in a
        /// course; on the waiting list, counted per level; dropout; no interest. Each row ends with
        /// its row sum.
        /// </summary>
        public static byte[] SprachInteressen(DruckAusgabe da, IFlueMa fm)
        {
            string[] sNiveaus = fm.GetWerte(2, false, true);
            Vorbereiten(da, "Sprachkurs-Interessen");
            TabellenAusgabe t = da.NewTab();
            AddStringU(t, "Unterkunft");
            // Count headers are printed vertically (senkrecht) to keep the many narrow columns
            // compact.
            AddStringU(t, "im Kurs", true);
            AddStringU(t, "Abbrecher", true);
            AddStringU(t, "Kein Interesse", true);
            foreach (string n in sNiveaus)
            {
                AddStringU(t, n, true);
            }
            AddStringU(t, "Summe ∑", true);
            EndTitel(t);
            Counter<string> ct = new Counter<string>();
            // One running total per count column: indexes 0 to 2 for in-course, dropout and no
            // interest, then one per level, then the row sum. With 3 levels the array has 7 slots.
            int[] summen = new int[sNiveaus.Length + 4];
            foreach (var u in fm.GetUnterkuenfte(false))
            {
                ct.Clear();
                var fl = u.GetFluechtlinge(fm, DateTime.Today);
                int im = 0;
                int ab = 0;
                int no = 0;
                foreach (var f in fl)
                {
                    var k = f.AktKurs(fm, false);
                    // Waiting residents are counted under their level text. Only levels returned
                    // by GetWerte are read back, so a level outside that list shows in no column
                    // and no row sum.
                    if (k != null) im++;
                    else if (Tools.GetBool(f.AufWarteliste))
                    {
                        ct.Add(Tools.NoNull(f.SprachNiveau));
                    }
                    else
                    {
                        var kk = f.GetKurse(fm, false);
                        // Dropout status is judged from the first course GetKurse returns;
                        // residents with no course at all count as "Kein Interesse".
                        if (kk.Length > 0 && kk[0].Abgebrochen) ab++;
                        else no++;
                    }
                }
                AddString(t, u.Name);
                // zz walks summen in the same order as the columns are written, and sm accumulates
                // the row's sum. Example: im 2, ab 1, no 3 and levels 4 and 0 give sm 10.
                int zz = 0;
                int sm = 0;
                AddInt(t, im);
                summen[zz++] += im;
                sm += im;
                AddInt(t, ab);
                summen[zz++] += ab;
                sm += ab;
                AddInt(t, no);
                summen[zz++] += no;
                sm += no;
                foreach (string n in sNiveaus)
                {
                    int w = ct.Get(n);
                    AddInt(t, w);
                    summen[zz++] += w;
                    sm += w;
                }
                AddInt(t, sm);
                summen[zz++] += sm;
                EndZeile(t, "");
            }
            // The total row prints each running total. Through AddInt, zero totals show as empty
            // cells.
            AddString(t, "Summe ∑");
            foreach (int s in summen)
            {
                AddInt(t, s);
            }
            EndZeile(t, "");
            TabelleAusgeben(t);
            return Abschluss();
        }
        /// <summary>
        /// Prints per-Unterkunft room tables. modus above 0 skips exclusive rooms and full rooms.
        /// modus 2 repeats the whole set once per religion and modus 3 once per nationality,
        /// listing only rooms with at least one resident of that value. Example: modus 2 with
        /// religions A and B prints every Unterkunft twice, filtered first for A and then for B.
        /// </summary>
        public static byte[] Belegung(DruckAusgabe da, IFlueMa fm, int modus, IUnterkunft[] ul)
        {
            bool kb = modus > 0;
            bool ub = modus == 2;
            bool ib = modus == 3;
            List<string> lb = new List<string>();
            List<string> lr = new List<string>();
            List<string> li = new List<string>();
            // Attribute values come from the current resident counts and are sorted. They serve
            // both as the grouping values and as the order of the breakdown lines in the Belegung
            // cell.
            lr.AddRange(fm.CountFlüchtlingAttribute(DateTime.Today, "Religion").GetDict().Keys);
            li.AddRange(fm.CountFlüchtlingAttribute(DateTime.Today, "Nationalitaet").GetDict().Keys);
            lr.Sort();
            li.Sort();
            if (ub || ib)
            {
                if (ub) lb.AddRange(lr);
                if (ib) lb.AddRange(li);
                lb.Sort();
            }
            else
            {
                // Without grouping, a single pass with an empty value runs the loop once.
                lb.Add("");
            }
            Vorbereiten(da, "Raumbelegung", null, "Anschrift");
            if (ul == null || ul.Length == 0) ul = fm.GetUnterkuenfte(false);

            // Caches each Unterkunft's rooms across the grouping passes. A null lookup result is
            // treated as not cached yet.
            SDict<IUnterkunft, IUnterkunftRaum[]> idxRaeume = new SDict<IUnterkunft, IUnterkunftRaum[]>();
            // The attribute counts are keyed by (room id, value) and read for each room below.
            var cRelg = fm.CountBewohnerAttribute(DateTime.Today, "Religion");
            var cGechl = fm.CountBewohnerAttribute(DateTime.Today, "Geschlecht");
            var cNatio = fm.CountBewohnerAttribute(DateTime.Today, "Nationalitaet");

            foreach (var bWert in lb)
                foreach (var u in ul)
                {
                    TabellenAusgabe t = da.NewTab();
                    AddStringU(t, "Etage");
                    AddStringU(t, "Raumname");
                    AddStringU(t, "Betten");
                    AddStringU(t, "Fläche");
                    AddStringU(t, "Belegung");
                    AddStringU(t, "freie Betten");
                    AddStringU(t, "Vormerkungen");
                    EndTitel(t);
                    bool hatRaeume = false;
                    var al = idxRaeume[u];
                    if (al == null)
                    {
                        al = u.GetRaeume(fm);
                        idxRaeume[u] = al;
                    }
                    foreach (var r in al)
                    {
                        int w = cGechl[Tuple.Create(r.id, "m")];
                        int m = cGechl[Tuple.Create(r.id, "w")];
                        // Without grouping every room qualifies. With grouping a room qualifies
                        // only if it has a positive count for the current value. Locked rooms are
                        // left out in all modes.
                        bool ok = !ub && !ib;
                        if (ub) ok |= cRelg[Tuple.Create(r.id, bWert)] > 0;
                        if (ib) ok |= cNatio[Tuple.Create(r.id, bWert)] > 0;
                        if (ok && !r.IstGesperrt(DateTime.Today))
                        {
                            // && binds tighter than ||, so a room is skipped if it is exclusive,
                            // or if it has a positive bed count and no free beds. A room with no
                            // recorded beds is not skipped even when nothing is free.
                            if (kb && (r.Exklusiv || r.BettenFrei == 0 && r.Betten > 0)) continue;
                            hatRaeume = true;
                            AddString(t, r.Etage?.Name);
                            AddString(t, r.rName(fm));
                            // Extra beds are shown only when positive, for example 4 beds plus 1
                            // extra gives "4 (+1)".
                            AddString(t, (r.BettenAdd ?? 0) <= 0 ? $"{r.Betten}" : $"{r.Betten} (+{r.BettenAdd})");
                            AddString(t, Tools.o2s(r.Flaeche));
                            StringBuilder sb = new StringBuilder();
                            // The Belegung cell starts with the occupancy and gender counts,
                            // followed by one line per religion and per nationality with a
                            // non-zero count, in sorted order, and "exklusiv" for exclusive rooms.
                            sb.Append($"{r.Belegung} (m:{w}, w:{m})");
                            foreach (var s in lr)
                            {
                                int z = cRelg[Tuple.Create(r.id, $"{s}")];
                                if (z > 0)
                                {
                                    sb.AppendLine();
                                    sb.Append($"{s}: {z}");
                                }
                            }
                            foreach (var e in li)
                            {
                                int z = cNatio[Tuple.Create(r.id, $"{e}")];
                                if (z > 0)
                                {
                                    sb.AppendLine();
                                    sb.Append($"{e}: {z}");
                                }
                            }
                            if (r.Exklusiv) sb.AppendLine("exklusiv");
                            AddString(t, sb.ToString());
                            // Free beds of an exclusive room are shown in parentheses, since such
                            // rooms are not offered for further placement.
                            if (r.Exklusiv)
                                AddString(t, $"({Tools.o2s(r.BettenFrei)})");
                            else
                                AddString(t, Tools.o2s(r.BettenFrei));
                            AddString(t, $"{r.Vormerkung}");
                            EndZeile(t, u.Anschrift);
                        }
                    }
                    if (hatRaeume)
                    {
                        string st = $"Unterkunft: {u.Name}";
                        // In grouped mode the title is prefixed with the group value, and a blank
                        // value is shown as "k.A.".
                        if (ub | ib) st = $"{(string.IsNullOrWhiteSpace(bWert) ? "k.A." : bWert)} - Unterkunft: {u.Name}"; ;
                        TabelleAusgeben(t, st);
                    }
                }
            return Abschluss();
        }
        /// <summary>
        /// Prints one compact capacity row per Unterkunft as of Stichtag. Optionally it adds sum
        /// rows per Art/Eignung category and a grand total, and a list of empty rooms by size. Room
        /// counts are combined so that overbooked rooms show both their physical and their
        /// effective bed count.
        /// </summary>
        public static byte[] BelegungKompakt(DruckAusgabe da, IFlueMa fm, int modus, IUnterkunft[] ul, bool MitSummen, bool MitZusammenfassungen, DateTime Stichtag)
        {
            List<string> lb = new List<string>();
            Vorbereiten(da, "Belegungsübersicht - Kompakt");
            if (ul == null || ul.Length == 0) ul = fm.GetUnterkuenfte(false);
            TabellenAusgabe t = da.NewTab();
            AddStringU(t, "Unterkunft");
            AddStringU(t, "gesamt");
            AddStringU(t, "belegt");
            AddStringU(t, "excl.");
            AddStringU(t, "frei");
            AddStringU(t, "Auslastung");
            AddStringU(t, "Art");
            AddStringU(t, "Eignung");
            AddStringU(t, "Sperren bis");
            EndTitel(t);

            int tGesamt = 0;
            int tFrei = 0;
            int tBelegt = 0;
            int tEx = 0;
            // These counters are keyed by the category text built further below and feed the
            // "Summe" rows. cFree is keyed by a room's free bed count.
            Counter<string> cGesamt = new Counter<string>();
            Counter<string> cBelegt = new Counter<string>();
            Counter<string> cFrei = new Counter<string>();
            Counter<string> cEx = new Counter<string>();
            Counter<int> cFree = new Counter<int>();
            foreach (var u in ul)
            {
                int betten = 0;
                int gesamt = 0;
                int belegt = 0;
                int exkluisv = 0;
                int frei = 0;
                DateTime? sMax = null;
                var rList = u.GetRaeume(fm);
                foreach (var r in rList)
                {
                    // Free beds of exclusive rooms are summed separately into the "excl." column
                    // and are not part of "frei".
                    int f = r.GetFrei(fm, Stichtag);
                    if (r.Exklusiv) exkluisv += f;
                    else frei += f;
                    belegt += r.GetBelegung(fm, Stichtag, false);
                    int b = r.GetBelegung(fm, Stichtag, false);
                    // betten takes, per room, the larger of occupancy and bed count, while gesamt
                    // takes the bed count or, when that is 0, the occupancy. Example: room A with
                    // 2 beds and 3 occupants plus room B with 0 beds and 1 occupant give betten 4
                    // and gesamt 3.
                    betten += Math.Max(b, Tools.GetInt(r.Betten));
                    gesamt += (Tools.GetInt(r.Betten) == 0 ? b : Tools.GetInt(r.Betten));
                    // sMax holds the latest lock date among rooms that still report free beds,
                    // shown as "Sperren bis".
                    if (f > 0 && r.Sperre != null && (sMax == null || sMax.Value < r.Sperre.Value)) sMax = r.Sperre;
                    // Completely empty rooms with free beds are counted by size, so three empty
                    // rooms with 2 free beds each give cFree[2] = 3.
                    if (b==0 && f > 0) cFree.Add(f, 1);
                }
                AddString(t, u.Name);
                // When overbooking makes betten differ from gesamt, both figures are shown, for
                // example "4/3".
                AddString(t, betten != gesamt ? $"{betten}/{gesamt}" : $"{betten}");
                AddString(t, $"{belegt}");
                AddString(t, $"{exkluisv}");
                // Under overbooking the free figure is also shown reduced by the excess. With frei
                // 5, betten 4 and gesamt 3 this prints "5/4".
                AddString(t, betten > gesamt ? $"{frei}/{frei-betten+gesamt}" : $"{frei}");
                // Utilisation is belegt relative to gesamt as a percentage. Math.Max(1, gesamt)
                // avoids division by zero for an Unterkunft without beds. Example: 6 of 8 gives 75
                // %.
                AddString(t, $"{Tools.GetInt(100.0*belegt/Math.Max(1,gesamt))} %");
                AddString(t, u.Art);
                AddString(t, u.Eignung);
                AddString(t, Tools.ShortDate(sMax));
                EndZeile(t, "");
                // The grand totals use betten, which includes overbooking, not gesamt.
                tGesamt += betten;
                tFrei += frei;
                tBelegt += belegt;
                tEx += exkluisv;

                // Category key: "Art / Eignung" when both are set, the one that is set otherwise,
                // and "ohne Art/Eignung" when both are blank.
                string sk = "";
                if (string.IsNullOrWhiteSpace(u.Art) && string.IsNullOrWhiteSpace(u.Eignung)) sk = "ohne Art/Eignung";
                else if (string.IsNullOrWhiteSpace(u.Art)) sk = u.Eignung;
                else if (string.IsNullOrWhiteSpace(u.Eignung)) sk = u.Art;
                else sk = $"{u.Art} / {u.Eignung}";
                cGesamt.Add(sk, betten);
                cBelegt.Add(sk, belegt);
                cFrei.Add(sk, frei);
                cEx.Add(sk, exkluisv);
            }
            if (MitSummen)
            {
                SchriftDefinition sbold = da.fNormal.GetFett(true);
                // Every Unterkunft adds its key to all four counters, so the keys of cFree cover
                // every category. The sum rows fill only the first five columns.
                var lKeys = new List<string>(cFrei.Keys());
                lKeys.Sort();
                foreach (var sg in lKeys)
                {
                    AddString(t, "Summe " + sg, false, null, sbold);
                    AddString(t, Tools.o2s(cGesamt[sg]), false, null, sbold); // gesamt
                    AddString(t, Tools.o2s(cBelegt[sg]), false, null, sbold); // belegt
                    AddString(t, Tools.o2s(cEx[sg]), false, null, sbold); // exkl
                    AddString(t, Tools.o2s(cFrei[sg]), false, null, sbold); // frei
                    EndZeile(t, "");
                }
                AddString(t, "Gesamtsumme", false, null, sbold);
                AddString(t, Tools.o2s(tGesamt), false, null, sbold); // gesamt
                AddString(t, Tools.o2s(tBelegt), false, null, sbold); // belegt
                AddString(t, Tools.o2s(tEx), false, null, sbold); // exkl
                AddString(t, Tools.o2s(tFrei), false, null, sbold); // frei
                EndZeile(t, "");
            }
            TabelleAusgeben(t);
            // Summary lines read, for example, "freie 2-Bett-Zimmer: 3 (6 Betten)", sorted by room
            // size.
            if (MitZusammenfassungen)
            {
                var lListe = new List<int>(cFree.Keys());
                lListe.Sort();
                if (lListe.Count > 0)
                {
                    var tl = da.NewList();
                    foreach (var n in lListe)
                        tl.AddString($"freie {n}-Bett-Zimmer: {cFree[n]} ({cFree[n]*n} Betten)", da.fNormal, false, DruckAusgabe.Schwarz);
                    da.Dump(tl.SetzeUntereinander(), true);
                }
            }
            return Abschluss();
        }
        /// <summary>
        /// Prints floor plans. For every floor with picture data, the image is scaled to the page
        /// width and each room's label is drawn at its plan position. The label holds the room's
        /// free bed count, a status line and the names of today's occupants.
        /// </summary>
        public static byte[] EtagenPlaene(DruckAusgabe da, IFlueMa fm, IUnterkunft[] ul)
        {
            Vorbereiten(da, "Etagenpläne");
            bool neu = false;
            bool NVKompakt = fm.GetEnvBool(EnvVal.NameVorname2Zeilen, false);
            bool BelegerLang = fm.GetEnvBool(EnvVal.BelegerLang, false);
            foreach (var u in ul)
            {
                TeilListe tl = da.NewList();
                var lEtagen = u.GetEtagen(fm);
                // Floors without picture data are dropped, and an Unterkunft left with none
                // produces no output.
                lEtagen = Array.FindAll(lEtagen, (f) => f.HatBildDaten());
                if (lEtagen.Length == 0) continue;
                foreach (var e in lEtagen)
                {
                    tl.AddString("Unterkunft: " + u.Anschrift, da.fSchrift2, false, DruckAusgabe.Schwarz);
                    tl.AddString("Etage: " + e.Name, da.fSchrift2, false, DruckAusgabe.Schwarz);
                    DA_Teil t = new DA_Teil();
                    // The MetaFile is created on the static output, which Vorbereiten has set to
                    // the same da this method received.
                    MetaFile mf = new MetaFile(Ausdrucke.da);
                    byte[] bMap = e.GetBildDaten(fm);
                    using (var img = ImageKonvert.Bytes2Image(bMap))
                    {
                        double w = da.SeitenBreite;
                        // The height keeps the image's aspect ratio. With a page width of 180 and
                        // an image of 1000×500, w is 180 and h is 90.
                        double h = (da.SeitenBreite / img.Width) * img.Height;
                        mf.DrawImage(img, 0, 0, w, h, true);
                        foreach (var r in e.GetRäume(fm))
                        {
                            int belegt = r.GetBelegung(fm, DateTime.Today, false);
                            int frei = r.GetVerfügbar(fm, DateTime.Today);
                            StringBuilder sb = new StringBuilder();
                            // Status precedence: a lock wins over exclusivity. Exclusive rooms are
                            // marked as free when nobody is placed there, and other rooms get an
                            // empty first line.
                            if (r.IstGesperrt(DateTime.Today))
                                sb.Append("gesperrt\n");
                            else if (r.Exklusiv && belegt > 0)
                                sb.Append("exklusiv\n");
                            else if (r.Exklusiv && belegt == 0)
                                sb.Append("exklusiv (frei)\n");
                            else
                                sb.Append("\n");

                            // Today's placements are passed through CleanUpUB first, so a resident
                            // moving rooms today is drawn only in the room they move into.
                            foreach (var b in CleanUpUB(r.GetUnterbringungen(fm, true, false, DateTime.Today)))
                            {
                                sb.Append(BelegerLang ? b.Fluechtling.NameVorname : $"{b.Fluechtling}");
                                sb.Append("\n");
                            }
                            string txt;
                            // With the compact setting the room name is left out of the label, and
                            // the free count appears only when non-zero.
                            if (NVKompakt)
                                txt = frei == 0 ? $"{sb}" : $"{frei} frei {sb}";
                            else
                                txt = frei == 0 ? $"{r.rName(fm)} {sb}" : $"{r.rName(fm)}: {frei} frei {sb}";
                            // PlanX and PlanY are multiplied by the drawn width and height, so
                            // they act as fractions of the image size. The text box is measured
                            // with the same font it is drawn in.
                            mf.DrawText(da.fNormal, false, DruckAusgabe.Schwarz, r.PlanX * w, r.PlanY * h, da.TextHeight(da.fNormal, txt), da.TextWidth(da.fNormal, txt), txt);
                        }
                        t.mf = mf;
                        // The drawn part's size is taken from the MetaFile's extents, which
                        // include labels reaching beyond the image.
                        t.Breite = mf.maxx;
                        t.Laenge = mf.maxy;
                        tl.AddTeil(t);
                        // The first floor is dumped with false and every later one with true.
                        da.Dump(tl.SetzeUntereinander(), neu);
                        neu = true;
                    }
                }
            }
            return Abschluss();
        }
        /// <summary>
        /// For each Unterkunft, lists its rooms grouped by residential unit, each row holding the
        /// unit name and "Raumname (Betten)" entries separated by commas.
        /// </summary>
        public static byte[] RaumListe(DruckAusgabe da, IFlueMa fm, IUnterkunft[] ul)
        {
            Vorbereiten(da, "Liste der vorhandenen Räume");
            foreach (var u in ul)
            {
                TabellenAusgabe t = da.NewTab();
                AddStringU(t, "Wohneinheit");
                AddStringU(t, "Räume");
                EndTitel(t);
                List<IUnterkunftWohnEinheit> el = new List<IUnterkunftWohnEinheit>();
                // The leading null entry stands for rooms without a unit and is handled by the e
                // == null branch.
                el.Add(null);
                el.AddRange(u.GetWohneinheiten(fm));
                StringBuilder sb = new StringBuilder();
                List<IUnterkunftRaum> lr = new List<IUnterkunftRaum>();
                foreach (var e in el)
                {
                    lr.Clear();
                    if (e == null)
                    {
                        lr.AddRange(u.GetRaeume(fm));
                        // All rooms of the Unterkunft minus those assigned to a unit leave the
                        // unassigned rooms.
                        lr.RemoveAll(r => r.WohnEinheit != null);
                    }
                    else
                        lr.AddRange(e.GetRaeume(fm));

                    // Rows with neither a unit name nor any rooms are skipped. This drops the null
                    // group when every room belongs to a unit.
                    if (string.IsNullOrWhiteSpace(e?.Name) && lr.Count == 0) continue;
                    AddText(t, e?.Name, da.SeitenBreite * 0.28);
                    sb.Clear();
                    foreach (var r in lr)
                    {
                        if (sb.Length > 0) sb.Append(", ");
                        sb.AppendFormat("{0} ({1})", r.Name, r.Betten);
                    }
                    AddText(t, sb.ToString(), da.SeitenBreite * 0.70);
                    EndZeile(t, "");
                }
                TabelleAusgeben(t, "Unterkunft: " + u.Name);
            }
            return Abschluss();
        }
        /// <summary>
        /// Lists the meters of each Unterkunft together with the reading GetZählerStand returns. An
        /// Unterkunft without meters gets no table.
        /// </summary>
        public static byte[] ZählerStände(DruckAusgabe da, IFlueMa fm, IUnterkunft[] ul)
        {
            Vorbereiten(da, "Liste der Zählerstände", null, "Unterkunft");
            foreach (var u in ul)
            {
                var lz = u.GetZähler(fm);
                if (lz.Length == 0) continue;
                TabellenAusgabe t = da.NewTab();
                AddStringU(t, "Wohneinheit");
                AddStringU(t, "Art");
                AddStringU(t, "Nummer");
                AddStringU(t, "Versorger");
                AddStringU(t, "Hinweis");
                AddStringU(t, "Datum");
                AddStringU(t, "Stand");
                AddStringU(t, "Differenz");
                AddStringU(t, "Ableser");
                EndTitel(t);
                foreach (var z in lz)
                {
                    // zs may be null; the ?. accesses then pass null on to the formatting helpers
                    // instead of failing.
                    var zs = z.GetZählerStand(fm);
                    AddString(t, z.WohnEinheit?.Name);
                    AddString(t, z.Art);
                    AddString(t, z.Nummer);
                    AddString(t, z.Versorger ? "ja" : "nein");
                    AddString(t, z.Hinweis);
                    AddString(t, Tools.ShortDate(zs?.Datum));
                    AddString(t, Tools.o2s(zs?.Stand));
                    AddString(t, Tools.o2s(zs?.Differenz));
                    AddString(t, Tools.o2s(zs?.Ableser));
                    EndZeile(t, u.Name);
                }
                TabelleAusgeben(t, "Unterkunft: " + u.Name);
            }
            return Abschluss();
        }
        /// <summary>
        /// Normalises placement periods before counting or listing. If a placement ends on the same
        /// day another placement of the same resident starts, its end date is moved one day earlier
        /// on a clone that replaces the list entry, so the changeover day belongs only to the new
        /// placement. Example: A runs to day 10 and B starts on day 10, so A now ends on day 9.
        /// </summary>
        private static List<IUnterbringung> CleanUpUB(IUnterbringung[] ul)
        {
            // The set holds (resident, start date) pairs of all placements with a known start and
            // is used for the same-day end check.
            Set<Tuple<IFluechtling, DateTime>> seen = new Set<Tuple<IFluechtling, DateTime>>();
            List<IUnterbringung> tList = new List<IUnterbringung>(ul);
            foreach (var u in tList)
            {
                if (u.DatumVon != null) seen.Add(Tuple.Create(u.Fluechtling, u.DatumVon.Value));
            }
            for (int i = tList.Count - 1; i >= 0; i--)
            {
                var u = tList[i];
                if (u.DatumBis != null)
                {
                    if (seen.Contains(Tuple.Create(u.Fluechtling, u.DatumBis.Value)))
                    {
                        // The adjusted end date is set on a clone placed in the list, not on the
                        // array element that was passed in.
                        tList[i] = u.Clone<IUnterbringung>();
                        tList[i].DatumBis = u.DatumBis.Value.AddDays(-1);
                    }
                }
            }
            // aus- und und rausch UBs rauswerfen
            tList.RemoveAll(fu => fu.DatumBis != null && fu.DatumVon != null && Tools.DatumCompare(fu.DatumVon.Value, fu.DatumBis.Value) > 0);
            // After the removal, a placement that started and ended on the changeover day (start
            // 10, end moved to 9) is gone. Placements with an open start or end are kept.
            return tList;
        }
        /// <summary>
        /// Prints one resident table per Unterkunft as of Stichtag. Columns come from a form
        /// definition or a built-in default, and rows are filtered through dSelect. Options add
        /// dummy rows for empty rooms or beds, a picture column, and footers with capacity figures,
        /// contact persons and nationality counts.
        /// </summary>
        public static byte[] Belegungsliste(DruckAusgabe da, IFlueMa fm, IFormular form, IUnterkunft[] ul, bool StaatenZählung, DateTime Stichtag, bool RaumSortierung, bool PersonenListe, bool RaumDummy, bool BettDummy, double BildHöhe)
        {
            Vorbereiten(da, "Belegungsliste", Stichtag, "Anschrift");
            if (ul == null || ul.Length == 0) ul = fm.GetUnterkuenfte(false);
            // Built-in column definition, used when no form or no active form definition is
            // supplied. It is passed as is to dSelect.Prepare together with the available
            // placeholder names.
            string dsp = "NameVorname@Name, Vorname\nGeburtsDatum@Geburtsdatum\nAlter\nKennNummer@Kennnumer\nNationalitaet@Nationalität\nStatus\nReligion\nU_R_Etage@Etage\nU_R_Name@Raum\n";
            if (form != null && form.AktDef() != null) dsp = form.AktDef();
            // dSelect is kept in a static field and reused across calls; Prepare reconfigures it
            // each time.
            if (dSelect == null) dSelect = new DynSelect();
            SDict<string, object> xpl = new SDict<string, object>();
            // A dummy resident is supplied so that GetPlatzhalter can enumerate the available
            // placeholder names without real data.
            xpl["fl"] = fm.DummyItem<IFluechtling>();
            dSelect.Prepare(DruckPlatzhalter.GetNamen(fm.GetPlatzhalter(FormularArt.Bewohnerliste, "", xpl, Stichtag)), dsp);
            // The placeholder index is built once from the selected fields and handed to every
            // per-row GetPlatzhalter call below.
            PlatzhalterIndex pstd = new PlatzhalterIndex(dSelect.fSelect);
            foreach (var u in ul)
            {
                TabellenAusgabe t = da.NewTab();
                // The picture column header is blank, so AddStringU adds no export field for it.
                if (BildHöhe >= 1) AddStringU(t, "");
                foreach (var s in dSelect.fNamen) AddStringU(t, s);
                EndTitel(t);
                int gesamtBelegung = 0;
                int gesamtFrei = 0;
                foreach (var r in u.GetRaeume(fm))
                {
                    // Capacity is the sum of all rooms' beds. "belegbar" sums only the available
                    // beds of rooms that are neither exclusive nor locked on Stichtag.
                    gesamtBelegung += Tools.GetInt(r.Betten);
                    if (!r.Exklusiv && !r.IstGesperrt(Stichtag)) gesamtFrei += r.GetVerfügbar(fm, Stichtag);
                }
                IUnterkunftRaum[] rl = u.GetRaeume(fm);
                List<IUnterbringung> lub = CleanUpUB(u.GetUnterbringungen(fm, Stichtag, false));
                // Occupancy counts the cleaned placements minus those already ended before
                // Stichtag. Example: 10 placements, of which 2 ended earlier, give 8.
                int belegt = lub.Count - lub.FindAll(x => x.DatumBis != null && Tools.DatumCompare(x.DatumBis, Stichtag) < 0).Count;
                // Each room without any placement gets a dummy placement in bed 1 with a dummy
                // resident, so empty rooms still appear as rows. Linking the dummy resident back
                // to its placement gives placeholders that follow the current placement something
                // to read.
                if (RaumDummy)
                {
                    foreach (var r in rl)
                    {
                        if (lub.Find(ub => ub.Raum == r) == null)
                        {
                            var ud = fm.DummyItem<IUnterbringung>();
                            ud.Raum = r;
                            var fd = fm.DummyItem<IFluechtling>();
                            ud.Fluechtling = fd;
                            ud.Bett = 1;
                            fd.AktUnterbringung = ud;
                            lub.Add(ud);
                        }
                    }
                }
                if (BettDummy)
                {
                    foreach (var r in rl)
                    {
                        // n is the room's beds minus placements without a bed number (Bett 0), and
                        // each bed number from 1 to n without a placement gets a dummy. Example: 3
                        // beds, one resident with bed 0 and one in bed 2 give n = 2, so only bed 1
                        // gets a dummy.
                        int n = Tools.GetInt(r.Betten) - Tools.GetInt(lub.FindAll(ub => ub.Raum == r && ub.Bett == 0).Count);
                        for (int b = 1; b <= n; b++)
                        {
                            if (lub.Find(ub => ub.Raum == r && ub.Bett == b) == null)
                            {
                                var ud = fm.DummyItem<IUnterbringung>();
                                ud.Raum = r;
                                var fd = fm.DummyItem<IFluechtling>();
                                ud.Fluechtling = fd;
                                ud.Bett = b;
                                fd.AktUnterbringung = ud;
                                lub.Add(ud);
                            }
                        }
                    }
                }
                // Room sorting orders by room name, then bed number, then resident name, which
                // keeps dummy beds next to their room. Otherwise rows are ordered by resident name
                // only.
                if (RaumSortierung)
                    lub.Sort((x, y) =>
                    {
                        int r = Tools.Compare(x.Raum?.Name, y.Raum?.Name);
                        if (r == 0) r = Tools.Compare(x.Bett, y.Bett);
                        if (r == 0) r = Tools.Compare(x.Fluechtling?.NameVorname, y.Fluechtling?.NameVorname);
                        return r;
                    });
                else
                    lub.Sort((x, y) => Tools.Compare(x.Fluechtling?.NameVorname, y.Fluechtling?.NameVorname));
                bool hatZeile = false;
                Counter<string> cNation = new Counter<string>();
                // xBew is a running number passed to GetPlatzhalter. It increases for every
                // placement, including ones that Check later rejects.
                int xBew = 1;
                foreach (var ub in lub)
                {
                    var fl = ub.Fluechtling ?? fm.DummyItem<IFluechtling>();
                    xpl["fl"] = fl;
                    xpl["fu"] = ub;
                    var ppl = fm.GetPlatzhalter(FormularArt.Bewohnerliste, "", xpl, Stichtag, pstd, false, xBew++);
                    // Only rows accepted by the prepared selection are printed and counted toward
                    // hatZeile and the nationality totals.
                    if (dSelect.Check(ppl))
                    {
                        if (BildHöhe >= 1)
                        {
                            DA_Teil sp0 = new DA_Teil();
                            MetaFile mf0 = new MetaFile(Ausdrucke.da);
                            byte[] bb = fl.GetBildDaten(fm);
                            if (bb != null && bb.Length > 0)
                                using (var mp = ImageKonvert.Bytes2Image(bb))
                                    mf0.DrawImage(mp, 0, 0, da.mm(BildHöhe * mp.Width / mp.Height), da.mm(BildHöhe), true);
                            sp0.mf = mf0;
                            sp0.Breite = mf0.maxx;
                            sp0.Laenge = mf0.maxy;
                            t.AddItem(sp0);
                        }
                        foreach (var s in dSelect.fSelect)
                            AddString(t, dSelect.GetPlatzhalter(s));
                        EndZeile(t, u.Anschrift);
                        hatZeile = true;
                        if (!string.IsNullOrWhiteSpace(fl.Nationalitaet)) cNation.Add(fl.Nationalitaet);
                    }
                }
                int nWohn = u.GetWohneinheiten(fm).Length;
                int nRaum = u.GetRaeume(fm).Length;
                if (hatZeile)
                {
                    var fuKlein = new List<string>();
                    // Percentages come from Proz. Example: capacity 20 with 15 occupied prints
                    // "belegt: 15 (75.0 %), frei: 5 (25.0 %)", with the decimal separator of the
                    // current culture.
                    fuKlein.Add($"Gesamtkapazität: {gesamtBelegung}, belegt: {belegt} ({Proz(belegt, gesamtBelegung)}), frei: {gesamtBelegung - belegt} ({Proz(gesamtBelegung - belegt, gesamtBelegung)}), belegbar: {gesamtFrei} ({Proz(gesamtFrei, gesamtBelegung)})");
                    fuKlein.Add($"Wohneinheiten: {nWohn}, Zimmer: {nRaum}");
                    if (PersonenListe)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (var pers in u.GetPersonen(fm))
                        {
                            var p = pers.Person;
                            if (p != null)
                            {
                                sb.Clear();
                                sb.AppendFormat("{0} ({1})", p.NameVorname, pers.Rolle);
                                if (!string.IsNullOrWhiteSpace(p.eMail)) sb.AppendFormat(" Mail: {0}", p.eMail);
                                if (!string.IsNullOrWhiteSpace(p.Festnetz)) sb.AppendFormat(" Telefon: {0}", p.Festnetz);
                                if (!string.IsNullOrWhiteSpace(p.Mobil)) sb.AppendFormat(" Mobil: {0}", p.Mobil);
                                fuKlein.Add(sb.ToString());
                            }
                        }
                    }
                    if (StaatenZählung)
                    {
                        fuKlein.Add("Nationalitäten der Bewohner:");
                        var lk = new List<string>(cNation.GetKeys());
                        lk.Sort();
                        foreach (string k in lk)
                        {
                            fuKlein.Add($"{k}: {cNation[k]}");
                        }
                    }
                    // The footer lines are printed below the table in the normal font, and the
                    // address serves as the table title.
                    TabelleAusgeben(t, u.Anschrift, true, 1, 1, null, null, fuKlein.ToArray());
                }
            }
            return Abschluss();
        }
        /// <summary>
        /// Lists current residents whose status is one of lStatus, one table per Unterkunft,
        /// printed only when at least one resident matches.
        /// </summary>
        public static byte[] FehlBeleger(DruckAusgabe da, IFlueMa fm, string[] lStatus, IUnterkunft[] ul)
        {
            Vorbereiten(da, "Fehlbeleger-Liste", null, "Anschrift");
            if (ul == null || ul.Length == 0) ul = fm.GetUnterkuenfte(false);
            foreach (var u in ul)
            {
                TabellenAusgabe t = da.NewTab();
                AddStringU(t, "Name, Vorname");
                AddStringU(t, "Geburtsdatum");
                AddStringU(t, "Kennnumer");
                AddStringU(t, "Nationalität");
                AddStringU(t, "Religion");
                AddStringU(t, "Status");
                AddStringU(t, "Seit");
                AddStringU(t, "Betreuer");
                EndTitel(t);
                bool hatZeile = false;
                var lst = CleanUpUB(u.GetUnterbringungen(fm, true, false));
                lst.Sort((x, y) => Tools.Compare(x.Fluechtling?.NameVorname, y.Fluechtling?.NameVorname));
                foreach (var ub in lst)
                {
                    var fl = ub.Fluechtling;
                    if (fl.Status != null && fl.Status.In(lStatus))
                    {
                        hatZeile = true;
                        AddString(t, fl.NameVorname);
                        AddString(t, Tools.ShortDate(fl.GeburtsDatum));
                        AddString(t, fl.KennNummer);
                        AddString(t, fl.Nationalitaet);
                        AddString(t, fl.Religion);
                        AddString(t, fl.Status);
                        AddString(t, Tools.ShortDate(fl.StatusSeit));
                        // The carers cell is built as a side-by-side list and added with
                        // t.AddItem, so it adds no entry to lZeile; EndZeile pads that export
                        // column with "".
                        TeilListe tl = t.da.NewList();
                        foreach (var p in fl.GetBetreuer(fm)) tl.AddString(p.NameVorname, t.da.fNormal, false, DruckAusgabe.Schwarz);
                        t.AddItem(tl.SetzeNebeneinander());
                        EndZeile(t, u.Anschrift);
                    }
                }
                if (hatZeile) TabelleAusgeben(t, u.Anschrift);
            }
            return Abschluss();
        }
        /// <summary>
        /// Prints a checklist of who lives where. For each room with placements there is a heading
        /// row, followed by one row per placement with bed, surname and first name. Placements
        /// returned by the Unterkunft-level query are listed under "Ohne Raumzuordnung". The title
        /// carries the number of person rows.
        /// </summary>
        public static byte[] KontrollListe(DruckAusgabe da, IFlueMa fm, IUnterkunft[] ul)
        {
            Vorbereiten(da, "Kontrollliste", null, "Anschrift");
            if (ul == null || ul.Length == 0) ul = fm.GetUnterkuenfte(false);
            foreach (var u in ul)
            {
                int anzahl = 0;
                TabellenAusgabe t = da.NewTab();
                List<IUnterbringung> ll;
                foreach (var r in u.GetRaeume(fm))
                {
                    ll = CleanUpUB(r.GetUnterbringungen(fm, true, true, null));
                    if (ll.Count > 0)
                    {
                        // The room heading adds the floor and unit names when they are set, for
                        // example "Room (Floor/Unit)".
                        if (r.Etage != null && r.WohnEinheit != null) AddString(t, $"{r.rName(fm)} ({r.Etage.Name}/{r.WohnEinheit.Name})");
                        else if (r.Etage != null) AddString(t, $"{r.rName(fm)} ({r.Etage.Name})");
                        else if (r.WohnEinheit != null) AddString(t, $"{r.rName(fm)} ({r.WohnEinheit.Name})");
                        else AddString(t, $"{r.rName(fm)}");
                        // Heading rows carry the Unterkunft's name as export identifier, while
                        // person rows carry its address.
                        EndZeile(t, u.Name);
                        foreach (var ub in ll)
                        {
                            AddString(t, "");
                            AddString(t, Tools.o2s(ub.Bett));
                            AddString(t, ub.Fluechtling?.Name);
                            AddString(t, ub.Fluechtling?.Vorname);
                            EndZeile(t, u.Anschrift);
                            anzahl++;
                        }
                    }
                }
                ll = CleanUpUB(u.GetUnterbringungen(fm, true, true));
                if (ll.Count > 0)
                {
                    AddString(t, "Ohne Raumzuordnung");
                    EndZeile(t, u.Anschrift);
                    foreach (var ub in ll)
                    {
                        AddString(t, "");
                        AddString(t, "");
                        AddString(t, ub.Fluechtling?.Name);
                        AddString(t, ub.Fluechtling?.Vorname);
                        EndZeile(t, u.Anschrift);
                        anzahl++;
                    }
                }
                // The table is printed without grid lines, with the title in the second font, and
                // only when at least one person was listed.
                if (anzahl > 0) TabelleAusgeben(t, $"{u.Name} - {anzahl} Personen", false, 1, 1, da.fSchrift2);
            }
            return Abschluss();
        }
        /// <summary>
        /// For every Unterkunft with a lease end set, lists all its current residents with the same
        /// columns as FehlBeleger but without a status filter.
        /// </summary>
        public static byte[] AuslaufendeUnterkünfte(DruckAusgabe da, IFlueMa fm)
        {
            Vorbereiten(da, "Auslaufende Unterkünfte", null, "Anschrift");
            foreach (var u in fm.GetUnterkuenfte(true))
            {
                if (u.MietEnde != null)
                {
                    TabellenAusgabe t = da.NewTab();
                    AddStringU(t, "Name, Vorname");
                    AddStringU(t, "Geburtsdatum");
                    AddStringU(t, "Kennnumer");
                    AddStringU(t, "Nationalität");
                    AddStringU(t, "Religion");
                    AddStringU(t, "Status");
                    AddStringU(t, "Seit");
                    AddStringU(t, "Betreuer");
                    EndTitel(t);
                    bool hatZeile = false;
                    var lst = CleanUpUB(u.GetUnterbringungen(fm, true, false));
                    lst.Sort((x, y) => Tools.Compare(x.Fluechtling?.NameVorname, y.Fluechtling?.NameVorname));
                    foreach (var ub in lst)
                    {
                        var fl = ub.Fluechtling;
                        hatZeile = true;
                        AddString(t, fl.NameVorname);
                        AddString(t, Tools.ShortDate(fl.GeburtsDatum));
                        AddString(t, fl.KennNummer);
                        AddString(t, fl.Nationalitaet);
                        AddString(t, fl.Religion);
                        AddString(t, fl.Status);
                        AddString(t, Tools.ShortDate(fl.StatusSeit));
                        TeilListe tl = t.da.NewList();
                        foreach (var p in fl.GetBetreuer(fm)) tl.AddString(p.NameVorname, t.da.fNormal, false, DruckAusgabe.Schwarz);
                        t.AddItem(tl.SetzeNebeneinander());
                        EndZeile(t, u.Anschrift);
                    }
                    if (hatZeile) TabelleAusgeben(t, u.Anschrift);
                }
            }
            return Abschluss();
        }
        /// <summary>
        /// Formats z as a percentage of n with one decimal, for example 3 of 8 gives "37.5 %". n =
        /// 0 yields "N.A." instead of dividing by zero.
        /// </summary>
        static string Proz(int z, int n)
        {
            if (n == 0) return "N.A.";
            return $"{100.0 * z / n:0.0} %";
        }
        /// <summary>
        /// Evaluates occupancy days over a period, one block of rows per Unterkunft with occupancy.
        /// Each optional breakdown by unit, room or status gives its own rows, and a total row
        /// follows. Optional per-day columns hold daily head counts. Optional month columns hold
        /// three figures per month: days, average persons and percent of capacity.
        /// </summary>
        public static byte[] BelegungsTage(DruckAusgabe da, IFlueMa fm, DateTime dVon, DateTime dBis, bool Wohneinheiten, bool Räume, bool Status, bool EinzelTage, bool MonatsWerte, IUnterkunft[] uListe)
        {
            // Month mode widens the period to whole months, so the month columns and their keys
            // cover complete months.
            if (MonatsWerte)
            {
                dVon = Tools.MonatsAnfang(dVon);
                dBis = Tools.MonatsEnde(dBis);
            }
            if (uListe == null) uListe = fm.GetUnterkuenfte(true);
            Vorbereiten(da, "Belegungstage Auswertung");
            // The period length counts both ends, so the first to the 31st of the same month gives
            // 31 days.
            int dt = dBis.Subtract(dVon).Days + 1;
            TabellenAusgabe t = da.NewTab();
            AddStringU(t, "Name");
            if (Wohneinheiten | Räume | Status)
                AddStringU(t, "WE / Raum / Status");
            if (EinzelTage)
            {
                for (int m = 0; m < dt; m++)
                    AddStringU(t, dVon.AddDays(m).Day + ".");
            }
            int nm = 0;
            if (MonatsWerte)
            {
                // One group of three columns per month. From the first of one month to the end of
                // the second month after it, the loop visits three months and nm ends at 3; nm
                // later drives the month loops of every row.
                DateTime mv = dVon;
                while (mv < dBis)
                {
                    AddStringU(t, Tools.GetMonatAsString(mv.Month).Prefix(3));
                    AddStringU(t, Tools.GetMonatAsString(mv.Month).Prefix(3) + " P");
                    AddStringU(t, Tools.GetMonatAsString(mv.Month).Prefix(3) + " %");
                    mv = mv.AddMonths(1);
                    nm++;
                }
            }
            AddStringU(t, "Betten");
            AddStringU(t, "max. Belegung");
            AddStringU(t, "Belegung");
            AddStringU(t, "Personen");
            AddStringU(t, "Prozent");
            EndTitel(t);
            // Counters per Unterkunft: totals of occupancy days per unit, room and status; per day
            // index (the Tuple keys); and per month key (the string keys). cWE holds bed capacity
            // per unit.
            Counter<IUnterkunftWohnEinheit> cWEP = new Counter<IUnterkunftWohnEinheit>();
            Counter<IUnterkunftWohnEinheit> cWE = new Counter<IUnterkunftWohnEinheit>();
            Counter<IUnterkunftRaum> cRm = new Counter<IUnterkunftRaum>();
            Counter<string> cPS = new Counter<string>();
            Counter<int> cEP = new Counter<int>();
            Counter<Tuple<IUnterkunftWohnEinheit, int>> WEP = new Counter<Tuple<IUnterkunftWohnEinheit, int>>();
            Counter<Tuple<IUnterkunftRaum, int>> Rm = new Counter<Tuple<IUnterkunftRaum, int>>();
            Counter<Tuple<string, int>> PS = new Counter<Tuple<string, int>>();
            Counter<string> MP = new Counter<string>();
            Counter<Tuple<IUnterkunftWohnEinheit, string>> WEM = new Counter<Tuple<IUnterkunftWohnEinheit, string>>();
            Counter<Tuple<IUnterkunftRaum, string>> RMM = new Counter<Tuple<IUnterkunftRaum, string>>();
            Counter<Tuple<string, string>> PSM = new Counter<Tuple<string, string>>();

            // All counters are cleared per Unterkunft, so each block of rows reflects only that
            // Unterkunft.
            foreach (var u in uListe)
            {
                int betten = 0;
                int gesamt = 0;
                cWEP.Clear();
                cRm.Clear();
                cPS.Clear();
                cEP.Clear();
                WEP.Clear();
                Rm.Clear();
                PS.Clear();
                MP.Clear();
                WEM.Clear();
                RMM.Clear();
                PSM.Clear();
                var lub = CleanUpUB(u.GetUnterbringungen(fm, dVon, dBis, false, null));
                lub.Sort((x, y) => Tools.Compare(x.Fluechtling?.NameVorname, y.Fluechtling?.NameVorname));
                foreach (var ub in lub)
                {
                    // A placement overlaps the period if it starts no later than dBis and ends no
                    // earlier than dVon; open dates count as unbounded.
                    if (ub.DatumVon == null || ub.DatumVon.Value <= dBis)
                        if (ub.DatumBis == null || ub.DatumBis.Value >= dVon)
                        {
                            // The placement is clipped to the period and nt counts its days
                            // inclusively. Example: period day 1 to day 31 and a placement from
                            // day 25 with no end give von 25, bis 31 and nt 7.
                            DateTime von = dVon;
                            if (ub.DatumVon != null && ub.DatumVon.Value > von) von = ub.DatumVon.Value;
                            DateTime bis = dBis;
                            if (ub.DatumBis != null && ub.DatumBis.Value < bis) bis = ub.DatumBis.Value;
                            int nt = bis.Subtract(von).Days + 1;
                            var r = ub.Raum;
                            var w = ub.Raum?.WohnEinheit;
                            // Residents without a status are grouped under an empty status.
                            string t1 = ub.Fluechtling.Status ?? "";
                            cWEP.Add(w, nt);
                            cRm.Add(r, nt);
                            cPS.Add(t1, nt);
                            DateTime dd = von;
                            for (int i = 1; i <= nt; i++)
                            {
                                // dz is the 1-based day index within the period. For a placement
                                // clipped to start on day 25 of a period starting on day 1, i = 1
                                // gives dz = 25, which matches the column loops running from 1 to
                                // dt.
                                int dz = von.Subtract(dVon).Days + i;
                                cEP.Add(dz);
                                WEP.Add(Tuple.Create(w, dz));
                                Rm.Add(Tuple.Create(r, dz));
                                PS.Add(Tuple.Create(t1, dz));
                                // The month key is year and month joined by a hyphen without
                                // padding, matching exactly the keys built when the month columns
                                // are printed.
                                string mo = $"{dd.Year}-{dd.Month}";
                                MP.Add(mo);
                                WEM.Add(Tuple.Create(w, mo));
                                RMM.Add(Tuple.Create(r, mo));
                                PSM.Add(Tuple.Create(t1, mo));
                                dd = dd.AddDays(1);
                            }
                            // betten accumulates the total occupancy days of the Unterkunft and
                            // drives the total row.
                            betten += nt;
                        }
                }
                cWE.Clear();
                // Capacity per unit counts only rooms assigned to a unit; gesamt sums all rooms'
                // beds.
                foreach (var r in u.GetRaeume(fm))
                {
                    if (r.WohnEinheit != null) cWE.Add(r.WohnEinheit, Tools.GetInt(r.Betten));
                    gesamt += Tools.GetInt(r.Betten);
                }

                // An Unterkunft without any occupancy day in the period contributes no rows.
                if (betten > 0)
                {
                    if (Wohneinheiten)
                        foreach (var w in u.GetWohneinheiten(fm))
                        {
                            AddString(t, u.Name);
                            AddString(t, "WE " + w.Name);
                            if (EinzelTage)
                            {
                                for (int i = 1; i <= dt; i++)
                                    AddString(t, WEP[Tuple.Create(w, i)].ToString());
                            }
                            if (MonatsWerte)
                            {
                                for (int ii = 0; ii < nm; ii++)
                                {
                                    DateTime hh = dVon.AddMonths(ii);
                                    string ss = $"{hh.Year}-{hh.Month}";
                                    AddString(t, WEM[Tuple.Create(w, ss)].ToString());
                                    // Average persons in a month is occupancy days divided by that
                                    // month's days, rounded by Math.Round. Example: 45 days in a
                                    // 30-day month gives 1.5, which rounds to 2.
                                    AddString(t, ((int)Math.Round(1.0*WEM[Tuple.Create(w, ss)] / DateTime.DaysInMonth(hh.Year, hh.Month))).ToString());
                                    // Monthly percent compares occupancy days with the unit's beds
                                    // times the month's days.
                                    AddString(t, Proz(WEM[Tuple.Create(w, ss)], cWE[w]*DateTime.DaysInMonth(hh.Year, hh.Month)));
                                }
                            }
                            AddString(t, cWE[w].ToString());
                            // Maximum occupancy is capacity times period days, and the average and
                            // percent columns relate the counted days to it. Example: 4 beds over
                            // 30 days give 120, and 90 occupied days give 3 persons and 75.0 %.
                            AddString(t, (cWE[w] * dt).ToString());
                            AddString(t, cWEP[w].ToString());
                            AddString(t, ((int)Math.Round(1.0 * cWEP[w] / dt)).ToString());
                            AddString(t, Proz(cWEP[w], cWE[w] * dt));
                            EndZeile(t, "");
                        }
                    if (Räume)
                        foreach (var r in u.GetRaeume(fm))
                        {
                            AddString(t, u.Name);
                            AddString(t, r.rName(fm));
                            if (EinzelTage)
                            {
                                for (int i = 1; i <= dt; i++)
                                    AddString(t, Rm[Tuple.Create(r, i)].ToString());
                            }
                            if (MonatsWerte)
                            {
                                for (int ii = 0; ii < nm; ii++)
                                {
                                    DateTime hh = dVon.AddMonths(ii);
                                    string ss = $"{hh.Year}-{hh.Month}";
                                    AddString(t, RMM[Tuple.Create(r, ss)].ToString());
                                    AddString(t, ((int)Math.Round(1.0 * RMM[Tuple.Create(r, ss)] / DateTime.DaysInMonth(hh.Year, hh.Month))).ToString());
                                    AddString(t, Proz(RMM[Tuple.Create(r, ss)], Tools.GetInt(r.Betten) * DateTime.DaysInMonth(hh.Year, hh.Month)));
                                }
                            }
                            AddString(t, string.Format(r.BettenAdd != null && r.BettenAdd.Value > 0 ? "{0} (+{1})" : "{0}", Tools.o2s(r.Betten), Tools.o2s(r.BettenAdd)));
                            AddString(t, (Tools.GetInt(r.Betten) * dt).ToString());
                            AddString(t, cRm[r].ToString());
                            AddString(t, ((int)Math.Round(1.0 * cRm[r] / dt)).ToString());
                            AddString(t, Proz(cRm[r], Tools.GetInt(r.Betten) * dt));
                            EndZeile(t, "");
                        }
                    if (Status)
                    {
                        var lk = new List<string>(cPS.GetKeys());
                        lk.Sort();
                        foreach (var s in lk)
                        {
                            AddString(t, u.Name);
                            AddString(t, s);
                            if (EinzelTage)
                            {
                                for (int i = 1; i <= dt; i++)
                                    AddString(t, PS[Tuple.Create(s, i)].ToString());
                            }
                            if (MonatsWerte)
                            {
                                for (int ii = 0; ii < nm; ii++)
                                {
                                    DateTime hh = dVon.AddMonths(ii);
                                    string ss = $"{hh.Year}-{hh.Month}";
                                    AddString(t, PSM[Tuple.Create(s, ss)].ToString());
                                    AddString(t, ((int)Math.Round(1.0 * PSM[Tuple.Create(s, ss)] / DateTime.DaysInMonth(hh.Year, hh.Month))).ToString());
                                    // Status rows compare against the whole Unterkunft's beds,
                                    // since a status is not tied to a unit or room.
                                    AddString(t, Proz(PSM[Tuple.Create(s, ss)], gesamt * DateTime.DaysInMonth(hh.Year, hh.Month)));
                                }
                            }
                            AddString(t, gesamt.ToString());
                            AddString(t, (gesamt * dt).ToString());
                            AddString(t, cPS[s].ToString());
                            AddString(t, ((int)Math.Round(1.0 * cPS[s] / dt)).ToString());
                            AddString(t, Proz(cPS[s], gesamt * dt));
                            EndZeile(t, "");
                        }
                    }
                    // The total row's empty second cell keeps the columns aligned whenever the
                    // label column exists.
                    AddString(t, u.Name);
                    if (Wohneinheiten | Räume | Status)
                        AddString(t, "");
                    if (EinzelTage)
                    {
                        for (int i = 1; i <= dt; i++)
                            AddString(t, cEP[i].ToString());
                    }
                    if (MonatsWerte)
                    {
                        for (int ii = 0; ii < nm; ii++)
                        {
                            DateTime hh = dVon.AddMonths(ii);
                            string ss = $"{hh.Year}-{hh.Month}";
                            AddString(t, MP[ss].ToString());
                            AddString(t, (MP[ss] / DateTime.DaysInMonth(hh.Year, hh.Month)).ToString());
                            AddString(t, Proz(MP[ss], gesamt * DateTime.DaysInMonth(hh.Year, hh.Month)));
                        }
                    }
                    AddString(t, gesamt.ToString());
                    AddString(t, (gesamt * dt).ToString());
                    AddString(t, betten.ToString());
                    AddString(t, (betten / dt).ToString());
                    AddString(t, Proz(betten, gesamt * dt));
                    EndZeile(t, "");
                }
            }

            // The table is printed once after all Unterkünfte, titled with the period and its day
            // count.
            TabelleAusgeben(t, $"Belegungstage-Statistik: {Tools.Date2Str(dVon)} - {Tools.Date2Str(dBis)} ({dt} Tage)");
            return Abschluss();
        }
        /// <summary>
        /// Sums liability cases per Unterkunft in a period. A detail table per Unterkunft is
        /// printed only when Detaildaten is set. A summary table with one row per Unterkunft that
        /// has cases, and a grand total in its title, is printed at the end.
        /// </summary>
        public static byte[] HaftungsFälle(DruckAusgabe da, IFlueMa fm, DateTime dVon, DateTime dBis, bool Detaildaten, IUnterkunft[] uListe)
        {
            if (uListe == null) uListe = fm.GetUnterkuenfte(true);
            Vorbereiten(da, "Haftungsfälle Auswertung");
            double gesamt = 0;
            TabellenAusgabe t2 = da.NewTab();
            AddStringU(t2, "Unterkunft");
            AddStringU(t2, "Gesamt");
            // The summary header is ended with EndLine rather than EndTitel, so it creates no
            // export columns.
            t2.EndLine();
            foreach (var u in uListe)
            {
                var hl = u.GetHaftungsFaelle(fm, dVon, dBis);
                if (hl.Length == 0) continue;
                TabellenAusgabe t = da.NewTab();
                AddStringU(t, "Datum");
                AddStringU(t, "Az.");
                AddStringU(t, "Titel");
                AddStringU(t, "Betrag");
                EndTitel(t);
                double sum = 0;
                foreach (var h in hl)
                {
                    AddString(t, Tools.Date2Str(h.Datum));
                    AddString(t, h.Aktenzeichen);
                    AddString(t, h.Titel);
                    AddString(t, Tools.Euro(h.Betrag));
                    EndZeile(t, "");
                    // Cases without an amount add nothing to the sum.
                    if (h.Betrag != null) sum += h.Betrag.Value;
                }
                // The detail rows have already gone through EndZeile, so they reach the export
                // even when the detail table is not printed.
                if (Detaildaten) TabelleAusgeben(t, $"Haftungsfälle in: {u.Name} ({Tools.Date2Str(dVon)} - {Tools.Date2Str(dBis)}): {Tools.Euro(sum)}");
                AddString(t2, u.Name);
                AddString(t2, Tools.Euro(sum));
                t2.EndLine();
                // The summary cells were appended to lZeile by AddString but never passed to
                // EndZeile, so lZeile is reset by hand and the next detail row starts with only
                // its placeholder.
                lZeile.Clear();
                lZeile.Add("");
                gesamt += sum;
            }
            TabelleAusgeben(t2, $"Haftungsfälle {Tools.Date2Str(dVon)} - {Tools.Date2Str(dBis)}: {Tools.Euro(gesamt)}");
            return Abschluss();
        }

        /// <summary>
        /// Prints each resident's placement history with the columns configured for placements.
        /// Visible columns become headers, and each placement's values are gathered into oWerte
        /// before the visible ones are printed.
        /// </summary>
        public static byte[] UnterbringungsHistorie(DruckAusgabe da, IFlueMa fm, IFluechtling[] fListe)
        {
            SpaltenInfo dSpalten = new SpaltenInfo(fm, DynBereiche.Unterbringungen);
            dSpalten.LoadConfig(fm.EigenePersonendaten());
            // Slot 0 holds the placement itself, and slots 1 to n hold one value per configured
            // column.
            object[] oWerte = new object[dSpalten.sDaten.Length + 1];
            Vorbereiten(da, "Unterbringungs-Historie", null, "Bewohner");
            foreach (var f in fListe)
            {
                // Null bounds request the resident's placements without a date limit; residents
                // without any are skipped.
                var ul = f.GetUnterbringung(fm, null, null, true);
                if (ul.Length == 0) continue;
                TabellenAusgabe t = da.NewTab();
                foreach (var s in dSpalten.sDaten)
                {
                    if (s.SpalteSichtbar)
                        AddStringU(t, s.Label);
                }
                EndTitel(t);
                foreach (var u in ul)
                {
                    oWerte[0] = u;
                    int i = 1;
                    ((IDBObjekt)u).WerteLaden(oWerte, fm, ref i);
                    for (; i <= dSpalten.sDaten.Length; i++)
                        oWerte[i] = ((IDBObjekt)u).GetDyn(fm, dSpalten.sDaten[i - 1].Nummer);
                    for (int j = 0; j < dSpalten.sDaten.Length; j++)
                    {
                        var d = dSpalten.sDaten[j];
                        if (d.SpalteSichtbar)
                            AddString(t, Tools.GetString(oWerte[j + 1]));
                    }
                    EndZeile(t, $"{f}");
                }
                TabelleAusgeben(t, $"Unterbringungshistorie: {f}");
            }
            return Abschluss();
        }
        /// <summary>
        /// For each placement of each resident, prints a placement row and then one row per
        /// placement found in the same room, or in the whole Unterkunft when no room is set, during
        /// that period. Each of those rows shows the dates overlapping the resident's own stay.
        /// </summary>
        public static byte[] MitbewohnerÜbersicht(DruckAusgabe da, IFlueMa fm, IFluechtling[] fListe)
        {
            Vorbereiten(da, "Mitbewohner-Übersicht", null, "Bewohner");
            foreach (var f in fListe)
            {
                var ul = f.GetUnterbringung(fm, null, null, true);
                if (ul.Length == 0) continue;
                TabellenAusgabe t = da.NewTab();
                AddStringU(t, "Unterkunft/Raum");
                AddStringU(t, "Mitbewohner");
                AddStringU(t, "Von");
                AddStringU(t, "Bis");
                EndTitel(t);
                foreach (var u in ul)
                {
                    AddString(t, fm.UnterbringungText(u.Unterkunft, u.Raum));
                    AddString(t, "");
                    AddString(t, Tools.ShortDate(u.DatumVon));
                    AddString(t, Tools.ShortDate(u.DatumBis));
                    EndZeile(t, $"{f}");
                    DatumBereich dMe = new DatumBereich(u.DatumVon, u.DatumBis);
                    foreach (var u2 in u.Unterkunft.GetUnterbringungen(fm, u.DatumVon, u.DatumBis, u.Raum == null, u.Raum))
                    {
                        AddString(t, "");
                        AddString(t, $"{u2.Fluechtling}");
                        // The shown dates are the intersection of both stays, so a co-resident
                        // present from day 5 to day 20 during a stay from day 10 to day 30 is
                        // shown from 10 to 20.
                        var dV = dMe.Schnitt(new DatumBereich(u2.DatumVon, u2.DatumBis));
                        AddString(t, Tools.ShortDate(dV.Von));
                        AddString(t, Tools.ShortDate(dV.Bis));
                        EndZeile(t, $"{f}");
                    }
                }
                TabelleAusgeben(t, $"Mitbewohner: {f}");
            }
            return Abschluss();
        }
        /// <summary>
        /// Prints an attendance sheet for one course and one month. A header table is followed by a
        /// grid with one column per course day and rows for participants, padded with blank rows up
        /// to the course's places.
        /// </summary>
        public static byte[] Anwesenheit(DruckAusgabe da, IFlueMa fm, IKurs ku, int MonatOffset)
        {
            DateTime d = DateTime.Today;
            DateTime dVon = new DateTime(d.Year, d.Month, 1);
            // The month is counted from the current one, so -1 gives the previous month from its
            // first to its last day. It is then clipped to the course's start and end.
            if (MonatOffset != 0) dVon = dVon.AddMonths(MonatOffset);
            DateTime dBis = dVon.AddMonths(1).AddDays(-1);
            if (ku.Anfang!=null && dVon < ku.Anfang) dVon = ku.Anfang.Value;
            if (ku.Ende != null && dBis > ku.Ende) dBis = ku.Ende.Value;
            Vorbereiten(da, "Anwesenheits-Liste");
            // Kopf:
            TabellenAusgabe t = da.NewTab();
            // The two non-breaking spaces form a narrow spacer column between the left and right
            // label/value pairs of the header lines.
            AddLine(t, "Kurs:", ku.Bezeichnung, "\u00A0\u00A0", "Ort:", ku.Ortsangabe);
            AddLine(t, "Dozent:", ku.Dozent == null ? "" : ku.Dozent.NameVorname, "\u00A0\u00A0", "Plätze:", ku.Plaetze.ToString());
            AddLine(t, "Datum:", $"{Tools.ShortDate(ku.Anfang)} bis {Tools.ShortDate(ku.Ende)}", "\u00A0\u00A0", "Zeit:", $"{Tools.ShortTime(ku.AnfangsZeit)} bis {Tools.ShortTime(ku.EndZeit)}");
            AddLine(t, "Wochentage:", string.Join(",", ku.WochenTageStr));
            TabelleAusgeben(t, null, false, 1, 1);
            // Tabelle:
            List<string> aElementes = new List<string>();
            aElementes.Add("nr");
            aElementes.Add("Teilnehmer");
            // Only dates whose weekday is a course day get a column, labelled day.month with two
            // digits each.
            for (DateTime dt = dVon; dt <= dBis; dt = dt.AddDays(1))
            {
                if (ku.HatTag(dt.DayOfWeek)) aElementes.Add($"{dt.Day.ToString("00")}.{dt.Month.ToString("00")}");
            }
            aElementes.Add("Bemerkungen / Unterschrift");
            string[] aElentes = aElementes.ToArray();
            t = da.NewTab();
            AddLine(t, aElentes);
            // After the header is printed, the same array is reused as the row template: day and
            // remark cells become blank, and slots 0 and 1 are overwritten per row.
            for (int i = 2; i < aElentes.Length; i++) aElentes[i] = "";
            int nr = 0;
            foreach (var ufl in ku.GetTeilnehmer(fm))
            {
                // Participants whose enrolment does not overlap the printed range are skipped, and
                // numbering continues without gaps.
                if (ufl.DatumVon != null && ufl.DatumVon.Value > dBis) continue;
                if (ufl.DatumBis != null && ufl.DatumBis.Value < dVon) continue;
                nr++;
                aElentes[0] = nr.ToString();
                aElentes[1] = ufl.Fluechtling.NameVorname;
                AddLine(t, aElentes);
            }
            // Blank numbered rows fill the list up to the course's places, so 8 places and 5
            // participants add rows 6 to 8.
            while (nr < ku.Plaetze)
            {
                nr++;
                aElentes[0] = nr.ToString();
                aElentes[1] = "";
                AddLine(t, aElentes);
            }
            TabelleAusgeben(t, null, true, 4, 1);
            return Abschluss();
        }
        /// <summary>
        /// Prints a pre-computed statistic. Each entry of werte is a pipe-separated row: one field
        /// per column, then the count, then the sum when SumTitel is set. Blank column names
        /// suppress both their header and their field. Example: columns {"Nat",""} with "X|Y|5|7"
        /// print X, 5 and 7.
        /// </summary>
        public static byte[] Statistik(DruckAusgabe da, IFlueMa fm, string[] werte, string[] spalten, DateTime Stand, string SumTitel)
        {
            Vorbereiten(da, "Statistik", Stand);
            TabellenAusgabe t = da.NewTab();
            for (int j = 0; j < spalten.Length; j++)
            {
                if (!string.IsNullOrWhiteSpace(spalten[j])) AddStringU(t, spalten[j]);
            }
            AddStringU(t, "Anzahl");
            if (!string.IsNullOrWhiteSpace(SumTitel)) AddStringU(t, SumTitel);
            t.EndLine();

            foreach (var ss in werte)
            {
                string[] sl = ss.Split('|');
                for (int j = 0; j < spalten.Length; j++)
                {
                    if (!string.IsNullOrWhiteSpace(spalten[j])) AddString(t, sl[j]);
                }
                AddString(t, sl[spalten.Length]);
                if (!string.IsNullOrWhiteSpace(SumTitel)) AddString(t, sl[spalten.Length + 1]);
                t.EndLine();
            }
            TabelleAusgeben(t, null, true, 4);
            return Abschluss();
        }
        /// <summary>
        /// Prints one block per note with title, optional category, date, author, conversation
        /// partners and Unterkunft, followed by the wrapped text. Private notes show only a
        /// placeholder sentence unless the current user has access to that author's conversations.
        /// </summary>
        public static byte[] Gespraeche(DruckAusgabe da, IFlueMa fm, IAnmerkung[] ul)
        {
            Vorbereiten(da, "Notizen");
            bool neu = false;
            foreach (var a in ul)
            {
                TeilListe tl = da.NewList();
                IGespraech g = a as IGespraech;
                IUnterkunftProtokoll up = a as IUnterkunftProtokoll;
                tl.AddString("Titel: " + a.Titel, da.fNormal, false, DruckAusgabe.Schwarz);
                if (g != null && !string.IsNullOrWhiteSpace(g.Kategorie)) tl.AddString("Kategorie: " + g.Kategorie, da.fNormal, false, DruckAusgabe.Schwarz);
                tl.AddString("Datum: " + Tools.Date2Str(a.Erstellt), da.fNormal, false, DruckAusgabe.Schwarz);
                tl.AddString("Verfasser: " + a.Verfasser.NameVorname, da.fNormal, false, DruckAusgabe.Schwarz);
                // The ?. chain treats a missing conversation or participant list as empty.
                if (g?.Fluechtlinge?.Length > 0)
                {
                    foreach (var fl in g.Fluechtlinge)
                        tl.AddString("Gesprächspartner: " + fl.NameVorname, da.fNormal, false, DruckAusgabe.Schwarz);
                }
                if (up?.Unterkunft != null) tl.AddString("Unterkunft: " + up.Unterkunft.Name, da.fNormal, false, DruckAusgabe.Schwarz);
                string txt;
                if (a.Privat && !fm.EigenePersonendaten().HatGesprächeZugriff(fm, a.Verfasser))
                    txt = "Gesprächsinhalt ist Privat";
                else
                    txt = a.Anmerkungen;
                tl.AddText(txt, da.fNormal, DruckAusgabe.Schwarz, da.SeitenBreite);
                tl.AddSkip(da.mm(4));
                // The first block is dumped with false and every later one with true.
                da.Dump(tl.SetzeUntereinander(), neu);
                neu = true;
            }
            return Abschluss();
        }
        /// <summary>
        /// Prints one block per process: dates, editor, person with current placement, Unterkunft
        /// and the recorder's contact details, followed by the wrapped original text, the optional
        /// processing note and the history.
        /// </summary>
        public static byte[] Vorgaenge(DruckAusgabe da, IFlueMa fm, IAntrag[] ul)
        {
            Vorbereiten(da, "Vorgänge");
            bool neu = false;
            foreach (var a in ul)
            {
                TeilListe tl = da.NewList();
                tl.AddString($"Titel: {a.Titel}", da.fNormal, false, DruckAusgabe.Schwarz);
                tl.AddString($"Datum: {Tools.ShortDate(a.Erstellt)}, Wiedervorlage: {Tools.ShortDate(a.Wiedervorlage)}", da.fNormal, false, DruckAusgabe.Schwarz);
                if (a.Bearbeiter != null) tl.AddString($"Bearbeitung durch: {a.Bearbeiter.NameVorname}", da.fNormal, false, DruckAusgabe.Schwarz);
                if (a.Bearbeitet != null) tl.AddString($"Bearbeitet am: {Tools.ShortDate(a.Bearbeitet)}", da.fNormal, false, DruckAusgabe.Schwarz);
                var f = a.Fluechtling;
                if (f != null)
                {
                    tl.AddString($"Person: {f.NameVorname} ({f.KennNummer}), {Tools.ShortDate(f.GeburtsDatum)}", da.fNormal, false, DruckAusgabe.Schwarz);
                    var ub = f.AktUnterbringung;
                    if (ub != null)
                        tl.AddString($"Unterbringung: {ub.Unterkunft?.Name} - {ub.Unterkunft?.Strasse} - {ub.Unterkunft?.PLZ} {ub.Unterkunft?.Ort} - {ub.Raum?.rName(fm)}", da.fNormal, false, DruckAusgabe.Schwarz);
                }
                if (a.Unterkunft != null)
                    tl.AddString("Unterkunft: " + a.Unterkunft.Anschrift, da.fNormal, false, DruckAusgabe.Schwarz);
                if (a.Betreuer != null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("Erfasst von: {0}", a.Betreuer.NameVorname);
                    if (!string.IsNullOrWhiteSpace(a.Betreuer.Festnetz)) sb.AppendFormat(", Telefon: {0}", a.Betreuer.Festnetz);
                    if (!string.IsNullOrWhiteSpace(a.Betreuer.Mobil)) sb.AppendFormat(", Mobil: {0}", a.Betreuer.Mobil);
                    if (!string.IsNullOrWhiteSpace(a.Betreuer.eMail)) sb.AppendFormat(", Mail: {0}", a.Betreuer.eMail);
                    tl.AddString(sb.ToString(), da.fNormal, false, DruckAusgabe.Schwarz);
                }
                tl.AddText("Ausgangstext: " + a.Anmerkungen, da.fNormal, DruckAusgabe.Schwarz, da.SeitenBreite);
                if (a.Antwort != null) tl.AddText("Bearbeitungsvermerk: " + a.Antwort, da.fNormal, DruckAusgabe.Schwarz, da.SeitenBreite);
                tl.AddText("Historie: " + a.PrintHistorie(fm), da.fNormal, DruckAusgabe.Schwarz, da.SeitenBreite);

                tl.AddSkip(da.mm(4));
                da.Dump(tl.SetzeUntereinander(), neu);
                neu = true;
            }
            return Abschluss();
        }

        /// <summary>
        /// Lists material types whose stock falls below their positive target. Stock counts
        /// exemplars whose current assignment has no end and points to a store. Example: target 10
        /// with 7 in stores prints the row 10 / 7.
        /// </summary>
        public static byte[] BestellListe(DruckAusgabe da, IFlueMa fm)
        {
            Vorbereiten(da, "Nachbestellungs-Liste");
            var t = da.NewTab();
            AddStringU(t, "Material-Art");
            AddStringU(t, "Soll");
            AddStringU(t, "Ist");
            AddStringU(t, "Bestell-Info");
            EndTitel(t);

            var lMat = fm.GetMaterialArten();
            foreach (var m in lMat)
            {
                if (m.SollVorrat != null && m.SollVorrat.Value > 0)
                {
                    int cnt = 0;
                    foreach (var x in fm.GetExemplare(m))
                    {
                        var z = fm.GetZuordnung(x);
                        if (z != null && z.Ende == null)
                            if (z.Lager != null) cnt++;
                    }
                    if (cnt < m.SollVorrat.Value)
                    {
                        AddString(t, m.Name);
                        AddInt(t, m.SollVorrat.Value);
                        AddInt(t, cnt);
                        AddString(t, m.BestellInfo);
                        EndZeile(t, "");
                    }
                }
            }
            TabelleAusgeben(t, null, true, 4);
            return Abschluss();
        }
        /// <summary>
        /// Prints one table per store counting its exemplars by material type name. The table
        /// object is cleared and reused for each store, and only stores with exemplars are printed.
        /// </summary>
        public static byte[] LagerÜbersicht(DruckAusgabe da, IFlueMa fm, IMaterialLager[] ml)
        {
            Vorbereiten(da, "Material-Lager-Übersicht", null, "Lagerort");
            TabellenAusgabe t = da.NewTab();
            Counter<string> wildcounter = new Counter<string>();
            foreach (var m in ml)
            {
                t.Clear();
                AddStringU(t, "Material-Art");
                AddStringU(t, "Bestand");
                EndTitel(t);
                wildcounter.Clear();
                foreach (var z in fm.GetExemplare(m))
                {
                    wildcounter.Add(z.Art.Name);
                }
                var lk = new List<string>(wildcounter.GetKeys());
                lk.Sort();
                foreach (var k in lk)
                {
                    AddString(t, k);
                    AddInt(t, wildcounter[k]);
                    EndZeile(t, $"{m.Name}, {m.Strasse} {m.PLZ} {m.Ort}");
                }
                if (lk.Count > 0)
                    TabelleAusgeben(t, $"{m.Name}, {m.Strasse} {m.PLZ} {m.Ort}", true, 4);
            }
            return Abschluss();
        }
        /// <summary>
        /// Lists exemplars due for inspection that are still assigned somewhere, grouped by each
        /// inspection type in sl and then by location through MaterialListe.
        /// </summary>
        public static byte[] FälligePrüfungen(DruckAusgabe da, IFlueMa fm, string[] sl)
        {
            var lstExemplare = new List<IMaterialExemplar>(fm.GetExemplare());
            lstExemplare.RemoveAll(ex => !ex.PrüfungFällig);
            SDict<IMaterialExemplar, IMaterialZuordnung> idxZuordnung = new SDict<IMaterialExemplar, IMaterialZuordnung>();
            RemoveNichtVorhanden(fm, lstExemplare, idxZuordnung);
            Vorbereiten(da, "Fällige Material-Prüfungen");
            foreach (var pArt in sl)
            {
                var lx = lstExemplare.FindAll(ex => Tools.Gleich(ex.Art.PrüfArt, pArt));
                if (lx.Count > 0) MaterialListe(da, fm, lx, idxZuordnung, true, pArt);
            }
            return Abschluss();
        }
        /// <summary>
        /// Removes exemplars without an assignment, or whose assignment points to no store,
        /// resident, room or Unterkunft. Assignments found are cached in idxZuordnung, which
        /// MaterialListe reads for every remaining exemplar.
        /// </summary>
        private static void RemoveNichtVorhanden(IFlueMa fm, List<IMaterialExemplar> lst, SDict<IMaterialExemplar, IMaterialZuordnung> idxZuordnung)
        {
            lst.RemoveAll(ex =>
            {
                var z = fm.GetZuordnung(ex);
                if (z == null) return true;
                idxZuordnung[ex] = z;
                return z.Lager == null && z.Fluechtling == null && z.Raum == null && z.Unterkunft == null;
            });
        }

        /// <summary>
        /// Prints exemplars by location and consumes the list as it goes. Stores come first. Then,
        /// per Unterkunft, exemplars assigned to the Unterkunft itself, then those in each room,
        /// then those held by each current resident of that room. Removing each group after
        /// printing it lists an exemplar at most once; exemplars matching none of these stay
        /// unprinted.
        /// </summary>
        private static void MaterialListe(DruckAusgabe da, IFlueMa fm, List<IMaterialExemplar> lstExemplare, SDict<IMaterialExemplar, IMaterialZuordnung> idxZuordnung, bool mitPruefdatum, string pArt)
        {
            var ll2 = fm.GetMaterialLager();
            foreach (var lg in ll2)
            {
                var t = da.NewTab();
                AddStringU(t, "Material");
                if (mitPruefdatum) AddStringU(t, "l. Prüfung");
                // Rows here end with EndLine, so material lists produce no export rows.
                t.EndLine();
                bool was = false;
                int anzahl = 0;
                foreach (var ex in lstExemplare.FindAll(ex => idxZuordnung[ex].Lager == lg))
                {
                    AddString(t, $"{ex.Art.Name}: {ex.Kennung}");
                    if (mitPruefdatum) AddString(t, $"{Tools.Date2Str(ex.Pruefung)}");
                    t.EndLine();
                    anzahl++;
                    was = true;
                }
                // Exemplars just printed for this store are removed so later location checks do
                // not see them again.
                lstExemplare.RemoveAll(ex => idxZuordnung[ex].Lager == lg);
                if (was) TabelleAusgeben(t, $"{pArt} in {lg.Name} - {lg.Strasse} - {lg.PLZ} {lg.Ort}", true, 4, 1, null, null, new string[] { $"{anzahl} Exemplare" });
            }
            var ul = fm.GetUnterkuenfte(false);
            foreach (var u in ul)
            {
                var t = da.NewTab();
                AddStringU(t, "Raum");
                AddStringU(t, "Flüchtling");
                AddStringU(t, "Material");
                if (mitPruefdatum) AddStringU(t, "l. Prüfung");
                t.EndLine();
                bool was = false;
                int anzahl = 0;
                foreach (var ex in lstExemplare.FindAll(ex => idxZuordnung[ex].Unterkunft == u))
                {
                    AddString(t, "");
                    AddString(t, "");
                    AddString(t, $"{ex.Art.Name}: {ex.Kennung}");
                    if (mitPruefdatum) AddString(t, $"{Tools.Date2Str(ex.Pruefung)}");
                    t.EndLine();
                    was = true;
                    anzahl++;
                }
                lstExemplare.RemoveAll(ex => idxZuordnung[ex].Unterkunft == u);
                var rl = u.GetRaeume(fm);
                foreach (var r in rl)
                {
                    foreach (var ex in lstExemplare.FindAll(ex => idxZuordnung[ex].Raum == r))
                    {
                        AddString(t, $"{r.rName(fm)}");
                        AddString(t, "");
                        AddString(t, $"{ex.Art.Name}: {ex.Kennung}");
                        if (mitPruefdatum) AddString(t, $"{Tools.Date2Str(ex.Pruefung)}");
                        t.EndLine();
                        was = true;
                        anzahl++;
                    }
                    lstExemplare.RemoveAll(ex => idxZuordnung[ex].Raum == r);
                    // Resident holdings are found through current room placements. Exemplars held
                    // by residents without such a placement in these Unterkünfte are not printed.
                    var lst = CleanUpUB(r.GetUnterbringungen(fm, true, true, null));
                    lst.Sort((x, y) => Tools.Compare(x.Fluechtling?.NameVorname, y.Fluechtling?.NameVorname));
                    foreach (var ub in lst)
                    {
                        foreach (var ex in lstExemplare.FindAll(ex => idxZuordnung[ex].Fluechtling == ub.Fluechtling))
                        {
                            AddString(t, $"{r.rName(fm)}");
                            AddString(t, $"{ub.Fluechtling.NameVorname}");
                            AddString(t, $"{ex.Art.Name}: {ex.Kennung}");
                            if (mitPruefdatum) AddString(t, $"{Tools.Date2Str(ex.Pruefung)}");
                            t.EndLine();
                            was = true;
                            anzahl++;
                        }
                        lstExemplare.RemoveAll(ex => idxZuordnung[ex].Fluechtling == ub.Fluechtling);
                    }
                }
                if (was) TabelleAusgeben(t, $"{pArt} in {u.Anschrift}", true, 4, 1, null, null, new string[] { $"{anzahl} Exemplare" });
            }
        }
        /// <summary>
        /// Shows where every present exemplar of each selected material type is, one MaterialListe
        /// pass per type.
        /// </summary>
        public static byte[] MaterialVerbleib(DruckAusgabe da, IFlueMa fm, IMaterialArt[] mArten)
        {
            Vorbereiten(da, "Material-Verbleib");
            foreach (var ma in mArten)
            {
                var lstExemplare = new List<IMaterialExemplar>(fm.GetExemplare(ma));
                SDict<IMaterialExemplar, IMaterialZuordnung> idxZuordnung = new SDict<IMaterialExemplar, IMaterialZuordnung>();
                RemoveNichtVorhanden(fm, lstExemplare, idxZuordnung);

                MaterialListe(da, fm, lstExemplare, idxZuordnung, false, ma.Name);
            }
            return Abschluss();
        }
        /// <summary>
        /// Lists material handed out to a resident or, when familie is set and a family is
        /// recorded, to every family member. The requested resident always gets a table, even
        /// without entries, while other members appear only if they hold material.
        /// </summary>
        public static byte[] FlüchtlingMaterial(DruckAusgabe da, IFlueMa fm, IFluechtling flüchtling, bool familie)
        {
            Vorbereiten(da, "Material-Ausgabe", null, "Person");
            var aFälle = new List<IFluechtling>();
            if (familie && !string.IsNullOrWhiteSpace(flüchtling.Familie))
            {
                aFälle.AddRange(fm.SucheFluechtlingFamilie(flüchtling.Familie, true));
            }
            else
                aFälle.Add(flüchtling);
            foreach (var fl in aFälle)
            {
                TabellenAusgabe t = da.NewTab();
                AddStringU(t, "Material-Art");
                AddStringU(t, "Kennung");
                AddStringU(t, "Übergabe");
                AddStringU(t, "Status");
                EndTitel(t);
                bool was = false;
                var lMz = fm.GetZuordnungen(fl, true);
                foreach (var mz in lMz)
                {
                    AddString(t, mz.Exemplar.Art.Name);
                    AddString(t, mz.Exemplar.Kennung);
                    AddString(t, Tools.Date2Str(mz.Anfang));
                    AddString(t, mz.Status);
                    EndZeile(t, $"{fl.NameVorname} - {fl.KennNummer} - {Tools.Date2Str(fl.GeburtsDatum)}");
                    was = true;
                }
                if (was || fl == flüchtling)
                    TabelleAusgeben(t, $"{fl.NameVorname} - {fl.KennNummer} - {Tools.Date2Str(fl.GeburtsDatum)}", true, 4);
            }
            return Abschluss();
        }
        /// <summary>
        /// Prints a form's header part at the top of the page. The form definition is loaded, its
        /// code is run to fill the placeholder list, every placeholder is set as a parameter, and
        /// the form is printed. Afterwards the content is fixed and the vertical position is set to
        /// 5 mm, so the following table starts below it.
        /// </summary>
        private static void AddFormularKopf(IFlueMa fm, IFormular form, List<DruckPlatzhalter> pListe)
        {
            MetaFileDrucker.InitPrinter(da, true);
            da.Vorbereitung(false);
            da.InitDummySurface();

            LibDBDes.OpenBuf(Encoding.UTF8.GetBytes(form.AktDef()), form.Name);
            // A null list is replaced by an empty one so the form code always receives a list to
            // fill.
            if (pListe == null)
                pListe = new List<DruckPlatzhalter>();
            fm.RunCode(form.AktCode(), pListe);
            LibDBDes.ClearParameter();
            foreach (var p in pListe)
                LibDBDes.SetParameter(p.Name, p.Wert);

            LibDBDes.PreparePrint();
            LibDBDes.PlatzhalterInfo("");
            // The negative top and left margins are passed as the print offset of the form part.
            LibDBDes.PrintPart2(-da.dOpt.Rand_Oben, -da.dOpt.Rand_Links, 1);
            da.DatenFix();
            da.SetVPos(da.mm(5));
        }

        /// <summary>
        /// Prints a course's participant list below the "TeilnehmerListe" form header, in two
        /// halves side by side separated by a gray spacer column. No title is given to Vorbereiten
        /// because the form provides the heading.
        /// </summary>
        public static byte[] TeilnehmerListe(DruckAusgabe da, IFlueMa fm, IKurs ku)
        {
            Vorbereiten(da, null);
            var form = fm.FindFormular("TeilnehmerListe", null, FormularArt.Serienbrief);
            SDict<string, object> pdir = new SDict<string, object>();
            pdir["ku"] = ku;
            AddFormularKopf(fm, form, new List<DruckPlatzhalter>(fm.GetPlatzhalter(FormularArt.Serienbrief, "TeilnehmerListe", pdir)));

            TabellenAusgabe t = da.NewTab();
            AddStringU(t, "Kennummer");
            AddStringU(t, "Name, Vorname");
            AddStringU(t, "Abbruch");
            AddStringU(t, " ", false, cHellgrau);
            AddStringU(t, "Kennummer");
            AddStringU(t, "Name, Vorname");
            AddStringU(t, "Abbruch");
            t.EndLine();
            var lTn = ku.GetTeilnehmer(fm);
            // Rows hold participant i on the left and i+n on the right, with n rounded up.
            // Example: 5 participants give n = 3 and the rows (0,3), (1,4) and (2, empty).
            int n = (lTn.Length + 1) / 2;
            for (int i = 0, j = n; i < n; i++, j++)
            {
                var f = lTn[i];
                IFluechtling fl = f.Fluechtling;
                AddString(t, fl.KennNummer);
                AddString(t, fl.NameVorname);
                // A dropped participant shows the end date of their enrolment in "Abbruch".
                AddString(t, f.Abgebrochen ? Tools.Date2Str(f.DatumBis) : "");
                AddString(t, "", false, cHellgrau);
                if (j < lTn.Length)
                {
                    f = lTn[j];
                    fl = f.Fluechtling;
                    AddString(t, fl.KennNummer);
                    AddString(t, fl.NameVorname);
                    AddString(t, f.Abgebrochen ? Tools.Date2Str(f.DatumBis) : "");
                }
                t.EndLine();
            }
            TabelleAusgeben(t, "Teilnehmer", true, 4);

            return Abschluss();
        }
        /// <summary>
        /// Prints one table for a set of conversations: per category the number of conversations
        /// and the persons collected under it. Nothing is printed for an empty set. A non-empty
        /// SchutzLabel keeps only conversations whose label, null counted as "", is in it.
        /// </summary>
        private static void StatGespräche(DruckAusgabe da, IFlueMa fm, IGespraech[] gListe, string titel, string[] SchutzLabel)
        {
            if (gListe == null || gListe.Length == 0) return;
            Counter<string> cKat = new Counter<string>();
            Collector<string, IFluechtling> cPers = new Collector<string, IFluechtling>();
            foreach (var g in gListe)
            {
                if (SchutzLabel.Length > 0)
                {
                    if (!SchutzLabel.Contains(g.Label ?? "")) continue;
                }
                // Conversations without a category are counted under "<keine>".
                string kat = g.Kategorie ?? "<keine>";
                cKat.Add(kat);
                foreach (var p in g.Fluechtlinge) cPers.Add(kat, p);
            }
            List<string> lk = new List<string>(cKat.GetKeys());
            lk.Sort();
            var t = da.NewTab();
            AddStringU(t, "Kategorie");
            AddStringU(t, "Anzahl");
            AddStringU(t, "Personen");
            t.EndLine();
            foreach (var k in lk)
            {
                AddString(t, k);
                AddString(t, cKat[k].ToString());
                AddString(t, cPers.Count(k).ToString());
                t.EndLine();
            }
            TabelleAusgeben(t, titel, true, 4);
        }

        /// <summary>
        /// Prints conversation statistics for a period: one overall table, optionally one per staff
        /// member and optionally one per calendar month.
        /// </summary>
        public static byte[] GesprächsStatistik(DruckAusgabe da, IFlueMa fm, DateTime dVon, DateTime dBis, bool nachMitarbeitern, bool nachMonaten, string[] SchutzLabel)
        {
            Vorbereiten(da, $"Statistik der Gespräche ({Tools.Date2Str(dVon)}-{Tools.Date2Str(dBis)})");

            StatGespräche(da, fm, fm.GetGespraeche(null, dVon, dBis, null, null), "Gespräche insgesamt", SchutzLabel);

            if (nachMitarbeitern)
            {
                foreach (var p in fm.GetPersonen(false, false, null))
                {
                    StatGespräche(da, fm, p.GetGespraeche(fm, dVon, dBis), $"Gespräche von {p.NameVorname}", SchutzLabel);
                }
            }
            if (nachMonaten)
            {
                // Month steps run from the first of dVon's month to each month's end. A period
                // from the middle of one month to the middle of the second month after it gives
                // three full-month tables.
                dVon = Tools.MonatsAnfang(dVon);
                while (dVon < dBis)
                {
                    DateTime dMZ = Tools.MonatsEnde(dVon);
                    StatGespräche(da, fm, fm.GetGespraeche(null, dVon, dMZ, null, null), $"Gespräche {dVon.Month}/{dVon.Year}", SchutzLabel);
                    dVon = dMZ.AddDays(1);
                }
            }

            return Abschluss();
        }
        /// <summary>
        /// Lists residents, or whole families, whose latest conversation is not after dVor, or who
        /// have none. Families appear once with all their members in one cell and the newest
        /// conversation of any member.
        /// </summary>
        public static byte[] LetzterKontakt(DruckAusgabe da, IFlueMa fm, DateTime dVor)
        {
            Vorbereiten(da, $"Letzte Kontaktierung der einzelnen Flüchtlinge");

            var ll = new List<Tuple<DateTime?, IGespraech, IFluechtling[]>>();
            var fSingle = new Set<string>();
            foreach (var f in fm.GetFluechtlinge(null))
            {
                if (string.IsNullOrWhiteSpace(f.Familie))
                {
                    var lastKontakt = f.LetztesGespraech(fm);
                    // Residents contacted after dVor are left out; those never contacted are kept.
                    if (lastKontakt != null && lastKontakt.Erstellt != null && lastKontakt.Erstellt.Value.CompareTo(dVor) > 0) continue;
                    ll.Add(Tuple.Create(lastKontakt?.Erstellt, lastKontakt, new IFluechtling[] { f }));
                }
                else if (!fSingle.Contains(f.Familie))
                {
                    var fl = fm.SucheFluechtlingFamilie(f.Familie, true);
                    IGespraech lastKontakt = null;
                    foreach (var fi in fl)
                    {
                        var lk = fi.LetztesGespraech(fm);
                        if (lk != null)
                        {
                            // Keeps the newest conversation among family members: a candidate not
                            // newer than the current one is skipped, and a current one without a
                            // date is always replaced.
                            if (lastKontakt != null && lastKontakt.Erstellt != null)
                                if (Tools.Compare(lastKontakt.Erstellt, lk.Erstellt) >= 0) continue;
                            lastKontakt = lk;
                        }
                    }
                    if (!(lastKontakt != null && lastKontakt.Erstellt != null && lastKontakt.Erstellt.Value.CompareTo(dVor) > 0))
                        ll.Add(Tuple.Create(lastKontakt?.Erstellt, lastKontakt, fl));
                    // The family is recorded as done, so later members of it are skipped.
                    fSingle.Add(f.Familie);
                }
            }
            // Entries without a date sort first, by the name of their first person, and dated
            // entries follow, oldest first.
            ll.Sort(new Comparison<Tuple<DateTime?, IGespraech, IFluechtling[]>>((Tuple<DateTime?, IGespraech, IFluechtling[]> t1, Tuple<DateTime?, IGespraech, IFluechtling[]> t2) =>
            {
                if (t1.Item1.HasValue)
                    if (t2.Item1.HasValue)
                        return DateTime.Compare(t1.Item1.Value, t2.Item1.Value);
                if (t1.Item1.HasValue) return 1;
                if (t2.Item1.HasValue) return -1;
                return string.Compare(t1.Item3[0].NameVorname, t2.Item3[0].NameVorname);
            }));
            TabellenAusgabe t = da.NewTab();
            AddStringU(t, "Datum");
            AddStringU(t, "Thema");
            AddStringU(t, "Name");
            EndTitel(t);
            List<string> ls = new List<string>();
            foreach (var gl in ll)
            {
                AddString(t, Tools.Date2Str(gl.Item1));
                AddString(t, gl.Item2?.Titel);
                foreach (var f in gl.Item3)
                {
                    ls.Add(f.NameVorname);
                }
                AddString(t, ls.ToArray());
                EndZeile(t, "");
                ls.Clear();
            }
            TabelleAusgeben(t, null, true, 4);

            return Abschluss();
        }
        /// <summary>
        /// Prints each checklist instance as a table of its items. The title block holds the name,
        /// date, the resident or else the Unterkunft, the creator and the hint.
        /// </summary>
        public static byte[] Checklisten(DruckAusgabe da, IFlueMa fm, ICheckListInstanz[] iListe)
        {
            Vorbereiten(da, $"Checklisten", null, "Checkliste");
            foreach (var i in iListe)
            {
                TabellenAusgabe t = da.NewTab();
                AddStringU(t, "Lfd.Nr.");
                AddStringU(t, "Titel");
                AddStringU(t, "Anmerkung");
                AddStringU(t, "Bearbeitung");
                AddStringU(t, "Durch");
                EndTitel(t);
                foreach (var z in i.GetItems(fm))
                {
                    AddString(t, z.LfdNr.ToString());
                    AddString(t, z.Titel);
                    AddString(t, z.Anmerkung);
                    AddString(t, Tools.ShortDate(z.BearbeitetAm));
                    AddString(t, z.BearbeitetVon?.NameVorname);
                    EndZeile(t, $"{i.Name}: {Tools.ShortDate(i.Erstellung)} ({i.Fluechtling?.ToString() ?? i.Unterkunft?.Name})");
                }
                TabelleAusgebenA(t, new string[] {
                    $"Checkliste {i.Name}", $"Datum: {Tools.ShortDate(i.Erstellung)}", i.Fluechtling!=null? "Flüchtling: "+i.Fluechtling.ToString():"Unterkunft: "+i.Unterkunft?.Name
                    , $"Ersteller: {i.Ersteller.NameVorname}", $"Hinweis: {i.Hinweis}"});
            }
            return Abschluss();
        }

        /// <summary>
        /// Row filter and column selection for Belegungsliste, created on first use and kept
        /// between calls.
        /// </summary>
        private static DynSelect dSelect = null;
        /// <summary>
        /// Header labels of the current table, led by the column-0 label; EndTitel turns them into
        /// export field names.
        /// </summary>
        private static List<string> lSpalten = new List<string>();
        /// <summary>
        /// Cells of the current export row. Slot 0 is reserved for the identifier that EndZeile
        /// writes.
        /// </summary>
        private static List<string> lZeile = new List<string>();
        /// <summary>
        /// Open export recordset, or null when export is off or has been reset; Abschluss writes it
        /// out.
        /// </summary>
        private static Recordset rsExport = null;
        /// <summary>
        /// Label of export column 0, set by each Vorbereiten call.
        /// </summary>
        private static string Übergeordnet = null;
        /// <summary>
        /// Light gray (0.9 per channel) used for the spacer column in TeilnehmerListe.
        /// </summary>
        private static Color cHellgrau = new Color(0.9, 0.9, 0.9);
    }
}
