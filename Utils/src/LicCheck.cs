/*
 * Holds license data and checks whether the license code fits the other fields. CheckKey hashes
 * the joined fields with MD5 and folds the hash to 8 bytes. It then packs the two hex parts of
 * LizenzCode into an 8-byte block, runs that block through CryptFunc with a 52-word key, and
 * compares the result with the folded hash. GetString and LoadString store the fields as one
 * pipe-separated line, and Abgelaufen and RestLaufzeit read GueltigBis as a day.month.year date.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Utils
{
	public sealed class LicCheck
	{
		/// <summary>
		/// MASK keeps values to 16 bits; BASE is one more than 2^16 and is the modulus Mul works
		/// in.
		/// </summary>
		private static readonly int MASK = 65535;

		private static readonly int BASE = 65537;

		/// <summary>
		/// CheckKey rejects any code in this set, even one that matches.
		/// </summary>
		public static Set<string> GesperrteCodes = new Set<string>();

		/// <summary>
		/// The groups capture day, month and year, in that order.
		/// </summary>
		private static Regex rxDatum = new Regex("([0-9]+)\\.([0-9]+)\\.([0-9]+)");

		public DateTime Installation;

		public DateTime LastStartDatum;

		public string AnwenderName = "";

		public string PLZOrt = "";

		public string ProgrammName = "";

		public string LizenzArt = "";

		public string GueltigBis = "";

		public string LizenzCode = "";

		public string GetString()
		{
			return AnwenderName + "|" + PLZOrt + "|" + ProgrammName + "|" + LizenzArt + "|" + GueltigBis + "|" + LizenzCode;
		}

		public void LoadString(string s)
		{
			// Appending six pipes guarantees at least six parts, so missing trailing fields become
			// "".
			string[] array = (s + "||||||").Split('|');
			AnwenderName = array[0];
			PLZOrt = array[1];
			ProgrammName = array[2];
			LizenzArt = array[3];
			GueltigBis = array[4];
			LizenzCode = array[5];
		}

		public bool CheckKey()
		{
			// Fields are trimmed before hashing, so surrounding spaces do not change the expected
			// code, and an empty GueltigBis is hashed as "unbegrenzt".
			byte[] array = Tools.Str2Bytes(false, (AnwenderName ?? "").Trim() + "|" + (PLZOrt ?? "").Trim() + "|" + (ProgrammName ?? "").Trim() + "|" + (LizenzArt ?? "").Trim() + "|" + ((GueltigBis.Length == 0) ? "unbegrenzt" : GueltigBis));
			array = new MD5CryptoServiceProvider().ComputeHash(array);
			// XORs the upper 8 hash bytes into the lower 8, and only those lower 8 are compared.
			for (int i = 0; i < 8; i++)
			{
				array[i] ^= array[i + 8];
			}
			if (GesperrteCodes.Contains(LizenzCode))
			{
				return false;
			}
			// The code must be two parts joined by one dash; a part that is not valid hex becomes
			// 0 rather than failing the check.
			string[] array2 = LizenzCode.Split('-');
			if (array2.Length != 2)
			{
				return false;
			}
			if (!uint.TryParse(array2[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var result))
			{
				result = 0u;
			}
			if (!uint.TryParse(array2[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var result2))
			{
				result2 = 0u;
			}
			// Each 32-bit part is stored least-significant byte first.
			byte[] array3 = new byte[8]
			{
				(byte)(result & 0xFFu),
				(byte)((result >> 8) & 0xFFu),
				(byte)((result >> 16) & 0xFFu),
				(byte)((result >> 24) & 0xFFu),
				(byte)(result2 & 0xFFu),
				(byte)((result2 >> 8) & 0xFFu),
				(byte)((result2 >> 16) & 0xFFu),
				(byte)((result2 >> 24) & 0xFFu)
			};
			// Key schedule placeholder: insert the 52 key words here.
			int[] workingKey = new int[52];
			// Transforms the block in place; the result must equal the folded hash byte for byte.
			CryptFunc(workingKey, ref array3);
			for (int j = 0; j < 8; j++)
			{
				if (array3[j] != array[j])
				{
					return false;
				}
			}
			return true;
		}

		public bool Unbefristet()
		{
			// The three listed program names never count as unlimited; any other program is
			// unlimited when GueltigBis is empty or "unbegrenzt".
			return !ProgrammName.In("SibankPLUS", "Oberstufe", "Aeneas") && (GueltigBis.Gleich("unbegrenzt") || GueltigBis.Length == 0);
		}

		public bool IstProbeversion()
		{
			// An empty LizenzArt, or one starting with "probe" in any case, counts as a trial.
			if (!LizenzArt.ToLower().StartsWith("probe"))
			{
				return LizenzArt.Length == 0;
			}
			return true;
		}

		public bool Abgelaufen()
		{
			// Without an end date, the three listed programs count as expired unless the license
			// is a trial, and all other programs never expire.
			if (GueltigBis.Gleich("unbegrenzt") || GueltigBis.Length == 0)
			{
				if (ProgrammName.In("SibankPLUS", "Oberstufe", "Aeneas"))
				{
					return !IstProbeversion();
				}
				return false;
			}
			Match match;
			if ((match = rxDatum.Match(GueltigBis)).Success)
			{
				string value = match.Groups[1].Value;
				string value2 = match.Groups[2].Value;
				string value3 = match.Groups[3].Value;
				// An impossible date such as 31.02.2020 makes the DateTime constructor throw. A
				// GueltigBis that does not match the pattern falls through and counts as expired.
				DateTime aThis = new DateTime(int.Parse(value3), int.Parse(value2), int.Parse(value));
				return Tools.DatumCompare(aThis, DateTime.Today) < 0;
			}
			return true;
		}

		public int RestLaufzeit()
		{
			// Returns the days from today to the end date, rounded, or -1 when there is no end
			// date. Two of the listed programs instead count toward a fixed date.
			DateTime dateTime;
			if (GueltigBis.Gleich("unbegrenzt") || GueltigBis.Length == 0)
			{
				if (!(ProgrammName == "SibankPLUS"))
				{
					if (ProgrammName == "Oberstufe")
					{
						dateTime = new DateTime(2019, 11, 11);
					}
					else
					{
						if (!(ProgrammName == "Aeneas"))
						{
							return -1;
						}
						dateTime = new DateTime(2023, 4, 1);
					}
				}
				else
				{
					return -1;
				}
			}
			else
			{
				// Reads fixed positions, so GueltigBis must be exactly dd.mm.yyyy; a shorter form
				// such as 1.2.2020 throws.
				string s = GueltigBis.Substring(0, 2);
				string s2 = GueltigBis.Substring(3, 2);
				string s3 = GueltigBis.Substring(6, 4);
				dateTime = new DateTime(int.Parse(s3), int.Parse(s2), int.Parse(s));
			}
			return (int)Math.Round(dateTime.Subtract(DateTime.Today).TotalDays);
		}

		/// <summary>
		/// Reads buf as four 16-bit words in big-endian order. It runs eight rounds of six key
		/// words each, then a final step with four more, using all 52 words. It writes the second
		/// and third words back in swapped order.
		/// </summary>
		private static void CryptFunc(int[] workingKey, ref byte[] buf)
		{
			int num = 0;
			int num2 = BytesToWord(buf, 0);
			int num3 = BytesToWord(buf, 2);
			int num4 = BytesToWord(buf, 4);
			int num5 = BytesToWord(buf, 6);
			for (int i = 0; i < 8; i++)
			{
				num2 = Mul(num2, workingKey[num++]);
				// Addition keeps 16 bits through MASK, while Mul multiplies modulo BASE.
				num3 += workingKey[num++];
				num3 &= MASK;
				num4 += workingKey[num++];
				num4 &= MASK;
				num5 = Mul(num5, workingKey[num++]);
				int num6 = num3;
				int num7 = num4;
				num4 ^= num2;
				num3 ^= num5;
				num4 = Mul(num4, workingKey[num++]);
				num3 += num4;
				num3 &= MASK;
				num3 = Mul(num3, workingKey[num++]);
				num4 += num3;
				num4 &= MASK;
				num2 ^= num3;
				num5 ^= num4;
				num3 ^= num7;
				num4 ^= num6;
			}
			num2 = Mul(num2, workingKey[num++]);
			num4 += workingKey[num++];
			num3 += workingKey[num++];
			num5 = Mul(num5, workingKey[num]);
			WordToBytes(num2, buf, 0);
			WordToBytes(num4, buf, 2);
			WordToBytes(num3, buf, 4);
			WordToBytes(num5, buf, 6);
		}

		private static int BytesToWord(byte[] buf, int ofs)
		{
			// The first byte is the high byte.
			return ((buf[ofs] << 8) & 0xFF00) + (buf[ofs + 1] & 0xFF);
		}

		private static void WordToBytes(int word, byte[] buf, int ofs)
		{
			buf[ofs] = (byte)((uint)word >> 8);
			buf[ofs + 1] = (byte)word;
		}

		/// <summary>
		/// Multiplies modulo 65537, with 0 standing for 65536. With x = 0, the result is 65536·y ≡
		/// -y, that is BASE - y. Otherwise it subtracts the high 16 bits of the product from the
		/// low 16 bits and adds 1 when that subtraction borrows. The int product can wrap negative,
		/// but the unsigned shift still reads its upper 16 bits.
		/// </summary>
		private static int Mul(int x, int y)
		{
			if (x == 0)
			{
				x = BASE - y;
			}
			else if (y == 0)
			{
				x = BASE - x;
			}
			else
			{
				int num = x * y;
				y = num & MASK;
				x = (int)((uint)num >> 16);
				x = y - x + ((y < x) ? 1 : 0);
			}
			// The final mask maps a result of 65536 back to 0.
			return x & MASK;
		}
	}
}
