using System;
using System.Diagnostics;
using System.IO;
using DBTools;
using flDatabase;
using flInterface;

namespace Tests
{
	/// <summary>
	/// Der Testmandant, einmal je Testlauf neu: ein alter gleichen Namens wird entfernt, dann legt
	/// ihn der Konsolenstart (Aeneas.exe -s SERVER -m MANDANT -create) an, wie die README es zeigt.
	/// Geöffnet wird er wie im Portal über TFlueMaService.
	/// </summary>
	public static class Mandant
	{
		public const string Kuerzel = "AeneasTest";
		public const string AdminPasswort = "ADMIN_PASSWORD_PLACEHOLDER";
		public static readonly string StartAusgabe;
		public static readonly int StartErgebnis;
		public static readonly TFlueMaService Service;

		static Mandant()
		{
			Firebird.Bereit();
			var db = MandantenverwaltungMehrereMandanten.OpenDB(Firebird.Server);
			if (db != null)
			{
				var mv = new MandantenverwaltungMehrereMandanten();
				mv.ConnectDB(db, Firebird.Server);
				mv.DropMandant(Kuerzel);
				mv.Disconnect();
			}
			StartErgebnis = Starten(out StartAusgabe, "-s", Firebird.Server, "-m", Kuerzel, "-create");
			DoInit.BaseInit();
			Service = new TFlueMaService(Firebird.Server, Kuerzel);
		}

		/// <summary>Startet Aeneas.exe (liegt neben den Tests) und liefert Rückgabewert und Ausgabe</summary>
		public static int Starten(out string ausgabe, params string[] args)
		{
			var exe = Path.Combine(Path.GetDirectoryName(typeof(Mandant).Assembly.Location), "Aeneas.exe");
			var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
			{
				UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
			};
			using var p = Process.Start(psi);
			ausgabe = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
			p.WaitForExit();
			return p.ExitCode;
		}

		public static IFlueMa Admin() => Service.Login("torbetro", AdminPasswort, out _);
	}

	/// <summary>Anlegen von Testdaten über die Datenklassen</summary>
	public static class Daten
	{
		static int nr = (int)(DateTime.Now.Ticks / 10000000 % 100000) * 100;

		/// <summary>Eine in diesem Testlauf neue Nummer (für eindeutige Namen)</summary>
		public static int Nummer() => ++nr;

		public static string Eindeutig(string s) => s + Nummer();

		/// <summary>Ein neuer Datensatz, wie setzen ihn füllt, gespeichert</summary>
		public static T Neu<T>(IFlueMa fm, Action<T> setzen) where T : IDBObjekt
		{
			var o = fm.NewItem<T>();
			setzen(o);
			o.DatenSpeichern(fm);
			return o;
		}
	}
}
