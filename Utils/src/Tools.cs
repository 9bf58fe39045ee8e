/*
 * Static helpers shared across the program: platform detection and paths, a trace log with
 * optional error reports written to the temp folder, lenient conversion of arbitrary objects to
 * strings, numbers, booleans and dates, comparisons, German formatting of dates, amounts and
 * numbers in words, checks on contact data, and salted password hashing. Most converters go
 * through o2s, GetDoubleNull and GetDateNull, so their acceptance of decimal commas and dotted
 * German dates applies everywhere. The hooks RaiseDelegate, fbDelegate and quitDelegate are public
 * static fields that the host assigns; each one is skipped while it is null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Utils
{
	/// <summary>
	/// Allgemeine Hilfsfunktionen: Verzeichnisse, Protokoll, Umwandlungen, Vergleiche, Formate.
	/// </summary>
	public static class Tools
	{
		/// <summary>
		/// Lets the host add its own details to an error report before it is written.
		/// </summary>
		public delegate void FehlerBerichtDelegate(Exception ex, StringBuilder sb);
		/// <summary>
		/// Called with every exception logged by LogException; its return value is not used there.
		/// </summary>
		public delegate bool RaiseExceptionDelegate(Exception ex, string msg);

		/// <summary>
		/// German culture for parsing dates, month names, comparing strings and formatting amounts,
		/// independent of the current culture.
		/// </summary>
		private static readonly CultureInfo de = CultureInfo.GetCultureInfo("de-DE");

		#region Programm und Betriebssystem

		/// <summary>
		/// A public field, so the host can point it elsewhere; the anwender file, portable marker
		/// and AppendLines default all use it.
		/// </summary>
		public static string ProgrammVerzeichnis = AppDomain.CurrentDomain.BaseDirectory;

		public static string DokumentVerzeichnis => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

		/// <summary>
		/// Only Windows uses a backslash as directory separator, which is what this test relies on.
		/// </summary>
		public static readonly bool MSWindows = Path.DirectorySeparatorChar == '\\';

		/// <summary>
		/// Any non-Windows system without that system folder counts as Linux below.
		/// </summary>
		public static readonly bool MacOS = !MSWindows && Directory.Exists("/System/Library/CoreServices");

		public static readonly bool Linux = !MSWindows && !MacOS;

		/// <summary>GTK läuft im Browser (Broadway-Backend)</summary>
		public static bool isBroadway => Environment.GetEnvironmentVariable("GDK_BACKEND") == "broadway";

		public static Encoding WinAnsi = Encoding.GetEncoding(1252);

		/// <summary>Endung ausführbarer Programme auf diesem System</summary>
		public static string Exe() => MSWindows ? ".exe" : "";

		/// <summary>Portabel ist eine Installation, neben deren Programm die Datei "portable" liegt.</summary>
		public static bool PortableVersion() => File.Exists(CombinePath(ProgrammVerzeichnis, "portable"));

		/// <summary>
		/// Null parts are dropped before combining, so optional path pieces can be passed as null.
		/// </summary>
		public static string CombinePath(params string[] teile) => Path.Combine(teile.Where(t => t != null).ToArray());

		/// <summary>Kurze Pfadnamen gibt es nur unter Windows; hier bleibt der Pfad, wie er ist.</summary>
		public static string ShortenPath(string pfad) => pfad;

		public static string GetTempName(string endung)
		{
			// A GUID in "N" form keeps the name unique, and the endung is attached after a single
			// dot; ".pdf" and "pdf" both give "<guid>.pdf".
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + endung.TrimStart('.'));
		}

		public static Process StartTool(string programm, string argumente, bool sichtbar = false, string verzeichnis = null, bool warten = false)
		{
			// Without shell execute, programm must name an executable file directly, not a
			// document to open; CreateNoWindow hides its console unless sichtbar.
			var psi = new ProcessStartInfo(programm, argumente) { UseShellExecute = false, CreateNoWindow = !sichtbar };
			if (verzeichnis != null) psi.WorkingDirectory = verzeichnis;
			var p = Process.Start(psi);
			// With warten the call blocks until the process ends; the Process is returned either
			// way.
			if (warten) p.WaitForExit();
			return p;
		}

		public static string[] ZeilenLesen(Stream s, bool schliessen = true)
		{
			var zeilen = new List<string>();
			var r = new StreamReader(s, Encoding.UTF8);
			for (string z = r.ReadLine(); z != null; z = r.ReadLine()) zeilen.Add(z);
			// Disposing the reader also closes s; with schliessen false the stream is left open
			// for the caller.
			if (schliessen) r.Dispose();
			return zeilen.ToArray();
		}

		/// <summary>Hängt die letzten anzahl Zeilen einer Datei (im Programm- oder angegebenen Verzeichnis) an sb an.</summary>
		public static void AppendLines(int anzahl, StringBuilder sb, string datei, Encoding enc, string verzeichnis = null)
		{
			string pfad = CombinePath(verzeichnis ?? ProgrammVerzeichnis, datei);
			if (!File.Exists(pfad)) return;
			var zeilen = File.ReadAllLines(pfad, enc);
			sb.AppendLine().AppendFormat("{0}:\n", datei);
			// Skip keeps only the last anzahl lines; if the file is shorter, all of it is
			// appended.
			foreach (var z in zeilen.Skip(Math.Max(0, zeilen.Length - anzahl))) sb.AppendLine(z);
		}

		#endregion

		#region Anwendung

		public static string LicPrg = "";

		/// <summary>
		/// Stored next to the program, so it depends on ProgrammVerzeichnis.
		/// </summary>
		private static string AnwenderDatei => CombinePath(ProgrammVerzeichnis, "anwender.txt");

		/// <summary>Der Anwender, für den das Programm eingetragen ist; leer, solange keiner gespeichert wurde.</summary>
		public static string AnwenderEintrag => File.Exists(AnwenderDatei) ? File.ReadAllText(AnwenderDatei).Trim() : "";

		public static void AnwenderEintragSpeichern(string eintrag)
		{
			// Failures are logged without an error report and are not passed on to the caller.
			try { File.WriteAllText(AnwenderDatei, eintrag ?? ""); }
			catch (Exception ex) { LogException(ex, false); }
		}

		/// <summary>Es gibt keinen Update-Server: das Programm ist immer aktuell.</summary>
		public static bool RunAutoUpdate(bool unsichtbar, string anwender, string typ, string version, bool a = false, bool b = false, bool c = false, bool force = false)
		{
			// Logs only and returns false; every other parameter is ignored.
			DoLogMsg(string.Format("Kein Update für {0} {1}", typ, version));
			return false;
		}

		#endregion

		#region Protokoll und Fehlerberichte

		public static FehlerBerichtDelegate fbDelegate;
		public static RaiseExceptionDelegate RaiseDelegate;
		public static ProcDelegate quitDelegate;
		/// <summary>
		/// Defaults to an empty array so callers can enumerate it without a null check.
		/// </summary>
		public static string[] DateienFürReport = new string[0];
		/// <summary>
		/// Off by default, so LogException writes no report files until the host enables this.
		/// </summary>
		public static bool FehlerBerichtSenden = false;

		public static void DoLogMsg(string msg)
		{
			// Goes to System.Diagnostics.Trace with the time of day, so where it ends up depends
			// on the configured trace listeners.
			Trace.WriteLine(string.Format("{0:HH:mm:ss} {1}", DateTime.Now, msg));
		}

		public static void LogMsg(string msg, params object[] p)
		{
			// Uses string.Format only when arguments are given, so messages that contain braces
			// pass through unchanged when p is empty.
			DoLogMsg(p == null || p.Length == 0 ? msg : string.Format(msg, p));
		}

		/// <summary>
		/// Protokolliert eine Ausnahme; mit senden wird ein Fehlerbericht (von fbDelegate ergänzt)
		/// im Temp-Verzeichnis abgelegt.
		/// </summary>
		public static void LogException(Exception ex, bool senden = true, bool anzeigen = false, string info = "")
		{
			DoLogMsg(string.Format("Exception: {0} {1}", info, ex));
			// Runs before the report check, so the host is told about every exception, including
			// those logged with senden false.
			RaiseDelegate?.Invoke(ex, info);
			// A report needs both the caller's senden and the global FehlerBerichtSenden switch.
			if (!senden || !FehlerBerichtSenden) return;
			try
			{
				var sb = new StringBuilder();
				sb.AppendLine(info).AppendLine(ex.ToString());
				fbDelegate?.Invoke(ex, sb);
				// GetTempName treats "fehlerbericht.txt" as the extension, giving
				// "<guid>.fehlerbericht.txt" in the temp folder.
				File.WriteAllText(GetTempName("fehlerbericht.txt"), sb.ToString());
			}
			catch (Exception e)
			{
				// A failure while writing the report is only logged, so LogException itself does
				// not throw from here.
				DoLogMsg("Fehlerbericht nicht möglich: " + e.Message);
			}
		}

		public static void Quit(bool beenden = true, bool sofort = false)
		{
			// The host's quit handler runs before the process exits, and also when beenden is
			// false.
			quitDelegate?.Invoke();
			// sofort sets exit code 1 instead of 0.
			if (beenden) Environment.Exit(sofort ? 1 : 0);
		}

		#endregion

		#region Umwandlungen

		public static string o2s(object o)
		{
			// Null and database nulls both become empty text, which every converter below relies
			// on.
			if (o == null || o is DBNull) return "";
			// Doubles and all other values use the current culture, so under German settings 2.5
			// becomes "2,5".
			if (o is double d) return d.ToString(CultureInfo.CurrentCulture);
			return Convert.ToString(o, CultureInfo.CurrentCulture);
		}

		public static string NoNull(object o) => o2s(o);

		public static string GetString(object o) => o2s(o);

		/// <summary>
		/// Whitespace-only values count as empty.
		/// </summary>
		public static bool Leer(object o) => o == null || o2s(o).Trim().Length == 0;

		public static int GetInt(object o) => GetInt(o, 0);

		public static int GetInt(object o, int def) => GetIntNull(o) ?? def;

		public static int? GetIntNull(object o)
		{
			switch (o)
			{
				case null: return null;
				case int i: return i;
				// true maps to -1, matching the value GetDoubleNull and GetBool use.
				case bool b: return b ? -1 : 0;
				case string s:
					// Integer text is parsed invariantly first; anything else falls back to the
					// decimal parser and is rounded, e.g. "12,7" gives 13.
					if (int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int r)) return r;
					var dn = GetDoubleNull(s);
					// Math.Round rounds halves to even by default, so "2,5" gives 2 and "3,5"
					// gives 4.
					return dn.HasValue ? (int?)(int)Math.Round(dn.Value) : null;
				case IConvertible c:
					// Numbers out of the int range throw in Convert and give null here.
					try { return Convert.ToInt32(c, CultureInfo.InvariantCulture); } catch (Exception) { return null; }
			}
			return null;
		}

		public static double GetDouble(object o) => GetDouble(o, 0);

		public static double GetDouble(object o, double def) => GetDoubleNull(o) ?? def;

		/// <summary>Zahlen im Text dürfen das deutsche Komma oder den Punkt als Dezimaltrenner haben.</summary>
		public static double? GetDoubleNull(object o)
		{
			switch (o)
			{
				case null: return null;
				case double d: return d;
				case bool b: return b ? -1 : 0;
				case string s:
					// A euro sign anywhere in the text is removed, so "3,50 €" still parses.
					s = s.Trim().Replace("€", "").Trim();
					if (s.Length == 0) return null;
					// If a comma is present, dots are read as thousands separators and the comma
					// as the decimal point: "1.234,56" gives 1234.56, while "12.5" keeps its dot
					// and gives 12.5.
					if (s.Contains(',')) s = s.Replace(".", "").Replace(',', '.');
					return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double r) ? r : (double?)null;
				case IConvertible c:
					try { return Convert.ToDouble(c, CultureInfo.InvariantCulture); } catch (Exception) { return null; }
			}
			return null;
		}

		/// <summary>
		/// Empty or whitespace input returns def; anything else goes to the single-argument
		/// overload.
		/// </summary>
		public static bool GetBool(object o, bool def) => Leer(o) ? def : GetBool(o);

		public static bool GetBool(object o)
		{
			switch (o)
			{
				case null: return false;
				case bool b: return b;
				case string s:
					s = s.Trim().ToLower();
					// The listed words are true, other text is true only if it parses as a
					// non-zero number, so "nein" and "0" are false.
					return s.In("true", "ja", "j", "yes", "y", "wahr", "x") || (s.Length > 0 && GetDouble(s) != 0);
				default:
					// Non-text values are true when non-zero, e.g. 1 or -1.
					return GetDouble(o) != 0;
			}
		}

		public static int Str2Int(string s) => GetInt(s);

		/// <summary>Ohne invariant gilt der Dezimaltrenner der aktuellen Kultur (wie ToString ihn schreibt).</summary>
		public static double Str2Float(string s, bool invariant = false)
		{
			var c = invariant ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture;
			// Tries the chosen culture first and only falls back to the lenient GetDouble if that
			// fails; unparseable text gives 0.
			return double.TryParse(s, NumberStyles.Float, c, out double r) ? r : GetDouble(s);
		}

		public static bool IsNumeric(string s, bool mitKomma = false)
		{
			if (string.IsNullOrWhiteSpace(s)) return false;
			// Without mitKomma only an optional sign followed by digits counts, so "1,5" is false;
			// with it any text GetDoubleNull accepts is numeric.
			return mitKomma ? GetDoubleNull(s).HasValue : Regex.IsMatch(s.Trim(), "^[-+]?[0-9]+$");
		}

		/// <summary>Lässt nur die Ziffern (und mit mitKomma das Komma und das Vorzeichen) stehen.</summary>
		public static string GetNumeric(string s, bool mitKomma)
		{
			var sb = new StringBuilder();
			foreach (char c in s ?? "")
				if (char.IsDigit(c) || (mitKomma && (c == ',' || c == '.' || (c == '-' && sb.Length == 0)))) sb.Append(c);
			return sb.ToString();
		}

		public static DateTime GetDate(object o) => GetDateNull(o) ?? DateTime.MinValue;

		public static bool GetDate(object o, out DateTime dt)
		{
			var d = GetDateNull(o);
			// Out parameter is DateTime.MinValue when nothing could be read; the return value
			// tells the cases apart.
			dt = d ?? DateTime.MinValue;
			return d.HasValue;
		}

		/// <summary>
		/// Tried in this order with the invariant culture before the general German parse;
		/// "dd.MM.yyyy HH:mm:ss" and "dd.MM.yyyy" match what DateTime2Str and Date2Str write.
		/// </summary>
		private static readonly string[] DatumsFormate = {
			"dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy HH:mm", "dd.MM.yyyy", "d.M.yyyy", "d.M.yy", "dd.MM.yy",
			"yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd", "HH:mm:ss", "HH:mm" };

		/// <summary>Liest Datumswerte, Datumszahlen (OLE) und Texte, wie Date2Str und DateTime2Str sie schreiben.</summary>
		public static DateTime? GetDateNull(object o)
		{
			switch (o)
			{
				case null: return null;
				case DateTime d: return d;
				// Doubles are taken as OLE date numbers, but only strictly between the two bounds;
				// any other double gives null.
				case double od: return od > -657435.0 && od < 2958466.0 ? DateTime.FromOADate(od) : (DateTime?)null;
				case string s:
					s = s.Trim();
					if (s.Length == 0) return null;
					if (DateTime.TryParseExact(s, DatumsFormate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime r)) return r;
					// Text matching none of the fixed formats gets one more try with German
					// culture rules.
					return DateTime.TryParse(s, de, DateTimeStyles.None, out r) ? r : (DateTime?)null;
			}
			// Any other type is turned into text with o2s and parsed as a string.
			return GetDateNull(o2s(o));
		}

		public static bool DatumParsen(string s, out DateTime dt) => GetDate(s, out dt);

		public static bool EqualsOB(object a, object b)
		{
			// Two nulls are equal, a single null is not; otherwise the object's own Equals
			// decides.
			if (a == null || b == null) return a == null && b == null;
			return a.Equals(b);
		}

		/// <summary>
		/// Lowercased and without the dot, e.g. "Bild.JPG" gives "jpg"; a name without extension
		/// gives "".
		/// </summary>
		public static string GetExtension(string dateiName) => Path.GetExtension(dateiName ?? "").TrimStart('.').ToLower();

		public static byte[] Str2Bytes(bool unicode, string s) => (unicode ? Encoding.UTF8 : WinAnsi).GetBytes(s ?? "");

		public static string Bytes2Hex(byte[] b)
		{
			var sb = new StringBuilder();
			// Two lowercase hex digits per byte, e.g. {10, 255} gives "0aff".
			foreach (byte x in b) sb.Append(x.ToString("x2"));
			return sb.ToString();
		}

		public static string MD5Sum(byte[] daten)
		{
			using (var md5 = MD5.Create()) return Bytes2Hex(md5.ComputeHash(daten));
		}

		/// <summary>
		/// Uppercase hex padded to stellen digits, e.g. (255, 4) gives "00FF".
		/// </summary>
		public static string IntToHex(int wert, int stellen) => wert.ToString("X" + stellen);

		public static string Pad0(string s, int laenge) => (s ?? "").PadLeft(laenge, '0');

		public static string Join<T>(string trenner, IEnumerable<T> werte) => string.Join(trenner, werte.Select(w => o2s(w)));

		public static int[] SplitInt(char trenner, string s)
		{
			if (string.IsNullOrWhiteSpace(s)) return new int[0];
			// Parts that are not plain integers are dropped rather than turned into 0, e.g.
			// "1;x;3" with ';' gives {1, 3}.
			return s.Split(trenner).Where(t => IsNumeric(t)).Select(t => GetInt(t)).ToArray();
		}

		#endregion

		#region Vergleiche

		public static bool Gleich<T>(T a, T b)
		{
			if (a == null || b == null) return a == null && b == null;
			return a.Equals(b);
		}

		public static bool GleichCI(string a, string b) => string.Equals(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);

		public static bool GleichCI(string[] a, string[] b)
		{
			// With a null argument, the arrays count as equal only when both are null.
			if (a == null || b == null) return a == b;
			if (a.Length != b.Length) return false;
			for (int i = 0; i < a.Length; i++) if (!GleichCI(a[i], b[i])) return false;
			return true;
		}

		public static int Compare<T>(T a, T b)
		{
			// Null sorts before every non-null value, and two nulls compare equal.
			if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
			// Strings are compared case-insensitively under German culture rules; other types use
			// their default comparer.
			if (a is string sa) return string.Compare(sa, b as string, de, CompareOptions.IgnoreCase);
			return Comparer<T>.Default.Compare(a, b);
		}

		/// <summary>Das erste von 0 verschiedene Vergleichsergebnis entscheidet.</summary>
		public static int MultiCompare(params int[] ergebnisse) => ergebnisse.FirstOrDefault(e => e != 0);

		/// <summary>Gleich sind Listen mit denselben Elementen, unabhängig von der Reihenfolge.</summary>
		public static bool ListenGleich<T>(IEnumerable<T> a, IEnumerable<T> b)
		{
			if (a == null || b == null) return a == null && b == null;
			var la = a.ToList();
			var lb = b.ToList();
			// Equal counts plus each list containing every element of the other, so the order of
			// elements does not matter.
			return la.Count == lb.Count && la.All(lb.Contains) && lb.All(la.Contains);
		}

		/// <summary>Vergleicht nur den Tag; ein fehlendes Datum ist kleiner als jedes andere.</summary>
		public static int DatumCompare(DateTime? a, DateTime? b)
		{
			// A missing date sorts before any date, and two missing dates are equal.
			if (!a.HasValue || !b.HasValue) return a.HasValue ? 1 : (b.HasValue ? -1 : 0);
			// Only the calendar day counts, so two times on the same day compare equal.
			return a.Value.Date.CompareTo(b.Value.Date);
		}

		public static bool DatumGleich(DateTime? a, DateTime? b) => DatumCompare(a, b) == 0;

		#endregion

		#region Datum und Zahlen formatieren

		/// <summary>
		/// The invariant culture keeps the dots regardless of system settings, so GetDateNull can
		/// read the text back.
		/// </summary>
		public static string Date2Str(DateTime? d) => d.HasValue ? d.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) : "";

		public static string DateTime2Str(DateTime? d) => d.HasValue ? d.Value.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) : "";

		public static string ShortDate(DateTime? d) => Date2Str(d);

		public static string ShortTime(DateTime? d) => d.HasValue ? d.Value.ToString("HH:mm", CultureInfo.InvariantCulture) : "";

		public static DateTime MonatsAnfang(DateTime? d)
		{
			var t = d ?? DateTime.Today;
			return new DateTime(t.Year, t.Month, 1);
		}

		/// <summary>
		/// First of the following month minus one day, which handles 28- to 31-day months alike.
		/// </summary>
		public static DateTime MonatsEnde(DateTime? d) => MonatsAnfang(d).AddMonths(1).AddDays(-1);

		public static int? AlterBerechnen(DateTime? geburt, DateTime? stichtag = null)
		{
			if (!geburt.HasValue) return null;
			var tag = (stichtag ?? DateTime.Today).Date;
			int alter = tag.Year - geburt.Value.Year;
			// The year difference counts one too many while the birthday has not yet come in the
			// reference year; a reference day just before the birthday therefore lowers it by one.
			if (geburt.Value.Date > tag.AddYears(-alter)) alter--;
			return alter;
		}

		public static string GetMonatAsString(int monat) => de.DateTimeFormat.GetMonthName(monat);

		/// <summary>
		/// German grouping and two decimals, e.g. 1234.5 gives "1.234,50 €"; unreadable input shows
		/// as "0,00 €".
		/// </summary>
		public static string Euro(object betrag) => GetDouble(betrag).ToString("#,##0.00", de) + " €";

		/// <summary>
		/// At most two decimals, without trailing zeros: 2.5 gives "2,5", 3.0 gives "3".
		/// </summary>
		public static string ShowDouble(double? wert) => wert.HasValue ? wert.Value.ToString("0.##", de) : "";

		/// <summary>
		/// Halves are rounded away from zero, e.g. 0.125 gives 0.13 and -0.125 gives -0.13.
		/// </summary>
		public static double Round2(double wert) => Math.Round(wert, 2, MidpointRounding.AwayFromZero);

		public static double? Round2(double? wert) => wert.HasValue ? Round2(wert.Value) : (double?)null;

		/// <summary>
		/// Index 0 is empty so that round hundreds and tens add no unit word.
		/// </summary>
		private static readonly string[] Einer = { "", "ein", "zwei", "drei", "vier", "fünf", "sechs", "sieben", "acht", "neun", "zehn", "elf", "zwölf", "dreizehn", "vierzehn", "fünfzehn", "sechzehn", "siebzehn", "achtzehn", "neunzehn" };
		private static readonly string[] Zehner = { "", "", "zwanzig", "dreißig", "vierzig", "fünfzig", "sechzig", "siebzig", "achtzig", "neunzig" };

		private static string UnterTausend(int n)
		{
			// Hundreds come first, e.g. 121 starts with "einhundert" and leaves 21.
			string s = n >= 100 ? Einer[n / 100] + "hundert" : "";
			n %= 100;
			if (n < 20) return s + Einer[n];
			// German puts the unit before the ten, joined by "und": 21 gives "einundzwanzig", 30
			// gives "dreißig".
			return s + (n % 10 > 0 ? Einer[n % 10] + "und" : "") + Zehner[n / 10];
		}

		/// <summary>Eine ganze Zahl in deutschen Worten, z.B. 121 = "einhunderteinundzwanzig"; gross schreibt den ersten Buchstaben groß.</summary>
		public static string InWorten(int zahl, bool gross = false)
		{
			string s;
			if (zahl == 0) s = "null";
			else
			{
				int n = Math.Abs(zahl);
				// Splits into millions, thousands and the remainder below 1000, each written by
				// UnterTausend.
				int mio = n / 1000000, tsd = n / 1000 % 1000, rest = n % 1000;
				s = (mio > 0 ? (mio == 1 ? "einemillion" : UnterTausend(mio) + "millionen") : "")
					+ (tsd > 0 ? UnterTausend(tsd) + "tausend" : "")
					+ UnterTausend(rest) + (rest % 100 == 1 ? "s" : "");
				if (zahl < 0) s = "minus " + s;
			}
			// Uppercasing only the first character also covers "minus" and "null".
			return gross ? char.ToUpper(s[0]) + s.Substring(1) : s;
		}

		#endregion

		#region Personen und Anschriften

		/// <summary>Liefert "m", "w", "d" oder "" aus den üblichen Schreibweisen.</summary>
		public static string DecodeGeschlecht(string g)
		{
			// Trimmed and lowercased first, so " Frau " and "FRAU" both give "w".
			switch ((g ?? "").Trim().ToLower())
			{
				case "m": case "männlich": case "maennlich": case "herr": case "1": return "m";
				case "w": case "f": case "weiblich": case "frau": case "2": return "w";
				case "d": case "x": case "divers": case "3": return "d";
			}
			return "";
		}

		public static string GetAnrede(string g)
		{
			// Only "m" and "w" get an anrede; "d" and unknown values give "".
			switch (DecodeGeschlecht(g)) { case "m": return "Herr"; case "w": return "Frau"; }
			return "";
		}

		/// <summary>Anrede im Adressfeld (Akkusativ)</summary>
		public static string GetAnredeN(string g)
		{
			switch (DecodeGeschlecht(g)) { case "m": return "Herrn"; case "w": return "Frau"; }
			return "";
		}

		/// <summary>Briefanrede</summary>
		public static string GetAnredeS(string g)
		{
			switch (DecodeGeschlecht(g)) { case "m": return "Sehr geehrter Herr"; case "w": return "Sehr geehrte Frau"; }
			// Anything other than "m" or "w" gets the general letter salutation.
			return "Sehr geehrte Damen und Herren";
		}

		public static bool IsEMail(string s, bool mussVorhanden = true)
		{
			// Empty input passes only when mussVorhanden is false; otherwise only the pattern
			// below is checked.
			if (string.IsNullOrWhiteSpace(s)) return !mussVorhanden;
			return Regex.IsMatch(s.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		}

		/// <summary>
		/// Empty input passes; otherwise four or five digits are required.
		/// </summary>
		public static bool IsPLZ(string s) => string.IsNullOrWhiteSpace(s) || Regex.IsMatch(s.Trim(), "^[0-9]{4,5}$");

		public static bool IsTelefon(string s) => string.IsNullOrWhiteSpace(s) || Regex.IsMatch(s.Trim(), @"^\+?[0-9 /()\-]+$");

		/// <summary>
		/// Group 1 is the street lazily up to the house number, group 2 a number with an optional
		/// letter and an optional range part such as "3-5" or "12 / 14a".
		/// </summary>
		private static readonly Regex rxHausnummer = new Regex(@"^(.*?)\s*([0-9]+\s*[a-zA-Z]?(\s*[-/]\s*[0-9]*\s*[a-zA-Z]?)?)\s*$");

		/// <summary>"Hauptstraße 12a" wird zu "Hauptstraße" und "12a".</summary>
		public static void SplitStrasse(string strasse, out string ohneNummer, out string nummer)
		{
			var m = rxHausnummer.Match(strasse ?? "");
			// Without a match the whole text is the street and the number is empty.
			ohneNummer = m.Success ? m.Groups[1].Value : (strasse ?? "");
			nummer = m.Success ? m.Groups[2].Value : "";
		}

		/// <summary>"12a" wird zu "12" und "a".</summary>
		public static void SplitHausnummer(string nummer, out string nr, out string zusatz)
		{
			// Leading digits form the number and the rest is the addition; "a" alone gives "" and
			// "a".
			var m = Regex.Match(nummer ?? "", @"^\s*([0-9]*)\s*(.*?)\s*$");
			nr = m.Groups[1].Value;
			zusatz = m.Groups[2].Value;
		}

		#endregion

		#region Passwörter und Zufall

		/// <summary>
		/// A cryptographic generator for ids and salts; zufall below serves plain random numbers.
		/// </summary>
		public static readonly RandomNumberGenerator rnd = RandomNumberGenerator.Create();

		private static readonly Random zufall = new Random();

		public static int RandomInt(int von, int bis)
		{
			// Random is not thread-safe, so calls are serialized on the instance; bis is
			// exclusive.
			lock (zufall) return zufall.Next(von, bis);
		}

		public static string RandomID(int laenge)
		{
			const string zeichen = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			var b = new byte[laenge];
			rnd.GetBytes(b);
			// Each random byte picks one of the 62 characters by remainder, giving laenge
			// characters.
			return new string(b.Select(x => zeichen[x % zeichen.Length]).ToArray());
		}

		private static string Hash(string passwort, string salz)
		{
			// PBKDF2 through Rfc2898DeriveBytes with 10000 iterations, returning 32 derived bytes
			// as Base64; salz must not be null.
			using (var kdf = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(passwort ?? ""), Encoding.UTF8.GetBytes(salz), 10000))
				return Convert.ToBase64String(kdf.GetBytes(32));
		}

		/// <summary>Erzeugt zu einem Passwort einen zufälligen Zusatz (Salz) und den Hash beider.</summary>
		public static void GetPassHash(string passwort, out string hash, out string zusatz)
		{
			// A new 16-character salt each call, so the same password gives a different hash every
			// time; the caller stores both.
			zusatz = RandomID(16);
			hash = Hash(passwort, zusatz);
		}

		public static bool CheckPasswort(string passwort, string hash, string zusatz)
		{
			if (string.IsNullOrEmpty(hash) || string.IsNullOrEmpty(zusatz) || passwort == null) return false;
			// Recomputes with the stored salt and compares the Base64 strings; missing hash, salt
			// or password always fail.
			return Hash(passwort, zusatz) == hash;
		}

		#endregion
	}
}
