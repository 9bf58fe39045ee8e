/*
 * Runs the portal's tasks over HTTP against the started host. Each test prepares its data through
 * the data layer with Portal.Admin, then acts in a Browser that fills fields, clicks buttons and
 * reads lists and messages. At the end it often reads the result back through a fresh admin tenant
 * object. Names from Daten.Eindeutig keep each test's rows apart in the shared database. The
 * helpers Kurslage and Warnung build the course setup that several tests share.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using flDatabase;
using flInterface;
using Xunit;

namespace Tests
{
	/// <summary>Die Aufgaben des Portals, über HTTP gegen den gestarteten Host</summary>
	public class PortalTests
	{
		/// <summary>
		/// Each test first makes sure the database is ready, because the host and all the tests use
		/// it.
		/// </summary>
		public PortalTests() => Firebird.Bereit();

		[Fact]
		public void AnmeldenMitMandantFalschesPasswortLeeresFeldUndAbmelden()
		{
			var fm = Portal.Admin();
			var p = Portal.Benutzer(fm, Daten.Eindeutig("Login"));
			var b = new Browser().Get();
			// Each click sends the chosen tenant and the field values with the button. An empty
			// password must be rejected before the credentials are checked.
			b.Klick("btnLogin", ("MandantenAuswahl", Portal.Mandant), ("lgName", p.Login), ("lgPassword", ""));
			Assert.Equal("Bitte geben Sie Anmeldenamen und Passwort ein.", b.Text("LoginMeldung"));
			b.Klick("btnLogin", ("MandantenAuswahl", Portal.Mandant), ("lgName", p.Login), ("lgPassword", "falsch"));
			Assert.Equal("Die Zugangsdaten sind nicht in Ordnung", b.Text("LoginMeldung"));
			b.Klick("btnLogin", ("MandantenAuswahl", Portal.Mandant), ("lgName", p.Login), ("lgPassword", Portal.Passwort));
			// After a successful login the page shows the logout button and no longer shows the
			// login field.
			Assert.Contains("name=\"Abmelden\"", b.Html);
			Assert.DoesNotContain("name=\"lgName\"", b.Html);
			b.Klick("Abmelden");
			Assert.Contains("name=\"lgName\"", b.Html);
		}

		[Fact]
		public void PasswortVergessenLegtEineMailImOrdnerDesVersendersAb()
		{
			var p = Portal.Benutzer(Portal.Admin(), Daten.Eindeutig("Vergessen"));
			var b = new Browser().Get();
			// No password is sent, only the login, and the new password goes out by mail.
			b.Klick("btnVergessen", ("MandantenAuswahl", Portal.Mandant), ("lgName", p.Login));
			Assert.Equal("Sie erhalten ein neues Passwort per Mail", b.Text("LoginMeldung"));
			string mail = null;
			// The mail is written to the folder later, so the loop polls up to 40 times at 250 ms,
			// about 10 seconds, until a file addressed to the user shows up.
			for (int i = 0; i < 40 && mail == null; i++, Thread.Sleep(250))
				mail = Directory.GetFiles(Portal.MailOrdner, "mail-*.txt").Select(File.ReadAllText).FirstOrDefault(t => t.Contains("To: " + p.eMail));
			Assert.NotNull(mail);
			Assert.Contains("Login: " + p.Login, mail);
		}

		/// <summary>Ein Betreuer mit Unterkunft, ein Bewohner in einem laufenden Kurs und zwei offene Warnungen</summary>
		static (IPerson p, IFluechtling f, IFluechtlingKurs fk, IKurs k, IUnterkunft u) Kurslage(IFlueMa fm, string name)
		{
			// Builds a user with an accommodation and a resident in it, plus a provider whose
			// contact is the user. A course runs from 10 days ago to 60 days ahead with 3 places
			// and a level of its own. The resident takes part in it for the whole course.
			var p = Portal.Benutzer(fm, Daten.Eindeutig(name));
			var u = Portal.Unterkunft(fm, p);
			var f = Portal.Bewohner(fm, u, Daten.Eindeutig("Bewohner"));
			var t = fm.NewItem<ITraeger>();
			t.Name = Daten.Eindeutig("Träger ");
			t.zHd = p;
			t.DatenSpeichern(fm);
			var k = fm.NewItem<IKurs>();
			k.Traeger = t;
			k.Bezeichnung = Daten.Eindeutig("Deutsch A");
			k.Anfang = DateTime.Today.AddDays(-10);
			k.Ende = DateTime.Today.AddDays(60);
			k.Plaetze = 3;
			k.SprachNiveau = Daten.Eindeutig("N");
			k.DatenSpeichern(fm);
			var fk = fm.NewItem<IFluechtlingKurs>();
			fk.Fluechtling = f;
			fk.Kurs = k;
			fk.DatumVon = k.Anfang;
			fk.DatumBis = k.Ende;
			fk.DatenSpeichern(fm);
			return (p, f, fk, k, u);
		}

		static IWarnung Warnung(IFlueMa fm, IFluechtling f, IFluechtlingKurs fk, string text)
		{
			// Records a warning for the resident's course participation, dated today.
			var w = fm.NewItem<IWarnung>();
			w.Fluechtling = f;
			w.Kurs = fk;
			w.Datum = DateTime.Today;
			w.Anmerkung = text;
			w.DatenSpeichern(fm);
			return w;
		}

		[Fact]
		public void WarnungBeantwortenFortsetzenUndBeenden()
		{
			var fm = Portal.Admin();
			var (p, f, fk, _, _) = Kurslage(fm, "Warner");
			var w1 = Warnung(fm, f, fk, "Dreimal gefehlt");
			var w2 = Warnung(fm, f, fk, "Wieder gefehlt");
			var b = Portal.Angemeldet(p.Login);
			// The list values are the warning ids as strings. Both sides are sorted, because the
			// order in the page is not fixed.
			Assert.Equal(new[] { w1.id, w2.id }.Select(x => x.ToString()).OrderBy(x => x), b.Liste("OffeneWarnungen").Select(x => x.wert).OrderBy(x => x));
			b.Wähle("OffeneWarnungen", w1.id.ToString());
			Assert.Contains("Dreimal gefehlt", b.Html);
			// The answer refers to w1, which is selected just before. Fortsetzen only saves the
			// answer.
			b.Klick("WarnungFortsetzen", ("OWarnungAntwort", "Kommt wieder regelmäßig"));
			Assert.Equal("Antwort gespeichert", b.Text("OWarnungenMeldung"));
			// Here the warning is chosen in the same click. Beenden marks the course participation
			// as aborted, so neither warning stays open.
			b.Klick("WarnungBeenden", ("OffeneWarnungen", w2.id.ToString()), ("OWarnungAntwort", "Zieht um"));
			Assert.Equal("Kursabbruch gespeichert", b.Text("OWarnungenMeldung"));
			Assert.Empty(b.Liste("OffeneWarnungen"));
			var tfm = (TFlueMa)Portal.Admin();
			Assert.Equal("Kommt wieder regelmäßig", tfm.GetAll<IWarnung>("id=?", "", w1.id).Single().Antwort);
			Assert.True(tfm.GetAll<IFluechtlingKurs>("id=?", "", fk.id).Single().Abgebrochen);
		}

		[Fact]
		public void SprachkurseZeigenLaufendeKurseUndBeendenEineTeilnahme()
		{
			var fm = Portal.Admin();
			var (p, f, fk, k, _) = Kurslage(fm, "Kursbetreuer");
			// The list shows the one running participation, with the participation id as its value
			// and the course name in its text.
			var b = Portal.Angemeldet(p.Login).Klick("SprachKurse");
			var eintrag = b.Liste("LaufendeSprachkurse").Single();
			Assert.Equal(fk.id.ToString(), eintrag.wert);
			Assert.Contains(k.Bezeichnung, eintrag.text);
			b.Wähle("LaufendeSprachkurse", fk.id.ToString());
			Assert.Contains(k.Bezeichnung, b.Text("Details"));
			// Ending the participation with a reason must mark it as aborted in the database.
			b.Klick("SprachkursBeenden", ("SprachkursBeendenText", "Arbeit gefunden"));
			Assert.Equal("Kursabbruch gespeichert", b.Text("SprachkurseMeldung"));
			Assert.True(((TFlueMa)Portal.Admin()).GetAll<IFluechtlingKurs>("id=?", "", fk.id).Single().Abgebrochen);
		}

		[Fact]
		public void BetreuungUnbetreuterBewohnerÜbernehmen()
		{
			var fm = Portal.Admin();
			var p = Portal.Benutzer(fm, Daten.Eindeutig("Betreuer"));
			var u = Portal.Unterkunft(fm, p);
			var f1 = Portal.Bewohner(fm, u, Daten.Eindeutig("Unbetreut"));
			var f2 = Portal.Bewohner(fm, u, Daten.Eindeutig("Unbetreut"));
			var b = Portal.Angemeldet(p.Login).Klick("Betreuung");
			Assert.Equal(new[] { f1.id, f2.id }.Select(x => x.ToString()).OrderBy(x => x), b.Liste("Unbetreute").Select(x => x.wert).OrderBy(x => x));
			// A click with nothing selected only gives the hint and takes nothing over.
			b.Klick("BetreuungUebernehmen");
			Assert.Equal("Bitte einen unbetreuten Flüchtling aus der Liste wählen", b.Text("BetreuungMeldung"));
			// The field is sent twice, so both residents are taken over in one click and the list
			// is empty afterwards.
			b.Klick("BetreuungUebernehmen", ("Unbetreute", f1.id.ToString()), ("Unbetreute", f2.id.ToString()));
			Assert.Equal("Betreuung übernommen", b.Text("BetreuungMeldung"));
			Assert.Empty(b.Liste("Unbetreute"));
			Assert.Equal(p.id, Portal.Admin().GetItem<IFluechtling>(f2.id).GetBetreuer(fm).Single().id);
		}

		[Fact]
		public void InfoZeigtDatenKursUnterbringungUndFoto()
		{
			var fm = Portal.Admin();
			var (p, f, _, k, u) = Kurslage(fm, "Infosucher");
			// The photo is stored first, so the details page links it under its BildKey with the
			// .jpg extension.
			f.SetBildDaten(fm, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });
			var b = Portal.Angemeldet(p.Login).Klick("Info");
			b.Wähle("Fluechtlinge", f.id.ToString());
			var details = b.Text("Details");
			Assert.Contains(f.KennNummer, details);
			Assert.Contains(k.Bezeichnung, details);
			Assert.Contains(u.Name, details);
			Assert.Contains("src=\"" + f.BildKey + ".jpg\"", b.Html);
		}

		[Fact]
		public void FotoWirdAusgeliefertSonstDerPlatzhalter()
		{
			var fm = Portal.Admin();
			var p = Portal.Benutzer(fm, Daten.Eindeutig("Fotograf"));
			var f = Portal.Bewohner(fm, Portal.Unterkunft(fm, p), Daten.Eindeutig("Foto"));
			var bild = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 9, 8, 7, 6 };
			f.SetBildDaten(fm, bild);
			var b = Portal.Angemeldet(p.Login);
			// A stored photo is served with its bytes unchanged as JPEG. An unknown key still
			// answers, but with a PNG, the placeholder.
			Assert.Equal(bild, b.Bytes(f.BildKey + ".jpg", out var typ));
			Assert.Equal("image/jpeg", typ);
			b.Bytes("gibtesnicht.jpg", out typ);
			Assert.Equal("image/png", typ);
		}

		[Fact]
		public void AntragFürEinenFlüchtlingStellenUndAnsehen()
		{
			var fm = Portal.Admin();
			var p = Portal.Benutzer(fm, Daten.Eindeutig("Antragsteller"));
			var u = Portal.Unterkunft(fm, p);
			var f = Portal.Bewohner(fm, u, Daten.Eindeutig("Antrag"));
			var ohne = Portal.Bewohner(fm, u, Daten.Eindeutig("Antrag"));
			var text = Daten.Eindeutig("Braucht ein Zimmer im Erdgeschoss ");
			var b = Portal.Angemeldet(p.Login).Klick("Antraege");
			b.Wähle("Fluechtlinge", f.id.ToString());
			// The application is started for the selected resident and sent with a type and a
			// text. It then appears once in the list.
			b.Klick("AntragBeginnen");
			b.Klick("AntragSenden", ("AntragsArten", Portal.AntragsArt), ("AntragsText", text));
			Assert.Equal("Vorgang abgeschickt", b.Text("AntragMeldung"));
			var antrag = b.Liste("AntragsListe").Single();
			Assert.Contains(Portal.AntragsArt, antrag.text);
			b.Wähle("AntragsListe", antrag.wert);
			Assert.Contains(text, b.Text("DetailsVorgang"));
			// Another resident without applications gets an empty list, and the details no longer
			// show the first text.
			b.Wähle("Fluechtlinge", ohne.id.ToString());
			Assert.Empty(b.Liste("AntragsListe"));
			Assert.DoesNotContain(text, b.Text("DetailsVorgang"));
		}

		[Fact]
		public void OffenenVorgangAbschließenUndWeiterleiten()
		{
			var fm = Portal.Admin();
			var p = Portal.Benutzer(fm, Daten.Eindeutig("Bearbeiter"));
			var kollege = Portal.Benutzer(fm, Daten.Eindeutig("Kollege"));
			var dritter = Portal.Benutzer(fm, Daten.Eindeutig("Dritter"));
			var f = Portal.Bewohner(fm, Portal.Unterkunft(fm, p), Daten.Eindeutig("Vorgang"));
			// Creates an application that names the colleague as carer and the user as the one who
			// handles it.
			IAntrag Antrag(string titel)
			{
				var a = fm.NewItem<IAntrag>();
				a.Titel = titel;
				a.Fluechtling = f;
				a.Betreuer = kollege;
				a.Bearbeiter = p;
				a.Erstellt = DateTime.Now;
				a.Anmerkungen = "Bitte prüfen: " + titel;
				a.DatenSpeichern(fm);
				return a;
			}
			var a1 = Antrag("Möbel");
			var a2 = Antrag("Kita");
			var b = Portal.Angemeldet(p.Login).Klick("OffeneVorgaenge");
			Assert.Contains(b.Liste("Bewohner"), x => x.wert == f.id.ToString());
			b.Wähle("Bewohner", f.id.ToString());
			// Both applications of the selected resident appear. The ids are compared as sorted
			// strings.
			Assert.Equal(new[] { a1.id, a2.id }.Select(x => x.ToString()).OrderBy(x => x), b.Liste("Vorgaenge").Select(x => x.wert).OrderBy(x => x));
			b.Wähle("Vorgaenge", a1.id.ToString());
			Assert.Contains("Bitte prüfen: Möbel", System.Net.WebUtility.HtmlDecode(b.Html));
			b.Klick("btnAbschießen");
			// Closing stores the text as the answer and sets the Bearbeitet date of the first
			// application.
			b.Klick("AbschließenOK", ("AbschließenText", "Möbel bestellt"));
			b.Wähle("Vorgaenge", a2.id.ToString());
			b.Klick("btnWeiterleiten");
			// The forwarding list must not offer the colleague, who is already the carer.
			Assert.DoesNotContain(b.Liste("Weiterleitung"), x => x.wert == kollege.id.ToString());
			// Forwarding hands the second application to the third user, who becomes the new
			// handler.
			b.Klick("AbschließenOK", ("AbschließenText", "Bitte übernehmen"), ("Weiterleitung", dritter.id.ToString()));
			var tfm = (TFlueMa)Portal.Admin();
			var g1 = tfm.GetAll<IAntrag>("id=?", "", a1.id).Single();
			Assert.NotNull(g1.Bearbeitet);
			Assert.Equal("Möbel bestellt", g1.Antwort);
			Assert.Equal(dritter.id, tfm.GetAll<IAntrag>("id=?", "", a2.id).Single().Bearbeiter.id);
		}

		[Fact]
		public void KursverwaltungNachrückerWarnenUndAbmelden()
		{
			var fm = Portal.Admin();
			var (p, f, fk, k, u) = Kurslage(fm, "Kursleiter");
			var wartend = new IFluechtling[3];
			for (int i = 0; i < 3; i++)
			{
				// Three waiting residents share the course's level and wait since 5, 4 and 3 days
				// ago.
				wartend[i] = Portal.Bewohner(fm, u, Daten.Eindeutig("Wartend"));
				wartend[i].SprachNiveau = k.SprachNiveau;
				wartend[i].AufWarteliste = true;
				wartend[i].WarteListeAb = DateTime.Today.AddDays(-5 + i);
				wartend[i].DatenSpeichern(fm);
			}
			var b = Portal.Angemeldet(p.Login).Klick("KursVerwaltung");
			b.Klick("KursNachrücker");
			Assert.Equal("Bitte wählen Sie einen Kurs aus.", b.Text("WarnungMeldung"));
			b.Wähle("Kurse", k.id.ToString());
			// The course has 3 places and one taken, so the click is expected to add 2 people, the
			// two who have waited longest.
			b.Klick("KursNachrücker");
			Assert.Equal("2 Nachrücker hinzugefügt", b.Text("WarnungMeldung"));
			// The warning and the course removal each record a warning for the participant, which
			// gives the count of 2 below.
			b.Klick("KursWarnung", ("KursTeilnehmer", fk.id.ToString()), ("WarnText", "Unpünktlich"));
			Assert.Equal($"Warnung an {f.NameVorname} versendet", b.Text("WarnungMeldung"));
			b.Klick("KursRauswurf", ("KursTeilnehmer", fk.id.ToString()), ("RauswurfText", "Nicht mehr erschienen"));
			Assert.Equal($"Kurs-Abmeldung an {f.NameVorname} versendet", b.Text("WarnungMeldung"));
			var tfm = (TFlueMa)Portal.Admin();
			Assert.Equal(new[] { wartend[0].id, wartend[1].id }.OrderBy(x => x), tfm.GetAll<IFluechtlingKurs>("Kurs=? AND Fluechtling<>?", "", k.id, f.id).Select(x => x.Fluechtling.id).OrderBy(x => x));
			Assert.Equal(2, tfm.GetAll<IWarnung>("Fluechtling=?", "", f.id).Length);
		}

		[Fact]
		public void SprachprüfungNachKennnummerFindenUndErgebnisEintragen()
		{
			var fm = Portal.Admin();
			var p = Portal.Benutzer(fm, Daten.Eindeutig("Prüfer"));
			var f = Portal.Bewohner(fm, Portal.Unterkunft(fm, p), Daten.Eindeutig("Prüfling"));
			var niveau = Portal.Niveau;
			var b = Portal.Angemeldet(p.Login).Klick("SprachPruefungen");
			b.Klick("KennNummerSuchen", ("KennNummer", f.KennNummer));
			Assert.Equal(f.id.ToString(), b.Liste("AuswahlListe").Single().wert);
			b.Wähle("AuswahlListe", f.id.ToString());
			// The checkbox is sent with the value "on" to mark the exam as passed. The level is
			// stored on the resident and as a passed exam.
			b.Klick("PruefungSpeichern", ("SprachNiveau", niveau), ("Erfolgreich", "on"));
			Assert.Equal("Prüfungsergebnis gespeichert", b.Text("Meldung"));
			Assert.Contains(niveau, b.Text("Uebersicht"));
			var tfm = (TFlueMa)Portal.Admin();
			Assert.Equal(niveau, tfm.GetAll<IFluechtling>("id=?", "", f.id).Single().SprachNiveau);
			Assert.True(tfm.GetAll<IPruefung>("Fluechtling=?", "", f.id).Single().erfolgreich);
		}

		[Fact]
		public void PasswortÄndernUndMitDemNeuenAnmelden()
		{
			var p = Portal.Benutzer(Portal.Admin(), Daten.Eindeutig("Wechsler"));
			var b = Portal.Angemeldet(p.Login).Klick("Passwort");
			// Two different entries are rejected and the password stays as it was.
			b.Klick("btnPasswortAendern", ("NeuesPassword1", "Neu-456"), ("NeuesPassword2", "Neu-457"));
			Assert.Equal("Die Passwort-Wiederholung ist nicht korrekt", b.Text("PasswortAendernMeldung"));
			b.Klick("btnPasswortAendern", ("NeuesPassword1", "Neu-456"), ("NeuesPassword2", "Neu-456"));
			Assert.Equal("Das Zugangspasswort wurde geändert", b.Text("PasswortAendernMeldung"));
			b.Klick("Abmelden");
			// After the change, logging in with the old default password must fail, and only the
			// new one works.
			Assert.Throws<Exception>(() => Portal.Angemeldet(p.Login));
			Portal.Angemeldet(p.Login, "Neu-456");
		}
	}
}
