/*
 * Provides extension methods that let Tools helpers be called in method syntax on objects, strings
 * and dates. It also adds its own range, membership, substring and array helpers. The first block
 * only forwards to Tools, and several later methods rely on Tools.Gleich for equality.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Utils
{
	public static class Extensions
	{
		public static string o2s(this object o) => Tools.o2s(o);
		public static string NoNull(this object o) => Tools.NoNull(o);
		public static string GetString(this object o) => Tools.GetString(o);
		public static bool Leer(this object o) => Tools.Leer(o);
		public static int GetInt(this object o) => Tools.GetInt(o);
		public static int? GetIntNull(this object o) => Tools.GetIntNull(o);
		public static double GetDouble(this object o) => Tools.GetDouble(o);
		public static double? GetDoubleNull(this object o) => Tools.GetDoubleNull(o);
		public static bool GetBool(this object o) => Tools.GetBool(o);
		public static DateTime GetDate(this object o) => Tools.GetDate(o);
		public static DateTime? GetDateNull(this object o) => Tools.GetDateNull(o);
		public static bool DatumParsen(this string s, out DateTime dt) => Tools.DatumParsen(s, out dt);
		public static bool IsNumeric(this string s, bool mitKomma = false) => Tools.IsNumeric(s, mitKomma);
		public static bool EqualsOB(this object a, object b) => Tools.EqualsOB(a, b);
		public static string GetExtension(this string dateiName) => Tools.GetExtension(dateiName);
		public static bool GleichCI(this string a, string b) => Tools.GleichCI(a, b);
		public static bool IsEMail(this string s, bool mussVorhanden = true) => Tools.IsEMail(s, mussVorhanden);
		public static string Date2Str(this DateTime? d) => Tools.Date2Str(d);
		public static string Date2Str(this DateTime d) => Tools.Date2Str(d);
		public static string ShortDate(this DateTime? d) => Tools.ShortDate(d);
		public static string ShortDate(this DateTime d) => Tools.ShortDate(d);
		public static string ShortTime(this DateTime? d) => Tools.ShortTime(d);
		public static string ShortTime(this DateTime d) => Tools.ShortTime(d);
		/// <summary>
		/// akkusativ selects Tools.GetAnredeN instead of Tools.GetAnrede.
		/// </summary>
		public static string GetAnrede(this string g, bool akkusativ = false) => akkusativ ? Tools.GetAnredeN(g) : Tools.GetAnrede(g);

		/// <summary>
		/// On a missing key it returns the caller's defaultValue instead of default(TValue).
		/// </summary>
		public static TValue GetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
		{
			TValue value;
			if (dictionary.TryGetValue(key, out value))
			{
				return value;
			}
			return defaultValue;
		}

		/// <summary>
		/// A null or empty list gives false, even for a null o. A null o matches only a null
		/// element, and other values are compared with Tools.Gleich.
		/// </summary>
		public static bool In<T>(this T o, params T[] s)
		{
			if (s == null || s.Length == 0)
			{
				return false;
			}
			if (o == null)
			{
				foreach (T val in s)
				{
					if (val == null)
					{
						return true;
					}
				}
			}
			else
			{
				foreach (T val in s)
				{
					if (Tools.Gleich(o, val))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Unlike the params overload, a null en is not checked, and the foreach throws a
		/// NullReferenceException.
		/// </summary>
		public static bool In<T>(this T o, IEnumerable<T> en)
		{
			if (o == null)
			{
				foreach (T item in en)
				{
					if (item == null)
					{
						return true;
					}
				}
			}
			else
			{
				foreach (T item in en)
				{
					if (Tools.Gleich(o, item))
					{
						return true;
					}
				}
			}
			return false;
		}

		public static bool Gleich<T>(this T o1, T o2)
		{
			return Tools.Gleich(o1, o2);
		}

		/// <summary>
		/// A null or empty sWorte counts as contained. Each word is looked up with Array.IndexOf,
		/// which uses default equality.
		/// </summary>
		public static bool ContainsAll<T>(this T[] o, T[] sWorte)
		{
			if (sWorte == null || sWorte.Length == 0)
			{
				return true;
			}
			foreach (T value in sWorte)
			{
				if (Array.IndexOf(o, value) < 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns "" when the string form of o exactly equals one of the words (case-sensitive);
		/// otherwise it returns that string.
		/// </summary>
		public static string Wipe(this object o, params string[] wl)
		{
			string text = Tools.o2s(o);
			foreach (string wort in wl)
			{
				if (text == wort)
				{
					return "";
				}
			}
			return text;
		}

		/// <summary>
		/// A value equal to default(T) is returned without clamping: 0.Limit(5, 10) gives 0, while
		/// 3.Limit(5, 10) gives 5.
		/// </summary>
		public static T Limit<T>(this T aThis, T aUntergrenze, T aObergrenze) where T : IComparable
		{
			if (aThis.Equals(default(T)))
			{
				return default(T);
			}
			if (aThis.CompareTo(aUntergrenze) < 0)
			{
				return aUntergrenze;
			}
			if (aThis.CompareTo(aObergrenze) > 0)
			{
				return aObergrenze;
			}
			return aThis;
		}

		/// <summary>
		/// A null aThis makes the lifted comparison false, so the result is false.
		/// </summary>
		public static bool VonBis(this int? aThis, int aUntergrenze, int aObergrenze)
		{
			if (aThis >= aUntergrenze)
			{
				return aThis <= aObergrenze;
			}
			return false;
		}

		public static bool VonBis(this int aThis, int aUntergrenze, int aObergrenze)
		{
			if (aThis >= aUntergrenze)
			{
				return aThis <= aObergrenze;
			}
			return false;
		}

		public static bool VonBis(this double? aThis, double aUntergrenze, double aObergrenze)
		{
			if (aThis >= aUntergrenze)
			{
				return aThis <= aObergrenze;
			}
			return false;
		}

		public static bool VonBis(this double aThis, double aUntergrenze, double aObergrenze)
		{
			if (aThis >= aUntergrenze)
			{
				return aThis <= aObergrenze;
			}
			return false;
		}

		/// <summary>
		/// The comparison is ordinal, so uppercase letters sort before lowercase: "b".VonBis("A",
		/// "Z") is false.
		/// </summary>
		public static bool VonBis(this string aThis, string aUntergrenze, string aObergrenze)
		{
			if (string.Compare(aThis, aUntergrenze, StringComparison.Ordinal) >= 0)
			{
				return string.Compare(aThis, aObergrenze, StringComparison.Ordinal) <= 0;
			}
			return false;
		}

		/// <summary>
		/// A null bound leaves that side open, while a null value is never in range.
		/// </summary>
		public static bool VonBis(this DateTime? aThis, DateTime? aUntergrenze, DateTime? aObergrenze)
		{
			if (!aThis.HasValue)
			{
				return false;
			}
			if (!aUntergrenze.HasValue && !aObergrenze.HasValue)
			{
				return true;
			}
			if (!aUntergrenze.HasValue)
			{
				return aThis.Value <= aObergrenze;
			}
			if (!aObergrenze.HasValue)
			{
				return aThis.Value >= aUntergrenze;
			}
			if (aThis.Value >= aUntergrenze)
			{
				if (!(aThis.Value <= aObergrenze))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		public static bool VonBis(this DateTime aThis, DateTime? aUntergrenze, DateTime? aObergrenze)
		{
			if (!aUntergrenze.HasValue && !aObergrenze.HasValue)
			{
				return true;
			}
			if (!aUntergrenze.HasValue)
			{
				if (!(aThis <= aObergrenze))
				{
					return false;
				}
				return true;
			}
			if (!aObergrenze.HasValue)
			{
				if (!(aThis >= aUntergrenze))
				{
					return false;
				}
				return true;
			}
			if (aThis >= aUntergrenze)
			{
				if (!(aThis <= aObergrenze))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the text after the first occurrence of anfang, or "" when anfang is not found.
		/// For example, "Name: Max".Nach("Name: ") gives "Max".
		/// </summary>
		public static string Nach(this string aThis, string anfang, bool CaseSensitive = true)
		{
			int pos;
			if (CaseSensitive)
			{
				pos = aThis.IndexOf(anfang);
			}
			else
			{
				pos = aThis.ToLower().IndexOf(anfang.ToLower());
			}
			if (pos < 0)
			{
				return "";
			}
			return aThis.Substring(pos + anfang.Length);
		}

		/// <summary>
		/// Unlike Nach, it returns the whole string when the marker is missing.
		/// </summary>
		public static string Vor(this string aThis, string ende, bool CaseSensitive = true)
		{
			int pos;
			if (CaseSensitive)
			{
				pos = aThis.IndexOf(ende);
			}
			else
			{
				pos = aThis.ToLower().IndexOf(ende.ToLower());
			}
			if (pos < 0)
			{
				return aThis;
			}
			return aThis.Substring(0, pos);
		}

		/// <summary>
		/// Cuts before the earliest of several markers. If no marker is found, erste stays
		/// int.MaxValue and the whole string is returned; an empty marker matches at 0 and gives
		/// "".
		/// </summary>
		public static string Vor(this string aThis, params string[] aStrings)
		{
			int erste = int.MaxValue;
			foreach (string str in aStrings)
			{
				int pos = aThis.IndexOf(str);
				if (pos >= 0)
				{
					erste = Math.Min(erste, pos);
				}
			}
			if (erste >= aThis.Length)
			{
				return aThis;
			}
			return aThis.Substring(0, erste);
		}

		public static string Normalform(this string s)
		{
			// Normalizes the Unicode form, lowercases, replaces ß with ss and trims, so two
			// spellings can be compared as equal.
			return s.Normalize().ToLower().Replace("ß", "ss")
				.Trim();
		}

		public static string First(this string s, int zeichenAnzahl)
		{
			// Returns at most zeichenAnzahl characters, or the whole string if it is shorter.
			return s.Substring(0, Math.Min(s.Length, zeichenAnzahl));
		}

		public static string Suffix(this string s, int len)
		{
			// Returns the last len characters, or the whole string if it is shorter.
			len = Math.Min(len, s.Length);
			return s.Substring(s.Length - len, len);
		}

		public static string Rest(this string s, int VonPos)
		{
			// Gives "" for a null or empty string and for a start position at or beyond the end.
			if (string.IsNullOrEmpty(s) || VonPos >= s.Length)
			{
				return "";
			}
			return s.Substring(VonPos);
		}

		public static string Prefix(this string s, int len)
		{
			if (s == null)
			{
				return null;
			}
			len = Math.Min(len, s.Length);
			return s.Substring(0, len);
		}

		public static string ToDateiname(this string s, bool dateipfad = false)
		{
			return s.Remove(dateipfad ? Path.GetInvalidPathChars() : Path.GetInvalidFileNameChars());
		}

		/// <summary>
		/// Repeats IndexOf for each character until it is gone, so every occurrence is removed.
		/// </summary>
		public static string Remove(this string s, params char[] arr)
		{
			foreach (char value in arr)
			{
				int pos;
				do
				{
					pos = s.IndexOf(value);
					if (pos >= 0)
					{
						s = s.Remove(pos, 1);
					}
				}
				while (pos >= 0);
			}
			return s;
		}

		public static int[] AllPos(this string s, char ch)
		{
			List<int> list = new List<int>();
			char[] array = s.ToCharArray();
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i] == ch)
				{
					list.Add(i);
				}
			}
			return list.ToArray();
		}

		/// <summary>
		/// If min is greater than max, the second check wins: 5.ForceRange(10, 3) first becomes 10,
		/// then 3.
		/// </summary>
		public static int ForceRange(this int s, int min, int max)
		{
			if (s < min)
			{
				s = min;
			}
			if (s > max)
			{
				s = max;
			}
			return s;
		}

		public static double ForceRange(this double s, double min, double max)
		{
			if (s < min)
			{
				s = min;
			}
			if (s > max)
			{
				s = max;
			}
			return s;
		}

		public static bool Contains<T>(this T[] ar, T el)
		{
			return Array.IndexOf(ar, el) >= 0;
		}

		public static bool ContainsOne(this string s, params string[] ar)
		{
			foreach (string value in ar)
			{
				if (s.Contains(value))
				{
					return true;
				}
			}
			return false;
		}

		public static bool ContainsOne<T>(this T[] ar, params T[] ar2)
		{
			foreach (T el in ar2)
			{
				if (ar.Contains(el))
				{
					return true;
				}
			}
			return false;
		}

		public static T[] SubArray<T>(this T[] ar, int i, int len)
		{
			// Shortens len to what remains after index i, so the copy never runs past the end of
			// the source.
			len = Math.Min(len, ar.Length - i);
			T[] array = new T[len];
			Array.Copy(ar, i, array, 0, len);
			return array;
		}

		/// <summary>
		/// Inserts the item before the first element that compares greater, so equal items go after
		/// existing ones. The list stays sorted only if it was sorted already.
		/// </summary>
		public static void AddSorted(this List<string> list, string item)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].CompareTo(item) > 0)
				{
					list.Insert(i, item);
					return;
				}
			}
			list.Add(item);
		}
	}
}
