/*
 * Persists a conversation record and its many-to-many link to refugees in the
 * GespraecheFluechtlinge table. Load reads the scalar columns and, for a saved record, the linked
 * refugees sorted by name; DatenSpeichern writes the scalar columns and rewrites the link rows
 * only after the Fluechtlinge setter has marked the list as changed. As a document owner it hands
 * itself to fm for document lookups and labels itself with "GE_" and its id.
 */
using DBTools;
using flInterface;
using System;
using System.Linq;
using Utils;

namespace flDatabase
{
	/// <summary>
	/// Ein Gespräch mit einem oder mehreren Flüchtlingen (Zuordnung in GespraecheFluechtlinge).
	/// </summary>
	public class TGespraech : DBObjekt, IGespraech
	{
		/// <summary>
		/// Never null: the setter replaces null by an empty array.
		/// </summary>
		private IFluechtling[] fluechtlinge = new IFluechtling[0];
		/// <summary>
		/// Set by the setter and cleared by Load and after the link rows are rewritten.
		/// </summary>
		private bool fluechtlingeGeaendert;

		public IFluechtling[] Fluechtlinge {
			get => fluechtlinge;
			set { fluechtlinge = value ?? new IFluechtling[0]; fluechtlingeGeaendert = true; }
		}

		/// <summary>
		/// Null entries are skipped; names are joined with "; ".
		/// </summary>
		public string FlüchtlingeNamen => string.Join("; ", fluechtlinge.Where(f => f != null).Select(f => f.NameVorname));

		public string Titel { get; set; }
		public string Kategorie { get; set; }
		public string Anmerkungen { get; set; }
		public DateTime? Erstellt { get; set; }
		public IPerson Verfasser { get; set; }
		public string VerfasserName { get; set; }
		public bool Privat { get; set; }
		public string Label { get; set; }

		public TGespraech(int id) {
			this.id = id;
		}

		public override string ToString() {
			return $"Gespräch: {FlüchtlingeNamen} / {Tools.Date2Str(Erstellt)}";
		}

		public override string GetLoadFields() {
			return "id,Titel,Kategorie,AnmerkungenText,Erstellt,Verfasser,VerfasserName,Privat,Label";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			int vrf = 0;
			if (ps != null) {
				BeginRead();
				int idx = 0;
				id = ps.GetValInt(idx++);
				Titel = Read("Titel", ps.GetValString(idx++));
				Kategorie = Read("Kategorie", ps.GetValString(idx++));
				// The column holds a BLOB reference that fm.GetBLOB turns into the text.
				Anmerkungen = Read("AnmerkungenText", fm.GetBLOB(ps.GetValString(idx++), true));
				Erstellt = Read("Erstellt", ps.GetValDateNull(idx++));
				vrf = Read("Verfasser", ps.GetValInt(idx++), true);
				VerfasserName = Read("VerfasserName", ps.GetValString(idx++));
				Privat = Read("Privat", ps.GetValBool(idx++));
				Label = Read("Label", ps.GetValString(idx++));
			}
			Verfasser = fm.GetItem<IPerson>(vrf);
			// An unsaved record (id 0) skips the query. Assigning the field directly, not through
			// the setter, keeps the change flag clear.
			fluechtlinge = id > 0
				? ((TFlueMa)fm).GetAll<IFluechtling>("id IN (SELECT Fluechtling FROM GespraecheFluechtlinge WHERE Gespraech=?)", "Name,Vorname", id)
				: new IFluechtling[0];
			fluechtlingeGeaendert = false;
		}

		public override void DatenSpeichern(IFlueMa fm) {
			fm.GetDB();
			try {
				// VerfasserName is filled from Verfasser only when it is blank.
				if (string.IsNullOrWhiteSpace(VerfasserName) && Verfasser != null)
					VerfasserName = Verfasser.NameVorname;
				if (!Erstellt.HasValue) Erstellt = DateTime.Now;
				BeginUpdate(fm);
				Update("Titel", Titel);
				Update("Kategorie", Kategorie);
				Update("AnmerkungenText", Anmerkungen, true);
				Update("Erstellt", Erstellt);
				Update("Verfasser", Verfasser);
				Update("VerfasserName", VerfasserName);
				Update("Privat", Privat);
				Update("Label", Label);
				EndUpdate();
				// Runs after EndUpdate and uses id: all link rows of this conversation are
				// deleted, then one row per distinct, non-null refugee is inserted.
				if (fluechtlingeGeaendert) {
					var lfm = (TFlueMa)fm;
					lfm.GetPrepared("DELETE FROM GespraecheFluechtlinge WHERE Gespraech=?").Execute(id);
					var ps = lfm.GetPrepared("INSERT INTO GespraecheFluechtlinge (Gespraech,Fluechtling) VALUES (?,?)");
					foreach (var f in fluechtlinge.Where(f => f != null).Distinct())
						ps.Execute(id, f.id);
					// Cleared only after every insert has run; an exception leaves the flag set
					// for the next save.
					fluechtlingeGeaendert = false;
				}
			} finally {
				fm.ReleaseDB();
			}
		}

		#region IDokumentEigentümer Member

		public IDokument[] GetDokumente(IFlueMa fm, bool familie, string kategorie, DateTime? dtVon, DateTime? dtBis, string ersteller, string titel)
			=> fm.GetDokumente(new IDokumentEigentümer[] { this }, kategorie, dtVon, dtBis, ersteller, titel);

		public bool HatDokumente(IFlueMa fm) => fm.HatDokumente(this);

		/// <summary>
		/// Matches the "GE" prefix that TDokument's server constructor parses.
		/// </summary>
		public string RefLabel => $"GE_{id}";

		/// <summary>
		/// Tells TDokument.AddOwner to put this conversation into the Gespraech column.
		/// </summary>
		public string OwnerFeld => "Gespraech";
		#endregion
	}
}
