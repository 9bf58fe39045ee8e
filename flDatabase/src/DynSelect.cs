/*
 * Turns a line-based field selection into lists of fields to fetch and the names to output them
 * under, and compiles any computed fields and conditions into one C# snippet using the Mono.CSharp
 * Evaluator. Prepare must run before Check. Check copies a row's placeholders into the static
 * EvalBaseClass.Daten, runs the snippet and returns the static EvalBaseClass.Res. Because that
 * state is static, every DynSelect instance reads and writes the same Daten and Res.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using DBTools;
using flInterface;
using Mono.CSharp;
using Utils;

namespace flDatabase
{
    public class DynSelect
    {
        /// <summary>
        /// The evaluator's base class is EvalBaseClass, so compiled snippets can use Daten and Res
        /// without qualification; cm stays null when there is nothing to compile.
        /// </summary>
        Evaluator eval;
        CompiledMethod cm;

        /// <summary>
        /// The StreamReportPrinter writes compiler reports into this buffer, and Prepare returns
        /// its text as the error message.
        /// </summary>
        StringBuilder errBuf = new StringBuilder();

        /// <summary>
        /// Parallel to fSelect: entry i is the output name for the field fSelect[i].
        /// </summary>
        public List<string> fNamen = new List< string>();
        public List<string> fSelect = new List<string>();
        /// <summary>
        /// Fields from "+" lines are only rewritten inside the snippet; they are not added to
        /// fSelect.
        /// </summary>
        public List<string> fZusatz = new List<string>();
        /// <summary>
        /// Filled by the caller. Check writes these after the row's placeholders, so a name present
        /// in both takes this list's value.
        /// </summary>
        public List<DruckPlatzhalter> plZusatz = new List<DruckPlatzhalter>();

  
        public DynSelect()
        {
            CompilerSettings cs = new CompilerSettings();

            ReportPrinter rp = new StreamReportPrinter(new StringWriter(errBuf));
            CompilerContext cc = new CompilerContext(cs, rp);
            eval = new Evaluator(cc);

            // The base class gives scripts unqualified access to the static members of
            // EvalBaseClass.
            eval.InteractiveBaseClass = typeof(EvalBaseClass);
            eval.ReferenceAssembly(Assembly.GetExecutingAssembly());
            eval.ReferenceAssembly(typeof(Tools).Assembly);
            // Imports System once, so later snippets can use System types without qualification.
            eval.Run("using System;");

        }




        /// <summary>
        /// Prüft die Eingabe auf Gültigkeit. 
        /// 
        /// Jede Zeile enthält ein gewünschtes Datenfeld (optional mit "@Name" umbenannt), "*" bzw. "Präfix*" für mehrere Felder,
        /// "+Feld" für Zusatzfelder, "#Name=Ausdruck" für berechnete Felder oder "?Bedingung" für eine C#-Bedingung, 
        /// die über [Feld] auf die Felder zugreifen kann. Alle Bedingungen müssen erfüllt sein.
        /// </summary>
        /// <param name="pNamen"></param>
        /// <param name="code"></param>
        /// <returns>Fehlermeldung, leer falls gültig</returns>
        public string Prepare(string[] pNamen, string code)
        {
            // Works on a copy because "#" lines add computed names to it; the caller's array is
            // left unchanged.
            List<string> altPN = new List<string>();

            foreach (string s in pNamen) altPN.Add(s);


            StringBuilder sb = new StringBuilder();      //Funktion zum Ueberprüfen der Bedingungen
            StringBuilder sb2 = new StringBuilder();     //alle Definitionen

            fNamen.Clear();
            fSelect.Clear();
            fZusatz.Clear();
            List<Regex> listRegex=null;

            // Splitting on both '\n' and '\r' turns each CRLF into an extra empty entry, which the
            // whitespace check skips.
            foreach (string ln in code.Split(new char[] { '\n', '\r' }))
            {
                if (!string.IsNullOrWhiteSpace(ln))
                {
                    string feld = ln;
                    string name = feld;

                    int pos = feld.IndexOf('@');
                    // Requiring pos > 0 means an '@' at the start of a line is not treated as a
                    // rename.
                    if (pos > 0)
                    {
                        name = feld.Rest(pos + 1);
                        feld = feld.Prefix(pos);
                    }

                    // A known field that is named again only replaces its output name, so fSelect
                    // holds no duplicates and the last rename wins.
                    if (altPN.Contains(feld))
                    {
                        int i = fSelect.IndexOf(feld);
                        if (i < 0)
                        {
                            fSelect.Add(feld);
                            fNamen.Add(name);
                        }
                        else
                        {
                            fNamen[i] = name;
                        }
                    }
                    else
                    if (feld == "*")
                    {
                        // Adds every known name that is not yet selected. Names containing '#' are
                        // patterns, not real fields, and are skipped.
                        foreach (string s in altPN)
                        {
                            if (!fSelect.Contains(s) && ! s.Contains("#"))
                            {
                                fSelect.Add(s);
                                fNamen.Add(s);
                            }
                        }
                    }
                    else
                    if (feld.EndsWith("*"))
                    {
                        string pref = feld.Vor("*", true);

                        foreach (string s in altPN)
                        {
                            if (!fSelect.Contains(s) && ! s.Contains("#") && s.StartsWith(pref))
                            {
                                fSelect.Add(s);
                                fNamen.Add(s);
                            }

                        }
                    }
                    else
                    if (feld.StartsWith("+"))
                    {
                        feld = feld.Rest(1);
                        if (!fZusatz.Contains(feld)) fZusatz.Add(feld);
                    }
                    else
                    if (feld.StartsWith("?"))
                    {
                        // Conditions are chained as "Res=(" c1 ") && (" c2 and closed later with
                        // ");". For example, "?[A]>1" and "?[B]<2" give Res=( [A]>1 ) && ( [B]<2
                        // );
                        if (sb.Length == 0)
                        {
                            sb.AppendLine("Res=(");
                        }
                        else
                        {
                            sb.AppendLine(") && (");
                        }
                        sb.AppendLine(feld.Rest(1));
                    }
                    else
                    if (feld.StartsWith("#"))
                    {
                        // For "#n=expr", n becomes a known and selected field, and "[n]=expr;" is
                        // added to the definitions that run before the condition.
                        feld = feld.Rest(1);
                        string n = feld.Vor("=", true);
                        string nv = feld.Nach("=", true);

                        fSelect.Add(n);
                        altPN.Add(n);
                        fNamen.Add(n);

                        sb2.AppendFormat("[{0}]={1};\n", n, nv);
                    }
                    else
                    {

                        // Known names containing '#' are patterns in which '#' matches one or more
                        // digits. The list is built once, on the first unrecognised line, and the
                        // patterns are unanchored, so a match anywhere in feld counts.
                        if (listRegex == null)
                        {
                            listRegex = new List<Regex>();
                            foreach (string s in altPN)
                            {
                                if (s.Contains("#"))
                                {
                                    listRegex.Add(new Regex(s.Replace("#", "[0-9]+")));
                                }
                            }
                        }

                        Regex r= listRegex.Find(regex => regex.IsMatch(feld));
                        // The first line that matches no pattern stops Prepare and returns this
                        // message.
                        if (r == null) return String.Format("Unbekanntes Datenfeld: {0}", feld);

                        int i = fSelect.IndexOf(feld);
                        if (i < 0)
                        {
                            fSelect.Add(feld);
                            fNamen.Add(name);
                        }
                        else
                        {
                            fNamen[i] = name;
                        }

                    }


                }
            }


            // So, jetzt setzen wir die Funktion zum Ueberprüfen zusammen
            cm = null;

            // A snippet is compiled only if there are conditions or computed fields. Definitions
            // come first so that conditions can use the computed values; with no conditions, Res
            // is set to true.
            if (sb.Length > 0 || sb2.Length > 0)
            {
                if (sb.Length > 0) { sb.AppendLine(");"); sb2.Append(sb); }
                else sb2.AppendLine("Res=true;");

                foreach (string s in altPN)
                {
                    int l = sb2.Length;
                    // Rewrites [name] to Daten["name"]. The rewrite is longer than the original,
                    // so a change in length shows that the name occurred, and the field is then
                    // added to fSelect so it gets fetched.
                    sb2.Replace(String.Format("[{0}]", s), String.Format("Daten[\"{0}\"]", s));
                    if (sb2.Length != l && !fSelect.Contains(s)) fSelect.Add(s);
                }

                foreach (string s in fZusatz)
                {
                    sb2.Replace(String.Format("[{0}]", s), String.Format("Daten[\"{0}\"]", s));
                }

                // Also rewrites fields that were selected through patterns, since those never
                // appear in altPN.
                foreach (string s in fSelect)
                {
                    sb2.Replace(String.Format("[{0}]", s), String.Format("Daten[\"{0}\"]", s));
                }


                errBuf.Clear();
                // Compile returns a non-null string when the input is incomplete. The method
                // returns the buffer's text, which is empty when compilation succeeded.
                string msg = eval.Compile(sb2.ToString(), out cm);
                if (msg != null)
                {
                    errBuf.AppendLine("Syntax unvollständig");
                }
                return errBuf.ToString();
            }

            return "";
        }


        /// <summary>
        /// Reads the values left by the last Check, including those set by "#" definitions.
        /// </summary>
        public string GetPlatzhalter(string pn)
        {
            return EvalBaseClass.Daten[pn];
        }

        public bool Check(DruckPlatzhalter[] pl)
        {

            // Clears Daten before filling it, so no values from the previous row remain.
            EvalBaseClass.Daten.Clear();

            foreach (DruckPlatzhalter d in pl)
            {
                EvalBaseClass.Daten[d.Name] = d.Wert;
            }

            foreach (DruckPlatzhalter d in plZusatz)
            {
                EvalBaseClass.Daten[d.Name] = d.Wert;
            }


            if (cm != null)
            {
                object dummy = null;
                // The compiled method's delegate takes its return slot by ref; the snippet
                // communicates only through Res.
                cm.Invoke(ref dummy);
                return EvalBaseClass.Res;
            }
            else
            {
                return true;
            }

        }


    }
}
