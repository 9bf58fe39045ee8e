/*
 * Persists three linked record types: a checklist template, instances of it attached to a refugee
 * or an accommodation, and the numbered items of each instance. Each type names its columns in
 * GetLoadFields, reads them by position in Load and writes them by column name in DatenSpeichern
 * between fm.GetDB and fm.ReleaseDB. Referenced objects are read as ids and turned into objects
 * through fm.GetItem after the read. BuildInstanz joins the types: it names and, when needed,
 * saves the instance first, then creates and saves one item per non-blank line of the template's
 * Eintragungen, each pointing back at the instance.
 */
using DBTools;
using flInterface;
using System;
using Utils;

namespace flDatabase
{
	/// <summary>
	/// Eine Checkliste: je Zeile von Eintragungen ein Punkt, der in jeder Instanz abzuhaken ist.
	/// </summary>
	public class TCheckListe : DBObjekt, ICheckListe
	{
		public string Name { get; set; }
		public string Eintragungen { get; set; }

		public TCheckListe(int id) {
			this.id = id;
		}

		public override string ToString() => $"Checkliste {Name}";

		/// <summary>
		/// Orders checklists by Name through Tools.Compare; a null other passes null as the second
		/// name.
		/// </summary>
		public int CompareTo(ICheckListe other) => Tools.Compare(Name, other?.Name);

		public override string GetLoadFields() {
			// Load reads these columns by position, so this order and the idx steps in Load must
			// stay in step.
			return "id,Name,Eintragungen";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			if (ps != null) {
				BeginRead();
				int idx = 0;
				id = ps.GetValInt(idx++);
				Name = Read("Name", ps.GetValString(idx++));
				// The column holds a BLOB reference; fm.GetBLOB turns it into the text.
				// DatenSpeichern writes it with true as the third Update argument, like the other
				// BLOB-backed text columns in this document.
				Eintragungen = Read("Eintragungen", fm.GetBLOB(ps.GetValString(idx++), true), false);
			}
		}

		public override void DatenSpeichern(IFlueMa fm) {
			// Every save in this document works between GetDB and ReleaseDB; the finally releases
			// the database even when an Update throws.
			fm.GetDB();
			try {
				BeginUpdate(fm);
				Update("Name", Name);
				Update("Eintragungen", Eintragungen, true);
				EndUpdate();
			} finally {
				fm.ReleaseDB();
			}
		}

		/// <summary>Legt in der Instanz für jede nicht leere Zeile der Eintragungen einen Punkt an.</summary>
		public void BuildInstanz(IFlueMa fm, ICheckListInstanz i) {
			// An instance without a name takes the template's name.
			if (string.IsNullOrWhiteSpace(i.Name)) i.Name = Name;
			// The instance is saved before any item exists, so each item has an instance to store;
			// when it already has an id and items, this save is skipped, yet the loop below still
			// adds items.
			if (i.id == 0 || i.GetItems(fm).Length == 0) i.DatenSpeichern(fm);
			int nr = 0;
			// Splitting on both '\n' and '\r' makes every "\r\n" line end produce an empty piece,
			// which the next check drops; a null Eintragungen gives no items. Example: "A\r\n\r\n
			// B " splits into "A", "", "", "", " B " and yields item 1 "A" and item 2 "B".
			foreach (var z in (Eintragungen ?? "").Split('\n', '\r')) {
				if (string.IsNullOrWhiteSpace(z)) continue;
				var item = fm.NewItem<ICheckListInstanzItem>();
				item.Instanz = i;
				// nr only counts created items, so LfdNr runs 1, 2, 3 without gaps even when blank
				// lines are skipped.
				item.LfdNr = ++nr;
				item.Titel = z.Trim();
				item.DatenSpeichern(fm);
			}
		}
	}

	/// <summary>
	/// Eine Checkliste für einen Flüchtling oder eine Unterkunft.
	/// </summary>
	public class TCheckListInstanz : DBObjekt, ICheckListInstanz
	{
		public IFluechtling Fluechtling { get; set; }
		public IUnterkunft Unterkunft { get; set; }
		public string Name { get; set; }
		public string Hinweis { get; set; }
		public DateTime? Erstellung { get; set; }
		public IPerson Ersteller { get; set; }
		public IPerson Bearbeiter { get; set; }

		public TCheckListInstanz(int id) {
			this.id = id;
		}

		/// <summary>
		/// Shows the refugee's name, or the accommodation's name when there is no refugee.
		/// </summary>
		public override string ToString() => $"Checkliste {Name}: {Fluechtling?.NameVorname ?? Unterkunft?.Name}";

		/// <summary>
		/// Instances sort by creation date through Tools.DatumCompare.
		/// </summary>
		public int CompareTo(ICheckListInstanz other) => Tools.DatumCompare(Erstellung, other?.Erstellung);

		public override string GetLoadFields() {
			return "id,Fluechtling,Unterkunft,Name,Hinweis,Erstellung,Ersteller,Bearbeiter";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			// The ids start at 0, so when ps is null the GetItem calls below still run, with id 0.
			int fl = 0, uk = 0, er = 0, be = 0;
			if (ps != null) {
				BeginRead();
				int idx = 0;
				id = ps.GetValInt(idx++);
				fl = Read("Fluechtling", ps.GetValInt(idx++), true);
				uk = Read("Unterkunft", ps.GetValInt(idx++), true);
				Name = Read("Name", ps.GetValString(idx++));
				Hinweis = Read("Hinweis", ps.GetValString(idx++));
				Erstellung = Read("Erstellung", ps.GetValDateNull(idx++));
				er = Read("Ersteller", ps.GetValInt(idx++), true);
				be = Read("Bearbeiter", ps.GetValInt(idx++), true);
			}
			Fluechtling = fm.GetItem<IFluechtling>(fl);
			Unterkunft = fm.GetItem<IUnterkunft>(uk);
			Ersteller = fm.GetItem<IPerson>(er);
			Bearbeiter = fm.GetItem<IPerson>(be);
		}

		public override void DatenSpeichern(IFlueMa fm) {
			fm.GetDB();
			try {
				// Creation date and creator are filled in on save when missing, the creator from
				// fm.EigenePersonendaten.
				if (!Erstellung.HasValue) Erstellung = DateTime.Now;
				if (Ersteller == null) Ersteller = fm.EigenePersonendaten();
				BeginUpdate(fm);
				Update("Fluechtling", Fluechtling);
				Update("Unterkunft", Unterkunft);
				Update("Name", Name);
				Update("Hinweis", Hinweis);
				Update("Erstellung", Erstellung);
				Update("Ersteller", Ersteller);
				Update("Bearbeiter", Bearbeiter);
				EndUpdate();
			} finally {
				fm.ReleaseDB();
			}
		}

		public ICheckListInstanzItem[] GetItems(IFlueMa fm) {
			// An unsaved instance (id 0) returns an empty array without a query; otherwise the
			// items whose Instanz column equals this id, sorted by LfdNr. The cast means fm must
			// be a TFlueMa.
			return id == 0 ? new ICheckListInstanzItem[0] : ((TFlueMa)fm).GetAll<ICheckListInstanzItem>("Instanz=?", "LfdNr", id);
		}
	}

	/// <summary>
	/// Ein Punkt einer Checkliste; abgehakt, sobald BearbeitetAm gesetzt ist.
	/// </summary>
	public class TCheckListInstanzItem : DBObjekt, ICheckListInstanzItem
	{
		public ICheckListInstanz Instanz { get; set; }
		public int LfdNr { get; set; }
		public string Titel { get; set; }
		public string Anmerkung { get; set; }
		public DateTime? BearbeitetAm { get; set; }
		public IPerson BearbeitetVon { get; set; }

		public TCheckListInstanzItem(int id) {
			this.id = id;
		}

		public override string ToString() => $"{LfdNr}. {Titel}";

		/// <summary>
		/// A null other compares as LfdNr 0.
		/// </summary>
		public int CompareTo(ICheckListInstanzItem other) => LfdNr.CompareTo(other?.LfdNr ?? 0);

		public override string GetLoadFields() {
			return "id,Instanz,LfdNr,Titel,Anmerkung,BearbeitetAm,BearbeitetVon";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			int inst = 0, bv = 0;
			if (ps != null) {
				BeginRead();
				int idx = 0;
				id = ps.GetValInt(idx++);
				inst = Read("Instanz", ps.GetValInt(idx++), true);
				LfdNr = Read("LfdNr", ps.GetValInt(idx++));
				Titel = Read("Titel", ps.GetValString(idx++));
				Anmerkung = Read("Anmerkung", ps.GetValString(idx++));
				BearbeitetAm = Read("BearbeitetAm", ps.GetValDateNull(idx++));
				bv = Read("BearbeitetVon", ps.GetValInt(idx++), true);
			}
			Instanz = fm.GetItem<ICheckListInstanz>(inst);
			BearbeitetVon = fm.GetItem<IPerson>(bv);
		}

		public override void DatenSpeichern(IFlueMa fm) {
			fm.GetDB();
			try {
				BeginUpdate(fm);
				Update("Instanz", Instanz);
				Update("LfdNr", LfdNr);
				Update("Titel", Titel);
				Update("Anmerkung", Anmerkung);
				Update("BearbeitetAm", BearbeitetAm);
				Update("BearbeitetVon", BearbeitetVon);
				EndUpdate();
			} finally {
				fm.ReleaseDB();
			}
		}

		/// <summary>
		/// Takes edited values from a row back into the item; index 0 is skipped, and Titel,
		/// Anmerkung and BearbeitetAm follow from index 1 in the order WerteLaden writes them,
		/// leaving idx at 4.
		/// </summary>
		public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx) {
			idx = 1;
			Titel = WertSpeichern(o[idx++], Titel, ref up);
			Anmerkung = WertSpeichern(o[idx++], Anmerkung, ref up);
			BearbeitetAm = WertSpeichern(o[idx++], BearbeitetAm, ref up);
		}

		/// <summary>
		/// Writes the same three values from idx onward and advances idx by three; BearbeitetAm
		/// goes out as short date text.
		/// </summary>
		public override void WerteLaden(object[] row, IFlueMa fm, ref int idx) {
			row[idx++] = Titel;
			row[idx++] = Anmerkung;
			row[idx++] = Tools.ShortDate(BearbeitetAm);
		}
	}
}
