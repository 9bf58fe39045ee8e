/*
 * Checks every printout type by rendering it with GetAusdruck, converting it to PDF with Meta2PDF,
 * extracting the text with Pdf.Text and asserting that headings and data strings occur in it.
 * Berichtsdaten's static constructor builds one shared data set in the test tenant the first time
 * any of its members is used, so it is created once per test run. The expected strings follow from
 * that data: who lives where, who attends the course, which material is due. A change to the data
 * must be checked against the assertions below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DruckSystem;
using flDatabase;
using flInterface;
using Xunit;
using static Tests.Daten;

namespace Tests
{
	/// <summary>
	/// Der Datenbestand für die Ausdrucke (im Testmandanten): zwei Unterkünfte mit Etage,
	/// Wohneinheit und Räumen, drei Bewohner (zwei davon eine Familie), ein Kurs, Vorgänge,
	/// Gespräche, Haftungsfälle, ein Zähler, Material, eine Checkliste.
	/// </summary>
	public static class Berichtsdaten
	{
		/// <summary>
		/// All fields are set once in the static constructor and read by the tests.
		/// </summary>
		public static readonly TFlueMa fm;
		public static readonly IPerson Ich;
		public static readonly IUnterkunft Berg, Tal;
		public static readonly IFluechtling Omar, Lina, Ali;
		public static readonly IKurs Kurs;
		public static readonly IAntrag[] Anträge;
		public static readonly IGespraech[] Gespräche;
		public static readonly IMaterialLager Lager;
		public static readonly IMaterialArt Matratze;
		public static readonly ICheckListInstanz Checkliste;

		static Berichtsdaten()
		{
			fm = (TFlueMa)Mandant.Admin();
			Ich = fm.EigenePersonendaten();
			// Berg's lease ends in two months and Tal has none, so AuslaufendeUnterkünfte expects
			// only Berg's residents, Omar and Lina.
			Berg = Neu<IUnterkunft>(fm, u => { u.Name = "Haus Berg"; u.Strasse = "Bergstraße 1"; u.PLZ = "34117"; u.Ort = "Kassel"; u.MietEnde = DateTime.Today.AddMonths(2); });
			Tal = Neu<IUnterkunft>(fm, u => { u.Name = "Haus Tal"; u.Strasse = "Talweg 9"; u.PLZ = "36037"; u.Ort = "Fulda"; });
			var eg = Neu<IUnterkunftEtage>(fm, e => { e.Unterkunft = Berg; e.Name = "Erdgeschoss"; });
			var we = Neu<IUnterkunftWohnEinheit>(fm, w => { w.Unterkunft = Berg; w.Name = "Wohnung A"; });
			// A 40 by 30 pixel PNG is drawn with Cairo into a temporary file and its bytes become
			// the ground floor's picture, which EtagenPläne prints.
			var plan = System.IO.Path.GetTempFileName();
			using (var grundriss = new Cairo.ImageSurface(Cairo.Format.Rgb24, 40, 30)) grundriss.WriteToPng(plan);
			eg.SetBildDaten(fm, System.IO.File.ReadAllBytes(plan));
			var z1 = Neu<IUnterkunftRaum>(fm, r => { r.Unterkunft = Berg; r.Name = "Zimmer 1"; r.Betten = 2; r.Etage = eg; r.WohnEinheit = we; r.PlanX = 0.1; r.PlanY = 0.2; });
			var z2 = Neu<IUnterkunftRaum>(fm, r => { r.Unterkunft = Berg; r.Name = "Zimmer 2"; r.Betten = 3; r.Etage = eg; r.PlanX = 0.5; r.PlanY = 0.6; });
			var t1 = Neu<IUnterkunftRaum>(fm, r => { r.Unterkunft = Tal; r.Name = "Raum T1"; r.Betten = 2; });
			// Creates a resident, sets status and StatusSeit and saves them in a second step, and
			// houses the resident in the given room from ten days ago. It returns the object
			// GetItem gives for the new id.
			IFluechtling Bewohner(string name, string vorname, string status, IUnterkunftRaum raum)
			{
				var f = Neu<IFluechtling>(fm, x =>
				{
					x.Name = name; x.Vorname = vorname; x.KennNummer = "KN-" + vorname; x.Nationalitaet = "Syrien";
					x.GeburtsDatum = new DateTime(1990, 1, 2); x.SprachNiveau = "A2"; x.AufWarteliste = true; x.WarteListeAb = DateTime.Today.AddDays(-30);
				});
				f.Status = status;
				f.StatusSeit = DateTime.Today.AddDays(-40);
				f.DatenSpeichern(fm);
				Neu<IUnterbringung>(fm, ub => { ub.Fluechtling = f; ub.Unterkunft = raum.Unterkunft; ub.Raum = raum; ub.DatumVon = DateTime.Today.AddDays(-10); });
				return fm.GetItem<IFluechtling>(f.id);
			}
			// Omar and Lina share Zimmer 1 in Berg and Ali is alone in Raum T1 in Tal, hence "Haus
			// Berg - 2 Personen" and "Haus Tal - 1 Personen" in KontrollListe.
			Omar = Bewohner("Nasser", "Omar", "Duldung", z1);
			Lina = Bewohner("Nasser", "Lina", "Gestattung", z1);
			Ali = Bewohner("Demir", "Ali", "Anerkannt", t1);
			// Both get family "NAS-1"; MitbewohnerÜbersicht for Omar expects his roommate Lina.
			Omar.SetFamilie(fm, "NAS-1", null, true);
			Lina.SetFamilie(fm, "NAS-1");
			Omar.NeuerBetreuer(fm, Ich, false, false);
			var träger = Neu<ITraeger>(fm, t => { t.Name = "Sprachschule Mitte"; t.zHd = Ich; });
			Kurs = Neu<IKurs>(fm, k =>
			{
				k.Traeger = träger; k.Bezeichnung = "Deutsch B1-Kurs"; k.Anfang = DateTime.Today.AddDays(-20); k.Ende = DateTime.Today.AddDays(40);
				k.WochenTage = 1 | 4; k.AnfangsZeit = DateTime.Today.AddHours(9); k.EndZeit = DateTime.Today.AddHours(12); k.Plaetze = 10;
				k.Ortsangabe = "Raum 12"; k.SprachNiveau = "A2"; k.ZielNiveau = "B1";
			});
			// Only Omar and Ali are enrolled, so Sprachkursbedarf expects Lina, who is not.
			foreach (var f in new[] { Omar, Ali })
				Neu<IFluechtlingKurs>(fm, fk => { fk.Fluechtling = f; fk.Kurs = Kurs; fk.DatumVon = Kurs.Anfang; fk.DatumBis = Kurs.Ende; });
			// Each pair is a title and the resident it concerns; Vorgänge checks both titles and
			// the note text.
			Anträge = new[] { ("Umzugsantrag", Omar), ("Kitaplatz", Lina) }.Select(x => Neu<IAntrag>(fm, a =>
				{ a.Titel = x.Item1; a.Fluechtling = x.Item2; a.Betreuer = Ich; a.Bearbeiter = Ich; a.Anmerkungen = "Anliegen: " + x.Item1; })).ToArray();
			// The second conversation has two participants, which gives "Gesprächspartner: Nasser,
			// Lina" in the Gespräche test.
			Gespräche = new[] { ("Erstgespräch", new[] { Omar }), ("Nachfrage Schule", new[] { Omar, Lina }) }.Select(x => Neu<IGespraech>(fm, g =>
				{ g.Titel = x.Item1; g.Verfasser = Ich; g.Erstellt = DateTime.Today.AddDays(-2); g.Anmerkungen = "Inhalt: " + x.Item1; g.Fluechtlinge = x.Item2; })).ToArray();
			// Both cases are dated five days ago, inside the 30-day window the HaftungsFälle test
			// asks for.
			foreach (var (az, titel) in new[] { ("AZ-1", "Wasserschaden"), ("AZ-2", "Fensterbruch") })
				Neu<IUnterkunftHaftungsFall>(fm, h => { h.Unterkunft = Berg; h.Aktenzeichen = az; h.Titel = titel; h.Datum = DateTime.Today.AddDays(-5); h.Betrag = 120.5; });
			var zähler = Neu<IUnterkunftZähler>(fm, z => { z.Unterkunft = Berg; z.Art = "Strom"; z.Nummer = "S-100"; });
			// Readings of 1000 thirty days ago and 1150 yesterday; ZählerStände looks for "1150".
			foreach (var (tage, stand) in new[] { (-30, 1000.0), (-1, 1150.0) })
				Neu<IZählerStand>(fm, s => { s.Zaehler = zähler; s.Datum = DateTime.Today.AddDays(tage); s.EingabeZeit = DateTime.Now; s.Stand = stand; s.Ableser = "Hausmeister"; });
			// Only two mattresses exist against a target stock of five, which is why BestellListe
			// expects "Matratze" and "Bettenhaus".
			Matratze = Neu<IMaterialArt>(fm, m => { m.Name = "Matratze"; m.SollVorrat = 5; m.PrüfArt = "Sichtprüfung"; m.PrüfIntervall = 1; m.BestellInfo = "Bettenhaus"; });
			var löscher = Neu<IMaterialArt>(fm, m => { m.Name = "Feuerlöscher"; m.PrüfArt = "Sichtprüfung"; m.PrüfIntervall = 12; });
			Lager = Neu<IMaterialLager>(fm, l => { l.Name = "Lager Nord"; l.Strasse = "Hafenstraße 2"; l.PLZ = "34125"; l.Ort = "Kassel"; });
			void Exemplar(IMaterialArt art, string kennung, Action<IMaterialZuordnung> ort)
			{
				// Every piece was last checked a year ago. With intervals of 1 and 12 months,
				// PrüfungFällig holds for all three: for FL-1, one year ago plus 12 months is
				// today, and today <= today. That is why FälligePrüfungen expects MAT-1, MAT-2 and
				// FL-1.
				var ex = Neu<IMaterialExemplar>(fm, e => { e.Art = art; e.Kennung = kennung; e.Anschaffung = DateTime.Today.AddYears(-2); e.Pruefung = DateTime.Today.AddYears(-1); });
				Neu<IMaterialZuordnung>(fm, z => { z.Exemplar = ex; z.Anfang = DateTime.Today.AddDays(-50); ort(z); });
			}
			// One mattress is in the warehouse and one with Omar (FlüchtlingMaterial expects
			// MAT-2); the extinguisher is in Zimmer 2.
			Exemplar(Matratze, "MAT-1", z => z.Lager = Lager);
			Exemplar(Matratze, "MAT-2", z => z.Fluechtling = Omar);
			Exemplar(löscher, "FL-1", z => { z.Unterkunft = Berg; z.Raum = z2; });
			// Entries are separated by a line break; BuildInstanz fills the instance, and
			// Checklisten expects both lines.
			var liste = Neu<ICheckListe>(fm, c => { c.Name = "Einzug"; c.Eintragungen = "Schlüssel übergeben\nBettwäsche ausgegeben"; });
			Checkliste = Neu<ICheckListInstanz>(fm, i => { i.Fluechtling = Omar; i.Name = "Einzug"; i.Erstellung = DateTime.Today; i.Ersteller = Ich; });
			liste.BuildInstanz(fm, Checkliste);
			Neu<IFormular>(fm, f => { f.Name = "TeilnehmerListe"; f.Art = FormularArt.Serienbrief; f.Original = "Teilnehmerliste <ku_Bezeichnung>"; });
		}

		/// <summary>Der Text des Ausdrucks als PDF</summary>
		public static string Bericht(DruckBefehl befehl, params object[] opt) => BerichtMitExport(befehl, null, opt);

		/// <summary>Mit Dateiname schreibt der Ausdruck zusätzlich seine Tabellen in diese Datei</summary>
		public static string BerichtMitExport(DruckBefehl befehl, string datei, params object[] opt) => Pdf.Text(DruckAusgabe.Meta2PDF("", fm.GetAusdruck(befehl, null, datei, null, opt)));
	}

	/// <summary>Jeder Ausdruck über IFlueMa.GetAusdruck, als PDF (Meta2PDF) mit seinen Daten</summary>
	public class BerichtTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so this runs before every test.
		/// </summary>
		public BerichtTests() => Firebird.Bereit();

		/// <summary>
		/// Every part must occur as a substring; the first missing one fails the test.
		/// </summary>
		static void Enthält(string text, params string[] teile)
		{
			foreach (var t in teile) Assert.Contains(t, text);
		}

		/// <summary>
		/// Builds a new two-element array on each call.
		/// </summary>
		static IUnterkunft[] Beide => new[] { Berichtsdaten.Berg, Berichtsdaten.Tal };

		[Fact]
		public void Vorgänge()
		{
			// The cast to object passes the array as one option instead of spreading it into
			// params.
			var text = Berichtsdaten.Bericht(DruckBefehl.Vorgänge, (object)Berichtsdaten.Anträge);
			Enthält(text, "Vorgänge", "Umzugsantrag", "Kitaplatz", "Anliegen: Kitaplatz");
			// Whitespace is removed first, so "MUSTER" is found even when the extracted PDF text
			// breaks its letters apart.
			Assert.Contains("MUSTER", System.Text.RegularExpressions.Regex.Replace(text, @"\s", ""));
		}
		[Fact] public void Belegung() => Enthält(Berichtsdaten.Bericht(DruckBefehl.Belegung, 0, Beide), "Raumbelegung", "Haus Berg", "Zimmer 1", "Raum T1");
		[Fact] public void BelegungKompakt() => Enthält(Berichtsdaten.Bericht(DruckBefehl.BelegungKompakt, 0, Beide, true, true, DateTime.Today), "Belegungsübersicht - Kompakt", "Haus Berg", "Haus Tal");
		[Fact] public void Belegungsliste() => Enthält(Berichtsdaten.Bericht(DruckBefehl.Belegungsliste, Beide, true, DateTime.Today, true, false, false, false, 0.0), "Belegungsliste", "Nasser, Omar", "Nasser, Lina", "Demir, Ali", "Zimmer 1");
		[Fact] public void Sprachinteressen() => Enthält(Berichtsdaten.Bericht(DruckBefehl.Sprachinteressen), "Sprachkurs-Interessen", "Haus Berg", "Haus Tal");
		[Fact] public void Sprachkursbedarf() => Enthält(Berichtsdaten.Bericht(DruckBefehl.Sprachkursbedarf, false), "Sprachkursbedarf - aktuell", "Nasser, Lina", "Haus Berg");
		/// <summary>
		/// Unlike the calls with (object), this cast spreads the two lodgings into two separate
		/// options.
		/// </summary>
		[Fact] public void WerImKurs() => Enthält(Berichtsdaten.Bericht(DruckBefehl.WerImKurs, (object[])Beide), "Wer sollte im Sprachkurs sein?", "Nasser, Omar", "Demir, Ali", "Raum 12");
		[Fact] public void FehlBeleger() => Enthält(Berichtsdaten.Bericht(DruckBefehl.FehlBeleger, new[] { "Duldung", "Anerkannt" }, Beide), "Fehlbeleger-Liste", "Nasser, Omar", "Demir, Ali");
		[Fact] public void KontrollListe() => Enthält(Berichtsdaten.Bericht(DruckBefehl.KontrollListe, (object)Beide), "Kontrollliste", "Haus Berg - 2 Personen", "Lina", "Haus Tal - 1 Personen");
		[Fact] public void AuslaufendeUnterkünfte() => Enthält(Berichtsdaten.Bericht(DruckBefehl.AuslaufendeUnterkünfte), "Auslaufende Unterkünfte", "Nasser, Omar", "Nasser, Lina");
		[Fact] public void BelegungsTage() => Enthält(Berichtsdaten.Bericht(DruckBefehl.BelegungsTage, DateTime.Today.AddDays(-20), DateTime.Today, true, true, true, false, true, Beide), "Belegungstage Auswertung", "Haus Berg", "Haus Tal");
		[Fact] public void HaftungsFälle() => Enthält(Berichtsdaten.Bericht(DruckBefehl.HaftungsFälle, DateTime.Today.AddDays(-30), DateTime.Today, true, Beide), "Haftungsfälle Auswertung", "Wasserschaden", "Fensterbruch");
		[Fact] public void UnterbringungsHistorie() => Enthält(Berichtsdaten.Bericht(DruckBefehl.UnterbringungsHistorie, (object)new[] { Berichtsdaten.Omar, Berichtsdaten.Ali }), "Unterbringungs-Historie", "Haus Berg", "Haus Tal");
		[Fact] public void MitbewohnerÜbersicht() => Enthält(Berichtsdaten.Bericht(DruckBefehl.MitbewohnerÜbersicht, (object)new[] { Berichtsdaten.Omar, Berichtsdaten.Ali }), "Mitbewohner-Übersicht", "Nasser, Lina");
		[Fact] public void EtagenPläne() => Enthält(Berichtsdaten.Bericht(DruckBefehl.EtagenPläne, (object)Beide), "Etagenpläne", "Etage: Erdgeschoss", "Zimmer 1", "Nasser");
		[Fact]
		public void RaumListeAuchAlsExport()
		{
			// The temporary file receives the exported tables and is read back to check that the
			// rooms are there too.
			var datei = System.IO.Path.GetTempFileName();
			Enthält(Berichtsdaten.BerichtMitExport(DruckBefehl.RaumListe, datei, (object)Beide), "Liste der vorhandenen Räume", "Zimmer 1", "Zimmer 2", "Raum T1");
			Enthält(System.IO.File.ReadAllText(datei), "Zimmer 1", "Raum T1");
		}
		[Fact] public void ZählerStände() => Enthält(Berichtsdaten.Bericht(DruckBefehl.ZählerStände, (object)Beide), "Liste der Zählerstände", "S-100", "1150");
		[Fact] public void Anwesenheit() => Enthält(Berichtsdaten.Bericht(DruckBefehl.Anwesenheit, Berichtsdaten.Kurs, 0), "Anwesenheits-Liste", "Nasser", "Demir");
		[Fact] public void Statistik() => Enthält(Berichtsdaten.Bericht(DruckBefehl.Statistik, new[] { "Syrien|2", "Türkei|1" }, new[] { "Nationalität" }, DateTime.Today, null), "Statistik", "Syrien", "Türkei");
		[Fact] public void Gespräche() => Enthält(Berichtsdaten.Bericht(DruckBefehl.Gespräche, (object[])Berichtsdaten.Gespräche.Cast<IAnmerkung>().ToArray()), "Notizen", "Erstgespräch", "Inhalt: Nachfrage Schule", "Gesprächspartner: Nasser, Lina");
		[Fact] public void BestellListe() => Enthält(Berichtsdaten.Bericht(DruckBefehl.BestellListe), "Nachbestellungs-Liste", "Matratze", "Bettenhaus");
		[Fact] public void FälligePrüfungen() => Enthält(Berichtsdaten.Bericht(DruckBefehl.FälligePrüfungen, (object[])new[] { "Sichtprüfung" }), "Fällige Material-Prüfungen", "MAT-1", "MAT-2", "FL-1");
		[Fact] public void LagerÜbersicht() => Enthält(Berichtsdaten.Bericht(DruckBefehl.LagerÜbersicht, (object[])new[] { Berichtsdaten.Lager }), "Material-Lager-Übersicht", "Lager Nord", "Matratze");
		[Fact] public void FlüchtlingMaterial() => Enthält(Berichtsdaten.Bericht(DruckBefehl.FlüchtlingMaterial, Berichtsdaten.Omar, true), "Material-Ausgabe", "MAT-2", "Nasser, Omar");
		[Fact] public void TeilnehmerListe() => Enthält(Berichtsdaten.Bericht(DruckBefehl.TeilnehmerListe, Berichtsdaten.Kurs), "Name, Vorname", "Nasser, Omar", "Demir, Ali");
		[Fact] public void GesprächsStatistik() => Enthält(Berichtsdaten.Bericht(DruckBefehl.GesprächsStatistik, DateTime.Today.AddDays(-10), DateTime.Today, true, true, new string[0]), "Statistik der Gespräche", "Gespräche insgesamt", "Gespräche von torbetro");
		[Fact] public void LetzterKontakt() => Enthält(Berichtsdaten.Bericht(DruckBefehl.LetzterKontakt, DateTime.Today.AddDays(1)), "Letzte Kontaktierung", "Nasser, Omar", "Demir, Ali");
		[Fact] public void MaterialVerbleib() => Enthält(Berichtsdaten.Bericht(DruckBefehl.MaterialVerbleib, new List<IMaterialArt> { Berichtsdaten.Matratze }), "Material-Verbleib", "MAT-1", "MAT-2");
		[Fact] public void Checklisten() => Enthält(Berichtsdaten.Bericht(DruckBefehl.Checklisten, (object[])new[] { Berichtsdaten.Checkliste }), "Checklisten", "Einzug", "Schlüssel übergeben", "Bettwäsche ausgegeben");
	}
}
