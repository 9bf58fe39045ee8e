/*
 * Creates a client with a one-table schema through InitHelper and
 * MandantenverwaltungMehrereMandanten, then checks that a duplicate code is refused, that the
 * client is listed for the application, and that it can be selected. It also checks its database
 * and a per-client setting. The finally block drops the client and restores the process-wide Cfg
 * values, whatever the outcome.
 */
using System;
using DBTools;
using Xunit;

namespace Tests
{
	public class MandantenTests
	{
		// Vor dem ersten Zugriff auf Cfg geladen: Mono bindet die Aufrufe der Datenbank beim Übersetzen.
		public MandantenTests() => Firebird.Bereit();

		[Fact]
		public void MandantWirdAngelegtAufgelistetUndGewählt()
		{
			// Die Einstellungen gelten im ganzen Prozess: danach wieder die der anderen Tests (Aeneas.sql).
			var (server, anwendung, defFile, version) = (Cfg.ServerName, Cfg.AnwendungName, Cfg.DefFile, Cfg.DatenbankVersion);
			Cfg.ServerName = Firebird.Server;
			Cfg.AnwendungName = "Aeneas";
			Cfg.DefFile = new[] { "CREATE TABLE Notizen (id INTEGER NOT NULL PRIMARY KEY, Text VARCHAR(50))" };
			Cfg.DatenbankVersion = null;
			InitHelper.SysDBAPassword = Firebird.SysdbaPasswort();
			var mv = InitHelper.ServerInitialisieren();
			// The code comes from Ticks modulo 1,000,000, for example "Test482913".
			string k = "Test" + DateTime.Now.Ticks % 1000000;
			try
			{
				Assert.True(mv.CreateNewMandant("Testmandant", k));
				// The same code is refused even under another name.
				Assert.False(mv.CreateNewMandant("Doppelt", k));
				Assert.Contains(k, mv.MainDB.aDoSQL_s("SELECT m.Kuerzel FROM Mandanten m INNER JOIN Anwendungen a ON a.Mandant=m.id WHERE a.Name{=SQ}", "Aeneas"));
				Assert.False(mv.SetMandant("GibtEsNicht"));
				Assert.True(mv.SetMandant(k));
				Assert.Equal("Testmandant", mv.MandantenName);
				var db = new Datenbank();
				Assert.True(db.Connect(mv.ServerName, mv.DbName, Cfg.Torbetro_Login, Cfg.Torbetro_Passwort, "UTF8", mv.DbKey));
				// The table from Cfg.DefFile exists in the new client's database.
				Assert.True(db.GibtTabelle("Notizen"));
				db.Disconnect();
				mv.SetEnv("MandantenTest", k);
				Assert.Equal(k, mv.GetEnv("MandantenTest"));
			}
			finally
			{
				// Dropped in finally, so a failed assertion leaves no client behind.
				mv.DropMandant(k);
				mv.Disconnect();
				(Cfg.ServerName, Cfg.AnwendungName, Cfg.DefFile, Cfg.DatenbankVersion) = (server, anwendung, defFile, version);
			}
		}
	}
}
