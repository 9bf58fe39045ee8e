/*
 * Runs a user-written export script against the open payment entries (Sollstellungen) and writes
 * the script's output through static writers. InitPackage compiles the script text with
 * KassenScriptBase as its base type. DoExport resets the shared static state, runs the script's
 * "Header" section, then its "Item" section once per entry, then its "Footer" section. The entries
 * are either saved or reloaded depending on the final flag, and every writer and disposable index
 * object is released at the end. The script reaches the current entry, the counters and the output
 * only through KassenScriptBase's static fields, so only one export can run at a time.
 */
using System;
using System.Text;
using Utils;
using System.Reflection;
using cs = flDatabase.KassenScriptBase;

namespace flDatabase
{
    public class KassenExport
    {
        private static DBTools.CodePackage InitPackage(string src)
        {
            // The script is compiled with KassenScriptBase as its base class and can reference
            // these three assemblies. The source is split on CR and LF with empty entries dropped,
            // so blank lines never reach LoadCode.
            var res = new DBTools.CodePackage(typeof(KassenScriptBase), new Assembly[] { typeof(Tools).Assembly, typeof(DBTools.Recordset).Assembly, typeof(flInterface.IFlueMa).Assembly });
            res.LoadCode(src.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
            res.FinishLoad();
            return res;
        }
        /// <summary>
        /// Compiles the text without running it and returns the package's error text, so a module
        /// can be checked before DoExport uses it.
        /// </summary>
        public static string CheckModule(string src)
        {
            var p = InitPackage(src);
            return p.GetErrors();
        }
        public static void DoExport(flInterface.IFlueMa fm, flInterface.IFormular f,string dName, bool final)
        {
            var p = InitPackage(f.AktDef());
            // The statics are reset before Header runs because they outlive a previous export and
            // the script reads them directly.
            KassenScriptBase.dName = dName;
            KassenScriptBase.cnt = 0;
            KassenScriptBase.sum = 0.0;
            ScriptBaseClass.fm = fm;
            // os4 is not reset here; it is only released at the end of a run below.
            KassenScriptBase.os = KassenScriptBase.os2 = KassenScriptBase.os3 = null;
            KassenScriptBase.iSet.Clear(); KassenScriptBase.iCount.Clear(); KassenScriptBase.iSum.Clear(); KassenScriptBase.oIdx.Clear();
            try
            {
                p.RunCode("Header");
            }
            catch (Exception)
            {
                // A failing Header has not taken the database yet, so only the writers are freed
                // here.
                FreeScriptOutput();
                throw;
            }
            fm.GetDB();
            try
            {
                foreach ( var f2 in  fm.GetSollstellungenAus(true))
                {
                    // cnt counts every entry, but sum only adds entries that have an amount. For
                    // example, amounts 10.5, none and 4.5 give cnt 3 and sum 15.0.
                    cs.cnt++;
                    if (f2.Betrag.HasValue)
                        cs.sum += f2.Betrag.Value;
                    cs.soll = f2;
                    p.RunCode("Item");
                    // A final run stores each entry after its Item section. A trial run reloads
                    // the entry instead, and the finally block rolls the database back.
                    if (final)
                        f2.DatenSpeichern(fm);
                    else f2.Load(fm, false);
                }
                p.RunCode("Footer");
            }
            catch (Exception)
            {
                // On failure the changes are rolled back before the exception is rethrown. The
                // writers opened by the script are disposed in the finally block.
                fm.RollbackDB();
                throw;
            }
            finally
            {
                if ( !final)
                    fm.RollbackDB();
                fm.ReleaseDB();
                FreeScriptOutput();
            }
        }

        private static void FreeScriptOutput()
        {
            FreeAndNil(ref KassenScriptBase.os);
            FreeAndNil(ref KassenScriptBase.os2);
            FreeAndNil(ref KassenScriptBase.os3);
            FreeAndNil(ref KassenScriptBase.os4);
            // Objects the script put into oIdx are disposed if they implement IDisposable, and
            // then the index is emptied for the next run.
            foreach(var v in KassenScriptBase.oIdx)
            {
                var d = v.Value as IDisposable;
                if (d != null)
                    d.Dispose();
            }
            KassenScriptBase.oIdx.Clear();
        }

        /// <summary>
        /// Takes the field by reference so that the static writer itself is set to null after
        /// disposal.
        /// </summary>
        private static void FreeAndNil(ref System.IO.StreamWriter st)
        {
            if ( st != null )
            {
                st.Dispose();
                st = null;
            }
        }
    }

    /// <summary>
    /// Static workspace for export scripts. It holds the output writers, the current entry and
    /// running totals, a row of columns joined with a separator, and a fixed-width character line.
    /// </summary>
    public class KassenScriptBase : ScriptBaseClass
    {
        public static System.IO.StreamWriter os, os2, os3, os4;
        public static string dName;
        public static int cnt;
        public static double sum;
        public static flInterface.ISollStellung soll;

        #region Rows/Col
        static string[] cRow;

        /// <summary>
        /// Reuses the array when the length is unchanged, and blanks every column to an empty
        /// string. The parameterless overload needs an earlier call with a length.
        /// </summary>
        public static void ClearRow(int len)
        {
            if (cRow == null || cRow.Length != len)
                cRow = new string[len];
            for (int i = cRow.Length - 1; i >= 0; i--)
                cRow[i] = "";
        }

        public static void ClearRow()
        {
            ClearRow(cRow.Length);
        }

        /// <summary>
        /// Columns are numbered from 1, so SetCol(1, x) fills cRow[0].
        /// </summary>
        public static void SetCol(int c,object o)
        {
            cRow[c - 1] = o.GetString();
        }

        public static string GetRow(string sep)
        {
            return string.Join(sep, cRow);
        }

        public static void WriteRow(string sep)
        {
            os.WriteLine(GetRow(sep));
        }
        #endregion

        #region Buffer
        static char[] cBuf;

        /// <summary>
        /// Fills the line with spaces so that unset positions keep their fixed width.
        /// </summary>
        public static void ClearBuf(int len)
        {
            if (cBuf == null || cBuf.Length != len)
                cBuf = new char[len];
            for (int i = cBuf.Length - 1; i >= 0; i--)
                cBuf[i] = ' ';
        }

        public static void ClearBuf()
        {
            ClearBuf(cBuf.Length);
        }

        public static void WriteBuf(System.IO.StreamWriter o=null)
        {
            (o ?? os).WriteLine(cBuf);
        }

        public static string GetDyn(flInterface.IDBObjekt ob,string name)
        {
            return ob.GetDyn(fm, name);
        }

        /// <summary>
        /// von and bis are 1-based and inclusive. The copy is cut to the shorter of the text, the
        /// field width and the rest of the buffer. For example, with a 10-character buffer,
        /// SetBuf(3, 5, "ABCDEF") gives von=2, bis=4 and l=min(6, 3, 8)=3, so "ABC" goes to
        /// positions 3 to 5. Null or blank text leaves the field as it was.
        /// </summary>
        public static void SetBuf(int von,int bis,string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return;
            von--;
            bis--;
            var c = s.ToCharArray();
            var l = System.Math.Min(c.Length,System.Math.Min(bis - von + 1,cBuf.Length-von));
            if ( l > 0)
                Array.Copy(c,0,cBuf,von,l);
        }
        #endregion

        private void Dummy()
        {
        }
        #region Statistik
        /// <summary>
        /// Collections the scripts can use for distinct values, counts, sums and named objects.
        /// They are cleared at the start of every export.
        /// </summary>
        public static Set<string> iSet = new Set<string>();
        public static Counter<string> iCount = new Counter<string>();
        public static Summer<string> iSum = new Summer<string>();
        public static SDict<string,object> oIdx = new SDict<string,object>();
        #endregion
    }
}
