/*
 * Tests the test client's data through IFlueMa, logged in as admin with Mandant.Admin. The client
 * itself comes from the console start that Mandant's static constructor runs once per test run.
 * The tests cover that start and its later console runs, saving and reading accommodations, rooms,
 * refugees and placements, deletion marks, locking after wrong passwords, and CSV import through
 * an import definition. The data goes into the one shared client database.
 */
using System;
using System.IO;
using System.Linq;
using DBTools;
using flDatabase;
using flInterface;
using Xunit;

namespace Tests
{
	/// <summary>Der Datenbestand eines Mandanten über IFlueMa, wie ihn das Portal nutzt</summary>
	public class DatenTests
	{
		/// <summary>
		/// Touching Firebird runs its static constructor before any test method that uses the
		/// database classes is compiled.
		/// </summary>
		public DatenTests() => Firebird.Bereit();

		[Fact]
		public void StartLegtMandantenAnDenDerDienstAlsProbeversionÖffnet()
		{
			// StartErgebnis and StartAusgabe are the exit code and output of the console create
			// run in Mandant's static constructor; the output serves as the failure message.
			Assert.True(Mandant.StartErgebnis == 0, Mandant.StartAusgabe);
			Assert.Contains("Anwender: Probeversion", Mandant.StartAusgabe);
			Assert.Equal("Probeversion", Mandant.Service.AnwenderEintrag);
			Assert.NotNull(Mandant.Admin());
			// Eine weitere Aktualisierung bei offenen Verbindungen wirft, sobald sie etwas ändern müsste.
			Cfg.GetDBConnect(Firebird.Server, Mandant.Kuerzel); // Cfg.mdt: zuletzt geöffnet ist vielleicht der Mandant des Portals
			// The connection takes its database name and key from Cfg.mdt, which the GetDBConnect
			// call just before it set for this client.
			var db = new Datenbank();
			Assert.True(db.Connect(Firebird.Server, Cfg.mdt.DbName, Cfg.Torbetro_Login, Cfg.Torbetro_Passwort, "UTF8", Cfg.mdt.DbKey));
			// Run while the connection is open, so by the comment above it only passes if nothing
			// needs changing.
			DoInit.DBAktualisierung(Firebird.Server, Mandant.Kuerzel, db, true);
			db.Disconnect();
			// A console start without -create on the existing client must exit with 0 and report
			// the database as current.
			Assert.Equal(0, Mandant.Starten(out var ausgabe, "-s", Firebird.Server, "-m", Mandant.Kuerzel));
			Assert.Contains("Die Datenbank ist aktuell.", ausgabe);
			// An unknown client code gives exit code 2 and exactly this message once surrounding
			// whitespace is trimmed.
			Assert.Equal(2, Mandant.Starten(out ausgabe, "-s", Firebird.Server, "-m", "GibtEsNicht"));
			Assert.Equal("Unbekannter Mandant: 'GibtEsNicht'", ausgabe.Trim());
		}

		[Fact]
		public void FlüchtlingUnterkunftMitRäumenUndUnterbringungWerdenGespeichertUndGelesen()
		{
			var fm = Mandant.Admin();
			var u = fm.NewItem<IUnterkunft>();
			u.Name = "Haus am See";
			u.Strasse = "Seeweg 1";
			u.DatenSpeichern(fm);
			// The rooms are saved as "1.02" first, so the sorted read below shows that GetAll
			// orders by its second argument and not by insertion.
			foreach (var (name, betten) in new[] { ("1.02", 4), ("1.01", 2) })
			{
				var r = fm.NewItem<IUnterkunftRaum>();
				r.Unterkunft = u;
				r.Name = name;
				r.Betten = betten;
				r.DatenSpeichern(fm);
			}
			var fl = fm.NewItem<IFluechtling>();
			fl.Name = "Haddad";
			fl.Vorname = "Samir";
			fl.GeburtsDatum = new DateTime(1990, 5, 4);
			fl.DatenSpeichern(fm);
			var tfm = (TFlueMa)fm;
			// GetAll takes a where clause with ? placeholders, an order field (empty where none is
			// needed) and the parameter values.
			var raum = tfm.GetAll<IUnterkunftRaum>("Unterkunft=?", "Name", u.id);
			Assert.Equal(new[] { "1.01", "1.02" }, raum.Select(r => r.Name));
			Assert.Equal(new int?[] { 2, 4 }, raum.Select(r => r.Betten));
			var ub = fm.NewItem<IUnterbringung>();
			ub.Fluechtling = fl;
			ub.Unterkunft = u;
			// After sorting, raum[1] is the four-bed room "1.02", which the read-back below
			// expects.
			ub.Raum = raum[1];
			ub.DatumVon = DateTime.Today.AddDays(-3);
			ub.DatenSpeichern(fm);

			// Single fails if the name pair matches more than one record.
			var gelesen = tfm.GetAll<IFluechtling>("Name=? AND Vorname=?", "", "Haddad", "Samir").Single();
			Assert.Equal(fl.id, gelesen.id);
			Assert.Equal(new DateTime(1990, 5, 4), gelesen.GeburtsDatum);
			var uk = tfm.GetAll<IUnterkunft>("Name=?", "", "Haus am See").Single();
			Assert.Equal("Seeweg 1", uk.Strasse);
			var ubGelesen = tfm.GetAll<IUnterbringung>("Fluechtling=?", "", fl.id).Single();
			Assert.Equal("1.02", ubGelesen.Raum.Name);
			Assert.Equal(u.id, ubGelesen.Unterkunft.id);
			Assert.Equal(DateTime.Today.AddDays(-3), ubGelesen.DatumVon);
			// The accommodation read back must list exactly this one placement, with the refugee
			// as its resident.
			Assert.Equal(fl.id, uk.GetUnterbringungen(fm, true).Single().Fluechtling.id);
		}

		[Fact]
		public void GelöschterFlüchtlingIstAusgeblendet()
		{
			// The cast to TFlueMa gives access to the GelöschteLaden switch used below.
			var fm = (TFlueMa)Mandant.Admin();
			var fl = fm.NewItem<IFluechtling>();
			fl.Name = "Löschbar";
			fl.DatenSpeichern(fm);
			Assert.Single(fm.GetAll<IFluechtling>("id=?", "", fl.id));
			// After Remove the record is missing from GetAll. Once GelöschteLaden is set it is
			// found again with LoeschMarkierung filled, so it stays stored with a mark.
			fl.Remove(fm);
			Assert.Empty(fm.GetAll<IFluechtling>("id=?", "", fl.id));
			fm.GelöschteLaden = true;
			Assert.NotNull(fm.GetAll<IFluechtling>("id=?", "", fl.id).Single().LoeschMarkierung);
		}

		[Fact]
		public void AnmeldungScheitertAmFalschenPasswortUndSperrtBeimDritten()
		{
			var fm = Mandant.Admin();
			var p = fm.NewItem<IPerson>();
			p.Name = "Berger";
			p.Login = "berger";
			p.DatenSpeichern(fm);
			((TPerson)p).ChangePasswort(fm, "richtig-123");
			// Logging in with "Berger" succeeds although the login was stored as "berger".
			Assert.NotNull(Mandant.Service.Login("Berger", "richtig-123", out var gesperrt));
			// Each of the three wrong tries returns null; gesperrt is false after the first and
			// second and true only after the third.
			for (int i = 1; i <= 3; i++)
			{
				Assert.Null(Mandant.Service.Login("berger", "falsch", out gesperrt));
				Assert.Equal(i == 3, gesperrt);
			}
			// Once locked, even the correct password is refused.
			Assert.Null(Mandant.Service.Login("berger", "richtig-123", out _));
		}

		[Fact]
		public void ImportLegtFlüchtlingeUndUnterkünfteAusDateiAn()
		{
			var fm = (TFlueMa)Mandant.Admin();
			var uDatei = Path.GetTempFileName();
			// The file is semicolon-separated with a header row; two rows name "Heim Nord" with
			// different rooms.
			File.WriteAllText(uDatei, "Name;Ort;Raum;Betten\nHeim Nord;Kassel;A1;3\nHeim Nord;Kassel;A2;5\nHeim Süd;Fulda;B1;2\n");
			// The match field "Name" selects AbgleichUndNeu, so the second "Heim Nord" row reuses
			// the first accommodation: one accommodation with rooms A1 and A2. The Raum_ fields
			// fill the room of each row, and a null result means the import reported no error.
			Assert.Null(Importieren(fm, ImportBereich.Unterkunft, uDatei, "Name", ("Name", "Name"), ("Ort", "Ort"), ("Raum_Name", "Raum"), ("Raum_Betten", "Betten")));
			var nord = fm.GetAll<IUnterkunft>("Name=?", "", "Heim Nord").Single();
			Assert.Equal("Kassel", nord.Ort);
			Assert.Equal(new[] { "A1", "A2" }, fm.GetAll<IUnterkunftRaum>("Unterkunft=?", "Name", nord.id).Select(r => r.Name));
			Assert.Single(fm.GetAll<IUnterkunft>("Name=?", "", "Heim Süd"));

			var fDatei = Path.GetTempFileName();
			// Dates are written day first. The Okafor row leaves its birth date and accommodation
			// empty.
			File.WriteAllText(fDatei, "Nachname;Vorname;Geboren;Heim\nAmini;Leyla;03.02.1985;Heim Süd\nAmini;Reza;17.09.2012;Heim Süd\nOkafor;Grace;;\n");
			// Without a match field the mode is Keiner, so every row becomes a new refugee.
			// Unterkunft_Name links a row to the accommodation of that name with a placement.
			Assert.Null(Importieren(fm, ImportBereich.Flüchtling, fDatei, null, ("Name", "Nachname"), ("Vorname", "Vorname"), ("GeburtsDatum", "Geboren"), ("Unterkunft_Name", "Heim")));
			var amini = fm.GetAll<IFluechtling>("Name=?", "Vorname", "Amini");
			Assert.Equal(new[] { "Leyla", "Reza" }, amini.Select(f => f.Vorname));
			// "03.02.1985" is read as 3 February 1985, day before month.
			Assert.Equal(new DateTime(1985, 2, 3), amini[0].GeburtsDatum);
			Assert.Equal("Heim Süd", fm.GetAll<IUnterbringung>("Fluechtling=?", "", amini[1].id).Single().Unterkunft.Name);
			Assert.Single(fm.GetAll<IFluechtling>("Name=? AND Vorname=?", "", "Okafor", "Grace"));

			// The same file is overwritten with a single column, and the NameVorname field splits
			// "Yilmaz, Deniz" into Name and Vorname.
			File.WriteAllText(fDatei, "Person\nYilmaz, Deniz\n");
			Assert.Null(Importieren(fm, ImportBereich.Flüchtling, fDatei, null, ("NameVorname", "Person")));
			Assert.Single(fm.GetAll<IFluechtling>("Name=? AND Vorname=?", "", "Yilmaz", "Deniz"));
		}

		/// <summary>
		/// Builds a UTF-8, semicolon-separated import definition from pairs of program field and
		/// file column and runs it. A null abgleichFeld gives AbgleichModus.Keiner, any other gives
		/// AbgleichUndNeu on that field; the helper returns DoImport's result.
		/// </summary>
		static string Importieren(IFlueMa fm, ImportBereich bereich, string datei, string abgleichFeld, params (string prg, string spalte)[] zuweisungen)
		{
			var def = fm.NewItem<IImportDefinition>();
			def.Name = "Test " + bereich;
			def.Bereich = bereich;
			def.DateiName = datei;
			def.UTF8 = true;
			def.Trenner = DBTools.Trennzeichen.Semikolon;
			def.Abgleich = abgleichFeld == null ? AbgleichModus.Keiner : AbgleichModus.AbgleichUndNeu;
			def.AbgleichFeld = abgleichFeld;
			foreach (var z in zuweisungen) def.Zuweisungen.Add(new FeldZuweisung(z.prg, z.spalte));
			return fm.GetImportHelper(bereich).DoImport(def, null);
		}
	}
}
