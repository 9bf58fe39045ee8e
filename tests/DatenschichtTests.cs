/*
 * Tests the data layer's task families through one admin tenant object against the shared test
 * tenant: search, family and status history of refugees; accommodation, rooms and occupancy;
 * persons, rights and passwords; settings; value lists and extra fields; documents and blobs;
 * billing and the cash export; mail templates; script packages; material; and the remaining case
 * records. Each test builds its own rows through Neu and gives them a prefix from Eindeutig. Exact
 * counts such as two hits for a name only hold while no other row shares that prefix. Settings and
 * global rights are shared by every tenant object, so a test that changes global rights resets
 * them in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using DBTools;
using flDatabase;
using flInterface;
using Xunit;
using static Tests.Daten;

namespace Tests
{
	/// <summary>Die Aufgabenfamilien der Datenschicht über IFlueMa, gegen den Testmandanten</summary>
	public class DatenschichtTests
	{
		/// <summary>
		/// Each test first makes sure the shared database is ready, because all tests write to the
		/// same tenant.
		/// </summary>
		public DatenschichtTests() => Firebird.Bereit();

		/// <summary>
		/// Builds KennNummer as name, hyphen, first name. The exact search below relies on this
		/// format, for example "Sucher…-Karim".
		/// </summary>
		static IFluechtling Flüchtling(IFlueMa fm, string name, string vorname, DateTime? geboren = null, string geschlecht = "m") =>
			Neu<IFluechtling>(fm, f => { f.Name = name; f.Vorname = vorname; f.KennNummer = name + "-" + vorname; f.GeburtsDatum = geboren; f.Geschlecht = geschlecht; });

		[Fact]
		public void FlüchtlingeSuchenFamilienHistorienUndLöschen()
		{
			var fm = (TFlueMa)Mandant.Admin();
			string n = Eindeutig("Sucher");
			var u = Neu<IUnterkunft>(fm, x => { x.Name = n; x.Strasse = n + "gasse 5"; });
			var vater = Flüchtling(fm, n, "Karim", new DateTime(1979, 4, 3));
			var tochter = Flüchtling(fm, n, "Noor", new DateTime(2012, 6, 1), "w");
			// The placements in u are what let the street search find both people through the
			// accommodation's street.
			foreach (var f in new[] { vater, tochter })
				Neu<IUnterbringung>(fm, ub => { ub.Fluechtling = f; ub.Unterkunft = u; ub.DatumVon = DateTime.Today.AddDays(-3); });
			vater.DebitorKennung = "DK" + n;
			vater.SetBildDaten(fm, new byte[] { 1, 2, 3 });
			vater.SetFamilie(fm, "FAM" + n);
			tochter.SetFamilie(fm, "FAM" + n);
			vater.Status = "Duldung";
			vater.StatusSeit = DateTime.Today.AddDays(-30);
			vater.StatusBis = DateTime.Today.AddDays(20);
			// DatenSpeichern writes all the changes above at once, including the status with its
			// from and until dates.
			vater.DatenSpeichern(fm);

			// The upper-cased prefix must still find both people, the father first, so the search
			// is expected to ignore case.
			Assert.Equal(new[] { vater.id, tochter.id }, fm.SucheFluechtling(n.ToUpper(), false).Select(f => f.id));
			Assert.Equal(vater.id, fm.SucheFluechtling(n + "-Karim", true).Single().id);
			// The lower-case "dk" against the stored "DK" shows that this search also ignores
			// case.
			Assert.Equal(vater.id, fm.SucheFluechtlingDebitorKennung("dk" + n, true).Single().id);
			Assert.Equal(2, fm.SucheFluechtlingName(n).Length);
			// "GASSE" against the stored "gasse 5" shows that the street search ignores case and
			// matches only part of the street.
			Assert.Equal(2, fm.SucheFluechtlingStraße(n + "GASSE").Length);
			Assert.Equal(2, fm.SucheFluechtlingFamilie("FAM" + n, true).Length);
			Assert.Contains(fm.SucheFluechtlingFamilienGroesse(2), f => f.id == tochter.id);
			Assert.Equal(vater.id, fm.SucheFluechtlingBildKey(vater.BildKey).id);
			Assert.Contains(fm.SucheFluechtlingGeburtsDatum(new DateTime(1979, 4, 3), true), f => f.id == vater.id);
			Assert.Contains(fm.SucheFluechtlingStatusEnde(DateTime.Today.AddDays(20)), f => f.id == vater.id);
			// Three waiting people share the language level n, entered on the list 19, 9 and 2
			// days ago.
			var wartend = new[] { 19, 9, 2 }.Select(tage => Neu<IFluechtling>(fm, w => { w.Name = "W" + n; w.SprachNiveau = n; w.AufWarteliste = true; w.WarteListeAb = DateTime.Today.AddDays(-tage); })).ToArray();
			// WarteListeVor counts who waits longer at the same level. The one waiting 19 days has
			// nobody ahead (0), the one waiting 9 days has one ahead (1), and the one waiting 2
			// days has two ahead (2).
			Assert.Equal(new[] { 0, 1, 2 }, wartend.Select(w => fm.WarteListeVor(w.WarteListeAb.Value, n)));

			var familie = fm.GetFamilie("FAM" + n);
			Assert.Equal(2, familie.Length);
			// After FixFamilienOberhaupt the father must be head of the family, and exactly one
			// member may carry the head flag.
			fm.FixFamilienOberhaupt(familie);
			Assert.Equal(vater.id, fm.GetFamilienOberhaupt("FAM" + n).id);
			Assert.Single(fm.GetFamilie("FAM" + n), m => m.Oberhaupt);

			// Changing the status and saving is expected to add a second history entry instead of
			// overwriting the first. The history is read sorted by DatumVon.
			vater.Status = "Anerkannt";
			vater.StatusSeit = DateTime.Today;
			vater.DatenSpeichern(fm);
			var stati = fm.GetAll<IStatus>("Fluechtling=?", "DatumVon", vater.id);
			Assert.Equal(new[] { "Duldung", "Anerkannt" }, stati.Select(s => s.Status));
			Assert.Equal("Anerkannt", fm.GetAll<IFluechtling>("id=?", "", vater.id).Single().Status);

			// A birth date three days ahead makes PlausiCheck return true with a message about the
			// future. In this test true goes together with a complaint.
			tochter.GeburtsDatum = DateTime.Today.AddDays(3);
			Assert.True(((DBObjekt)tochter).PlausiCheck(fm, out var meldung));
			Assert.Contains("Zukunft", meldung);

			// The father leaves yesterday, so FlüchtlingeLöschen with today's date is expected to
			// remove him from normal queries.
			vater.AbgangDatum = DateTime.Today.AddDays(-1);
			vater.DatenSpeichern(fm);
			fm.FlüchtlingeLöschen(DateTime.Today, true);
			Assert.Empty(fm.GetAll<IFluechtling>("id=?", "", vater.id));
			// EndgültigLöschen then removes him for good, so he stays missing even with
			// GelöschteLaden switched on.
			fm.EndgültigLöschen(DateTime.Today.AddDays(1));
			fm.GelöschteLaden = true;
			Assert.Empty(fm.GetAll<IFluechtling>("id=?", "", vater.id));
		}

		[Fact]
		public void UnterkünfteMitEtagenRäumenBelegungVormerkungKapazitätUndProtokoll()
		{
			var fm = (TFlueMa)Mandant.Admin();
			string n = Eindeutig("Heim ");
			var u = Neu<IUnterkunft>(fm, x => { x.Name = n; x.PLZ = "34117"; });
			var eg = Neu<IUnterkunftEtage>(fm, e => { e.Unterkunft = u; e.Name = "EG"; });
			var we = Neu<IUnterkunftWohnEinheit>(fm, w => { w.Unterkunft = u; w.Name = "WE 1"; });
			// r1 has 3 beds and r2 has 1, which gives the 4 beds that CountBetten expects.
			var r1 = Neu<IUnterkunftRaum>(fm, r => { r.Unterkunft = u; r.Name = "1"; r.Betten = 3; r.Etage = eg; r.WohnEinheit = we; });
			var r2 = Neu<IUnterkunftRaum>(fm, r => { r.Unterkunft = u; r.Name = "2"; r.Betten = 1; r.Etage = eg; });
			var a = Flüchtling(fm, n, "A");
			var b = Flüchtling(fm, n, "B");
			// A stays in r1 from two days ago, which counts as occupancy. B starts in five days,
			// which counts as a reservation. Hence the 1 in each map and method below.
			Neu<IUnterbringung>(fm, ub => { ub.Fluechtling = a; ub.Unterkunft = u; ub.Raum = r1; ub.DatumVon = DateTime.Today.AddDays(-2); });
			Neu<IUnterbringung>(fm, ub => { ub.Fluechtling = b; ub.Unterkunft = u; ub.Raum = r1; ub.DatumVon = DateTime.Today.AddDays(5); });

			Assert.Equal(u.id, fm.FindUnterkunft(n).id);
			Assert.Equal("EG", u.FindEtage(fm, "EG").Name);
			eg.SetBildDaten(fm, new byte[] { 1, 2, 3 });
			Assert.True(eg.HatBildDaten());
			Assert.Equal(new byte[] { 1, 2, 3 }, eg.GetBildDaten(fm));
			Assert.Equal(we.id, u.FindWohnEinheit(fm, "WE 1").id);
			Assert.Equal(new[] { "1", "2" }, u.GetRaeume(fm).Select(r => r.Name).OrderBy(x => x));
			Assert.Equal(1, fm.AlleBelegungen(DateTime.Today)[r1.id]);
			Assert.Equal(1, fm.AlleVormerkungen(DateTime.Today)[r1.id]);
			Assert.Equal(1, r1.GetBelegung(fm, DateTime.Today));
			Assert.Equal(1, r1.GetVormerkung(fm, DateTime.Today));
			Assert.Equal(4, u.CountBetten(fm));
			// Each calculation type must survive the trip to its name and back, and the 8 names
			// must all differ.
			foreach (BerechnungArt art in Enum.GetValues(typeof(BerechnungArt)))
				Assert.Equal(art, fm.GetBerechnungArt(fm.NameBerechnungArt(art)));
			Assert.Equal(8, fm.BerechnungArtNamen().Distinct().Count());
			Assert.Equal(8, fm.BerechnungArtNamen().Length);

			Neu<IUnterkunftProtokoll>(fm, p => { p.Unterkunft = u; p.Titel = "Begehung"; p.Kategorie = "Technik"; p.Anmerkungen = "Heizung defekt"; p.Erstellt = DateTime.Today; p.Verfasser = fm.EigenePersonendaten(); });
			Neu<IUnterkunftProtokoll>(fm, p => { p.Unterkunft = u; p.Titel = "Nachkontrolle"; p.Kategorie = "Technik"; p.Erstellt = DateTime.Today; p.Verfasser = fm.EigenePersonendaten(); });
			// Only the category filter is set, and both protocols fall under Technik.
			Assert.Equal(2, u.GetProtokoll(fm, "Technik", null, null, null).Length);

			// A two-digit postal code makes PlausiCheck report a problem that mentions
			// Postleitzahl.
			u.PLZ = "12";
			Assert.True(((DBObjekt)u).PlausiCheck(fm, out var meldung));
			Assert.Contains("Postleitzahl", meldung);

			// Both accommodations are inactive, but only the first has a rental end in the past.
			// UnterkünfteLöschen is expected to remove only that one.
			var alt = Neu<IUnterkunft>(fm, x => { x.Name = n + " alt"; x.inaktiv = true; x.MietEnde = DateTime.Today.AddDays(-1); });
			var leer = Neu<IUnterkunft>(fm, x => { x.Name = n + " leer"; x.inaktiv = true; });
			fm.UnterkünfteLöschen(DateTime.Today);
			Assert.Empty(fm.GetAll<IUnterkunft>("id=?", "", alt.id));
			Assert.Single(fm.GetAll<IUnterkunft>("id=?", "", leer.id));
			// VerwaisteUnterkünfteLöschen then removes the empty one but keeps u, which still has
			// rooms and placements.
			fm.VerwaisteUnterkünfteLöschen(true);
			Assert.Empty(fm.GetAll<IUnterkunft>("id=?", "", leer.id));
			Assert.Single(fm.GetAll<IUnterkunft>("id=?", "", u.id));
		}

		[Fact]
		public void PersonenRollenRechtePasswortUndVertreter()
		{
			var fm = (TFlueMa)Mandant.Admin();
			string n = Eindeutig("Person");
			var p = Neu<IPerson>(fm, x => { x.Name = n; x.Vorname = "Eva"; x.eMail = n + "@example.org"; x.Login = n.ToLower(); });
			var q = Neu<IPerson>(fm, x => { x.Name = n + "Q"; x.Vorname = "Jan"; });
			// After RegisterPerson the person is expected to be found by full name, by name and
			// first name, by mail and by login.
			fm.RegisterPerson(p);
			Assert.Equal(p.id, fm.FindPerson(p.NameVorname).id);
			Assert.Equal(p.id, fm.FindPerson(n, "Eva").id);
			// Mail and login are searched in a different case than they were stored in, so both
			// lookups are expected to ignore case.
			Assert.Equal(p.id, fm.FindPersonMail(n.ToUpper() + "@EXAMPLE.ORG").id);
			Assert.Equal(p.id, fm.FindPersonLogin(n).id);

			var rolle = Neu<IRolle>(fm, r => { r.Name = n + " Rolle"; });
			// The role gets level 1 for Extern and level 2 for AnzeigeFinanzen, and the person
			// gets that role.
			rolle.SetBerechtigung(fm, Berechtigung.Extern, 1);
			rolle.SetBerechtigung(fm, Berechtigung.AnzeigeFinanzen, 2);
			p.SetRolle(fm, rolle, true);
			p.DatenSpeichern(fm);
			Assert.Contains(fm.GetRollen(), r => r.id == rolle.id);
			Assert.Equal(2, p.GetRecht(fm, Berechtigung.AnzeigeFinanzen));
			rolle.SetLabel(fm, "Vertraulich", true);
			var kopie = Neu<IRolle>(fm, r => { r.Name = n + " Kopie"; });
			// A new role starts with level 0 and no label, until CopyRechte and CopyLabel take
			// both over from the first role.
			Assert.Equal(0, kopie.GetRecht(fm, Berechtigung.AnzeigeFinanzen));
			Assert.False(kopie.HatLabel(fm, "Vertraulich"));
			kopie.CopyRechte(fm, rolle);
			kopie.CopyLabel(fm, rolle);
			Assert.Equal(2, kopie.GetRecht(fm, Berechtigung.AnzeigeFinanzen));
			Assert.True(kopie.HatLabel(fm, "Vertraulich"));
			Assert.False(p.HatRecht(fm, Berechtigung.Admin));
			// Storing the role as global rights affects every tenant object, so the finally block
			// clears them again for the other tests.
			fm.GlobaleBerechtigungenSpeichern(rolle);
			try
			{
				// MaxRecht is expected to return the levels the role holds: 1 for Extern and 2 for
				// AnzeigeFinanzen.
				Assert.Equal(1, fm.MaxRecht(Berechtigung.Extern, 2));
				Assert.Equal(2, fm.MaxRecht(Berechtigung.AnzeigeFinanzen, 2));
				Assert.True(Mandant.Admin().AdminAnwender);
			}
			finally
			{
				fm.GlobaleBerechtigungenSpeichern(null);
			}

			((TPerson)p).ChangePasswort(fm, "Erstes-1");
			// Logging in through the service must work with the password that ChangePasswort set.
			var ich = Mandant.Service.Login(p.Login, "Erstes-1", out _);
			// SetPasswort only succeeds when the old password matches, and afterwards only the new
			// one is accepted.
			Assert.False(ich.SetPasswort("falsch", "Zweites-2"));
			Assert.True(ich.SetPasswort("Erstes-1", "Zweites-2"));
			Assert.True(ich.CheckPasswort("Zweites-2"));
			Assert.False(ich.CheckPasswort("Erstes-1"));

			// q stands in for p with access to conversations, so q may see p's conversations but
			// not the other way round.
			Neu<IPersonVertreter>(fm, v => { v.Person = p; v.Vertreter = q; v.Grund = "Urlaub"; v.Aktiv = true; v.Gespräche = true; });
			Assert.Equal(q.id, p.GetVertreter(fm).Single().Vertreter.id);
			Assert.Equal(p.id, q.GetVertretungen(fm).Single().Person.id);
			Assert.True(q.HatGesprächeZugriff(fm, p));
			Assert.False(p.HatGesprächeZugriff(fm, q));

			// A mail address without an at sign makes PlausiCheck report a problem that mentions
			// Mailadresse.
			p.eMail = "kein-mail";
			Assert.True(((DBObjekt)p).PlausiCheck(fm, out var meldung));
			Assert.Contains("Mailadresse", meldung);
		}

		[Fact]
		public void EinstellungenBenutzerwertePlatzhalterUndSpalten()
		{
			var fm = (TFlueMa)Mandant.Admin();
			fm.SetEnv(EnvVal.SV_Name, "Stadt Kassel");
			fm.SetEnv(EnvVal.START_KENNNUMMER, "7");
			// A new tenant object reads the same value, so SetEnv stores it for the whole tenant
			// rather than in this object.
			Assert.Equal("Stadt Kassel", Mandant.Admin().GetEnv(EnvVal.SV_Name));
			Assert.Equal(7, fm.GetEnvInt(EnvVal.START_KENNNUMMER));
			// LAENGE_KENNNUMMER was not set here, so the test expects the default 3 that was
			// passed in.
			Assert.Equal(3, fm.GetEnvInt(EnvVal.LAENGE_KENNNUMMER, 3));
			// User values accept both named keys and free strings, and a new tenant object reads
			// them back.
			fm.SetUserEnv(EnvVal.SP_Sichtbar, "1,2,3");
			fm.SetUserEnv("Eigene", "ja");
			var neu = Mandant.Admin();
			Assert.Equal("1,2,3", neu.GetUserEnv(EnvVal.SP_Sichtbar));
			Assert.Equal("ja", neu.GetUserEnv("Eigene"));
			neu.KillUserEnv(EnvVal.SP_Sichtbar);
			// After KillUserEnv the value is gone, so the default given to GetUserEnv is returned.
			Assert.Equal("leer", Mandant.Admin().GetUserEnv(EnvVal.SP_Sichtbar, "leer"));
			fm.GetDB();
			// The clone holds a connection of its own while the original changes a setting. After
			// both are released, a fresh tenant object must still see the value.
			var kopie = fm.Clone(true);
			kopie.GetDB();
			fm.SetEnv(EnvVal.SV_Kuerzel, "KS");
			kopie.ReleaseDB();
			fm.ReleaseDB();
			Assert.Equal("KS", Mandant.Admin().GetEnv(EnvVal.SV_Kuerzel));
			fm.SetUserPl("Gruss", "Mit freundlichen Grüßen");
			Assert.Equal("Mit freundlichen Grüßen", Mandant.Admin().GetUserPl("Gruss"));

			var info = new SpaltenInfo(fm, DynBereiche.Fluechtling);
			// The number that the column info gives the Marker column is what SpalteSichtbar adds
			// to the list.
			var nummer = info.fInfo("Marker").Nummer;
			fm.SetEnv(info.ev(EnvVal.SpaltenNamen), "1,2|Breiten");
			fm.SpalteSichtbar(DynBereiche.Fluechtling, "Marker");
			// The number goes in front of the stored list and the part after the bar stays
			// unchanged. For example, with number 7 the value becomes "7,1,2|Breiten".
			Assert.Equal(nummer + ",1,2|Breiten", fm.GetEnv(info.ev(EnvVal.SpaltenNamen)));
		}

		[Fact]
		public void WertelistenZusatzfelderUndDatenspalten()
		{
			var fm = (TFlueMa)Mandant.Admin();
			string n = Eindeutig("Liste ");
			var wl = fm.AddWerteliste(n);
			// AddWerteliste with an existing name returns the same object instead of creating a
			// second list.
			Assert.Same(wl, fm.GetWerteliste(n));
			Assert.Same(wl, fm.AddWerteliste(n));
			fm.ReloadDynamikFelder();
			// The test expects list numbers of 100 or more.
			Assert.True(wl.Bereich >= 100);
			wl.AddWerte(fm, "Rot", "Grün");
			wl.AddWert(fm, "Blau", false, false);
			// Blau was added with both flags false and does not appear under these arguments, so
			// only Rot and Grün remain.
			Assert.Equal(new[] { "Grün", "Rot" }, fm.GetWerte(wl.Bereich, false, true).OrderBy(x => x));
			// With the other pair of flags, the result holds one entry more than the three values.
			Assert.Equal(3, fm.GetWerte(wl.Bereich, true, false).Length - 1);
			Assert.Equal(wl.Bereich, fm.GetWerteliste(n).Bereich);

			var feld = fm.AddDynamikFeld(DynBereiche.Fluechtling, Eindeutig("Farbe"), wl.Bereich, "Lieblingsfarbe");
			var f = Flüchtling(fm, Eindeutig("Dyn"), "X");
			// The extra field uses the value list's number, so Rot is a value from that list. It
			// is only stored by DatenSpeichern.
			f.SetDyn(fm, feld, "Rot");
			f.DatenSpeichern(fm);
			// The fields are reloaded before the checks, so the new field must also come out of
			// the database and not only out of the cache.
			fm.ReloadDynamikFelder();
			Assert.Contains(fm.GetDynamikFelder(DynBereiche.Fluechtling), d => d.id == feld.id);
			Assert.Equal("Rot", fm.GetItem<IFluechtling>(f.id).GetDyn(fm, feld));
			Assert.Contains("Rot", fm.GetDynamikWerte(feld));
			Assert.Contains(fm.GetFluechtlingeDF(feld), x => x.id == f.id);

			// The column number stays between 900 and 949, so repeated runs pick different numbers
			// from a fixed range.
			var sp = fm.AddDatenSpalte(DynBereiche.Fluechtling, 900 + Nummer() % 50, 1, Eindeutig("Spalte"), "Extra");
			fm.ReloadDatenSpalten();
			Assert.Equal(sp.id, fm.GetDatenSpalte(DynBereiche.Fluechtling, sp.Titel).id);
		}

		[Fact]
		public void DokumenteInDerDatenbankUndBlobs()
		{
			var fm = (TFlueMa)Mandant.Admin();
			fm.SetEnv(EnvVal.DOKMAN, "");
			// The second tenant object is taken after the setting changes, so it starts with the
			// new value.
			var fm2 = (TFlueMa)Mandant.Admin();
			var f = Flüchtling(fm2, Eindeutig("Dok"), "X");
			var ohne = Flüchtling(fm2, Eindeutig("Dok"), "Y");
			foreach (var titel in new[] { "Pass", "Bescheid" })
				Neu<IDokument>(fm2, d => { d.Fluechtling = f; d.Titel = titel; d.Datum = DateTime.Today; d.DateiName = titel + ".pdf"; d.Daten = new byte[] { 37, 80, 68, 70, (byte)titel.Length }; });
			var docs = fm2.GetDokumente(new IDokumentEigentümer[] { f }, null, null, null, null, null);
			Assert.Equal(new[] { "Bescheid", "Pass" }, docs.Select(d => d.Titel).OrderBy(t => t));
			Assert.Equal(new byte[] { 37, 80, 68, 70, 4 }, docs.Single(d => d.Titel == "Pass").LoadDaten(fm2));
			Assert.True(fm2.HatDokumente(f));
			Assert.False(fm2.HatDokumente(ohne));
			// The search text comes from Eindeutig, so no document may match it.
			Assert.Empty(fm2.GetDokumente("", null, null, null, Eindeutig("Niemand"), null));
			// GetDB holds a connection for the blob calls, and the finally block releases it even
			// when an assertion fails.
			fm2.GetDB();
			try
			{
				var text = fm2.PutBlob("Ein längerer Text äöü " + new string('x', 5000), true);
				Assert.Equal("Ein längerer Text äöü " + new string('x', 5000), fm2.GetBLOB(text, true));
				var bytes = fm2.PutBlob(new byte[] { 0, 1, 2, 255 }, false);
				Assert.Equal(new byte[] { 0, 1, 2, 255 }, fm2.GetBLOBBytes(bytes, false));
			}
			finally
			{
				fm2.ReleaseDB();
			}
		}

		[Fact]
		public void SollstellungenGebührenBescheideDebitorenFinanzenUndKassenExport()
		{
			var fm = (TFlueMa)Mandant.Admin();
			string n = Eindeutig("Geld");
			// The fee schedule is valid from five years ahead, so asking for six years ahead must
			// find it.
			var go = Neu<IGebührenOrdnung>(fm, g => { g.Name = n; g.GültigAb = DateTime.Today.AddYears(5); });
			Neu<IBescheidPosition>(fm, b => { b.GebOrdnung = go; b.Name = "Unterkunft"; b.Betrag = 210.5; b.Berechnung = BerechnungArt.Person; });
			Neu<IBescheidPosition>(fm, b => { b.GebOrdnung = go; b.Name = "Nebenkosten"; b.Betrag = 40; });
			Assert.Equal(go.id, fm.GetGebührenOrdnung(DateTime.Today.AddYears(6)).id);
			Assert.Equal(new[] { "Nebenkosten", "Unterkunft" }, go.GetBescheidPositionen(fm).Select(b => b.Name).OrderBy(x => x));

			var f = Flüchtling(fm, n, "Zahler");
			// The debtor key is numeric, and the next free key that GetDebitorKennung hands out
			// must be larger than it.
			f.DebitorKennung = Eindeutig("9");
			f.DatenSpeichern(fm);
			Assert.True(int.Parse(fm.GetDebitorKennung()) > int.Parse(f.DebitorKennung));
			// A stored debtor key is expected to be handed out once. Afterwards
			// GetDebitorKennungen no longer lists it.
			Neu<IDebitorenKennung>(fm, d => { d.Kennung = "DEB-" + n; });
			Assert.Equal("DEB-" + n, fm.GetDebitorKennung(""));
			Assert.DoesNotContain(fm.GetDebitorKennungen(), d => d.Kennung == "DEB-" + n);

			// The date is moved by up to 299 days per run, so the date range queries below only
			// see this run's rows.
			var tag = new DateTime(2001, 2, 3).AddDays(Nummer() % 300);
			var soll = new[] { 100.0, 55.25 }.Select(b => Neu<ISollStellung>(fm, s => { s.Fluechtling = f; s.Datum = tag; s.Betrag = b; s.BuchungsText = n + " " + b; s.Von = tag; s.Bis = tag.AddDays(30); })).ToArray();
			Assert.Equal(2, fm.GetSollstellungenAus(true, tag, tag).Length);
			// Both charges run from tag for 30 days, so a window one to two days later still
			// contains them.
			Assert.Equal(2, fm.GetSollstellungenFür(tag.AddDays(1), tag.AddDays(2), false).Count(s => s.Fluechtling.id == f.id));
			foreach (var b in new[] { 12.0, -3.5 })
				Neu<IFinanz>(fm, x => { x.Fluechtling = f; x.Datum = tag; x.Buchung = n; x.Betrag = b; });
			// The two bookings sum to 12 + (-3.5) = 8.5.
			Assert.Equal(8.5, fm.GetFinanzen(tag, tag).Where(x => x.Buchung == n).Sum(x => x.Betrag ?? 0));

			// CheckModule returns an empty string for a script that compiles and a message for one
			// that does not.
			Assert.NotEqual("", KassenExport.CheckModule("@Header\nint x = ;"));
			// The script has a header, an item and a footer section. The item section writes each
			// charge and marks it as exported.
			var skript = "@Header\nos = new StreamWriter(dName);\n@Item\nos.WriteLine(soll.BuchungsText + \";\" + soll.Betrag);\nsoll.Uebergabe = \"exportiert\";\n@Footer\nos.WriteLine(\"Anzahl;\" + cnt);";
			Assert.Equal("", KassenExport.CheckModule(skript));
			var form = Neu<IFormular>(fm, x => { x.Name = n; x.Art = FormularArt.ExportVorlage; x.Original = skript; });
			var datei = Path.GetTempFileName();
			KassenExport.DoExport(fm, form, datei, false);
			// Commas are turned into dots, so the amount matches under any number format of the
			// current culture.
			Assert.Contains(n + " 55.25;55.25", File.ReadAllText(datei).Replace(',', '.'));
			// The export with false leaves the charges open. The export with true marks both, so
			// they drop out of the list of open charges.
			Assert.Equal(2, fm.GetSollstellungenAus(true, tag, tag).Length);
			KassenExport.DoExport(fm, form, datei, true);
			Assert.Empty(fm.GetSollstellungenAus(true, tag, tag));
			Assert.Equal("exportiert", fm.GetSollstellungenAus(false, tag, tag)[0].Uebergabe);
		}

		[Fact]
		public void MailvorlageMitBerechnetenPlatzhalternUndÜbersetzungsfehler()
		{
			var fm = (TFlueMa)Mandant.Admin();
			string n = Eindeutig("Vorlage");
			Assert.NotEqual("", fm.CompileCode("int x = ;"));
			// The code part sets the placeholder Anlass to "Tag 42". The first line of the
			// template becomes the subject and the rest the body.
			Neu<IFormular>(fm, x => { x.Name = n; x.Art = FormularArt.Email; x.Original = "Betreff <Anlass>\nHallo, heute ist <Anlass>."; x.cOriginal = "Set(\"Anlass\", \"Tag \" + (40 + 2));"; });
			var mv = (MandantenverwaltungMehrereMandanten)Cfg.mdt;
			mv.SetEnv("IsMailHost", Utils.Tools.Date2Str(DateTime.Today));
			fm.SendMailTemplate(null, new[] { n + "@example.org" }, n, null, new Utils.SDict<string, object>());
			// The mail is looked up in the main database through its recipient, which comes from
			// Eindeutig.
			var id = mv.MainDB.DoSQL(0, "SELECT m.id FROM MailOut m INNER JOIN MailEmpfaenger e ON e.Mail=m.id WHERE e.Empfaenger={SQ}", n + "@example.org");
			Assert.Equal("Betreff Tag 42", mv.MainDB.DoSQL("", "SELECT Betreff FROM MailOut WHERE id={I}", id));
			Assert.Contains("Hallo, heute ist Tag 42.", mv.MainDB.GetBLOB(mv.MainDB.DoSQL("", "SELECT Body FROM MailOut WHERE id={I}", id), true));
		}

		[Fact]
		public void CodePaketePrüfenUndAusführen()
		{
			var fm = (TFlueMa)Mandant.Admin();
			var f = Flüchtling(fm, Eindeutig("Code"), "Z");
			// CheckPackage reports an error for a section whose code does not compile.
			Assert.Contains("Fehler", fm.CheckPackage("@Kaputt\nint x = ;"));
			// Zweimal calls Merken through RunCode and then adds a flag, so one job runs both
			// sections.
			var paket = fm.InitPackage("@Merken\nVars[\"name\"] = curFl.Name + \"!\";\n@Zweimal\nRunCode(\"Merken\");\nFlags.Add(\"zweimal\");");
			Assert.Equal("", paket.GetErrors());
			Assert.True(paket.HatJob("Zweimal"));
			paket.RunJob(fm, "Zweimal", f);
			// Vars and Flags are static on ScriptBaseClass, so they keep values between tests that
			// run scripts.
			Assert.Equal(f.Name + "!", DBTools.ScriptBaseClass.Vars["name"]);
			Assert.True(DBTools.ScriptBaseClass.Flags.Contains("zweimal"));
			// Text before the first section name is expected not to stop the named section from
			// being found.
			Assert.True(fm.InitPackage("Vorspann ohne Namen\n@Eins\nFlags.Add(\"eins\");").HatJob("Eins"));
		}

		[Fact]
		public void MaterialUndCheckliste()
		{
			var fm = (TFlueMa)Mandant.Admin();
			string n = Eindeutig("Mat");
			// The check interval is 6, and the items were last checked 7 months ago, so their
			// check is expected to be due.
			var art = Neu<IMaterialArt>(fm, a => { a.Name = n; a.PrüfIntervall = 6; a.PrüfArt = "Sicht"; });
			var lager = Neu<IMaterialLager>(fm, l => { l.Name = n + " Lager"; });
			var f = Flüchtling(fm, n, "Empfänger");
			var ex = new[] { "A", "B" }.Select(k => Neu<IMaterialExemplar>(fm, e => { e.Art = art; e.Kennung = n + k; e.Pruefung = DateTime.Today.AddMonths(-7); })).ToArray();
			foreach (var e in ex) Neu<IMaterialZuordnung>(fm, z => { z.Exemplar = e; z.Lager = lager; z.Anfang = DateTime.Today.AddDays(-10); });
			// Exemplar B leaves the store today and goes to the refugee. Its old assignment is
			// ended before the new one starts.
			var alt = fm.GetZuordnung(ex[1]);
			alt.Ende = DateTime.Today;
			alt.DatenSpeichern(fm);
			Neu<IMaterialZuordnung>(fm, z => { z.Exemplar = ex[1]; z.Fluechtling = f; z.Anfang = DateTime.Today; });
			// Only A is still in the store, while B has two assignments and one of them is current
			// for the refugee.
			Assert.Equal(ex[0].id, fm.GetExemplare(art, lager).Single().id);
			Assert.Equal(f.id, fm.GetZuordnung(ex[1]).Fluechtling.id);
			Assert.Equal(2, fm.GetZuordnungen(ex[1]).Length);
			Assert.Single(fm.GetZuordnungen(f, true));
			Assert.True(fm.GetItem<IMaterialExemplar>(ex[0].id).PrüfungFällig);
			var matratze = Neu<IMaterialArt>(fm, a => { a.Name = n + " 90x200"; });
			// Select runs lazily, so the three items are only created when Assert.Equal walks the
			// sequence. SetKennung numbers them 1, 2 and 3 after the type name.
			var kennungen = Enumerable.Range(0, 3).Select(_ => Neu<IMaterialExemplar>(fm, e => { e.Art = matratze; e.SetKennung(fm); }).Kennung);
			Assert.Equal(new[] { n + " 90x200 1", n + " 90x200 2", n + " 90x200 3" }, kennungen);

			var liste = Neu<ICheckListe>(fm, c => { c.Name = n; c.Eintragungen = "Ausweis kopiert\nHausordnung erklärt"; });
			var inst = Neu<ICheckListInstanz>(fm, i => { i.Fluechtling = f; i.Name = n; i.Erstellung = DateTime.Today; i.Ersteller = fm.EigenePersonendaten(); });
			// BuildInstanz turns each line of Eintragungen into one item of the instance.
			liste.BuildInstanz(fm, inst);
			Assert.Equal(new[] { "Ausweis kopiert", "Hausordnung erklärt" }, inst.GetItems(fm).Select(i => i.Titel));
			Assert.Equal(inst.id, fm.GetChecklistInstanzen(false, null, null, f).Single().id);
		}

		[Fact]
		public void VerträgeZählerKrankenscheineArbeitAdressenWidersprücheGesprächeDruckUndVersandaufträge()
		{
			var fm = (TFlueMa)Mandant.Admin();
			string n = Eindeutig("Akte");
			var u = Neu<IUnterkunft>(fm, x => { x.Name = n; });
			var f = Flüchtling(fm, n, "Akte");
			var partner = Neu<IAdresse>(fm, a => { a.Kategorie = "Vermieter" + n; a.Firma = n + " GmbH"; a.Name = "Meier"; });
			Neu<IAdresse>(fm, a => { a.Kategorie = "Vermieter" + n; a.Name = "Schulz"; });
			Assert.Equal(2, fm.GetAdressen("Vermieter" + n).Length);
			Assert.Equal(partner.id, fm.GetAdresse(n + " GmbH", "Meier", null).id);
			// Two contracts, started 400 and 30 days ago, with monthly amounts of 900 and 950.
			foreach (var (von, betrag) in new[] { (-400, 900.0), (-30, 950.0) })
				Neu<IUnterkunftVertrag>(fm, v => { v.Unterkunft = u; v.Partner = partner; v.Von = DateTime.Today.AddDays(von); v.Betrag = betrag; v.Intervall = VertragIntervall.monatlich; });
			Assert.Equal(new double?[] { 900.0, 950.0 }, u.GetVerträge(fm).Select(v => v.Betrag).OrderBy(b => b));
			Neu<IUnterkunftBetriebskosten>(fm, b => { b.Unterkunft = u; b.Art = "Strom"; b.Betrag = 80; b.Von = DateTime.Today.AddMonths(-1); });
			Neu<IUnterkunftBetriebskosten>(fm, b => { b.Unterkunft = u; b.Art = "Wasser"; b.Betrag = 30; b.Von = DateTime.Today.AddMonths(-1); });
			// Power 80 plus water 30 gives 110.
			Assert.Equal(110, u.GetBetriebskosten(fm).Sum(b => b.Betrag));
			Neu<IUnterkunftHaftungsFall>(fm, h => { h.Unterkunft = u; h.Titel = "Schaden"; h.Datum = DateTime.Today; });
			Assert.Contains(fm.GetHaftungsfaelle(DateTime.Today, DateTime.Today), h => h.Unterkunft.id == u.id);
			var zähler = Neu<IUnterkunftZähler>(fm, z => { z.Unterkunft = u; z.Art = "Gas"; z.Nummer = n; });
			Neu<IZählerStand>(fm, s => { s.Zaehler = zähler; s.Datum = DateTime.Today.AddDays(-10); s.Stand = 100; });
			Neu<IZählerStand>(fm, s => { s.Zaehler = zähler; s.Datum = DateTime.Today; s.Stand = 130.5; });
			// The newest reading wins, 130.5. Its difference to the earlier 100 is 30.5.
			Assert.Equal(130.5, zähler.GetZählerStand(fm).Stand);
			Assert.Equal(30.5, fm.GetItem<IUnterkunftZähler>(zähler.id).GetZählerStände(fm).Max(s => s.Differenz ?? 0));

			Neu<IKrankenschein>(fm, k => { k.Fluechtling = f; k.Datum = DateTime.Today; k.Kategorie = "Arzt"; k.Typ = 1; });
			Neu<IKrankenschein>(fm, k => { k.Fluechtling = f; k.Datum = DateTime.Today; k.Kategorie = "Zahnarzt"; k.Typ = 1; });
			Assert.Equal(2, fm.GetKrankenscheine(null).Count(k => k.Fluechtling.id == f.id));
			Neu<IArbeit>(fm, a => { a.Fluechtling = f; a.Art = "Küche"; a.DatumVon = DateTime.Today.AddDays(-5); });
			Neu<IArbeit>(fm, a => { a.Fluechtling = f; a.Art = "Garten"; a.DatumVon = DateTime.Today.AddDays(-9); a.DatumBis = DateTime.Today.AddDays(-1); });
			// The garden work ended yesterday, so only the kitchen work counts for today.
			Assert.Equal(new[] { "Küche" }, fm.GetArbeit(DateTime.Today).Where(a => a.Fluechtling.id == f.id).Select(a => a.Art));
			Neu<IWiderspruch>(fm, w => { w.Fluechtling = f; w.Datum = DateTime.Today; w.Kategorie = "Bescheid"; });
			Assert.Contains(fm.GetWidersprüche(), w => w.Fluechtling.id == f.id);
			Neu<IGespraech>(fm, g => { g.Titel = n; g.Kategorie = "Beratung" + n; g.Erstellt = DateTime.Today; g.Verfasser = fm.EigenePersonendaten(); g.Fluechtlinge = new[] { f }; });
			Assert.Equal(f.id, fm.GetGespraeche("Beratung" + n, null, null, null, null).Single().Fluechtlinge.Single().id);

			var job = fm.NewItem<IDruckJob>();
			job.Titel = n;
			job.Person = fm.EigenePersonendaten();
			// The values hold an equals sign and backslashes. Reading them back through a new
			// tenant object shows that the stored parameters keep them unchanged.
			job.AddPlatzhalter("Name", "Wert mit = Zeichen");
			job.AddPlatzhalter("Pfad", @"C:\temp\n");
			job.DatenSpeichern(fm);
			var gelesen = ((TFlueMa)Mandant.Admin()).GetAll<IDruckJob>("id=?", "", job.id).Single();
			Assert.Equal("Wert mit = Zeichen", gelesen.DruckParameter.Single(p => p.Name == "Name").Wert);
			Assert.Equal(@"C:\temp\n", gelesen.DruckParameter.Single(p => p.Name == "Pfad").Wert);
			// The weekday is set to today, so MatchDate must accept today's date.
			var auftrag = Neu<IVersandAuftrag>(fm, v => { v.Titel = n; v.Person = fm.EigenePersonendaten(); v.WochenTag = (int)DateTime.Today.DayOfWeek; v.Empfaenger = "a@example.org"; });
			Assert.True(fm.GetVersandAuftraege().Single(v => v.id == auftrag.id).MatchDate(DateTime.Today));
		}
	}
}
