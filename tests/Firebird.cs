using System;
using System.IO;
using DBTools;

namespace Tests
{
	/// <summary>
	/// Der Firebird-Server dieses Rechners (AeneasServer, sonst localhost): der Datenbankzugang
	/// und der Formular-Designer (LibDBDes) werden geladen und der Server eingerichtet (Benutzer
	/// TORBETRO), einmal je Testlauf. Jede Testklasse ruft Bereit() in ihrem Konstruktor, denn Mono
	/// bindet die Aufrufe beider Bibliotheken, wenn es eine Methode übersetzt, die sie verwendet.
	/// </summary>
	public static class Firebird
	{
		public static readonly string Server = Environment.GetEnvironmentVariable("AeneasServer") ?? "localhost";

		static Firebird()
		{
			HEDBCon.Load();
			Utils.LibDBDes.DES_Load();
			if (!MandantenverwaltungMehrereMandanten.SetupServer(Server, out _, SysdbaPasswort(), ""))
				throw new Exception("Firebird-Server nicht eingerichtet: " + Cfg.GetLog());
		}

		public static void Bereit() { }

		/// <summary>Debians SYSDBA-Passwort (wie es der Konsolenstart liest)</summary>
		public static string SysdbaPasswort() => Start.Programm.SysdbaPasswort();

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
