/*
 * Imports a delimited text file into database records of one area. DoImport reads the file with
 * DateiLesen and maps header columns to program fields through the definition's assignments. It
 * lets CheckImport stop the run, given the columns that have empty cells. For each data row,
 * SetField gathers the values in werte, Suche looks for a matching record in gesamt (or a new one
 * is made), and the subclass receives it through SetDBO and EndImport. Matching only sees records
 * earlier passed to Add. All writes share one transaction: it is committed at the end or rolled
 * back on any exception.
 */
using flInterface;
using DBTools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Utils;

namespace flDatabase
{
    /// <summary>
    /// Grundlage der Importe: liest die Datei einer Importdefinition (Trenner, Quote, Vorschub,
    /// Zeichensatz), weist die Spalten über die Zuweisungen den Programmfeldern zu, gleicht jede
    /// Zeile mit den vorhandenen Datensätzen ab und lässt die abgeleitete Klasse die Werte
    /// übernehmen (SetDBO, EndImport).
    /// </summary>
    public abstract class TImportHelper : IImportHelper
    {
        protected readonly IFlueMa fm;
        protected readonly DynBereiche bereich;
        /// <summary>
        /// The fixed names first, then the name of each dynamic field of the area, in the order
        /// GetDynamikFelder returns them.
        /// </summary>
        public List<string> FeldNamen { get; }
        /// <summary>Alle vorhandenen Datensätze, mit denen abgeglichen wird</summary>
        protected readonly List<IDBObjekt> gesamt = new List<IDBObjekt>();
        /// <summary>Die Zusatzfelder des Bereichs nach kleingeschriebenem Namen</summary>
        protected readonly Dictionary<string, IDynamikFeld> dynIndex = new Dictionary<string, IDynamikFeld>();
        /// <summary>Der Datensatz der aktuellen Zeile</summary>
        protected IDBObjekt dbo;
        /// <summary>
        /// Values of the current row, keyed by program field name without regard to case, so "Name"
        /// and "name" share one entry; BeginImport empties it for every row.
        /// </summary>
        private readonly Dictionary<string, object> werte = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        protected TImportHelper(IFlueMa fm, string[] feldNamen, DynBereiche bereich)
        {
            this.fm = fm;
            this.bereich = bereich;
            FeldNamen = new List<string>(feldNamen);
            foreach (var d in fm.GetDynamikFelder(bereich, false))
            {
                FeldNamen.Add(d.Name);
                // Keys are lower-cased, so a later field whose lower-case name equals an earlier
                // one replaces it here, while FeldNamen keeps both.
                dynIndex[d.Name.ToLower()] = d;
            }
        }

        /// <summary>
        /// Lets EndImport overrides or callers walk over the values collected for the current row.
        /// </summary>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => werte.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// DoImport calls this before each row; overrides must call the base, or values and the
        /// record of the previous row carry over into this one.
        /// </summary>
        public virtual void BeginImport()
        {
            werte.Clear();
            dbo = null;
        }

        /// <summary>
        /// DoImport calls this after matching or creating the record, right before EndImport.
        /// </summary>
        public virtual void SetDBO(IDBObjekt ob)
        {
            dbo = ob;
        }

        /// <summary>
        /// Uses the record of the current row, which is null until SetDBO runs for that row.
        /// </summary>
        public object GetField(string name) => GetField(dbo, name);

        public abstract object GetField(IDBObjekt ob, string name);

        /// <summary>
        /// Nimmt den Wert einer Importspalte für ein Programmfeld an; speisen mehrere Spalten ein
        /// Feld, werden die Werte mit DatenTrenner verbunden.
        /// </summary>
        public void SetField(string name, string extName, object v)
        {
            // Example: columns "Strasse" and "Nr" both feed field "Adresse" with "Bergweg" and
            // "5". The first call stores "Bergweg", because the default separator is empty when
            // there is no earlier value. The second stores "Bergweg" + " " + "5" = "Bergweg 5".
            string neu = v.GetString();
            if (werte.TryGetValue(name, out object bisher))
            {
                string b = bisher.GetString();
                // DatenTrenner receives the lower-cased field name, so overrides compare it
                // against lower-case names.
                werte[name] = b + DatenTrenner(name.ToLower(), extName, b, neu) + neu;
            }
            else
                werte[name] = DatenTrenner(name.ToLower(), extName, "", neu) + neu;
        }

        /// <summary>
        /// DoImport uses this to write the marker text onto records after all rows are done.
        /// </summary>
        public abstract void DoSetField(IDBObjekt ob, string name, object v);

        /// <summary>
        /// Null for a field that no column fed in this row, or whose column is not in the file.
        /// </summary>
        public virtual object GetWert(string name) => werte.TryGetValue(name, out object v) ? v : null;

        /// <summary>Wahr, wenn die Zeile für das Feld einen nicht leeren Wert hat</summary>
        public virtual bool HatWert(string name) => !string.IsNullOrWhiteSpace(GetWert(name).GetString());

        /// <summary>
        /// Called once for each accepted row after SetDBO; the base does nothing, so moving values
        /// into the record happens only in overrides.
        /// </summary>
        public virtual void EndImport()
        {
        }

        /// <summary>Der vorhandene Datensatz, dessen Feld abgleichFeld den Wert val hat</summary>
        public IDBObjekt Suche(string abgleichFeld, object val)
        {
            // Both sides are trimmed, and a blank key never matches, so rows without a key value
            // are treated as not found.
            string s = val.GetString().Trim();
            if (s.Length == 0) return null;
            // The first record whose field equals the key under GleichCI wins when several share
            // it.
            return gesamt.FirstOrDefault(o => GetField(o, abgleichFeld).GetString().Trim().GleichCI(s));
        }

        public void Add(IDBObjekt ob)
        {
            // DoImport also adds the records it creates, so a later row with the same key matches
            // that new record instead of creating a second one.
            gesamt.Add(ob);
        }

        /// <summary>
        /// DoImport also calls this when the file is missing, with an empty set; a non-null result
        /// is returned as the error and nothing is imported.
        /// </summary>
        public abstract string CheckImport(IImportDefinition i, Set<string> nf);

        /// <summary>Trenner zwischen zwei Werten desselben Feldes</summary>
        public virtual string DatenTrenner(string name, string extName, string wBisher, string Wert)
        {
            // Example: earlier value "A", new value "B" gives " "; if either is blank the
            // separator is "".
            return string.IsNullOrWhiteSpace(Wert) || string.IsNullOrWhiteSpace(wBisher) ? "" : " ";
        }

        /// <summary>Setzt ein Zusatzfeld eines Datensatzes (ohne Datensatz oder Feld: nichts)</summary>
        protected void SetDynVal(IDBObjekt ob, IDynamikFeld feld, object wert)
        {
            if (ob != null && feld != null) ob.SetDyn(fm, feld, wert.GetString());
        }

        /// <summary>Übernimmt die Zusatzfelder des Datensatzes aus den Spalten prefix + Feldname</summary>
        protected void ImportDyn(IDBObjekt ob, string prefix)
        {
            if (ob == null) return;
            // The area is read from the record itself, so ob must be a DBObjekt. With prefix "p_",
            // field "Beruf" takes the value collected under "p_Beruf". Blank values are skipped,
            // so existing contents stay.
            foreach (var d in fm.GetDynamikFelder(((DBObjekt)ob).dBereich, false))
                if (HatWert(prefix + d.Name))
                    ob.SetDyn(fm, d, GetWert(prefix + d.Name).GetString());
        }

        /// <summary>
        /// Der Eintrag der Werteliste liste für wert (nach Wert oder Schlüssel, ohne Beachtung der
        /// Schreibweise); ein unbekannter Wert wird in die Liste aufgenommen.
        /// </summary>
        protected string LookUp(int liste, string wert)
        {
            // A blank value is returned as given, not trimmed, and is never added to the list.
            if (string.IsNullOrWhiteSpace(wert)) return wert;
            wert = wert.Trim();
            var wl = fm.GetWerteliste(liste);
            // Without such a list the trimmed input is returned unchanged.
            if (wl == null) return wert;
            // A match on the value or on a non-blank key returns the list's own spelling. For
            // example, an entry with value "Syrien" and key "SY" turns input "SY" into "Syrien".
            foreach (var w in wl.GetWerte(fm))
                if (w.Wert.GleichCI(wert) || (!string.IsNullOrWhiteSpace(w.Schluessel) && w.Schluessel.GleichCI(wert)))
                    return w.Wert;
            // An unknown value is added to the list and returned trimmed, so the next row with it
            // finds the entry.
            wl.AddWert(fm, wert);
            return wert;
        }

        #region Datei lesen

        /// <summary>
        /// Splits the whole file, read at once, into rows of raw fields; quotes are removed here,
        /// while trimming happens later in DoImport.
        /// </summary>
        private static List<List<string>> DateiLesen(IImportDefinition def)
        {
            var enc = def.UTF8 ? Encoding.UTF8 : Tools.WinAnsi;
            string text = File.ReadAllText(def.DateiName, enc);
            // Any separator setting other than tab, comma or pipe falls back to semicolon.
            char trenner = def.Trenner == Trennzeichen.Tab ? '\t' : def.Trenner == Trennzeichen.Komma ? ',' : def.Trenner == Trennzeichen.Pipe ? '|' : ';';
            // Without a quote character, quote is null and no character equals it, so quotes are
            // read as ordinary text.
            char? quote = def.Quote == QuoteZeichen.einfach ? '\'' : def.Quote == QuoteZeichen.doppelt ? '"' : (char?)null;
            var zeilen = new List<List<string>>();
            var zeile = new List<string>();
            var feld = new StringBuilder();
            bool inQuote = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // Inside quotes, separators and line breaks stay part of the field. A quote opens
                // a field only when it is the field's first character; in the middle of a field it
                // is literal.
                if (inQuote)
                {
                    // A doubled quote inside quotes gives one literal quote: 'It''s' becomes It's.
                    if (c == quote && i + 1 < text.Length && text[i + 1] == quote) { feld.Append(c); i++; }
                    else if (c == quote) inQuote = false;
                    else feld.Append(c);
                }
                else if (c == quote && feld.Length == 0) inQuote = true;
                else if (c == trenner) { zeile.Add(feld.ToString()); feld.Clear(); }
                else if (ZeilenEnde(def.Vorschub, text, ref i))
                {
                    zeile.Add(feld.ToString());
                    feld.Clear();
                    // A line holding a single empty field (a blank line) is dropped; a line of
                    // only separators such as ";;" has three fields and is kept.
                    if (zeile.Count > 1 || zeile[0].Length > 0) zeilen.Add(zeile);
                    zeile = new List<string>();
                }
                else feld.Append(c);
            }
            // Adds the last line, which has no line break after it.
            zeile.Add(feld.ToString());
            if (zeile.Count > 1 || zeile[0].Length > 0) zeilen.Add(zeile);
            return zeilen;
        }

        /// <summary>Steht an Position i ein Zeilenvorschub? i zeigt danach auf sein letztes Zeichen.</summary>
        private static bool ZeilenEnde(ZeilenVorschub v, string t, ref int i)
        {
            // On CRLF, i is moved to the '\n', so the caller's i++ steps past the whole pair.
            bool crlf = t[i] == '\r' && i + 1 < t.Length && t[i + 1] == '\n';
            switch (v)
            {
                // In windows mode a lone LF or CR is not a line end and stays in the field text.
                case ZeilenVorschub.windows: if (crlf) { i++; return true; } return false;
                // In linux mode the CR of a CRLF pair stays at the end of the last field;
                // DoImport's Trim removes it from values and header names.
                case ZeilenVorschub.linux: return t[i] == '\n';
                case ZeilenVorschub.macos: return t[i] == '\r';
                default:
                    // The default mode accepts CRLF, LF or CR alone as a line end.
                    if (crlf) { i++; return true; }
                    return t[i] == '\n' || t[i] == '\r';
            }
        }

        #endregion

        /// <summary>
        /// Importiert die Datei der Definition: die erste Zeile nennt die Spalten, jede weitere
        /// wird einem vorhandenen (Abgleich über AbgleichFeld) oder neuen Datensatz zugewiesen.
        /// Mit MarkerFeld erhalten die abgeglichenen Datensätze MarkerEnthalten, die übrigen
        /// vorhandenen MarkerNichtEnthalten. Liefert eine Fehlermeldung oder null.
        /// </summary>
        public string DoImport(IImportDefinition def, ImportProgress pg)
        {
            // With no file, whatever CheckImport returns becomes the result.
            if (string.IsNullOrWhiteSpace(def.DateiName) || !File.Exists(def.DateiName))
                return CheckImport(def, new Set<string>());
            var zeilen = DateiLesen(def);
            // Reached when the file holds only blank lines.
            if (zeilen.Count == 0) return "Die Datei enthält keine Daten";
            var kopf = zeilen[0];
            var spalten = new List<Tuple<FeldZuweisung, int>>();
            foreach (var z in def.Zuweisungen)
            {
                // Assignments without a program field or marked KeineZuweisung are skipped. An
                // assignment whose column name is missing from the header is dropped without a
                // message. Several assignments may feed one program field; SetField joins their
                // values.
                if (string.IsNullOrWhiteSpace(z.prgName) || z.prgName == FeldZuweisung.KeineZuweisung) continue;
                int sp = kopf.FindIndex(k => k.Trim().GleichCI(z.importName));
                if (sp >= 0) spalten.Add(Tuple.Create(z, sp));
            }
            // Collects the trimmed header names of columns that are blank or missing in at least
            // one data row. Example: header "Name;Ort" and row "Omar" add "Ort".
            var nullFelder = new Set<string>();
            for (int r = 1; r < zeilen.Count; r++)
                for (int sp = 0; sp < kopf.Count; sp++)
                    if (sp >= zeilen[r].Count || string.IsNullOrWhiteSpace(zeilen[r][sp])) nullFelder.Add(kopf[sp].Trim());
            string fehler = CheckImport(def, nullFelder);
            if (fehler != null) return fehler;

            // Matching also runs in mode Keiner when a marker field is set, so the markers can
            // tell matched records from the rest.
            bool abgleich = def.Abgleich != AbgleichModus.Keiner || !string.IsNullOrWhiteSpace(def.MarkerFeld);
            // Mode Abgleich never creates records, Beibehalten never changes existing ones, and
            // Keiner does both.
            bool neueAnlegen = def.Abgleich != AbgleichModus.Abgleich;
            bool vorhandeneÄndern = def.Abgleich != AbgleichModus.Beibehalten;
            // Records matched or created in this run; the marker step uses it.
            var enthalten = new Set<IDBObjekt>();
            // The interface type of the area, needed to call the generic NewItem through
            // reflection below.
            var typ = DBObjekt.GetInterface(bereich);
            // Paired with ReleaseDB in finally; commit or rollback happens inside the try.
            fm.GetDB();
            try
            {
                for (int r = 1; r < zeilen.Count; r++)
                {
                    // Progress gets the 1-based data row number and the number of data rows.
                    pg?.Invoke(r, zeilen.Count - 1);
                    BeginImport();
                    foreach (var s in spalten)
                        SetField(s.Item1.prgName, s.Item1.importName, s.Item2 < zeilen[r].Count ? zeilen[r][s.Item2].Trim() : "");
                    // AbgleichFeld is a program field name and is looked up in werte, so it only
                    // has a value when an assigned column feeds that field.
                    IDBObjekt ob = abgleich && !string.IsNullOrWhiteSpace(def.AbgleichFeld) ? Suche(def.AbgleichFeld, GetWert(def.AbgleichFeld)) : null;
                    if (ob != null)
                    {
                        // A matched record counts as contained even when this mode leaves it
                        // unchanged.
                        enthalten.Add(ob);
                        if (!vorhandeneÄndern) continue;
                    }
                    else
                    {
                        if (!neueAnlegen) continue;
                        ob = (IDBObjekt)typeof(IFlueMa).GetMethod("NewItem").MakeGenericMethod(typ).Invoke(fm, null);
                        Add(ob);
                        enthalten.Add(ob);
                    }
                    SetDBO(ob);
                    EndImport();
                }
                if (!string.IsNullOrWhiteSpace(def.MarkerFeld))
                {
                    // This runs over every record in gesamt, including those created in this run,
                    // which get MarkerEnthalten. A blank marker text leaves records of that group
                    // untouched.
                    foreach (var ob in gesamt)
                    {
                        string marker = enthalten.Contains(ob) ? def.MarkerEnthalten : def.MarkerNichtEnthalten;
                        if (string.IsNullOrWhiteSpace(marker)) continue;
                        DoSetField(ob, def.MarkerFeld, marker);
                        ob.DatenSpeichern(fm);
                    }
                }
                // Set only when every row and marker went through, and saved inside the same
                // transaction.
                def.LetzterImport = DateTime.Now;
                def.DatenSpeichern(fm);
                fm.CommitDB();
            }
            catch (Exception ex)
            {
                // The rollback undoes all rows and markers, but records created in this run stay
                // in gesamt; the exception's message becomes the result.
                fm.RollbackDB();
                Tools.LogException(ex, false);
                return ex.Message;
            }
            finally
            {
                fm.ReleaseDB();
            }
            // Null means the import succeeded.
            return null;
        }
    }
}
