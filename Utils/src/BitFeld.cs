/*
 * Keeps a set of bit positions as a list of ints with no duplicates, rather than as a fixed-width
 * mask. SetBit and ClearBit keep that rule by checking Contains first, so each change scans the
 * list. FromInt, ToInt and ToLong convert to and from binary integers, and FromString and ToString
 * convert to and from comma-separated lists with an optional offset. Only FromString sorts the
 * list, so positions added through SetBit stay in the order they were added, and that order shows
 * in ToString and ToArray.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Utils
{
	public sealed class BitFeld
	{
		/// <summary>
		/// Each set position appears once; the order is insertion order, except right after
		/// FromString, which sorts.
		/// </summary>
		private List<int> values = new List<int>();

		public BitFeld()
		{
		}

		public BitFeld(int BitDaten)
		{
			// The int is cast to ulong, so a negative value is sign-extended: -1 sets every
			// position from 0 to 63.
			FromInt((ulong)BitDaten);
		}

		public BitFeld(ulong BitDaten)
		{
			FromInt(BitDaten);
		}

		public BitFeld(string BitDaten)
		{
			FromString(BitDaten);
		}

		public BitFeld Clone()
		{
			BitFeld bitFeld = new BitFeld();
			bitFeld.values = new List<int>();
			// AddRange fills a separate list, so a later SetBit on the clone leaves the source
			// unchanged.
			bitFeld.values.AddRange(values);
			return bitFeld;
		}

		public void CopyFrom(BitFeld f)
		{
			values.Clear();
			values.AddRange(f.values);
		}

		public bool IstLeer()
		{
			return values.Count == 0;
		}

		public void Clear()
		{
			values.Clear();
		}

		public void Clear(int bit)
		{
			// Afterwards exactly one position is set.
			Clear();
			SetBit(bit);
		}

		public int GetCount()
		{
			// This is the number of set positions, not the highest position.
			return values.Count;
		}

		public bool GetBit(int pos)
		{
			return values.Contains(pos);
		}

		public void SetBit(int pos)
		{
			if (!GetBit(pos))
			{
				values.Add(pos);
			}
		}

		public void ClearBit(int pos)
		{
			if (GetBit(pos))
			{
				values.Remove(pos);
			}
		}

		public void SetBit(int pos, bool wert)
		{
			if (wert)
			{
				SetBit(pos);
			}
			else
			{
				ClearBit(pos);
			}
		}

		public bool this[int i]
		{
			get
			{
				return GetBit(i);
			}
			set
			{
				SetBit(i, value);
			}
		}

		public void SetRange(int von, int bis, bool wert = true)
		{
			// Both ends are inclusive; if von is greater than bis, nothing changes.
			for (int i = von; i <= bis; i++)
			{
				SetBit(i, wert);
			}
		}

		public static bool IstGleich(BitFeld b1, BitFeld b2)
		{
			if (b1.IstLeer() && b2.IstLeer())
			{
				return true;
			}
			// Neither list holds duplicates, so equal counts plus every position of b1 being found
			// in b2 means the two sets match, whatever their order.
			if (b1.values.Count != b2.values.Count)
			{
				return false;
			}
			foreach (int value in b1.values)
			{
				if (!b2.GetBit(value))
				{
					return false;
				}
			}
			foreach (int value in b2.values)
			{
				if (!b2.GetBit(value))
				{
					return false;
				}
			}
			return true;
		}

		public bool IstGleich(BitFeld o)
		{
			return IstGleich(this, o);
		}

		/// <summary>
		/// MaxVal is tested against the stored position before ofs is added. For example, positions
		/// {0,5} with ofs 1 and MaxVal 4 give "1".
		/// </summary>
		public string ToString(int ofs, int MaxVal)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (int value in values)
			{
				if (value <= MaxVal)
				{
					if (stringBuilder.Length > 0)
					{
						stringBuilder.Append(",");
					}
					stringBuilder.Append(value + ofs);
				}
			}
			return stringBuilder.ToString();
		}

		public override string ToString()
		{
			return ToString(0, int.MaxValue);
		}

		/// <summary>
		/// Clears first, then sets each valid position and returns false if any part was not
		/// numeric or was out of range. A part that fails Tools.IsNumeric still goes through
		/// Tools.GetNumeric and is kept if that yields a number. ofs is added before the range
		/// checks, so "1,3" with ofs -1 and MinVal 0 gives positions 0 and 2 and returns true.
		/// </summary>
		public bool FromString(string s, int ofs = 0, int? MinVal = null, int? MaxVal = null)
		{
			Clear();
			if (string.IsNullOrWhiteSpace(s))
			{
				return true;
			}
			bool result = true;
			if (s != null && s.Trim().Length > 0)
			{
				string[] teile = s.Split(',');
				for (int i = 0; i < teile.Length; i++)
				{
					if (!Tools.IsNumeric(teile[i]))
					{
						result = false;
					}
					string ziffern = Tools.GetNumeric(teile[i], false);
					if (!Tools.IsNumeric(ziffern))
					{
						continue;
					}
					int bit = Tools.Str2Int(ziffern) + ofs;
					if (MinVal.HasValue && bit < MinVal)
					{
						result = false;
					}
					else
					{
						if (MaxVal.HasValue && bit > MaxVal)
						{
							result = false;
							continue;
						}
						SetBit(bit);
					}
				}
			}
			// Sorting makes later ToString output ascending, whatever order the input had.
			values.Sort();
			return result;
		}

		/// <summary>
		/// Reads the value from its lowest bit upward and sets the matching position for each 1
		/// bit. For example, 10 (binary 1010) gives positions 1 and 3.
		/// </summary>
		public void FromInt(ulong v)
		{
			Clear();
			int bit = 0;
			while (v != 0)
			{
				if (v % 2 != 0)
				{
					SetBit(bit);
				}
				bit++;
				v >>= 1;
			}
		}

		public void FromInt(int v)
		{
			FromInt((ulong)v);
		}

		/// <summary>
		/// For an int, C# uses only the low five bits of the shift count, so positions must stay
		/// within 0 to 31 for the sum to match the set.
		/// </summary>
		public int ToInt()
		{
			int wert = 0;
			foreach (int value in values)
			{
				wert += 1 << value;
			}
			return wert;
		}

		public ulong ToLong()
		{
			ulong wert = 0uL;
			foreach (int value in values)
			{
				// For a long, the shift count uses six bits, so positions 0 to 63 map to distinct
				// bits; position 63 yields the top bit after the cast.
				wert += (ulong)(1L << value);
			}
			return wert;
		}

		public int[] ToArray()
		{
			return values.ToArray();
		}

		/// <summary>
		/// Returns dVal on an empty set, and scans every entry because the list need not be sorted.
		/// </summary>
		public int GetMin(int dVal)
		{
			if (values.Count == 0)
			{
				return dVal;
			}
			int min = values[0];
			foreach (int value in values)
			{
				if (value < min)
				{
					min = value;
				}
			}
			return min;
		}

		public int GetMax(int dVal)
		{
			if (values.Count == 0)
			{
				return dVal;
			}
			int max = values[0];
			foreach (int value in values)
			{
				if (value > max)
				{
					max = value;
				}
			}
			return max;
		}
	}
}
