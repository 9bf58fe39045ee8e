/*
 * Maps an Antrag and its history steps onto database rows through the DBObjekt load and update
 * pattern, and drives its workflow. A new Antrag gets a responsible person on its first save;
 * Zwischenschritt forwards it and Bearbeitung closes it. Each step saves the Antrag, appends a
 * TAntragHistorie row and mails the affected person through a template that Vorlage picks. Load
 * must read columns in exactly the order GetLoadFields lists them, because values are fetched by a
 * running index, and every save is bracketed by fm.GetDB and fm.ReleaseDB.
 */
using DBTools;
using flInterface;
using System;
using System.Linq;
using System.Text;
using Utils;

namespace flDatabase
{
	/// <summary>
	/// Ein Antrag (Vorgang) zu einem Flüchtling oder einer Unterkunft: vom Betreuer gestellt, vom
	/// Bearbeiter abgeschlossen, zwischendurch weitergeleitet; jeder Schritt steht in der
	/// AntragHistorie und wird per Mail (Vorlagen Antrag_* bzw. AntragUK_*) gemeldet.
	/// </summary>
	public class TAntrag : DBObjekt, IAntrag
	{
		public string Titel { get; set; }
		public string Anmerkungen { get; set; }
		public string Antwort { get; set; }
		public IFluechtling Fluechtling { get; set; }
		public IUnterkunft Unterkunft { get; set; }
		public IPerson Betreuer { get; set; }
		public IPerson Bearbeiter { get; set; }
		public IGespraech Gespraech { get; set; }
		public DateTime? Erstellt { get; set; }
		public DateTime? Bearbeitet { get; set; }
		public DateTime? Wiedervorlage { get; set; }
		public bool Archiviert { get; set; }
		public bool Privat { get; set; }
		public bool InBearbeitung { get; set; }

		public TAntrag(int id) {
			this.id = id;
		}

		public override string ToString() {
			return $"Antrag: {Titel} / {GetOwnerName()} / {Tools.Date2Str(Erstellt)}";
		}

		public override string GetLoadFields() {
			// Load reads these columns by position, so this list and the idx sequence there must
			// change together.
			return "id,Titel,AnmerkungenText,AntwortText,Fluechtling,Unterkunft,Betreuer,Bearbeiter,Gespraech,Erstellt,Bearbeitet,Wiedervorlage,Archiviert,Privat,InBearbeitung";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			// Reference ids are collected first and resolved only after reading; without ps all
			// stay 0 and are still passed to GetItem.
			int fl = 0, uk = 0, bt = 0, bb = 0, gs = 0;
			if (ps != null) {
				BeginRead();
				int idx = 0;
				id = ps.GetValInt(idx++);
				Titel = Read("Titel", ps.GetValString(idx++));
				// The column holds a value passed to fm.GetBLOB, which supplies the text.
				Anmerkungen = Read("AnmerkungenText", fm.GetBLOB(ps.GetValString(idx++), true));
				Antwort = Read("AntwortText", fm.GetBLOB(ps.GetValString(idx++), true));
				fl = Read("Fluechtling", ps.GetValInt(idx++), true);
				uk = Read("Unterkunft", ps.GetValInt(idx++), true);
				bt = Read("Betreuer", ps.GetValInt(idx++), true);
				bb = Read("Bearbeiter", ps.GetValInt(idx++), true);
				gs = Read("Gespraech", ps.GetValInt(idx++), true);
				Erstellt = Read("Erstellt", ps.GetValDateNull(idx++));
				Bearbeitet = Read("Bearbeitet", ps.GetValDateNull(idx++));
				Wiedervorlage = Read("Wiedervorlage", ps.GetValDateNull(idx++));
				Archiviert = Read("Archiviert", ps.GetValBool(idx++));
				Privat = Read("Privat", ps.GetValBool(idx++));
				InBearbeitung = Read("InBearbeitung", ps.GetValBool(idx++));
			}
			Fluechtling = fm.GetItem<IFluechtling>(fl);
			Unterkunft = fm.GetItem<IUnterkunft>(uk);
			Betreuer = fm.GetItem<IPerson>(bt);
			Bearbeiter = fm.GetItem<IPerson>(bb);
			Gespraech = fm.GetItem<IGespraech>(gs);
		}

		/// <summary>
		/// Speichert den Antrag; ein neuer Antrag ohne Bearbeiter geht an die Person, die für die
		/// Unterkunft (des Flüchtlings) benachrichtigt wird, und sie erhält die Mail Antrag_Neu.
		/// </summary>
		public override void DatenSpeichern(IFlueMa fm) {
			fm.GetDB();
			try {
				// Counts as new while no Bearbeiter is assigned and it is not finished;
				// Bearbeitung and most Zwischenschritt calls set a Bearbeiter before saving and so
				// skip this.
				bool neu = Bearbeiter == null && Bearbeitet == null;
				// The responsible person is chosen before the update so that it is saved with the
				// row.
				if (neu) Bearbeiter = Zustaendig(fm);
				// Set only on the first save; later saves keep the original date.
				if (!Erstellt.HasValue) Erstellt = DateTime.Now;
				BeginUpdate(fm);
				Update("Titel", Titel);
				Update("AnmerkungenText", Anmerkungen, true);
				Update("AntwortText", Antwort, true);
				Update("Fluechtling", Fluechtling);
				Update("Unterkunft", Unterkunft);
				Update("Betreuer", Betreuer);
				Update("Bearbeiter", Bearbeiter);
				Update("Gespraech", Gespraech);
				Update("Erstellt", Erstellt);
				Update("Bearbeitet", Bearbeitet);
				Update("Wiedervorlage", Wiedervorlage);
				Update("Archiviert", Archiviert);
				Update("Privat", Privat);
				Update("InBearbeitung", InBearbeitung);
				EndUpdate();
				// Runs after EndUpdate, so the mail goes out only once the row is written, and
				// only if a recipient was found.
				if (neu && Bearbeiter != null) NachrichtSenden(fm, Bearbeiter, Vorlage("Neu"));
			} finally {
				// The database is released even when an update or the mail throws.
				fm.ReleaseDB();
			}
		}

		/// <summary>Wer für die Unterkunft (des Flüchtlings) Nachrichten erhält, sonst ein Betreuer des Flüchtlings</summary>
		private IPerson Zustaendig(IFlueMa fm) {
			// The Antrag's own Unterkunft wins; otherwise the Fluechtling's current accommodation
			// is used.
			var uk = Unterkunft ?? Fluechtling?.AktUnterbringung?.Unterkunft;
			var p = uk?.GetPersonen(fm, true)?.Select(up => up.Person).FirstOrDefault(x => x != null);
			// Falls back to a Betreuer of the Fluechtling other than the one who filed the Antrag;
			// the result may be null.
			return p ?? Fluechtling?.GetBetreuer(fm)?.FirstOrDefault(x => x != Betreuer);
		}

		/// <summary>
		/// The AntragUK_ templates are used only when there is an Unterkunft and no Fluechtling,
		/// e.g. "AntragUK_Neu"; otherwise "Antrag_Neu".
		/// </summary>
		private string Vorlage(string schritt) => (Fluechtling == null && Unterkunft != null ? "AntragUK_" : "Antrag_") + schritt;

		public bool KannAendern(IFlueMa fm, IPerson p) {
			// A finished or archived Antrag cannot be changed by anyone.
			if (p == null || Bearbeitet.HasValue || Archiviert) return false;
			// The current Bearbeiter (matched by id) and admins may change it.
			return (Bearbeiter != null && Bearbeiter.id == p.id) || p.HatRecht(fm, Berechtigung.Admin);
		}

		public IAntragHistorie[] GetHistorie(IFlueMa fm) {
			// The cast means fm must be a TFlueMa; the query selects the entries whose Antrag
			// column equals this id.
			return ((TFlueMa)fm).GetAll<IAntragHistorie>("Antrag=?", "Bearbeitet", id);
		}

		private void Historie(IFlueMa fm, IPerson von, IPerson an, string hinweis) {
			// Each step is saved at once as its own row pointing back to this Antrag.
			var h = fm.NewItem<IAntragHistorie>();
			h.Antrag = this;
			h.Weiterleiter = von;
			h.Bearbeiter = an;
			h.Bearbeitet = DateTime.Now;
			h.Hinweis = hinweis;
			h.DatenSpeichern(fm);
		}

		/// <summary>Schließt den Antrag mit der Antwort ab und benachrichtigt den Betreuer.</summary>
		public bool Bearbeitung(IFlueMa fm, string antwort, IPerson p) {
			Antwort = antwort;
			Bearbeitet = DateTime.Now;
			// Whoever answers becomes the Bearbeiter; with Bearbeitet set, DatenSpeichern does not
			// treat the Antrag as new.
			Bearbeiter = p;
			InBearbeitung = false;
			DatenSpeichern(fm);
			// The answer is also the history note, with p as both sender and recipient.
			Historie(fm, p, p, antwort);
			// True if there is no Betreuer to notify; otherwise the result of the mail.
			return Betreuer == null || NachrichtSenden(fm, Betreuer, Vorlage("Bearbeitung"));
		}

		/// <summary>
		/// Ein Zwischenschritt mit Hinweis und Wiedervorlage; geht der Antrag an eine andere
		/// Person, wird er ihr weitergeleitet und sie benachrichtigt.
		/// </summary>
		public bool Zwischenschritt(IFlueMa fm, string hinweis, DateTime? wiedervorlage, IPerson bearbeitungDurch, IPerson weiterAn) {
			Wiedervorlage = wiedervorlage;
			InBearbeitung = true;
			// Forwarding assigns weiterAn; without it the person working on the step keeps the
			// Antrag. If both are null and the Antrag is unfinished, DatenSpeichern treats it as
			// new and assigns a responsible person.
			Bearbeiter = weiterAn ?? bearbeitungDurch;
			DatenSpeichern(fm);
			Historie(fm, bearbeitungDurch, Bearbeiter, hinweis);
			// Staying with the same person, or having no Bearbeiter, needs no mail and counts as
			// success.
			if (Bearbeiter == null || Bearbeiter.id == bearbeitungDurch?.id) return true;
			return NachrichtSenden(fm, Bearbeiter, Vorlage("Weiterleitung"));
		}

		public bool NachrichtSenden(IFlueMa fm, IPerson empfaenger, string template) {
			// Recipients without an e-mail address give false without trying to send.
			if (empfaenger == null || string.IsNullOrWhiteSpace(empfaenger.eMail)) return false;
			try {
				var idx = new SDict<string, object>();
				// The template can reach this Antrag under the key "a".
				idx["a"] = this;
				fm.SendMailTemplate(null, new[] { empfaenger.eMail }, template, null, idx);
				return true;
			} catch (Exception ex) {
				// Send failures are logged without an error report and reported as false.
				Tools.LogException(ex, false);
				return false;
			}
		}

		public string PrintHistorie(IFlueMa fm) {
			var sb = new StringBuilder();
			foreach (var h in GetHistorie(fm)) {
				if (sb.Length > 0) sb.Append('\n');
				// One line per step: time, sender, recipient and note.
				sb.Append($"{Tools.DateTime2Str(h.Bearbeitet)} {h.Weiterleiter?.NameVorname} -> {h.Bearbeiter?.NameVorname}: {h.Hinweis}");
			}
			return sb.ToString();
		}

		public string PrintEintrag(IFlueMa fm) {
			var sb = new StringBuilder();
			sb.Append($"{Titel} ({GetOwnerName()}), erstellt am {Tools.ShortDate(Erstellt)} von {Betreuer?.NameVorname}\n{Anmerkungen}");
			// The answer part is added only once the Antrag is finished.
			if (Bearbeitet.HasValue) sb.Append($"\nbearbeitet am {Tools.ShortDate(Bearbeitet)} von {Bearbeiter?.NameVorname}: {Antwort}");
			return sb.ToString();
		}

		public string GetOwnerName() {
			// The Fluechtling's name comes first, then the Unterkunft, then the Bearbeiter; "" if
			// none is set.
			return Fluechtling?.NameVorname ?? Unterkunft?.Name ?? Bearbeiter?.NameVorname ?? "";
		}

		public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false) {
			var pl = new System.Collections.Generic.List<DruckPlatzhalter>();
			pl.Add(DruckPlatzhalter.Create(prefix + "Titel", Titel));
			pl.Add(DruckPlatzhalter.Create(prefix + "Anmerkungen", Anmerkungen));
			pl.Add(DruckPlatzhalter.Create(prefix + "Antwort", Antwort));
			pl.Add(DruckPlatzhalter.Create(prefix + "Erstellt", Tools.ShortDate(Erstellt)));
			pl.Add(DruckPlatzhalter.Create(prefix + "Bearbeitet", Tools.ShortDate(Bearbeitet)));
			pl.Add(DruckPlatzhalter.Create(prefix + "Wiedervorlage", Tools.ShortDate(Wiedervorlage)));
			pl.Add(DruckPlatzhalter.Create(prefix + "Betreuer", Betreuer?.NameVorname));
			pl.Add(DruckPlatzhalter.Create(prefix + "Bearbeiter", Bearbeiter?.NameVorname));
			// With dummies the history stays empty, so building placeholder lists runs no history
			// query.
			pl.Add(DruckPlatzhalter.Create(prefix + "Historie", dummies ? "" : PrintHistorie(fm)));
			AddDynPlatzhalter(fm, pl, prefix, pIndex);
			return FinalizePlatzhalter(pl);
		}

		#region IDokumentEigentümer Member

		public IDokument[] GetDokumente(IFlueMa fm, bool familie, string kategorie, DateTime? dtVon, DateTime? dtBis, string ersteller, string titel)
			=> fm.GetDokumente(new IDokumentEigentümer[] { this }, kategorie, dtVon, dtBis, ersteller, titel);

		public bool HatDokumente(IFlueMa fm) => fm.HatDokumente(this);

		/// <summary>
		/// E.g. id 42 gives "AN_42".
		/// </summary>
		public string RefLabel => $"AN_{id}";

		public string OwnerFeld => "Antrag";
		#endregion
	}

	/// <summary>
	/// Ein Schritt in der Bearbeitung eines Antrags.
	/// </summary>
	public class TAntragHistorie : DBObjekt, IAntragHistorie
	{
		public IAntrag Antrag { get; set; }
		public IPerson Weiterleiter { get; set; }
		public IPerson Bearbeiter { get; set; }
		public DateTime Bearbeitet { get; set; }
		public string Hinweis { get; set; }

		public TAntragHistorie(int id) {
			this.id = id;
		}

		public override string GetLoadFields() {
			return "id,Antrag,Weiterleiter,Bearbeiter,Bearbeitet,Hinweis";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			int an = 0, wl = 0, bb = 0;
			if (ps != null) {
				BeginRead();
				int idx = 0;
				id = ps.GetValInt(idx++);
				an = Read("Antrag", ps.GetValInt(idx++), true);
				wl = Read("Weiterleiter", ps.GetValInt(idx++), true);
				bb = Read("Bearbeiter", ps.GetValInt(idx++), true);
				// Bearbeitet is not nullable here, unlike in TAntrag, so it is read with
				// GetValDate.
				Bearbeitet = Read("Bearbeitet", ps.GetValDate(idx++));
				Hinweis = Read("Hinweis", ps.GetValString(idx++));
			}
			// Resolved after reading, as in TAntrag.Load; without ps the ids stay 0.
			Antrag = fm.GetItem<IAntrag>(an);
			Weiterleiter = fm.GetItem<IPerson>(wl);
			Bearbeiter = fm.GetItem<IPerson>(bb);
		}

		public override void DatenSpeichern(IFlueMa fm) {
			fm.GetDB();
			try {
				BeginUpdate(fm);
				Update("Antrag", Antrag);
				Update("Weiterleiter", Weiterleiter);
				Update("Bearbeiter", Bearbeiter);
				Update("Bearbeitet", Bearbeitet);
				Update("Hinweis", Hinweis);
				EndUpdate();
			} finally {
				fm.ReleaseDB();
			}
		}
	}
}
