/*
 * Writes a table file through a native handle: the constructor opens it, WriteColNames puts the
 * headers in row 0 and indexes them by lower-cased name, then WriteField calls fill the current
 * row and NextLine moves to the next row. Save and Close go straight to the native calls.
 * WriteColNames must run before any WriteField, because name lookups go through the index it
 * builds. An absent value is written as a null string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DBTools
{
    public class TabFile
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern IntPtr TF_Create(string dateiName, string tabName, bool create, bool convertStrings);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void TF_Save(IntPtr tf);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void TF_Close(IntPtr tf);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void TF_WriteInt(IntPtr tf, int zeile, int spalte, int v);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void TF_WriteDouble(IntPtr tf, int zeile, int spalte, double v);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void TF_WriteDate(IntPtr tf, int zeile, int spalte, double v);

        [MethodImpl(MethodImplOptions.InternalCall)]
        private static extern void TF_WriteString(IntPtr tf, int zeile, int spalte, string v);

        /// <summary>
        /// IntPtr.Zero marks a closed handle; Close resets it so a later Close or the finalizer
        /// does not release it twice.
        /// </summary>
        IntPtr tf = IntPtr.Zero;
        /// <summary>
        /// Row 0 holds the headers, so data starts at 1 once WriteColNames has run.
        /// </summary>
        int CurRow=0;
        Dictionary<string, int> idxColNames = new Dictionary<string, int>();

        public TabFile(string dateiName, string tabName="Data", bool create=true, bool convertStrings=true)
        {
            tf = TF_Create(dateiName, tabName, create, convertStrings);
        }

        /// <summary>
        /// Releases the native handle if the caller never called Close.
        /// </summary>
        ~TabFile()
        {
            Close();
        }

        public void WriteColNames(params string[] colNames)
        {
            for (int i = 0; i < colNames.Length; i++)
            {
                TF_WriteString(tf, 0, i, colNames[i]);
                // Lower-casing makes lookups ignore case; with a duplicate name the later column
                // wins the index, although both header cells are written.
                idxColNames[colNames[i].ToLower()] = i;
            }
            // Example: after WriteColNames("Id","Name"), WriteField("NAME", "x") writes row 1,
            // column 1.
            CurRow = 1;
        }

        /// <summary>
        /// Schreibt den Wert in die aktuelle Zeile
        /// </summary>
        public void WriteField(string fName, string Wert)
        {
            // An unknown name, or any call before WriteColNames, throws KeyNotFoundException from
            // the dictionary.
            Write(CurRow, idxColNames[fName.ToLower()], Wert);
        }
        public void WriteField(string fName, int? Wert)
        {
            Write(CurRow, idxColNames[fName.ToLower()], Wert);
        }
        public void WriteField(string fName, double? Wert)
        {
            Write(CurRow, idxColNames[fName.ToLower()], Wert);
        }
        public void WriteField(string fName, DateTime? Wert)
        {
            Write(CurRow, idxColNames[fName.ToLower()], Wert);
        }
        public void WriteField(string fName)
        {
            Write(CurRow, idxColNames[fName.ToLower()]);
        }
        /// <summary>
        /// Schreibt einen Wert dynamischen Typs.
        /// </summary>
        public void WriteFieldVar(string fName, object Value)
        {
            // Picks the overload by runtime type, and null writes an empty cell.
            if (Value == null)
            {
                WriteField(fName);
            }
            else if (Value is DateTime)
            {
                WriteField(fName, (DateTime)Value);
            }
            else if (Value is double)
            {
                WriteField(fName, (double)(double)Value);
            }
            else if (Value is float)
            {
                WriteField(fName, (double)(float)Value);
            }
            else if (Value is int)
            {
                WriteField(fName, (int)Value);
            }
            else if (Value is bool)
            {
                // A bool is stored as the integer 1 or 0.
                WriteField(fName, (bool)Value ? 1 : 0);
            }
            else
            {
                // Any other type, such as long or decimal, is written as its text form.
                WriteField(fName, Value.ToString());
            }
        }

        public void NextLine()
        {
            CurRow++;
        }

        public void Close()
        {
            if (tf != IntPtr.Zero)
            {
                TF_Close(tf);
                tf = IntPtr.Zero;
            }
        }

        public void Save()
        {
            TF_Save(tf);
        }

        public void Write(int zeile, int spalte, int? v)
        {
            // A nullable without a value writes a null string, the same as the two-argument Write.
            if (v.HasValue)
                TF_WriteInt(tf, zeile, spalte, v.Value);
            else
                TF_WriteString(tf, zeile, spalte, null);
        }

        public void Write(int zeile, int spalte, double? v)
        {
            if (v.HasValue)
                TF_WriteDouble(tf, zeile, spalte, v.Value);
            else
                TF_WriteString(tf, zeile, spalte, null);
        }

        public void Write(int zeile, int spalte, string v)
        {
            TF_WriteString(tf, zeile, spalte, v);
        }

        public void Write(int zeile, int spalte, DateTime? v)
        {
            // ToOADate gives an OLE Automation date, a double whose whole part counts days and
            // whose fraction is the time of day, so noon adds 0.5.
            if (v.HasValue)
                TF_WriteDate(tf, zeile, spalte, v.Value.ToOADate());
            else
                TF_WriteString(tf, zeile, spalte, null);
        }

        public void Write(int zeile, int spalte)
        {
            TF_WriteString(tf, zeile, spalte, null);
        }
    }
}
