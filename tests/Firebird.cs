using System;
using System.IO;
using System.Text.RegularExpressions;
using DBTools;

namespace Tests
{
	/// <summary>
	/// Der Firebird-Server dieses Rechners (AeneasServer, sonst localhost): der Datenbankzugang
	/// wird geladen und der Server eingerichtet (Benutzer TORBETRO), einmal je Testlauf.
	/// </summary>
	public static class Firebird
	{
		public static readonly string Server = Environment.GetEnvironmentVariable("AeneasServer") ?? "localhost";

		static Firebird()
		{
			HEDBCon.Load();
			if (!MandantenverwaltungMehrereMandanten.SetupServer(Server, out _, SysdbaPasswort(), ""))
				throw new Exception("Firebird-Server nicht eingerichtet: " + Cfg.GetLog());
		}

		public static void Bereit() { }

		/// <summary>Debians SYSDBA-Passwort</summary>
		public static string SysdbaPasswort()
		{
			var m = Regex.Match(File.ReadAllText("/etc/firebird/3.0/SYSDBA.password"), "ISC_PASSWORD=\"?([^\"\\n]*)");
			return m.Groups[1].Value;
		}

		public static string Pfad(string name) => MandantenverwaltungMehrereMandanten.DatenVerzeichnis + "/" + name + ".fdb";

		/// <summary>Eine neue, leere Datenbank (eine alte gleichen Namens wird gelöscht)</summary>
		public static Datenbank NeueDatenbank(string name)
		{
			Bereit();
			var alt = new Datenbank();
			if (alt.Connect(Server, Pfad(name), Cfg.Torbetro_Login, Cfg.Torbetro_Passwort, "UTF8", null))
				alt.DropDB();
			var db = new Datenbank();
			db.CreateDB(Server, Pfad(name), Cfg.Torbetro_Login, Cfg.Torbetro_Passwort, "UTF8", null);
			if (!db.isConnected()) throw new Exception("Datenbank nicht angelegt: " + Cfg.GetLog());
			return db;
		}
	}
}
