using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Utils
{
    public static partial class GemeinsameMethoden
    {
        public static class Torbetro
        {
            /// <summary>
            /// gibt alle Felder für die Betreuung in der
            /// erwünschten Reihenfolge zurück
            /// </summary>
            /// <param name="tabAlias">Tabellenalias ohne Punkt</param>
            /// <param name="nachFeld">ein Suffix der Felder, z.B. "KIND_ID"</param>
            /// <param name="connector">ein Connector für die in der SQL-Syntax notwendigen Klammern, z.B. " OR "</param>
            /// <param name="eingeklammert">steuert ob die Betreuungsfelder in Klammern stehen (wichtig für Erweiterung einer bereits vorhandenen WHEREklausel mit "OR", führt andernfalls zu einer DBexception</param>
            /// <returns>alle (Alias.)betreuung(MoDiMi...)(123).(Suffix)</returns>
            public static string AlleBetreuungsfelder(string tabAlias = "", string nachFeld = "", string connector = ",", bool eingeklammert = false)
            {
                // Five weekdays with four slots each give 20 fields.
                string[] tage = { "Mo", "Di", "Mi", "Do", "Fr" };
                return BetreuungsfelderFuerTage(tabAlias, nachFeld, connector, eingeklammert, tage);
            }

            /// <summary>
            /// gibt alle Felder für die Betreuung an einem
            /// bestimmten Wochentag als string zurück
            /// </summary>
            public static string BetreuungsfelderFuerTag(DayOfWeek wochentag, string tabAlias = "", string nachFeld = "", string connector = ",", bool eingeklammert = false)
            {
                string tg;
                switch (wochentag)
                {
                    case DayOfWeek.Monday: tg = "Mo"; break;
                    case DayOfWeek.Tuesday: tg = "Di"; break;
                    case DayOfWeek.Wednesday: tg = "Mi"; break;
                    case DayOfWeek.Thursday: tg = "Do"; break;
                    case DayOfWeek.Friday: tg = "Fr"; break;
                    // Weekend days have no care slots, so callers get an empty string rather than
                    // field names.
                    default: return "";
                }
                return BetreuungsfelderFuerTage(tabAlias, nachFeld, connector, eingeklammert, tg);
            }

            private static string BetreuungsfelderFuerTage(string tabAlias, string nachFeld, string connector, bool eingeklammert, params string[] tage)
            {
                if (!string.IsNullOrEmpty(tabAlias))
                {
                    tabAlias += ".";
                }
                // The suffix is padded with spaces, so it follows each field as a separate token
                // instead of being glued onto the column name.
                nachFeld = PufferLR(nachFeld);
                connector = PufferLR(connector);
                List<string> felder = new List<string>();
                foreach (string tag in tage)
                {
                    // Slots are numbered 1 to 4 per day, e.g. alias "b" and day "Mo" give
                    // b.betreuungMo1 to b.betreuungMo4.
                    for (int i = 1; i <= 4; i++)
                    {
                        felder.Add(tabAlias + "betreuung" + tag + i + nachFeld);
                    }
                }
                // With eingeklammert the list is wrapped as " (...) ", so the OR-joined fields
                // group correctly inside an existing WHERE clause.
                return PufferLR(string.Join(connector, felder), eingeklammert);
            }

            /// <summary>
            /// hängt vorne und hinten ein Leerzeichen an den String
            /// </summary>
            private static string PufferLR(string s, bool klammern = false)
            {
                // Null and empty both become "", so optional SQL parts vanish instead of leaving
                // stray spaces or brackets.
                if (string.IsNullOrEmpty(s))
                {
                    return "";
                }
                return klammern ? " (" + s + ") " : " " + s + " ";
            }

            public static class TeamTeaching
            {
                /// <summary>
                /// Baut das SQL, um die Lehrerkuerzel zu vergleichen
                /// </summary>
                public static string GetLehrerKuerzelCombo(string tabkuerzel = "", string sep = ",", string alias = "LehrerKuerzel")
                {
                    if (!string.IsNullOrEmpty(tabkuerzel))
                    {
                        tabkuerzel += ".";
                    }
                    // With alias "u" and the defaults this gives "CONCAT (u.LehrerKuerzel, (',' ||
                    // u.TT_LehrerKuerzel)) AS LehrerKuerzel".
                    return string.Format("CONCAT ({0}LehrerKuerzel, ('{1}' || {0}TT_LehrerKuerzel)) AS {2}",
                                         tabkuerzel, sep.Replace("'", "''"), alias);
                }

                /// <summary>
                /// Baut das SQL, um die Lehrerkuerzel in einer where-Bedingung
                /// gramatikalisch richtig zu vergleichen
                /// </summary>
                public static string BuildLehrerKuerzelCombo(string lKuerzel, string ttKuerzel, string sep = ",")
                {
                    // The separator is only inserted when both abbreviations are present, so a
                    // lone value never gets a leading or trailing separator.
                    string cmb = "";
                    if (!string.IsNullOrEmpty(lKuerzel))
                    {
                        cmb += lKuerzel;
                        if (!string.IsNullOrEmpty(ttKuerzel))
                        {
                            cmb += sep;
                        }
                    }
                    if (!string.IsNullOrEmpty(ttKuerzel))
                    {
                        cmb += ttKuerzel;
                    }
                    return cmb;
                }

                /// <summary>
                /// wandelt ein bedingung "(alias.)LehrerKuerzel..." ab in
                /// "(alias.)LehrerKuerzel... oder (alias.)TT_LehrerKuerzel..."
                /// </summary>
                public static string GetLehrerKuerzelBedingung(string davor, string bedingung, string danach = "")
                {
                    davor = PufferLR(davor);
                    bedingung = PufferLR(bedingung);
                    danach = PufferLR(danach);
                    // The original condition and its TT_ copy are bracketed together, so an AND in
                    // davor or danach binds to both alternatives.
                    return string.Format("{0}({1}OR{2}){3}", davor, bedingung, ReplaceKuerzel(bedingung), danach);
                }

                /// <summary>
                /// ersetzt den Spaltennamen LehrerKuerzel durch TT_Lehrerkuerzel
                /// unter der Annahme eines bereits vorhanden Spaltennaens "LehrerKuerzel"
                /// </summary>
                public static string ReplaceKuerzel(string s)
                {
                    // The column name is matched in any case; the rest, literals included, stays as
                    // it is.
                    return Regex.Replace(s, "lehrerkuerzel", "TT_Lehrerkuerzel", RegexOptions.IgnoreCase);
                }

                /// <summary>
                /// ersetzt den Spaltennamen Lehrer_Name_Vorname durch TT_Lehrer_Name_Vorname
                /// unter der Annahme eines bereits vorhanden Spaltennaens "Lehrer_Name_Vorname"
                /// </summary>
                public static string ReplaceNameVorname(string s)
                {
                    // Like ReplaceKuerzel, the name is matched in any case and the rest stays.
                    return Regex.Replace(s, "lehrer_name_vorname", "TT_Lehrer_Name_Vorname", RegexOptions.IgnoreCase);
                }

                public class UnionSQL
                {
                    public string GesamtSelect { get; set; }
                    public string Select { get; set; }
                    public string FromWhere { get; set; }
                    public string Groupby { get; set; }
                    public string Orderby { get; set; }
                    public bool DoppelteReihen { get; set; }
                    public bool NameErsetzen { get; set; }
                    public bool KuerzelErsetzen { get; set; }

                    public UnionSQL()
                    {
                        // By default UNION removes rows that appear in both halves.
                        DoppelteReihen = false;
                        NameErsetzen = true;
                        KuerzelErsetzen = true;
                    }

                    public string BuildSQL()
                    {
                        Select = PufferLR(Select);
                        FromWhere = PufferLR(FromWhere);
                        Groupby = PufferLR(Groupby);
                        Orderby = PufferLR(Orderby);
                        string s3 = "";
                        string s4 = "";
                        // Different marker values make rows from the two halves distinct, so UNION
                        // keeps duplicates between lessons held as teacher and as co-teacher.
                        if (DoppelteReihen)
                        {
                            s3 = ", 1 AS UNIONMARKER";
                            s4 = ", 2 AS UNIONMARKER";
                        }
                        string s = Select;
                        string fw = FromWhere;
                        string gb = Groupby;
                        // Only the second half of the union is rewritten to the TT_ columns; the
                        // first half keeps the original Select, FromWhere and Groupby.
                        if (NameErsetzen)
                        {
                            // Name columns are replaced before abbreviation columns. The TT_ name
                            // that results does not contain "lehrerkuerzel", so the second pass
                            // leaves it alone.
                            s = ReplaceNameVorname(s);
                            fw = ReplaceNameVorname(fw);
                            gb = ReplaceNameVorname(gb);
                        }
                        if (KuerzelErsetzen)
                        {
                            s = ReplaceKuerzel(s);
                            fw = ReplaceKuerzel(fw);
                            gb = ReplaceKuerzel(gb);
                        }
                        if (string.IsNullOrEmpty(GesamtSelect))
                        {
                            // The outer select reads from the derived table, so table prefixes are
                            // stripped from the select list, e.g. "k.Name, k.Vorname" becomes
                            // "Name, Vorname".
                            GesamtSelect = OhneTabAlias(Select);
                        }
                        // Groupby and Orderby are applied again to the derived table named
                        // "alias", so they must refer to column names that are valid without table
                        // prefixes.
                        return GesamtSelect + " FROM (" +
                                 Select + s3 + FromWhere + Groupby +
                               "UNION" + s +
                                           s4 + fw + gb +
                               ") alias" + Groupby + Orderby;
                    }

                    private string OhneTabAlias(string s)
                    {
                        // Each pass removes one "prefix." by walking back from the dot to the
                        // previous space, comma or bracket, then searches the shortened string again.
                        int punkt = s.IndexOf('.');
                        while (punkt >= 0)
                        {
                            int back = punkt - 1;
                            string c = s.Substring(back - 1, 1);
                            while (back > 0 && c != " " && c != "," && c != "(" && c != ")")
                            {
                                back--;
                                c = back > 0 ? s.Substring(back - 1, 1) : " ";
                            }
                            // Everything from the token start up to and including the dot is cut
                            // out.
                            s = s.Substring(0, back) + s.Substring(punkt + 1);
                            punkt = s.IndexOf('.');
                        }
                        return s;
                    }
                }
            }
        }
    }
}
