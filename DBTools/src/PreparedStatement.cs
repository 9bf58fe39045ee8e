/*
 * Wraps one native prepared-statement handle, created from a database handle, and forwards its
 * operations to internal calls that take that handle. A caller prepares SQL and binds parameters
 * by zero-based index, either with SetParam or by passing them to Execute. It then runs the
 * statement, fetches rows and reads columns by index. Multi-value results come back from the
 * native call as a count, and the values are then read from dConv's shared value slots; GetVal
 * reads a single value the same way. Handles left to the finalizer are queued in a static list and
 * closed when the next statement is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Diagnostics;

using Utils;

namespace DBTools
{
    public class PreparedStatement : IDisposable
    {
        /// <summary>
        /// Native statement handle. It is IntPtr.Zero once Close has run or the finalizer has
        /// queued it, which keeps Close and the finalizer from both releasing it.
        /// </summary>
        IntPtr p;

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static IntPtr PS_Create(IntPtr db);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void PS_Close(IntPtr p);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void PS_Prepare(IntPtr p, string sql, bool HatParameter);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void PS_SetParamString(IntPtr p, int n, string Wert);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void PS_SetParamBytes(IntPtr p, int n, byte[] Wert);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void PS_SetParamInt(IntPtr p, int n, int Wert);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void PS_SetParamDouble(IntPtr p, int n, double Wert);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void PS_SetParamDate(IntPtr p, int n, double Wert);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void PS_SetParamNull(IntPtr p, int n);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void PS_Execute(IntPtr p);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static int PS_ExecuteCount(IntPtr p);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static int PS_GetInsert(IntPtr p);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static int PS_GetUpdate(IntPtr p);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static int PS_GetSelect(IntPtr p);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static int PS_GetDelete(IntPtr p);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static int PS_DoSQL_i(IntPtr p, int Default);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static double PS_DoSQL_d(IntPtr p, double Default);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static string PS_DoSQL_s(IntPtr p, string Default);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static int PS_xDoSQL(IntPtr p);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static int PS_aDoSQL(IntPtr p);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void PS_mDoSQL(IntPtr db, out int rows, out int cols);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static int PS_Fetch(IntPtr p);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void PS_GetVal(IntPtr p, int c);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static string PS_GetValString(IntPtr p, int c);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static int PS_GetValInt(IntPtr p, int c);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static int PS_GetValNull(IntPtr p, int c);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static double PS_GetValDouble(IntPtr p, int c);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static double PS_GetValDate(IntPtr p, int c);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void PS_ColInfo(IntPtr p, int c, out string cName, out string ctable, out int cType, out int cSize);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static int PS_ColCount(IntPtr p);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void PS_ParamInfo(IntPtr p, int c, out string cName, out string ctable, out int cType, out int cSize);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static int PS_ParamCount(IntPtr p);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void PS_CloseCursor(IntPtr p);

        /// <summary>
        /// Handles whose objects were finalized without Close. Access is guarded by locking the
        /// list itself, because the finalizer thread adds to it while constructors drain it.
        /// </summary>
        static List<IntPtr> CloseList = new List<IntPtr>();
        static void ProcessCloseList()
        {
            IntPtr[] toClose;
            // Takes a snapshot and empties the queue under the lock, then closes the handles
            // outside it, so PS_Close never runs while the finalizer thread waits to add a handle.
            lock (CloseList)
            {
                toClose = CloseList.ToArray();
                CloseList.Clear();
            }
            if (toClose.Length > 0)
            {
                Cfg.LogMsg("ProcessCloseList");
                foreach (IntPtr p in toClose)
                {
                    // Each close is caught and logged on its own, so one failing handle does not
                    // stop the rest of the snapshot. Snapshot handles are already off the list and
                    // are not retried.
                    try
                    {
                        PS_Close(p);
                    }
                    catch (Exception ex)
                    {
                        Cfg.LogMsg("Exception: {0}\n{1}", ex.Message, ex.StackTrace);
                    }
                }
            }
        }

        public PreparedStatement(IntPtr db)
        {
            p = PS_Create(db);
            // This is the only place queued handles get closed, so they stay open until another
            // statement is created.
            ProcessCloseList();
        }

        /// <summary>
        /// Queues the handle instead of calling PS_Close. After Close or Dispose, p is zero and
        /// nothing is queued.
        /// </summary>
        ~PreparedStatement()
        {
            if (p != IntPtr.Zero)
            {
                lock (CloseList)
                {
                    CloseList.Add(p);
                }
                p = IntPtr.Zero;
            }
        }
        public void Dispose()
        {
            Close();
        }
        /// <summary>
        /// Calling it again does nothing, because p is already IntPtr.Zero and PS_Close is skipped.
        /// </summary>
        public void Close()
        {
            if (p != IntPtr.Zero)
            {
                PS_Close(p);
            }
            p = IntPtr.Zero;
        }

        public IntPtr GetHandle()
        {
            return p;
        }

        /// <summary>
        /// Formats the values into the SQL text with dConv.PrintF before preparing, so tags such as
        /// {SQ} or {I} become literals in the statement rather than bound parameters. With no
        /// values, the text goes through PrintF unchanged.
        /// </summary>
        public void Prepare(string sql, bool HatParameter, params object[] par)
        {
            PS_Prepare(p, dConv.PrintF(sql, par), HatParameter);
        }
        /// <summary>
        /// Passes sql untouched, so braces and backslash sequences get no processing here.
        /// </summary>
        public void Prepare(string sql, bool HatParameter = false)
        {
            PS_Prepare(p, sql, HatParameter);
        }
        /// <summary>
        /// Chooses the native setter by runtime type, and a boxed nullable arrives as its
        /// underlying value or as null. Unlisted types such as long or decimal are bound as their
        /// ToString text, which follows the current culture, so 1.5m may be sent as "1,5".
        /// </summary>
        public void SetParamVar(int n, object Value)
        {
            if (Value == null)
            {
                PS_SetParamNull(p, n);
            }
            else if (Value is DateTime || Value is DateTime?)
            {
                // Dates are sent as OLE Automation doubles: whole days from the OA epoch plus a
                // fraction for the time of day.
                PS_SetParamDate(p, n, ((DateTime)Value).ToOADate());
            }
            else if (Value is double || Value is double?)
            {
                PS_SetParamDouble(p, n, (double)Value);
            }
            else if (Value is float || Value is float?)
            {
                PS_SetParamDouble(p, n, (float)Value);
            }
            else if (Value is int || Value is int?)
            {
                PS_SetParamInt(p, n, (int)Value);
            }
            else if (Value is bool || Value is bool?)
            {
                // True is bound as -1 and false as 0. GetValBool and GetValBoolNull read any
                // nonzero value as true.
                PS_SetParamInt(p, n, ((bool)Value) ? -1 : 0);
            }
            else if( Value is byte[])
            {
                PS_SetParamBytes(p, n, (byte[])Value);
            }
            else 
            {
                PS_SetParamString(p, n, Value.ToString());
            }
        }
        /// <summary>
        /// A null string binds SQL NULL rather than an empty string.
        /// </summary>
        public void SetParam(int n, string Value)
        {
            if (Value == null)
            {
                PS_SetParamNull(p, n);
            }
            else
            {
                PS_SetParamString(p, n, Value);
            }
        }

        public void SetParam(int n, int Value)
        {
            PS_SetParamInt(p, n, Value);
        }

        /// <summary>
        /// The nullable overloads bind NULL when HasValue is false and otherwise use the same
        /// setter as the plain overload.
        /// </summary>
        public void SetParam(int n, int? Value)
        {
            if (!Value.HasValue)
            {
                PS_SetParamNull(p, n);
            }
            else
            {
                PS_SetParamInt(p, n, Value.Value);
            }
        }

        public void SetParam(int n, double Value)
        {
            PS_SetParamDouble(p, n, Value);
        }

        public void SetParam(int n, double? Value)
        {
            if (!Value.HasValue)
            {
                PS_SetParamNull(p, n);
            }
            else
            {
                PS_SetParamDouble(p, n, (double)Value.Value);
            }
        }
        /// <summary>
        /// A float is widened to double, so the bound value keeps float precision: 0.1f binds as
        /// 0.100000001490116.
        /// </summary>
        public void SetParam(int n, float Value)
        {
            PS_SetParamDouble(p, n, Value);
        }

        public void SetParam(int n, float? Value)
        {
            if (!Value.HasValue)
            {
                PS_SetParamNull(p, n);
            }
            else
            {
                PS_SetParamDouble(p, n, (float)Value.Value);
            }
        }

        public void SetParam(int n, DateTime Value)
        {
            PS_SetParamDate(p, n, Value.ToOADate());
        }

        public void SetParam(int n, DateTime? Value)
        {
            if (!Value.HasValue)
            {
                PS_SetParamNull(p, n);
            }
            else
            {
                PS_SetParamDate(p, n, ((DateTime)Value).ToOADate());
            }
        }

        public void SetParam(int n, bool Value)
        {
            PS_SetParamInt(p, n, Value ? -1 : 0);
        }
        public void SetParam(int n, bool? Value)
        {
            if (!Value.HasValue)
            {
                PS_SetParamNull(p, n);
            }
            else
            {
                PS_SetParamInt(p, n, Value.Value ? -1 : 0);
            }
        }
        public void SetParamNull(int n)
        {
            PS_SetParamNull(p, n);
        }

        /// <summary>
        /// Binds each argument at the index of its position, starting at 0, then runs. In C#,
        /// Execute(null) passes a null array, so nothing is bound, while Execute((object)null)
        /// binds NULL at index 0.
        /// </summary>
        public void Execute(params object[] pList)
        {
            if (pList != null)
            {
                int c = 0;
                foreach (object o in pList)
                {
                    SetParamVar(c++, o);
                }
            }
            PS_Execute(p);
        }
        /// <summary>
        /// Binds the arguments the same way as Execute and returns the integer that PS_ExecuteCount
        /// reports.
        /// </summary>
        public int ExecuteCount(params object[] pList)
        {
            if (pList != null)
            {
                int c = 0;
                foreach (object o in pList)
                {
                    SetParamVar(c++, o);
                }
            }
            int count = PS_ExecuteCount(p);
            return count;
        }
        public int GetInsert()
        {
            return PS_GetInsert(p);
        }

        public int GetUpdate()
        {
            return PS_GetUpdate(p);
        }

        public int GetSelect()
        {
            return PS_GetSelect(p);
        }

        public int GetDelete()
        {
            return PS_GetDelete(p);
        }

        /// <summary>
        /// The DoSQL overloads pass Default to the native call and return its result. DoSQL() uses
        /// the empty string as its default.
        /// </summary>
        public int DoSQL(int Default)
        {
            return PS_DoSQL_i(p, Default);
        }

        public double DoSQL(double Default)
        {
            return PS_DoSQL_d(p, Default);
        }

        public string DoSQL(string Default)
        {
            return PS_DoSQL_s(p, Default);
        }
        public string DoSQL()
        {
            return DoSQL("");
        }

        /// <summary>
        /// PS_xDoSQL returns how many values it left in dConv's slots. The array is built by
        /// reading slots 0 to count-1 as objects, strings or ints.
        /// </summary>
        public object[] xDoSQL()
        {
            return dConv.GetValArray(PS_xDoSQL(p));
        }

        public string[] xDoSQL_s()
        {
            return dConv.GetStringArray(PS_xDoSQL(p));
        }

        public int[] xDoSQL_i()
        {
            return dConv.GetIntArray(PS_xDoSQL(p));
        }

        /// <summary>
        /// Follows the same slot-reading pattern as xDoSQL, using the count from PS_aDoSQL.
        /// </summary>
        public object[] aDoSQL()
        {
            return dConv.GetValArray(PS_aDoSQL(p));
        }

        public string[] aDoSQL_s()
        {
            return dConv.GetStringArray(PS_aDoSQL(p));
        }

        public int[] aDoSQL_i()
        {
            return dConv.GetIntArray(PS_aDoSQL(p));
        }

        /// <summary>
        /// Entry i is slot i, which is the same slot mDoSQL2 places at [i / cols, i % cols]. With 3
        /// columns, index 4 is [1,1].
        /// </summary>
        public object[] mDoSQL(out int rows, out int cols)
        {
            PS_mDoSQL(p, out rows, out cols);
            return dConv.GetValArray(rows * cols);
        }

        /// <summary>
        /// Returns a [rows, cols] array, or an empty one when either count is zero.
        /// </summary>
        public object[,] mDoSQL2()
        {
            int rows, cols;
            PS_mDoSQL(p, out rows, out cols);
            return dConv.GetValArray(rows, cols);
        }
        /// <summary>
        /// Any nonzero result from PS_Fetch gives true.
        /// </summary>
        public bool Fetch()
        {
            return PS_Fetch(p) != 0;
        }
        /// <summary>
        /// PS_GetVal leaves the column value in slot 0. dConv.GetVal(0) turns it into a boxed int,
        /// float, double, DateTime, string, bool, byte[] or null according to its type tag.
        /// </summary>
        public object GetVal(int c)
        {
            PS_GetVal(p, c);
            return dConv.GetVal(0);
        }
        public string GetValString(int c)
        {
            return PS_GetValString(p, c);
        }
        /// <summary>
        /// Unlike GetValString, this maps a null from the native call to the empty string.
        /// </summary>
        public string GetValStr(int c)
        {
            return PS_GetValString(p, c) ?? "";
        }
        public int GetValInt(int c)
        {
            return PS_GetValInt(p, c);
        }
        /// <summary>
        /// The Null variants ask PS_GetValNull first and return null before reading the value, so a
        /// NULL column never yields the typed reader's result.
        /// </summary>
        public int? GetValIntNull(int c)
        {
            if (PS_GetValNull(p, c) != 0) return null;
            return PS_GetValInt(p, c);
        }

        /// <summary>
        /// Any nonzero integer is true, so both -1 and 1 read as true.
        /// </summary>
        public bool GetValBool(int c)
        {
            return PS_GetValInt(p, c) != 0;
        }

        public bool? GetValBoolNull(int c)
        {
            if (PS_GetValNull(p, c) != 0) return null;
            return PS_GetValInt(p, c) != 0;
        }

        public double GetValDouble(int c)
        {
            return PS_GetValDouble(p, c);
        }

        public double? GetValDoubleNull(int c)
        {
            if (PS_GetValNull(p, c) != 0) return null;
            return PS_GetValDouble(p, c);
        }
        /// <summary>
        /// DateTime.FromOADate throws ArgumentException for values outside the range it accepts.
        /// </summary>
        public DateTime GetValDate(int c)
        {
            return DateTime.FromOADate(PS_GetValDate(p, c));
        }
        public DateTime? GetValDateNull(int c)
        {
            if (PS_GetValNull(p, c) != 0) return null;
            double d = PS_GetValDate(p, c);
            DateTime dd = DateTime.FromOADate(d);
            // Also returns null for any time on OA day zero, the day FromOADate gives for 0, so
            // both 0 and 0.75 return null.
            if (dd.Year == 1899 && dd.Month == 12 && dd.Day == 30)
                return null;
            return dd;
        }
        /// <summary>
        /// Does not drop OA day zero, so 0.75 comes back as 18:00 on that day instead of null.
        /// </summary>
        public DateTime? GetValTimeNull(int c)
        {
            if (PS_GetValNull(p, c) != 0) return null;
            return DateTime.FromOADate(PS_GetValDate(p, c));
        }
        public bool GetValNull(int c)
        {
            return PS_GetValNull(p, c) != 0;
        }

        /// <summary>
        /// Compares lowercased names and scans from the last column down, so when names repeat the
        /// highest index wins. Returns -1 when nothing matches, and a null cName throws
        /// NullReferenceException.
        /// </summary>
        public int FindCol(string cName)
        {
            cName = cName.ToLower();
            for (int n = ColCount() - 1; n >= 0; --n)
                if (ColName(n).ToLower() == cName) return n;
            return -1;
        }

        /// <summary>
        /// Each Col accessor makes a full PS_ColInfo call and keeps one field, so call ColInfo once
        /// when several are needed. The int is cast to fType without checking that it names a
        /// member.
        /// </summary>
        public fType ColType(int c)
        {
            string cName, cTable;
            int cType, cSize;
            ColInfo(c, out cName, out cTable, out cType, out cSize);
            return (fType)cType;
        }

        public void ColInfo(int c, out string cName, out string cTable, out int cType, out int cSize)
        {
            PS_ColInfo(p, c, out  cName, out cTable, out cType, out cSize);
        }

        public int ColSize(int c)
        {
            string cName, cTable;
            int cType, cSize;
            ColInfo(c, out cName, out cTable, out cType, out cSize);
            return cSize;
        }

        public string ColName(int c)
        {
            string cName, cTable;
            int cType, cSize;
            ColInfo(c, out cName, out cTable, out cType, out cSize);
            return cName;
        }

        public string ColTable(int c)
        {
            string cName, cTable;
            int cType, cSize;
            ColInfo(c, out cName, out cTable, out cType, out cSize);
            return cTable;
        }

        public int ColCount()
        {
            return PS_ColCount(p);
        }

        public void ParamInfo(int c, out string cName, out string cTable, out int cType, out int cSize)
        {
            PS_ParamInfo(p, c, out cName, out cTable, out cType, out cSize);
        }

        /// <summary>
        /// These are the parameter counterparts of the column accessors; each makes a full
        /// PS_ParamInfo call and keeps one field.
        /// </summary>
        public fType ParamType(int c)
        {
            string cName, cTable;
            int cType, cSize;
            ParamInfo(c, out cName, out cTable, out cType, out cSize);
            return (fType)cType;
        }

        public int ParamSize(int c)
        {
            string cName, cTable;
            int cType, cSize;
            ParamInfo(c, out cName, out cTable, out cType, out cSize);
            return cSize;
        }

        public string ParamName(int c)
        {
            string cName, cTable;
            int cType, cSize;
            ParamInfo(c, out cName, out cTable, out cType, out cSize);
            return cName;
        }

        public string ParamTable(int c)
        {
            string cName, cTable;
            int cType, cSize;
            ParamInfo(c, out cName, out cTable, out cType, out cSize);
            return cTable;
        }

        public int ParamCount()
        {
            return PS_ParamCount(p);
        }

        /// <summary>
        /// Leaves p as it is, so Close or Dispose is still needed afterwards to release the handle.
        /// </summary>
        public void CloseCursor()
        {
            PS_CloseCursor(p);
        }
    }
}
