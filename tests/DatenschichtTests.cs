using System;
using System.IO;
using System.Linq;
using DBTools;
using flDatabase;
using flInterface;
using Xunit;

namespace Tests
{
	/// <summary>Die Aufgabenfamilien der Datenschicht über IFlueMa, gegen den Testmandanten</summary>
	public class DatenschichtTests
	{
		public DatenschichtTests() => Firebird.Bereit();

		static int nr = (int)(DateTime.Now.Ticks / 10000000 % 100000) * 100;
		static string Eindeutig(string s) => s + (++nr);

		static T Neu<T>(IFlueMa fm, Action<T> setzen) where T : IDBObjekt
		{
			var o = fm.NewItem<T>();
			setzen(o);
			o.DatenSpeichern(fm);
			return o;
		}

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
			foreach (var f in new[] { vater, tochter })
				Neu<IUnterbringung>(fm, ub => { ub.Fluechtling = f; ub.Unterkunft = u; ub.DatumVon = DateTime.Today.AddDays(-3); });
			vater.DebitorKennung = "DK" + n;
			vater.SetBildDaten(fm, new byte[] { 1, 2, 3 });
			vater.SetFamilie(fm, "FAM" + n);
			tochter.SetFamilie(fm, "FAM" + n);
			vater.Status = "Duldung";
			vater.StatusSeit = DateTime.Today.AddDays(-30);
			vater.StatusBis = DateTime.Today.AddDays(20);
			vater.DatenSpeichern(fm);

			Assert.Equal(new[] { vater.id, tochter.id }, fm.SucheFluechtling(n.ToUpper(), false).Select(f => f.id));
			Assert.Equal(vater.id, fm.SucheFluechtling(n + "-Karim", true).Single().id);
			Assert.Equal(vater.id, fm.SucheFluechtlingDebitorKennung("dk" + n, true).Single().id);
			Assert.Equal(2, fm.SucheFluechtlingName(n).Length);
			Assert.Equal(2, fm.SucheFluechtlingStraße(n + "GASSE").Length);
			Assert.Equal(2, fm.SucheFluechtlingFamilie("FAM" + n, true).Length);
			Assert.Contains(fm.SucheFluechtlingFamilienGroesse(2), f => f.id == tochter.id);
			Assert.Equal(vater.id, fm.SucheFluechtlingBildKey(vater.BildKey).id);
			Assert.Contains(fm.SucheFluechtlingGeburtsDatum(new DateTime(1979, 4, 3), true), f => f.id == vater.id);
			Assert.Contains(fm.SucheFluechtlingStatusEnde(DateTime.Today.AddDays(20)), f => f.id == vater.id);

			var familie = fm.GetFamilie("FAM" + n);
			Assert.Equal(2, familie.Length);
			fm.FixFamilienOberhaupt(familie);
			Assert.Equal(vater.id, fm.GetFamilienOberhaupt("FAM" + n).id);
			Assert.Single(fm.GetFamilie("FAM" + n), m => m.Oberhaupt);

			vater.Status = "Anerkannt";
			vater.StatusSeit = DateTime.Today;
			vater.DatenSpeichern(fm);
			var stati = fm.GetAll<IStatus>("Fluechtling=?", "DatumVon", vater.id);
			Assert.Equal(new[] { "Duldung", "Anerkannt" }, stati.Select(s => s.Status));
			Assert.Equal("Anerkannt", fm.GetAll<IFluechtling>("id=?", "", vater.id).Single().Status);

			tochter.GeburtsDatum = DateTime.Today.AddDays(3);
			Assert.True(((DBObjekt)tochter).PlausiCheck(fm, out var meldung));
			Assert.Contains("Zukunft", meldung);

			vater.AbgangDatum = DateTime.Today.AddDays(-1);
			vater.DatenSpeichern(fm);
			fm.FlüchtlingeLöschen(DateTime.Today, true);
			Assert.Empty(fm.GetAll<IFluechtling>("id=?", "", vater.id));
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
			var r1 = Neu<IUnterkunftRaum>(fm, r => { r.Unterkunft = u; r.Name = "1"; r.Betten = 3; r.Etage = eg; r.WohnEinheit = we; });
			var r2 = Neu<IUnterkunftRaum>(fm, r => { r.Unterkunft = u; r.Name = "2"; r.Betten = 1; r.Etage = eg; });
			var a = Flüchtling(fm, n, "A");
			var b = Flüchtling(fm, n, "B");
			Neu<IUnterbringung>(fm, ub => { ub.Fluechtling = a; ub.Unterkunft = u; ub.Raum = r1; ub.DatumVon = DateTime.Today.AddDays(-2); });
			Neu<IUnterbringung>(fm, ub => { ub.Fluechtling = b; ub.Unterkunft = u; ub.Raum = r1; ub.DatumVon = DateTime.Today.AddDays(5); });

			Assert.Equal(u.id, fm.FindUnterkunft(n).id);
			Assert.Equal("EG", u.FindEtage(fm, "EG").Name);
			Assert.Equal(we.id, u.FindWohnEinheit(fm, "WE 1").id);
			Assert.Equal(new[] { "1", "2" }, u.GetRaeume(fm).Select(r => r.Name).OrderBy(x => x));
			Assert.Equal(1, fm.AlleBelegungen(DateTime.Today)[r1.id]);
			Assert.Equal(1, fm.AlleVormerkungen(DateTime.Today)[r1.id]);
			Assert.Equal(1, r1.GetBelegung(fm, DateTime.Today));
			Assert.Equal(1, r1.GetVormerkung(fm, DateTime.Today));
			Assert.Equal(4, u.CountBetten(fm));
			foreach (BerechnungArt art in Enum.GetValues(typeof(BerechnungArt)))
				Assert.Equal(art, fm.GetBerechnungArt(fm.NameBerechnungArt(art)));

			Neu<IUnterkunftProtokoll>(fm, p => { p.Unterkunft = u; p.Titel = "Begehung"; p.Kategorie = "Technik"; p.Anmerkungen = "Heizung defekt"; p.Erstellt = DateTime.Today; p.Verfasser = fm.EigenePersonendaten(); });
			Neu<IUnterkunftProtokoll>(fm, p => { p.Unterkunft = u; p.Titel = "Nachkontrolle"; p.Kategorie = "Technik"; p.Erstellt = DateTime.Today; p.Verfasser = fm.EigenePersonendaten(); });
			Assert.Equal(2, u.GetProtokoll(fm, "Technik", null, null, null).Length);

			u.PLZ = "12";
			Assert.True(((DBObjekt)u).PlausiCheck(fm, out var meldung));
			Assert.Contains("Postleitzahl", meldung);

			var alt = Neu<IUnterkunft>(fm, x => { x.Name = n + " alt"; x.inaktiv = true; x.MietEnde = DateTime.Today.AddDays(-1); });
			var leer = Neu<IUnterkunft>(fm, x => { x.Name = n + " leer"; x.inaktiv = true; });
			fm.UnterkünfteLöschen(DateTime.Today);
			Assert.Empty(fm.GetAll<IUnterkunft>("id=?", "", alt.id));
			Assert.Single(fm.GetAll<IUnterkunft>("id=?", "", leer.id));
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
			fm.RegisterPerson(p);
			Assert.Equal(p.id, fm.FindPerson(p.NameVorname).id);
			Assert.Equal(p.id, fm.FindPerson(n, "Eva").id);
			Assert.Equal(p.id, fm.FindPersonMail(n.ToUpper() + "@EXAMPLE.ORG").id);
			Assert.Equal(p.id, fm.FindPersonLogin(n).id);

			var rolle = Neu<IRolle>(fm, r => { r.Name = n + " Rolle"; });
			rolle.SetBerechtigung(fm, Berechtigung.Extern, 1);
			rolle.SetBerechtigung(fm, Berechtigung.AnzeigeFinanzen, 2);
			p.SetRolle(fm, rolle, true);
			p.DatenSpeichern(fm);
			Assert.Contains(fm.GetRollen(), r => r.id == rolle.id);
			Assert.Equal(2, p.GetRecht(fm, Berechtigung.AnzeigeFinanzen));
			Assert.False(p.HatRecht(fm, Berechtigung.Admin));
			fm.GlobaleBerechtigungenSpeichern(rolle);
			try
			{
				Assert.Equal(1, fm.MaxRecht(Berechtigung.Extern, 2));
				Assert.Equal(2, fm.MaxRecht(Berechtigung.AnzeigeFinanzen, 2));
			}
			finally
			{
				fm.GlobaleBerechtigungenSpeichern(null);
			}

			((TPerson)p).ChangePasswort(fm, "Erstes-1");
			var ich = Mandant.Service.Login(p.Login, "Erstes-1", out _);
			Assert.False(ich.SetPasswort("falsch", "Zweites-2"));
			Assert.True(ich.SetPasswort("Erstes-1", "Zweites-2"));
			Assert.True(ich.CheckPasswort("Zweites-2"));
			Assert.False(ich.CheckPasswort("Erstes-1"));

			Neu<IPersonVertreter>(fm, v => { v.Person = p; v.Vertreter = q; v.Grund = "Urlaub"; v.Aktiv = true; });
			Assert.Equal(q.id, p.GetVertreter(fm).Single().Vertreter.id);
			Assert.Equal(p.id, q.GetVertretungen(fm).Single().Person.id);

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
			Assert.Equal("Stadt Kassel", Mandant.Admin().GetEnv(EnvVal.SV_Name));
			Assert.Equal(7, fm.GetEnvInt(EnvVal.START_KENNNUMMER));
			Assert.Equal(3, fm.GetEnvInt(EnvVal.LAENGE_KENNNUMMER, 3));
			fm.SetUserEnv(EnvVal.SP_Sichtbar, "1,2,3");
			fm.SetUserEnv("Eigene", "ja");
			var neu = Mandant.Admin();
			Assert.Equal("1,2,3", neu.GetUserEnv(EnvVal.SP_Sichtbar));
			Assert.Equal("ja", neu.GetUserEnv("Eigene"));
			neu.KillUserEnv(EnvVal.SP_Sichtbar);
			Assert.Equal("leer", Mandant.Admin().GetUserEnv(EnvVal.SP_Sichtbar, "leer"));
			fm.SetUserPl("Gruss", "Mit freundlichen Grüßen");
			Assert.Equal("Mit freundlichen Grüßen", Mandant.Admin().GetUserPl("Gruss"));

			var info = new SpaltenInfo(fm, DynBereiche.Fluechtling);
			var nummer = info.fInfo("Marker").Nummer;
			fm.SetEnv(info.ev(EnvVal.SpaltenNamen), "1,2|Breiten");
			fm.SpalteSichtbar(DynBereiche.Fluechtling, "Marker");
			Assert.Equal(nummer + ",1,2|Breiten", fm.GetEnv(info.ev(EnvVal.SpaltenNamen)));
		}

		[Fact]
		public void WertelistenZusatzfelderUndDatenspalten()
		{
			var fm = (TFlueMa)Mandant.Admin();
			string n = Eindeutig("Liste ");
			var wl = fm.AddWerteliste(n);
			fm.ReloadDynamikFelder();
			Assert.True(wl.Bereich >= 100);
			wl.AddWerte(fm, "Rot", "Grün");
			wl.AddWert(fm, "Blau", false, false);
			Assert.Equal(new[] { "Grün", "Rot" }, fm.GetWerte(wl.Bereich, false, true).OrderBy(x => x));
			Assert.Equal(3, fm.GetWerte(wl.Bereich, true, false).Length - 1);
			Assert.Equal(wl.Bereich, fm.GetWerteliste(n).Bereich);

			var feld = fm.AddDynamikFeld(DynBereiche.Fluechtling, Eindeutig("Farbe"), wl.Bereich, "Lieblingsfarbe");
			var f = Flüchtling(fm, Eindeutig("Dyn"), "X");
			f.SetDyn(fm, feld, "Rot");
			f.DatenSpeichern(fm);
			fm.ReloadDynamikFelder();
			Assert.Contains(fm.GetDynamikFelder(DynBereiche.Fluechtling), d => d.id == feld.id);
			Assert.Equal("Rot", fm.GetItem<IFluechtling>(f.id).GetDyn(fm, feld));
			Assert.Contains("Rot", fm.GetDynamikWerte(feld));
			Assert.Contains(fm.GetFluechtlingeDF(feld), x => x.id == f.id);

			var sp = fm.AddDatenSpalte(DynBereiche.Fluechtling, 900 + nr % 50, 1, Eindeutig("Spalte"), "Extra");
			fm.ReloadDatenSpalten();
			Assert.Equal(sp.id, fm.GetDatenSpalte(DynBereiche.Fluechtling, sp.Titel).id);
		}
	}
}
