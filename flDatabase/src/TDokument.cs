/*
 * Defines the persisted document record and four more record types: print jobs with their
 * placeholders, forms and templates, recurring mail-outs and extra attributes. Each follows the
 * same cycle: GetLoadFields names the columns, Load reads them by position and turns id columns
 * into objects through fm.GetItem, and DatenSpeichern writes them by column name between GetDB and
 * ReleaseDB. TDokument keeps its binary content out of Load: it remembers only the BLOB reference,
 * fetches the bytes on demand in LoadDaten and writes them only after the Daten setter has marked
 * them new. A document names its owners through one column per owner kind, which AddOwner picks
 * from the owner's OwnerFeld. TDruckJob stores its placeholders as a text BLOB of Name=Wert lines
 * and parses that text back on load.
 */
using DBTools;
using flInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace flDatabase
{
	/// <summary>
	/// Ein Dokument mit seinen Daten (BLOB) und den Eigentümern, denen es zugeordnet ist (je
	/// Eigentümer-Art eine Spalte, siehe IDokumentEigentümer.OwnerFeld).
	/// </summary>
	public class TDokument : DBObjekt, IDokument
	{
		public IFluechtling Fluechtling { get; set; }
		public IUnterkunft Unterkunft { get; set; }
		public IKrankenschein Krankenschein { get; set; }
		public IGespraech Gespräch { get; set; }
		public IArbeit Arbeit { get; set; }
		public IAntrag Antrag { get; set; }
		public IWiderspruch Widerspruch { get; set; }
		public IFluechtlingKurs FKurs { get; set; }
		public IUnterkunftVertrag Vertrag { get; set; }
		public string Guid { get; set; }
		public string Kategorie { get; set; }
		public string Titel { get; set; }
		public DateTime Datum { get; set; }
		public string Ersteller { get; set; }
		public IPerson ErstellerRef { get; set; }
		public string DateiName { get; set; }
		public string Label { get; set; }

		/// <summary>
		/// Byte cache: null until LoadDaten or the Daten setter fills it, and reset to null by
		/// Load.
		/// </summary>
		private byte[] daten;
		/// <summary>
		/// The BLOB reference read from the Daten column; LoadDaten uses it to fetch the bytes.
		/// </summary>
		private string datenBLOB;
		/// <summary>
		/// Set by the Daten setter and cleared by Load and after a save; DatenSpeichern writes the
		/// Daten column only while it is set.
		/// </summary>
		private bool datenNeu;

		/// <summary>
		/// Write-only; reading goes through LoadDaten. Setting marks the bytes for the next save.
		/// </summary>
		public byte[] Daten { set { daten = value; datenNeu = true; } }

		public TDokument(int id) {
			this.id = id;
			// New documents default to the current time.
			Datum = DateTime.Now;
		}

		/// <summary>Ein Dokument des Dokumentenservers; seine Referenzen nennen die Eigentümer.</summary>
		public TDokument(TFlueMa fm, DokMan.rDok d) : this(0) {
			// this(0) has already set Datum to now; the lines below overwrite it and fill the
			// fields from the server entry, leaving id at 0.
			SetLoadMarker(fm);
			Guid = d.Id;
			Titel = d.Titel;
			Kategorie = d.Kategorie;
			Label = d.Label;
			DateiName = d.DateiName;
			// The creator's name wins; the author is used when it is blank.
			Ersteller = string.IsNullOrWhiteSpace(d.CreatorName) ? d.Autor : d.CreatorName;
			// Falls back from the creation date to the file date, and to DateTime.MinValue when
			// both give null.
			Datum = Tools.GetDateNull(d.Erstellung) ?? Tools.GetDateNull(d.DateiDatum) ?? DateTime.MinValue;
			foreach (var r in d.Referenzen) {
				// Each reference has the form prefix, underscore, id and is split at the last
				// underscore. Example: "FLK_42" gives prefix "FLK" and id 42, so FKurs becomes
				// GetItem(42). References without an underscore, with it at position 0 or with a
				// non-numeric tail are skipped, and unknown prefixes change nothing. "GE" matches
				// TGespraech.RefLabel.
				int p = r.LastIndexOf('_');
				if (p <= 0 || !int.TryParse(r.Substring(p + 1), out int oid)) continue;
				switch (r.Substring(0, p)) {
					case "FL": Fluechtling = fm.GetItem<IFluechtling>(oid); break;
					case "FLK": FKurs = fm.GetItem<IFluechtlingKurs>(oid); break;
					case "AN": Antrag = fm.GetItem<IAntrag>(oid); break;
					case "GE": Gespräch = fm.GetItem<IGespraech>(oid); break;
				}
			}
		}

		public override string ToString() {
			return $"Dokument: {Titel} / {Tools.Date2Str(Datum)}";
		}

		public override string GetLoadFields() {
			// Load reads by this order; the Daten column sits between DateiName and Label.
			return "id,Fluechtling,Unterkunft,Krankenschein,Gespraech,Arbeit,Antrag,Widerspruch,FKurs,Vertrag,Guid,Kategorie,Titel,Datum,Ersteller,ErstellerRef,DateiName,Daten,Label";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			// All ids start at 0, so the GetItem calls below also run when ps is null.
			int fl = 0, uk = 0, ks = 0, ge = 0, ar = 0, an = 0, wi = 0, fk = 0, ve = 0, er = 0;
			if (ps != null) {
				BeginRead();
				int idx = 0;
				id = ps.GetValInt(idx++);
				fl = Read("Fluechtling", ps.GetValInt(idx++), true);
				uk = Read("Unterkunft", ps.GetValInt(idx++), true);
				ks = Read("Krankenschein", ps.GetValInt(idx++), true);
				ge = Read("Gespraech", ps.GetValInt(idx++), true);
				ar = Read("Arbeit", ps.GetValInt(idx++), true);
				an = Read("Antrag", ps.GetValInt(idx++), true);
				wi = Read("Widerspruch", ps.GetValInt(idx++), true);
				fk = Read("FKurs", ps.GetValInt(idx++), true);
				ve = Read("Vertrag", ps.GetValInt(idx++), true);
				Guid = Read("Guid", ps.GetValString(idx++));
				Kategorie = Read("Kategorie", ps.GetValString(idx++));
				Titel = Read("Titel", ps.GetValString(idx++));
				Datum = Read("Datum", ps.GetValDate(idx++));
				Ersteller = Read("Ersteller", ps.GetValString(idx++));
				er = Read("ErstellerRef", ps.GetValInt(idx++), true);
				DateiName = Read("DateiName", ps.GetValString(idx++));
				// Only the BLOB reference is kept here; the bytes are fetched later by LoadDaten.
				datenBLOB = ps.GetValString(idx++);
				Label = Read("Label", ps.GetValString(idx++));
			}
			Fluechtling = fm.GetItem<IFluechtling>(fl);
			Unterkunft = fm.GetItem<IUnterkunft>(uk);
			Krankenschein = fm.GetItem<IKrankenschein>(ks);
			Gespräch = fm.GetItem<IGespraech>(ge);
			Arbeit = fm.GetItem<IArbeit>(ar);
			Antrag = fm.GetItem<IAntrag>(an);
			Widerspruch = fm.GetItem<IWiderspruch>(wi);
			FKurs = fm.GetItem<IFluechtlingKurs>(fk);
			Vertrag = fm.GetItem<IUnterkunftVertrag>(ve);
			ErstellerRef = fm.GetItem<IPerson>(er);
			// Drops cached bytes and a pending write, so after a reload LoadDaten fetches the
			// content from the new datenBLOB.
			daten = null;
			datenNeu = false;
		}

		public override void DatenSpeichern(IFlueMa fm) {
			fm.GetDB();
			try {
				// When neither a creator name nor a reference is set, the current user's person
				// record becomes ErstellerRef and the next line copies its NameVorname into
				// Ersteller; a given name leaves ErstellerRef untouched.
				if (ErstellerRef == null && string.IsNullOrWhiteSpace(Ersteller)) ErstellerRef = fm.EigenePersonendaten();
				if (string.IsNullOrWhiteSpace(Ersteller)) Ersteller = ErstellerRef?.NameVorname;
				BeginUpdate(fm);
				Update("Fluechtling", Fluechtling);
				Update("Unterkunft", Unterkunft);
				Update("Krankenschein", Krankenschein);
				Update("Gespraech", Gespräch);
				Update("Arbeit", Arbeit);
				Update("Antrag", Antrag);
				Update("Widerspruch", Widerspruch);
				Update("FKurs", FKurs);
				Update("Vertrag", Vertrag);
				Update("Guid", Guid);
				Update("Kategorie", Kategorie);
				Update("Titel", Titel);
				Update("Datum", Datum);
				Update("Ersteller", Ersteller);
				Update("ErstellerRef", ErstellerRef);
				Update("DateiName", DateiName);
				// The bytes are written only after the setter was used, so saving metadata does
				// not rewrite the content.
				if (datenNeu) Update("Daten", daten, true, false);
				Update("Label", Label);
				EndUpdate();
				// Cleared only once EndUpdate has returned; if an Update throws, the flag stays
				// set and the next save writes the bytes again.
				datenNeu = false;
			} finally {
				fm.ReleaseDB();
			}
		}

		public byte[] LoadDaten(IFlueMa fm) {
			// Fetches at most once and then returns the cached array; bytes given through the
			// setter are returned without a fetch. With no reference and nothing set, the result
			// is null.
			if (daten == null && !string.IsNullOrWhiteSpace(datenBLOB)) {
				fm.GetDB();
				try {
					daten = fm.GetBLOBBytes(datenBLOB, true);
				} finally {
					fm.ReleaseDB();
				}
			}
			return daten;
		}

		/// <summary>
		/// The nine owner slots in fixed order, read by CountOwner and HatOwner; ErstellerRef is
		/// not one of them.
		/// </summary>
		private IDBObjekt[] Owner => new IDBObjekt[] { Fluechtling, Unterkunft, Krankenschein, Gespräch, Arbeit, Antrag, Widerspruch, FKurs, Vertrag };

		/// <summary>Ordnet das Dokument dem Eigentümer zu (in der Spalte seines OwnerFeld).</summary>
		public void AddOwner(IFlueMa fm, IDokumentEigentümer o) {
			// A null owner or an unknown OwnerFeld changes nothing; an existing owner of the same
			// kind is replaced. The cast throws InvalidCastException when the object does not
			// implement the interface of the column its OwnerFeld names. Example: a TGespraech has
			// OwnerFeld "Gespraech" and lands in Gespräch.
			switch (o?.OwnerFeld) {
				case "Fluechtling": Fluechtling = (IFluechtling)o; break;
				case "Unterkunft": Unterkunft = (IUnterkunft)o; break;
				case "Krankenschein": Krankenschein = (IKrankenschein)o; break;
				case "Gespraech": Gespräch = (IGespraech)o; break;
				case "Arbeit": Arbeit = (IArbeit)o; break;
				case "Antrag": Antrag = (IAntrag)o; break;
				case "Widerspruch": Widerspruch = (IWiderspruch)o; break;
				case "FKurs": FKurs = (IFluechtlingKurs)o; break;
				case "Vertrag": Vertrag = (IUnterkunftVertrag)o; break;
			}
		}

		/// <summary>
		/// Number of filled owner slots, from 0 to 9.
		/// </summary>
		public int CountOwner() => Owner.Count(o => o != null);

		/// <summary>
		/// Compares id and runtime type together, so a refugee and an accommodation that share id 5
		/// are not confused.
		/// </summary>
		public bool HatOwner(IDokumentEigentümer o) => o != null && Owner.Any(x => x != null && x.id == o.id && x.GetType() == o.GetType());
	}

	/// <summary>
	/// Ein vorbereiteter Druck: Formular und die bei der Erstellung ermittelten Platzhalter.
	/// </summary>
	public class TDruckJob : DBObjekt, IDruckJob
	{
		public DateTime ZeitMarke { get; set; }
		public string Titel { get; set; }
		public string FormularName { get; set; }
		public string Nationalitaet { get; set; }
		public IPerson Person { get; set; }
		public IUnterkunft Unterkunft { get; set; }
		public IKurs Kurs { get; set; }
		public IFluechtlingKurs KursTeilnehmer { get; set; }
		public string RaumNr { get; set; }
		/// <summary>
		/// Starts as an empty array rather than null.
		/// </summary>
		public DruckPlatzhalter[] DruckParameter { get; set; } = new DruckPlatzhalter[0];
		public IFluechtling ArchivZiel { get; set; }

		public TDruckJob(int id) {
			this.id = id;
			// Defaults to the current time; Load overwrites it.
			ZeitMarke = DateTime.Now;
		}

		public override string ToString() => $"DruckJob: {Titel} / {Tools.DateTime2Str(ZeitMarke)}";

		public override string GetLoadFields() {
			return "id,ZeitMarke,Titel,FormularName,Nationalitaet,Person,Unterkunft,Kurs,KursTeilnehmer,RaumNr,DruckParameter,ArchivZiel";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			int pe = 0, uk = 0, ku = 0, kt = 0, az = 0;
			if (ps != null) {
				BeginRead();
				int idx = 0;
				id = ps.GetValInt(idx++);
				ZeitMarke = Read("ZeitMarke", ps.GetValDate(idx++));
				Titel = Read("Titel", ps.GetValString(idx++));
				FormularName = Read("FormularName", ps.GetValString(idx++));
				Nationalitaet = Read("Nationalitaet", ps.GetValString(idx++));
				pe = Read("Person", ps.GetValInt(idx++), true);
				uk = Read("Unterkunft", ps.GetValInt(idx++), true);
				ku = Read("Kurs", ps.GetValInt(idx++), true);
				kt = Read("KursTeilnehmer", ps.GetValInt(idx++), true);
				RaumNr = Read("RaumNr", ps.GetValString(idx++));
				// The placeholders come from a text BLOB and are decoded by ParameterLesen.
				DruckParameter = ParameterLesen(Read("DruckParameter", fm.GetBLOB(ps.GetValString(idx++), true), false));
				az = Read("ArchivZiel", ps.GetValInt(idx++), true);
			}
			Person = fm.GetItem<IPerson>(pe);
			Unterkunft = fm.GetItem<IUnterkunft>(uk);
			Kurs = fm.GetItem<IKurs>(ku);
			KursTeilnehmer = fm.GetItem<IFluechtlingKurs>(kt);
			ArchivZiel = fm.GetItem<IFluechtling>(az);
		}

		/// <summary>Die Platzhalter als Zeilen "Name=Wert" (Zeilenumbrüche im Wert als \n).</summary>
		private static string ParameterText(DruckPlatzhalter[] pl) {
			// Backslashes are doubled before newlines become "\n", so the backslash added for a
			// newline is not doubled again; this keeps each placeholder on one line. Example: Wert
			// "a\b", newline, "c" is stored as a\\b\nc. A null Wert is written as empty.
			return string.Join("\n", (pl ?? new DruckPlatzhalter[0]).Select(p => p.Name + "=" + (p.Wert ?? "").Replace("\\", "\\\\").Replace("\n", "\\n")));
		}

		private static DruckPlatzhalter[] ParameterLesen(string s) {
			var l = new List<DruckPlatzhalter>();
			foreach (var z in (s ?? "").Split('\n')) {
				int p = z.IndexOf('=');
				// Splits at the first '=', so a value may contain '='; lines without '=' or
				// starting with it are dropped. The regex replaces each backslash and the
				// character after it: "n" becomes a newline, anything else stands for itself.
				// Example: Adr=A\nB gives Name "Adr" and Wert "A", newline, "B".
				if (p > 0) l.Add(DruckPlatzhalter.Create(z.Substring(0, p), System.Text.RegularExpressions.Regex.Replace(z.Substring(p + 1), @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value)));
			}
			return l.ToArray();
		}

		public override void DatenSpeichern(IFlueMa fm) {
			fm.GetDB();
			try {
				BeginUpdate(fm);
				Update("ZeitMarke", ZeitMarke);
				Update("Titel", Titel);
				Update("FormularName", FormularName);
				Update("Nationalitaet", Nationalitaet);
				Update("Person", Person);
				Update("Unterkunft", Unterkunft);
				Update("Kurs", Kurs);
				Update("KursTeilnehmer", KursTeilnehmer);
				Update("RaumNr", RaumNr);
				// The placeholders go out as text built by ParameterText, with true as the third
				// argument like the other BLOB-backed columns.
				Update("DruckParameter", ParameterText(DruckParameter), true);
				Update("ArchivZiel", ArchivZiel);
				EndUpdate();
			} finally {
				fm.ReleaseDB();
			}
		}

		public void AddPlatzhalter(DruckPlatzhalter[] ph) {
			// Appends to the existing placeholders instead of replacing them; null on either side
			// counts as empty and duplicate names are kept.
			DruckParameter = (DruckParameter ?? new DruckPlatzhalter[0]).Concat(ph ?? new DruckPlatzhalter[0]).ToArray();
		}

		public void AddPlatzhalter(string Name, string Wert) {
			AddPlatzhalter(new[] { DruckPlatzhalter.Create(Name, Wert) });
		}
	}

	/// <summary>
	/// Ein Formular oder eine Vorlage (Mail, Schreiben, Skript): Original und bearbeitete
	/// Fassung von Text (Def) und Code.
	/// </summary>
	public class TFormular : DBObjekt, IFormular
	{
		public string Name { get; set; }
		public string Nationalitaet { get; set; }
		public FormularArt Art { get; set; }
		public string Original { get; set; }
		public string Bearbeitet { get; set; }
		/// <summary>
		/// Read by AktCode in the same way AktDef reads Original and Bearbeitet.
		/// </summary>
		public string cOriginal { get; set; }
		public string cBearbeitet { get; set; }
		public string Kategorie { get; set; }
		public string DokKategorie { get; set; }
		/// <summary>
		/// New forms are visible by default; Load overwrites the value.
		/// </summary>
		public bool Sichtbar { get; set; } = true;

		public TFormular(int id) {
			this.id = id;
		}

		public override string ToString() => $"Formular: {Name} ({Art})";

		public override string GetLoadFields() {
			return "id,Name,Nationalitaet,Art,Original,Bearbeitet,cOriginal,cBearbeitet,Kategorie,DokKategorie,Sichtbar";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			if (ps != null) {
				BeginRead();
				int idx = 0;
				id = ps.GetValInt(idx++);
				Name = Read("Name", ps.GetValString(idx++));
				Nationalitaet = Read("Nationalitaet", ps.GetValString(idx++));
				// Art is stored as an int and cast back to the enum without a range check.
				Art = (FormularArt)Read("Art", ps.GetValInt(idx++));
				Original = Read("Original", fm.GetBLOB(ps.GetValString(idx++), true), false);
				Bearbeitet = Read("Bearbeitet", fm.GetBLOB(ps.GetValString(idx++), true), false);
				cOriginal = Read("cOriginal", fm.GetBLOB(ps.GetValString(idx++), true), false);
				cBearbeitet = Read("cBearbeitet", fm.GetBLOB(ps.GetValString(idx++), true), false);
				Kategorie = Read("Kategorie", ps.GetValString(idx++));
				DokKategorie = Read("DokKategorie", ps.GetValString(idx++));
				Sichtbar = Read("Sichtbar", ps.GetValBool(idx++));
			}
		}

		public override void DatenSpeichern(IFlueMa fm) {
			fm.GetDB();
			try {
				BeginUpdate(fm);
				Update("Name", Name);
				Update("Nationalitaet", Nationalitaet);
				Update("Art", (int)Art);
				Update("Original", Original, true);
				Update("Bearbeitet", Bearbeitet, true);
				Update("cOriginal", cOriginal, true);
				Update("cBearbeitet", cBearbeitet, true);
				Update("Kategorie", Kategorie);
				Update("DokKategorie", DokKategorie);
				Update("Sichtbar", Sichtbar);
				EndUpdate();
			} finally {
				fm.ReleaseDB();
			}
		}

		/// <summary>Die gültige Fassung: die bearbeitete, sonst das Original</summary>
		public string AktDef() => string.IsNullOrEmpty(Bearbeitet) ? (string.IsNullOrEmpty(Original) ? null : Original) : Bearbeitet;

		/// <summary>
		/// Same rule as AktDef for the code: the edited code wins, empty strings count as missing,
		/// and the result is null when both are empty.
		/// </summary>
		public string AktCode() => string.IsNullOrEmpty(cBearbeitet) ? (string.IsNullOrEmpty(cOriginal) ? null : cOriginal) : cBearbeitet;

		/// <summary>Die Platzhalter &lt;Name&gt; der gültigen Fassung</summary>
		public string[] VerwendetePlatzhalter() {
			// A placeholder is text in angle brackets without further brackets or whitespace
			// inside. Example: "Hallo <Name>, <Datum> <Name>" gives Name and Datum once each,
			// while "<a b>" does not match.
			return System.Text.RegularExpressions.Regex.Matches(AktDef() ?? "", "<([^<> \n\r\t]+)>")
				.Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value).Distinct().ToArray();
		}

		/// <summary>Wird das Formular von Versandaufträgen verwendet?</summary>
		public bool GibtReferenzen(IFlueMa fm) => ((TFlueMa)fm).GetCount<IVersandAuftrag>("Formular=?", id) > 0;
	}

	/// <summary>
	/// Ein regelmäßiger Versand (z.B. der Belegungsliste) an Empfänger zu Wochentag und Stunde.
	/// </summary>
	public class TVersandAuftrag : DBObjekt, IVersandAuftrag
	{
		public string Titel { get; set; }
		public IFormular Formular { get; set; }
		public IPerson Person { get; set; }
		public int? WochenTag { get; set; }
		public int? Stunde { get; set; }
		public string DatumPattern { get; set; }
		public string Empfaenger { get; set; }
		public string Betreff { get; set; }
		public string Anschreiben { get; set; }
		public DateTime? LastSend { get; set; }
		public string Opts { get; set; }
		public bool? StaatenZählung { get; set; }
		public bool? RaumSortierung { get; set; }
		public bool? LeereRäume { get; set; }
		public bool? FreieBetten { get; set; }
		public bool? PersonenListe { get; set; }
		public double BildHoehe { get; set; }
		public string FileType { get; set; }

		public TVersandAuftrag(int id) {
			this.id = id;
		}

		public override string ToString() => $"Versand: {Titel}";

		public override string GetLoadFields() {
			// Column names spell the umlauts out (StaatenZaehlung, LeereRaeume) while the
			// properties use them; Read and Update take the column names.
			return "id,Titel,Formular,Person,WochenTag,Stunde,DatumPattern,Empfaenger,Betreff,Anschreiben,LastSend,Opts,StaatenZaehlung,RaumSortierung,LeereRaeume,FreieBetten,PersonenListe,BildHoehe,FileType";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			int fo = 0, pe = 0;
			if (ps != null) {
				BeginRead();
				int idx = 0;
				id = ps.GetValInt(idx++);
				Titel = Read("Titel", ps.GetValString(idx++));
				fo = Read("Formular", ps.GetValInt(idx++), true);
				pe = Read("Person", ps.GetValInt(idx++), true);
				// WochenTag and Stunde are nullable, read with GetValIntNull.
				WochenTag = Read("WochenTag", ps.GetValIntNull(idx++));
				Stunde = Read("Stunde", ps.GetValIntNull(idx++));
				DatumPattern = Read("DatumPattern", ps.GetValString(idx++));
				Empfaenger = Read("Empfaenger", ps.GetValString(idx++));
				Betreff = Read("Betreff", ps.GetValString(idx++));
				Anschreiben = Read("Anschreiben", ps.GetValString(idx++));
				LastSend = Read("LastSend", ps.GetValDateNull(idx++));
				Opts = Read("Opts", ps.GetValString(idx++));
				StaatenZählung = Read("StaatenZaehlung", ps.GetValBoolNull(idx++));
				RaumSortierung = Read("RaumSortierung", ps.GetValBoolNull(idx++));
				LeereRäume = Read("LeereRaeume", ps.GetValBoolNull(idx++));
				FreieBetten = Read("FreieBetten", ps.GetValBoolNull(idx++));
				PersonenListe = Read("PersonenListe", ps.GetValBoolNull(idx++));
				BildHoehe = Read("BildHoehe", ps.GetValDouble(idx++));
				FileType = Read("FileType", ps.GetValString(idx++));
			}
			Formular = fm.GetItem<IFormular>(fo);
			Person = fm.GetItem<IPerson>(pe);
		}

		public override void DatenSpeichern(IFlueMa fm) {
			fm.GetDB();
			try {
				BeginUpdate(fm);
				Update("Titel", Titel);
				Update("Formular", Formular);
				Update("Person", Person);
				Update("WochenTag", WochenTag);
				Update("Stunde", Stunde);
				Update("DatumPattern", DatumPattern);
				Update("Empfaenger", Empfaenger);
				Update("Betreff", Betreff);
				Update("Anschreiben", Anschreiben);
				Update("LastSend", LastSend);
				Update("Opts", Opts);
				Update("StaatenZaehlung", StaatenZählung);
				Update("RaumSortierung", RaumSortierung);
				Update("LeereRaeume", LeereRäume);
				Update("FreieBetten", FreieBetten);
				Update("PersonenListe", PersonenListe);
				Update("BildHoehe", BildHoehe);
				Update("FileType", FileType);
				EndUpdate();
			} finally {
				fm.ReleaseDB();
			}
		}

		/// <summary>
		/// Ist der Tag ein Versandtag? Mit DatumPattern (Tage des Monats, durch Komma getrennt,
		/// z.B. "1,15") entscheidet der Monatstag, sonst der Wochentag (0 = Sonntag; ohne: jeder Tag).
		/// </summary>
		public bool MatchDate(DateTime dt) {
			// A DatumPattern overrides WochenTag. Example: "1,15" matches the 1st and 15th of any
			// month, whatever the weekday.
			if (!string.IsNullOrWhiteSpace(DatumPattern))
				return Tools.SplitInt(',', DatumPattern).Contains(dt.Day);
			// DayOfWeek counts Sunday as 0 through Saturday as 6, so WochenTag 1 matches Mondays;
			// without a WochenTag every day matches. Stunde is not checked here.
			return !WochenTag.HasValue || (int)dt.DayOfWeek == WochenTag.Value;
		}
	}

	/// <summary>
	/// Ein zusätzliches Attribut, das für Dokumente oder Ordner eines Bereichs als Platzhalter
	/// aus einer Eigenschaft übernommen wird.
	/// </summary>
	public class TZusatzAttribut : DBObjekt, IZusatzAttribut
	{
		public string Platzhalter { get; set; }
		public string Property { get; set; }
		public AttributBereich Bereich { get; set; }
		public bool Dokumente { get; set; }
		public bool Ordner { get; set; }

		public TZusatzAttribut(int id) {
			this.id = id;
		}

		public override string ToString() => $"Attribut: {Platzhalter} = {Property}";

		public override string GetLoadFields() {
			// Load reads by this order.
			return "id,Platzhalter,Property,Bereich,Dokumente,Ordner";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			if (ps != null) {
				BeginRead();
				int idx = 0;
				id = ps.GetValInt(idx++);
				Platzhalter = Read("Platzhalter", ps.GetValString(idx++));
				Property = Read("Property", ps.GetValString(idx++));
				// Bereich is stored as an int and cast back to the enum without a check.
				Bereich = (AttributBereich)Read("Bereich", ps.GetValInt(idx++));
				Dokumente = Read("Dokumente", ps.GetValBool(idx++));
				Ordner = Read("Ordner", ps.GetValBool(idx++));
			}
		}

		public override void DatenSpeichern(IFlueMa fm) {
			fm.GetDB();
			try {
				BeginUpdate(fm);
				Update("Platzhalter", Platzhalter);
				Update("Property", Property);
				Update("Bereich", (int)Bereich);
				Update("Dokumente", Dokumente);
				Update("Ordner", Ordner);
				EndUpdate();
			} finally {
				fm.ReleaseDB();
			}
		}
	}
}
