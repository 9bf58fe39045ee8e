/*
 * Moves values between managed code and a native array of typed value slots, and builds SQL text
 * fragments. AllocVars sizes the slots, SetVar and SendArray fill them, and GetVal and the Get
 * Array methods read them back; PreparedStatement turns native results into managed values this
 * way. PrintF replaces brace tags with quoted or formatted literals built by Quote, iQuote,
 * SQLDatum and number formats. The remaining helpers turn null and empty values into defaults, or
 * check whether text survives the WinAnsi round trip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

using Utils;

namespace DBTools
{
    public class dConv
    {
        public delegate void SignalDelegate();
        public static SignalDelegate OnDBChange;
        public static SignalDelegate OnHJChange;
        public static SignalDelegate OnUserChange;
        public static SignalDelegate OnDynChange;

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public extern static void AllocVars(int num);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        static extern int GetVar(int idx, out int i, out float s, out double d, out string st, out byte[] by);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        static extern int GetVarInt(int idx);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        static extern string GetVarString(int idx);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        static extern byte[] GetVarBytes(int idx);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void SetVarString(int c, string Wert);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void SetVarInt(int c, int Wert);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void SetVarDouble(int c, double Wert);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		extern static void SetVarDate(int c, double Wert);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
        extern static void SetVarNull(int c);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public extern static string Unicode2DB(string s);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public extern static string DB2Unicode(string s);
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        public extern static void LoadCharmap(string s);

        /// <summary>
        /// Mirrors PreparedStatement.SetParamVar for slots, except that unlisted types, byte arrays
        /// included, are stored as strings through Utils.Tools.o2s.
        /// </summary>
        public static void SetVar(int c, object Value)
		{
            if (Value == null)
            {
                SetVarNull(c);
            }
            else if (Value is DateTime)
            {
                SetVarDate(c, ((DateTime)Value).ToOADate());
            }
            else if (Value is double)
            {
                SetVarDouble(c, (double)Value);
            }
            else if (Value is float)
            {
                SetVarDouble(c, (float)Value);
            }
            else if (Value is int)
            {
                SetVarInt(c, (int)Value);
            }
            else if (Value is bool)
            {
                SetVarInt(c, ((bool)Value)?-1:0);
            }
            else
                SetVarString(c, Utils.Tools.o2s(Value));
        }
        /// <summary>
        /// Resizes the slots to the array length, then fills them from the last to the first. A
        /// null array still allocates zero slots and returns 0.
        /// </summary>
        public static int SendArray(object[] Wert)
        {
            if (Wert == null)
            {
                AllocVars(0);
                return 0;
            }
            int cnt = Wert.Length;
            AllocVars(cnt);
            for (int i = cnt - 1; i >= 0; --i) SetVar(i, Wert[i]);
            return cnt;
        }
        public static int SendArray(int[] Wert)
        {
            if (Wert == null)
            {
                AllocVars(0);
                return 0;
            }
            int cnt = Wert.Length;
            AllocVars(cnt);
            for (int i = cnt - 1; i >= 0; --i) SetVarInt(i, Wert[i]);
            return cnt;
        }
        public static int SendArray(string[] Wert)
        {
            if (Wert == null)
            {
                AllocVars(0);
                return 0;
            }
            int cnt = Wert.Length;
            AllocVars(cnt);
            for (int i = cnt - 1; i >= 0; --i) SetVarString(i, Wert[i]);
            return cnt;
        }
        /// <summary>
        /// The native call returns a type tag and sets the matching out value: 0 null, 1 int, 2
        /// float, 3 and 4 double, 5 date, 6 string, 7 bool from a nonzero int, 8 bytes. Any other
        /// tag gives null.
        /// </summary>
        public static object GetVal(int idx)
        {
            int i;
            float s;
            double d;
            string st;
            byte[] by;
            switch (GetVar(idx, out i, out s, out d, out st, out by))
            {
                case 0: return null;
                case 1: return i;
                case 2: return s;
                case 3: return d;
                case 4: return d;
                // Dates outside the range FromOADate accepts, or within 0.1 day of zero, become
                // null instead of throwing. For example, 0.05 returns null while 1.5 returns noon
                // on OA day one.
                case 5: return ((d < -657435.0) || (d > 2958466.0) || (Math.Abs(d) < 0.1)) ? (object)null : (object)(DateTime.FromOADate(d));
                case 6: return st;
                case 7: return i != 0;
                case 8: return by;
            }
            return null;
        }
        public static string GetValString(int idx)
        {
            return GetVarString(idx);
        }
        public static int GetValInt(int idx)
        {
            return GetVarInt(idx);
        }
        public static byte[] GetValBytes(int idx)
        {
            return GetVarBytes(idx);
        }
        /// <summary>
        /// Reads slots num-1 down to 0. A count of zero returns the shared cached empty array
        /// rather than a new one.
        /// </summary>
        public static string[] GetStringArray(int num)
        {
			if (num == 0)
				return Array.Empty<string>();
			string[] a = new string[num];
			for (int i = num - 1; i >= 0; --i) a[i] = GetVarString(i);
			return a;
        }
        public static int[] GetIntArray(int num)
        {
			if (num == 0)
				return Array.Empty<int>();
			int[] a = new int[num];
			for (int i = num - 1; i >= 0; --i) a[i] = (GetVarInt(i));
			return a;
		}
        public static object[] GetValArray(int num)
        {
			if (num == 0)
				return Array.Empty<object>();
			object[] a = new object[num];
			for (int i = num - 1; i >= 0; --i) a[i] = (GetVal(i));
			return a;
        }
		/// <summary>
		/// Fills row by row: slot r * cols + c goes to [r, c], so with 3 columns slot 4 lands at
		/// [1, 1].
		/// </summary>
		public static object[,] GetValArray(int rows, int cols)
		{
			if (0 == rows || 0 == cols)
				return new object[0, 0];
			object[,] res = new object[rows, cols];
			int idx = 0;
			for (int r = 0; r < rows; ++r)
				for (int c = 0; c < cols; ++c)
					res[r, c] = GetVal(idx++);
			return res;
		}
        /// <summary>
        /// With no values, the text comes back untouched and skips the escape handling below.
        /// Otherwise each value fills the first remaining {tag} in turn, and a value left without a
        /// tag is dropped.
        /// </summary>
        public static string PrintF(string str, params object[] p)
        {
            if (p==null || p.Length==0) return str;
            string s = null;
            short i = 0;

            // Turns the two characters backslash-n into backslash-r-backslash-n. It also hides
            // backslash-brace as U+FFFF so it is not read as a tag, and the final Replace turns
            // that into a plain brace, dropping the backslash.
            s = str.Replace("\\n", "\\r\\n").Replace("\\{", "\uffff");
			if (p.Length != 0)
			{
				i = 0;
				while (i < p.Length)
				{
					ParameterErsetzung(ref s, p[i]);
					++i;
				}
			}
            return s.Replace('\uffff', '{');
        }
        /// <summary>
        /// Replaces the first {...} in s. An unknown tag loses only its braces, so {x} becomes x. A
        /// brace with no later closing brace leaves s unchanged and the value unused.
        /// </summary>
        static void ParameterErsetzung(ref string s, object v)
        {
            int pos, epos;
            pos = s.IndexOf('{');
            if (pos >= 0)
            {
                epos = s.IndexOf('}', pos);
                if (epos > pos)
                {
                    string rep = s.Substring(pos + 1, epos - pos - 1);
                    switch (rep.ToUpper())
                    {
                        case "SQ": rep = Quote(v); break;
                        case "=SQ": rep = "=" + Quote(v); break;
                        case "<>SQ": rep = "<>" + Quote(v); break;

                        case "IQ": rep = iQuote(v); break;
                        case "=IQ": rep = "=" + iQuote(v); break;
                        case "<>IQ": rep = "<>" + iQuote(v); break;

                        case "D": rep = SQLDatum(v); break;
                        case "=D": rep = "=" + SQLDatum(v); break;
                        case "<>D": rep = "<>" + SQLDatum(v); break;

                        case "S": rep = NoNull(v); break;
                        // Parses the value with Str2Int and prints it with no decimals; null gives
                        // the text null.
                        case "I":
                            if (v == null) { rep = "null"; break; }
                            int i = Utils.Tools.Str2Int(v.ToString());
                            rep = i.ToString("0");
                            break;
                        default:
                            // Nxxx formats GetDouble(v) with the format after N in the current
                            // culture, so {N0.00} gives 3.14 for 3.14159. Rxxx does the same, then
                            // turns commas into dots, so under a decimal-comma culture 3,14
                            // becomes 3.14.
                            if (rep.ToUpper().StartsWith("N"))
                            {
                                rep = Utils.Tools.GetDouble(v).ToString(rep.Substring(1));
                            }
                            else if (rep.ToUpper().StartsWith("R"))
                            {
                                rep = Utils.Tools.GetDouble(v).ToString(rep.Substring(1)).Replace(',', '.');
                            }
                            break;
                    }
                    // A comparison with null becomes a null test: {=SQ} with null quotes to null,
                    // which gives =null and then IS NULL.
                    if (rep.Gleich("=null")) rep = " IS NULL ";
                    if (rep.ToLower().Gleich("<>null")) rep = " IS NOT NULL ";
                    // Braces inside the replacement are hidden as U+FFFF so later values cannot
                    // match them as tags.
                    s = s.Substring(0, pos) + rep.Replace("{", "\uffff") + s.Substring(epos + 1);
                }
            }
        }

        public static bool Leer(Object n)
        {
            return n == null || n.ToString().Trim().Length == 0;
        }
        public static string NoNull(Object n)
        {
            if (n == null)
            {
                return "";
            }
            else
            {
                return Utils.Tools.o2s(n);
            }
        }
        public static int iNoNull(Object n)
        {
            return Utils.Tools.GetInt(n);
        }
        public static bool bNoNull(Object n)
        {
            return Utils.Tools.GetBool(n);
        }
        public static String NullValue(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return null;
            }
            else
            {
                return s;
            }
        }

        /// <summary>
        /// Empty or whitespace-only values give the unquoted text null when LeerNull is set.
        /// Otherwise the text is trimmed while keeping non-breaking spaces at its ends, which Trim
        /// would remove, by parking them as U+EA60 during the trim. Each quote is then doubled, so
        /// it's becomes 'it''s'.
        /// </summary>
        public static String Quote(Object s, bool LeerNull = true, String quote = "'")
        {
            if (Leer(s) & LeerNull)
            {
                return "null";
            }
            else
            {
                return quote + Utils.Tools.o2s(s).Replace('\u00A0', '\uEA60').Trim().Replace('\uEA60', '\u00A0').Replace(quote, quote + quote) + quote;
            }
        }
        /// <summary>
        /// Joins the quoted items with sep. An empty sequence gives the empty string, and a null
        /// item gives the text null.
        /// </summary>
        public static String QuoteJoin(String sep, IEnumerable<string> ar)
        {
            StringBuilder st = new StringBuilder();
            foreach (string s in ar)
            {
                if (st.Length > 0) st.Append(sep);
                st.Append(Quote(s));
            }
            return st.ToString();
        }

        /// <summary>
        /// Empty input gives null, a bool gives -1 or 0 to match how SetParam stores bools, and
        /// anything else gives the integer from Utils.Tools.GetInt.
        /// </summary>
        public static String iQuote(Object s)
        {
            if (Leer(s))
            {
                return "null";
            }
            else if (s is bool)
            {
                return ((bool)s) ? "-1" : "0";
            }
            else
            {
                return Utils.Tools.GetInt(s).ToString().Replace(",", ".");
            }
        }

        /// <summary>
        /// Produces the same result as QuoteJoin with a comma separator.
        /// </summary>
        public static String CreateIn(IEnumerable<string> sl)
        {
            StringBuilder st = new StringBuilder();
            foreach (string s in sl)
            {
                if (st.Length > 0) st.Append(",");
                st.Append(Quote(s));
            }
            return st.ToString();
        }
        /// <summary>
        /// Values that Utils.Tools.GetDate accepts are quoted as yyyy-MM-dd with the time dropped.
        /// Other values are quoted as they are.
        /// </summary>
        public static string SQLDatum(Object d)
        {
            DateTime dt;
            if (Utils.Tools.GetDate(d, out dt))
            {
                return Quote(dt.ToString("yyyy-MM-dd"));
            }
            else
            {
                return Quote(d);
            }
        }
        public static Encoding enc1252 = Encoding.GetEncoding(1252);

        /// <summary>
        /// Converts with Unicode2DB first, then reports whether the result comes back unchanged, by
        /// Gleich, after encoding and decoding with Tools.WinAnsi. Null counts as representable.
        /// </summary>
        public static bool StringOk(string s)
        {
            if (s == null) return true;
            s = Unicode2DB(s);
            return Tools.WinAnsi.GetString(Tools.WinAnsi.GetBytes(s)).Gleich(s);
        }

        /// <summary>
        /// Lists, sorted and without repeats, the characters of the converted text that appear
        /// nowhere in its WinAnsi round trip. Null gives the empty string.
        /// </summary>
        public static String ErrChars(String s)
        {
            if (s == null) return "";
            s = Unicode2DB(s);
            List<char> chars = new List<char>();
            string tr = Tools.WinAnsi.GetString(Tools.WinAnsi.GetBytes(s));
            foreach (char c in s)
            {
                if (!tr.Contains(c.ToString()) && !chars.Contains(c)) chars.Add(c);
            }
            chars.Sort();
            return new string(chars.ToArray());
		}
	}
}
