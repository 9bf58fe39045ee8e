/*
 * Finds hyphenation points with Liang-style patterns. On first use the patterns are loaded from
 * the embedded resource "Trennmuster" into PatternHash. Every substring of the dot-framed,
 * lower-cased word then raises the digit of each gap it covers, and gaps with odd values become
 * break positions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.IO;
using Utils;

namespace DruckSystem
{
	public static class SilbenTrennung
	{
		const int lHMin = 2;
		const int rHMin = 2;
		private static Dictionary<string, int[]> PatternHash;

		private static void LoadPattern()
		{
			PatternHash = new Dictionary<string, int[]>();
			var sr = new StreamReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Trennmuster"));
			string line;
			while ((line = sr.ReadLine()) != null)
			{
				line = line.Trim().ToLower();
				if (line.Length > 0)
				{
					var chars = line.ToCharArray();
					var l = 0;
					for (var i = chars.Length - 1; i >= 0; i--)
						if (!char.IsDigit(chars[i]))
							l++;
					// The letters form the key. Each digit is stored at the gap index equal to the
					// number of letters before it, so n letters give n + 1 gaps. A duplicate key
					// makes Add throw.
					var piparray = new int[l + 1];
					var sb = new StringBuilder();
					for (var i = 0; i < chars.Length; i++)
					{
						if (char.IsDigit(chars[i]))
							piparray[sb.Length] = chars[i] - '0';
						else
							sb.Append(chars[i]);
					}
					PatternHash.Add(sb.ToString(), piparray);
				}
			}
			sr.Close();
		}

		public static int[] Trennung(string Wort)
		{
			if (string.IsNullOrWhiteSpace(Wort))
				return new int[] { };
			if (PatternHash == null)
			{
				LoadPattern();
				if (PatternHash == null)
					return new int[] { };
			}

			while (Wort.Length > 0 && !char.IsLetter(Wort[Wort.Length - 1]))
				Wort = Wort.Prefix(Wort.Length - 1);
			var s = ("." + Wort + ".").ToLower();
			var pip = new int[s.Length + 1];
			for (var i = s.Length - 1; i >= 0; i--)
				for (var j = s.Length - i; j >= 1; j--)
				{
					var teil = s.Substring(i, j);
					if (PatternHash.TryGetValue(teil, out int[] val))
						for (var k = val.Length - 1; k >= 0; k--)
							if (val[k] > pip[i + k])
								pip[i + k] = val[k];
				}
			var tp = new List<int>();
			// Because of the leading dot, pip[i + 1] is the gap before word character i. The
			// bounds keep at least two letters on each side, so a 6-letter word can break at 2, 3
			// or 4.
			for (var i = lHMin; i <= s.Length - rHMin - 2; i++)
				if (pip[i + 1] % 2 != 0)
					tp.Add(i);
			return tp.ToArray();
		}
	}
}
