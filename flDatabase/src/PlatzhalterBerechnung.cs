/*
 * Compiles placeholder scripts and runs them against the static members of ScriptBaseClass.
 * Compiled methods are cached in a static dictionary keyed by source text and shared across
 * instances. Run sets the static pList and fm before invoking a script and clears them afterwards.
 * Scripts call Set and Get, which use pList when a list was passed and LibDBDes parameters
 * otherwise. EvalBaseClass holds the static data used by DynSelect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using DBTools;
using flInterface;
using Mono.CSharp;
using Utils;

namespace flDatabase
{
    /// <summary>
    /// Ermöglicht das Ausführen von C# Code. Verwendet wird die Runtime von Mono (das benötigt wird, weil 
    /// ein reines .NET-Programm zum Kompilieren des Programmcodes den C#-Compiler erfordern würde. --- Wir benutzen 
    /// die Bibliothek nur zur Laufzeit.)
    /// </summary>
    public class PlatzhalterBerechnung
    {
        Evaluator eval;
        CompiledMethod cm;

        StringBuilder errBuf = new StringBuilder();

        public PlatzhalterBerechnung()
        {
            CompilerSettings cs = new CompilerSettings();

            ReportPrinter rp = new StreamReportPrinter(new StringWriter(errBuf));
            CompilerContext cc = new CompilerContext(cs, rp);
            eval = new Evaluator(cc);

            eval.InteractiveBaseClass = typeof(ScriptBaseClass);
            eval.ReferenceAssembly(Assembly.GetExecutingAssembly());
            eval.ReferenceAssembly(typeof(Tools).Assembly);
            eval.Run("using System;");
        }


        /// <summary>
        /// The lock on this cache serialises compilation across all instances.
        /// </summary>
        static Dictionary<string, CompiledMethod> idx = new Dictionary<string, CompiledMethod>();

        public string Compile(string src)
        {
            lock (idx)
            {
                // On a cache hit, cm is set to the stored method and no compilation takes place.
                if (idx.TryGetValue(src, out cm))
                {
                    return "";

                }

                errBuf.Clear();
                string msg = eval.Compile(src, out cm);
                if (msg != null)
                {
                    errBuf.AppendLine("Syntax unvollständig");
                }

                // Only sources that compiled without error are cached; failing sources are
                // compiled again on every call.
                if (errBuf.Length == 0) idx[src] = cm;

                return errBuf.ToString();
            }
        }

        public void Run(IFlueMa fm, List<DruckPlatzhalter> pList=null)
        {
            if (pList == null)
            {
                ScriptBaseClass.pList = null;
            }
            else
            {
                ScriptBaseClass.pList = new Dictionary<string, string>();
                foreach (DruckPlatzhalter p in pList)
                {
                    ScriptBaseClass.pList[p.Name] = p.Wert;
                }
            }

            // Clones fm only when a different object arrives, so repeated runs with the same fm
            // reuse one clone; scripts never see the caller's object.
            if (fm != fm0)
            {
                fm0 = fm;
                this. fm = fm.Clone(true);
            }
            ScriptBaseClass.fm = this.fm;

            try
            {
                if (cm != null)
                {
                    object dummy = null;
                    cm.Invoke(ref dummy);
                }
                if (pList != null)
                {
                    // Replaces the caller's list with the dictionary's contents, including names
                    // that the script added through Set.
                    pList.Clear();
                    foreach (KeyValuePair<string, string> kp in ScriptBaseClass.pList)
                    {
                        pList.Add(DruckPlatzhalter.Create(kp.Key, kp.Value));
                    }
                }
            }
            finally
            {
                // Runs even if the script throws, so the statics never point at an earlier call's
                // data.
                ScriptBaseClass.pList = null;
                ScriptBaseClass.fm = null;
            }

        }

        IFlueMa fm,fm0;
    }

    public class ScriptBaseClass: DBTools.ScriptBaseClass
    {
        public static Dictionary<string, string> pList;
        public static IFlueMa fm;

        public static void Set(string n, object v)
        {
            if (pList == null)
            {
                // With no list, the value is written as a LibDBDes parameter instead.
                LibDBDes.SetParameter(n, Tools.GetString(v));
            }
            else
            {
                pList[n] = Tools.GetString(v);
            }
        }

        public static string Get(string n)
        {
            if (pList == null)
            {
                return LibDBDes.GetParameter(n);
            }
            else
            {
                string s;
                if (pList.TryGetValue(n, out s)) return s;
                // Unknown names return an empty string, not null.
                return "";
            }
        }

        public static void FormularKopie()
        {
            if (pList == null)
            {
                // Only acts when no list is set, that is, when LibDBDes parameters are in use.
                LibDBDes.PlatzhalterInfo("");
                LibDBDes.Print();
            }
        }

		public static int Tage(object von,object bis)
		{
			if (von==null || bis==null) return 0;
			TimeSpan ts= Tools.GetDate(bis).Subtract( Tools.GetDate(von));
			// Counts both end days. For example, from the 1st to the 3rd gives 2 + 1 = 3; if
			// either date is null, the result is 0.
			return ts.Days+1;
		}

		public static String Euro(Object v)
		{
			return Utils.Tools.Euro(v);
		}



		public static String Datum(Object v)
		{
			return Tools.Date2Str(Tools.GetDateNull(v));
		}

    }


    public class EvalBaseClass : DBTools.ScriptBaseClass
    {
        public static bool Res;
        public static SDict<string, string> Daten= new SDict<string, string>(null);
    }


}
