/*
 * Keeps one person record of the Fluechtlinge table in memory, loads and saves it, and runs the
 * workflows that change it: moving into or out of accommodation, changing carers, course warnings
 * and family assignment. Load fills the fields from a row whose 51 columns GetLoadFields lists.
 * DatenSpeichern writes the plain columns back, then passes each changed dated group (status, fee
 * status, residence title, cost bearer) to SetVonBisBezeichnung, which ends, updates or starts a
 * history entry; the setters of these groups raise the change flags it reads. WerteLaden and
 * WerteSpeichern copy the same fields to and from a grid row array in one fixed column order. The
 * workflow methods hold the database between GetDB and ReleaseDB, roll back and return the
 * exception message on failure or an empty string on success, and send template mails or create
 * print jobs.
 */
using Utils;
using flInterface;
using DBTools;
using System;
using System.Collections.Generic;
using DruckSystem;
using StringTools = Utils.Tools;
using System.Text;

namespace flDatabase
{
	/// <summary>
	/// The id, DoLog, the Read and Update column helpers, the protocol calls and GetCur used below
	/// are inherited. The constructor only sets the id and Load fills the rest. Many methods cast
	/// the IFlueMa argument to TFlueMa, so they throw InvalidCastException for any other
	/// implementation.
	/// </summary>
	public class TFluechtling : DBObjekt, IFluechtling
	{
		public string Name { get; set; }
		public string Vorname { get; set; }
		/// <summary>
		/// Holds the value after Tools.DecodeGeschlecht, so reading Geschlecht can return something
		/// other than what was assigned; GetOberhaupt compares this stored value with "m".
		/// </summary>
		private string geschlecht;
		public string Geschlecht
		{
		   get
		   {
				return geschlecht;
			}
		   set
		   {
			   geschlecht = Tools.DecodeGeschlecht(value);
		   }
		}
		public string KennNummer { get; set; }
		public string ImportNummer { get; set; }
		/// <summary>
		/// Set only by Load, from the newest FamilienMitglied_cur row, and by SetFamilie. A blank
		/// value switches off the family variants of GetSollstellungenFür, GetGespraeche and
		/// GetDokumente and makes GetOberhaupt return null.
		/// </summary>
		public string Familie { get; private set; }
		public string FamilienStand { get; set; }
		public int? AnzahlKinder { get; set; }
		public string FamilieIn { get; set; }
		public string Aktenzeichen { get; set; }
		public string Ethnie { get; set; }
		public string WarnHinweis { get; set; }
		public string DebitorKennung { get; set; }
		public string Nationalitaet { get; set; }
		public string Anschrift { get; set; }
		public string Religion { get; set; }
		public DateTime? GeburtsDatum { get; set; }
		public DateTime? ZugangDatum { get; set; }
		public DateTime? AbgangDatum { get; set; }
		public string AbgangGrund { get; set; }
		public bool KurseFortsetzen { get; set; }
		public DateTime? WarteListeAb { get; set; }
		/// <summary>
		/// Backing field for AufWarteliste; Load writes it directly so that reading a row never
		/// restamps WarteListeAb.
		/// </summary>
		private bool? _aufWarteliste;
		public bool? AufWarteliste
		{
			set
			{
				// Only a real change counts, so assigning the same value again keeps the earlier
				// WarteListeAb. Example: null or false to true sets WarteListeAb to today; true to
				// true, or true to false, leaves it as it is.
				if ( value != _aufWarteliste ) {
					_aufWarteliste = value;
					if ( _aufWarteliste.HasValue && _aufWarteliste.Value )
						WarteListeAb = DateTime.Today;
				}
			}
			get { return _aufWarteliste; }
		}
		public string SprachNiveau { get; set; }
		public DateTime? SprachTestEinladung { get; set; }
		public string Anmerkungen { get; set; }
		public bool Marker { get; set; }

		private string _gebStatus;
		/// <summary>
		/// Raised by any of the three GebStatus setters and cleared only in Load. DatenSpeichern
		/// reads it to decide whether the fee status history needs an entry and does not reset it
		/// afterwards.
		/// </summary>
		private bool GebStatusChanged = false;
		public string GebStatus
		{
			get
			{
				return _gebStatus;
			}
			set
			{
				// The |= keeps the flag set once any change was seen, so setting a value back to
				// the loaded one still counts: load "A", set "B", then "A", and the flag is true.
				GebStatusChanged |= !StringTools.Gleich(_gebStatus,value);
				_gebStatus = value;
			}
		}
		private DateTime? _gebStatusSeit;
		public DateTime? GebStatusSeit
		{
			get
			{
				return _gebStatusSeit;
			}
			set
			{
				// Dates are compared with DatumGleich instead of Gleich. The flag is shared with
				// GebStatus and GebStatusBis, so a changed end date alone also triggers the
				// history step.
				GebStatusChanged |= !StringTools.DatumGleich(_gebStatusSeit,value);
				_gebStatusSeit = value;
			}
		}
		private DateTime? _gebStatusBis;
		public DateTime? GebStatusBis
		{
			get
			{
				return _gebStatusBis;
			}
			set
			{
				GebStatusChanged |= !StringTools.DatumGleich(_gebStatusBis,value);
				_gebStatusBis = value;
			}
		}

		private string _status;
		/// <summary>
		/// Same pattern as for the fee status: any of Status, StatusSeit and StatusBis raises it,
		/// Load clears it, and DatenSpeichern acts on it first of the four groups.
		/// </summary>
		private bool StatusChanged = false;
		public string Status
		{
			get {
				return _status;
			}
			set {
				StatusChanged |= !StringTools.Gleich(_status,value);
				_status = value;
			}
		}
		private DateTime? _statusSeit;
		public DateTime? StatusSeit
		{
			get
			{
				return _statusSeit;
			}
			set
			{
				StatusChanged |= !StringTools.DatumGleich(_statusSeit,value);
				_statusSeit = value;
			}
		}
		private DateTime? _statusBis;
		public DateTime? StatusBis
		{
			get
			{
				return _statusBis;
			}
			set
			{
				StatusChanged |= !StringTools.DatumGleich(_statusBis,value);
				_statusBis = value;
			}
		}
		
		private string _aufenthaltsTitel;
		private DateTime? _aufenthaltsTitelSeit;
		private DateTime? _aufenthaltsTitelBis;
		/// <summary>
		/// One flag for all three residence title fields. WerteSpeichern sets AufenthaltsTitel and
		/// AufenthaltsTitelSeit, so a grid edit of either one reaches the title history on the next
		/// save.
		/// </summary>
		private bool TitelChanged = false;
		public string AufenthaltsTitel
		{ 
			get
			{
				return _aufenthaltsTitel;
			}
			set
			{
				TitelChanged |= !StringTools.Gleich(_aufenthaltsTitel,value);
				_aufenthaltsTitel = value;
			}
		}
		public DateTime? AufenthaltsTitelSeit
		{ 
			get
			{
				return _aufenthaltsTitelSeit;
			}
			set
			{
				TitelChanged |= !StringTools.DatumGleich(_aufenthaltsTitelSeit,value);
				_aufenthaltsTitelSeit = value;
			}
		}
		public DateTime? AufenthaltsTitelBis
		{ 
			get
			{
				return _aufenthaltsTitelBis;
			}
			set
			{
				TitelChanged |= !StringTools.DatumGleich(_aufenthaltsTitelBis,value);
				_aufenthaltsTitelBis = value;
			}
		}
		public DateTime? KrankenKarte { get; set; } 

		public string EMail { get; set; }
		private string _kostenTraeger;
		/// <summary>
		/// Flag for the cost bearer group, raised by the three setters below and handled last in
		/// DatenSpeichern.
		/// </summary>
		private bool KostenTraegerChanged = false;
		public string KostenTraeger
		{
			get
			{
				return _kostenTraeger;
			}
			set
			{
				KostenTraegerChanged |= !StringTools.Gleich(_kostenTraeger,value);
				_kostenTraeger = value;
			}
		}
		private DateTime? _kostenTraegerSeit;
		public DateTime? KostenTraegerSeit
		{
			get
			{
				return _kostenTraegerSeit;
			}
			set
			{
				KostenTraegerChanged |= !StringTools.DatumGleich(_kostenTraegerSeit,value);
				_kostenTraegerSeit = value;
			}
		}
		private DateTime? _kostenTraegerBis;
		public DateTime? KostenTraegerBis
		{
			get
			{
				return _kostenTraegerBis;
			}
			set
			{
				KostenTraegerChanged |= !StringTools.DatumGleich(_kostenTraegerBis,value);
				_kostenTraegerBis = value;
			}
		}
		/// <summary>
		/// Cached image bytes: GetBildDaten refreshes them from the blob that BildBLOB names, and
		/// SetBildDaten replaces them.
		/// </summary>
		private byte[] bildDaten;
		public string BildKey { get; set; }
		public string NameVorname { get { return string.Format("{0}, {1}",Name,Vorname); } }

		/// <summary>
		/// Each LazyLoad link gets its Id from a subquery column in Load and hands out the item
		/// through Objekt. DatenSpeichern replaces Objekt with the entry returned by
		/// SetVonBisBezeichnung.
		/// </summary>
		private LazyLoad<IGebStatus> lAktGebStatus = new LazyLoad<IGebStatus>();
		private LazyLoad<IUnterbringung> lAktUnterbringung = new LazyLoad<IUnterbringung>();
		public IUnterbringung AktUnterbringung
		{
		   get
		   {
				return lAktUnterbringung.Objekt;
			}
		   set
		   {
				lAktUnterbringung.Objekt = value;
				// A non-null value also becomes LastUnterbringung. Setting null, as Abgang does,
				// leaves LastUnterbringung on the former stay, which GetPlatzhalter still uses for
				// the U_ placeholders.
				if ( value != null )
					lLastUnterbringung.Objekt = value;
			}
		}

		private LazyLoad<IUnterbringung> lLastUnterbringung = new LazyLoad<IUnterbringung>();
		public IUnterbringung LastUnterbringung
		{
		   get
		   {
				return lLastUnterbringung.Objekt;
			}
		}

		/// <summary>
		/// Days from the current stay's DatumVon to today. A stay that started ten days ago gives
		/// 10, and one starting tomorrow gives -1. With no current stay or no start date the result
		/// is 0, not null.
		/// </summary>
		public int? AktUnterbringungDauer
		{
			get
			{
				IUnterbringung u = AktUnterbringung;
				if ( u != null && u.DatumVon.HasValue )
					return DateTime.Today.Subtract(u.DatumVon.Value).Days;
				else
					return 0;
			}
		}

		private LazyLoad<IStatus> lAktStatus = new LazyLoad<IStatus>();
		private LazyLoad<ITitel> lAktTitel = new LazyLoad<ITitel>();
		/// <summary>
		/// Link to the last title, loaded from the newest Titel_a row. It is kept when the current
		/// title ends, so the LAufenthalts-Titel placeholders still have a value.
		/// </summary>
		private LazyLoad<ITitel> lLastTitel = new LazyLoad<ITitel>();
		public   ITitel AktTitel
		{
		   get
		   {
				return lAktTitel.Objekt;
			}
		   private set
		   {
				lAktTitel.Objekt = value;
				if ( value != null )
					lLastTitel.Objekt = value;
			}
		}
		public ITitel LastTitel
		{
		   get
		   {
				return lLastTitel.Objekt;
			}
		}
		private LazyLoad<IKostenTraeger> lAktKostenTraeger = new LazyLoad<IKostenTraeger>();

		
		/// <summary>
		/// Label made of "FL" and the id, e.g. id 42 gives "FL_42".
		/// </summary>
		public string RefLabel { get { return string.Format("{0}_{1}","FL",id); } }
		public string OwnerFeld { get { return "Fluechtling"; } }

		/// <summary>
		/// BildBLOB is the blob reference read by Load, and bildDatenID is the reference whose
		/// bytes are in bildDaten. GetBildDaten reads from the database only while the two differ.
		/// </summary>
		private string BildBLOB = "";
		private string bildDatenID = "";

		public byte[] GetBildDaten(IFlueMa fm)
		{
			// The reference is recorded before the read. If GetBLOBBytes throws, later calls with
			// the same reference return the old bildDaten without trying again.
			if ( bildDatenID != BildBLOB ) {
				bildDatenID = BildBLOB;
				fm.GetDB();
				try {
					bildDaten = fm.GetBLOBBytes(BildBLOB);
				}
				finally {
					fm.ReleaseDB();
				}
			}
			return bildDaten;
		}

		/// <summary>
		/// Writes the image straight to its two columns with its own UPDATE instead of through
		/// DatenSpeichern. Before that it logs the change with the markers "&lt;leer&gt;" and
		/// "&lt;Bild&gt;" instead of the bytes.
		/// </summary>
		public void SetBildDaten(IFlueMa fm,byte[] bd)
		{
			fm.GetDB();
			try {
				if ( DoLog ) {
					InitProt(fm);
					prot.AddAenderung("BildDaten",bildDaten==null?"<leer>":"<Bild>",
							bd==null?"<leer>":"<Bild>",true);
					CloseProt(fm);
				}
				bildDaten = bd;
				bildDatenID = "";
				// Null clears both BildDaten and BildKey, in the row and in memory.
				if ( bildDaten == null ) {
					BildKey = null;
					PreparedStatement p;
					p = ((TFlueMa)fm).GetPrepared("UPDATE Fluechtlinge SET BildDaten=null,BildKey=null WHERE id=?");
					p.SetParam(0,id);
					p.Execute();
				}
				else {
					// BildKey becomes the MD5 sum of the new bytes. PutBlob stores the bytes, and
					// its result is the value written to the BildDaten column.
					BildKey = Utils.Tools.MD5Sum(bildDaten);
					PreparedStatement p;
					p = ((TFlueMa)fm).GetPrepared("UPDATE Fluechtlinge SET BildDaten=?,BildKey=? WHERE id=?");
					p.SetParam(0,fm.PutBlob(bildDaten));
					p.SetParam(1,BildKey);
					p.SetParam(2,id);
					p.Execute();
				}
				// Both markers are equal afterwards, so the next GetBildDaten returns the bytes
				// just set without a database read, until Load supplies a new BildBLOB.
				bildDatenID = "";
				BildBLOB = "";
			}
			finally {
				fm.ReleaseDB();
			}
		}
		
		public int? Alter
		{
			get
			{
				// No birth date gives null; otherwise Tools.AlterBerechnen derives the age from
				// it.
				if ( !GeburtsDatum.HasValue ) return null;
				return Utils.Tools.AlterBerechnen(GeburtsDatum);
			}
		}

		public TFluechtling(int id)
		{
			// With DoLog on, SetBildDaten writes a protocol entry for each image change.
			this.id = id;
			DoLog = true;
		}

		public override string ToString()
		{
			return string.Format("{0}, {1} ({2})",Name,Vorname,KennNummer);
		}

		public int CompareTo(IFluechtling f)
		{
			// Orders by the "Name, Vorname" text of NameVorname through StringTools.Compare.
			return StringTools.Compare(NameVorname,f.NameVorname);
		}
		
		/// <summary>
		/// The list has 51 columns: 31 plain ones from t.id to Marker, then Familie and 19 scalar
		/// subqueries for the links and dated groups. Each subquery takes the first row ordered by
		/// DatumVon descending (nulls last), then DatumBis descending (nulls first). So the latest
		/// start wins, and for equal starts an open-ended row beats one with an end date.
		/// </summary>
		public override string GetLoadFields()
		{
			return "t.id,t.Name,t.Vorname,t.KennNummer,t.ImportNummer,t.Nationalitaet, "+
				"t.Anschrift,t.Religion,t.GeburtsDatum,t.Geschlecht,t.ZugangDatum,t.AbgangDatum,t.AbgangGrund, "+
				"t.KurseFortsetzen,t.WarteListeAb,t.AufWarteListe,t.SprachNiveau,t.SprachTestEinladung, "+
				"t.Anmerkungen,t.KrankenKarte,t.EMail,t.BildDaten,t.BildKey,t.FamilienStand, "+
				"t.AnzahlKinder,t.FamilieIn,t.Aktenzeichen,t.Ethnie,t.WarnHinweis,t.DebitorKennung,Marker,"+
				"(SELECT FIRST 1 Familie       FROM FamilienMitglied_cur WHERE Fluechtling = t.id ORDER BY ZuordnungEnde DESC NULLS FIRST),"+
				// Wegen der Vor- Rückwärtsnavigaion muß immer einer der List-Felder 0 sein!
				"(SELECT FIRST 1 id            FROM Unterbringungen_cur  WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				"(SELECT FIRST 1 id            FROM Unterbringungen_a    WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				// Status
				"(SELECT FIRST 1 id            FROM Status_a             WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				"(SELECT FIRST 1 Status        FROM Status_cur           WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				"(SELECT FIRST 1 DatumVon      FROM Status_cur           WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				"(SELECT FIRST 1 DatumBis      FROM Status_cur           WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				// Geb-Status
				"(SELECT FIRST 1 id			  FROM GebStatus_a          WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				"(SELECT FIRST 1 GebStatus     FROM GebStatus_cur        WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				"(SELECT FIRST 1 DatumVon      FROM GebStatus_cur        WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				"(SELECT FIRST 1 DatumBis      FROM GebStatus_cur        WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				// KostenTraeger
				"(SELECT FIRST 1 id		      FROM KostenTraeger_a      WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				"(SELECT FIRST 1 KostenTraeger FROM KostenTraeger_cur    WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				"(SELECT FIRST 1 DatumVon      FROM KostenTraeger_cur    WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				"(SELECT FIRST 1 DatumBis      FROM KostenTraeger_cur    WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				// Titel
				"(SELECT FIRST 1 id            FROM Titel_cur            WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				"(SELECT FIRST 1 Titel         FROM Titel_cur            WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				"(SELECT FIRST 1 DatumVon      FROM Titel_cur            WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				"(SELECT FIRST 1 DatumBis      FROM Titel_cur            WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST),"+
				"(SELECT FIRST 1 id            FROM Titel_a              WHERE Fluechtling = t.id ORDER BY DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST)";
		}

		/// <summary>
		/// Reads one row of the GetLoadFields query with a running index idx, so its assignments
		/// must follow the exact column order. Plain fields pass through Read with their column
		/// name; the links and dated groups are assigned without Read.
		/// </summary>
		public override void Load(IFlueMa fm, PreparedStatement ps)
		{
			SetLoadMarker(fm);
			// Dropping these caches makes GetSprachen, GetBetreuer and GetUnterbringung query
			// again for the reloaded record.
			sprachen = null;
			btListe = null;
			lAktUnterbringung.Reset(fm);
			lLastUnterbringung.Reset(fm);
			lAktStatus.Reset(fm);
			lAktGebStatus.Reset(fm);
			lAktKostenTraeger.Reset(fm);
			lAktTitel.Reset(fm);
			lLastTitel.Reset(fm);
			// Cleared because the values below come straight from the database, so nothing is
			// pending until a setter changes one of them.
			StatusChanged = false;
			GebStatusChanged = false;
			KostenTraegerChanged = false;
			TitelChanged = false;
			Unterbringungen = null;
			UnterbringungenGeloeschte = false;
			// With ps null only the reset above happens, and the field values stay as they were.
			if( ps != null ) {
				BeginRead();
				int idx = 0;
				id = ps.GetValInt(idx++);
				Name = Read("Name",ps.GetValString(idx++));
				Vorname = Read("Vorname",ps.GetValString(idx++));
				KennNummer = Read("KennNummer",ps.GetValString(idx++));
				ImportNummer = Read("ImportNummer",ps.GetValString(idx++));
				Nationalitaet = Read("Nationalitaet",ps.GetValString(idx++));
				Anschrift = Read("Anschrift",ps.GetValString(idx++));
				Religion = Read("Religion",ps.GetValString(idx++));
				GeburtsDatum = Read("GeburtsDatum",ps.GetValDateNull(idx++));
				// Goes through the property, so the decoded value is what gets stored.
				Geschlecht = Read("Geschlecht",ps.GetValString(idx++));
				ZugangDatum = Read("ZugangDatum",ps.GetValDateNull(idx++));
				AbgangDatum = Read("AbgangDatum",ps.GetValDateNull(idx++));
				AbgangGrund = Read("AbgangGrund",ps.GetValString(idx++));
				KurseFortsetzen = Read("KurseFortsetzen",ps.GetValBool(idx++));
				WarteListeAb = Read("WarteListeAb",ps.GetValDateNull(idx++));
				// Written to the backing field, so loading never runs the setter that would stamp
				// WarteListeAb with today.
				_aufWarteliste = Read<bool?>("aufWarteliste",ps.GetValBoolNull(idx++));
				SprachNiveau = Read("SprachNiveau",ps.GetValString(idx++));
				SprachTestEinladung = Read("SprachTestEinladung",ps.GetValDateNull(idx++));
				// The column value is passed to fm.GetBLOB, and its result becomes the text.
				// BildBLOB below instead keeps the raw column value, and its bytes are fetched
				// only in GetBildDaten.
				Anmerkungen = Read("Anmerkungen",fm.GetBLOB(ps.GetValString(idx++)));
				KrankenKarte = Read("KrankenKarte",ps.GetValDateNull(idx++));
				EMail = Read("EMail",ps.GetValString(idx++));
				BildBLOB = Read<string>("BildBLOB",ps.GetValStr(idx++));
				BildKey = Read("BildKey",ps.GetValString(idx++));
				FamilienStand = Read("FamilienStand",ps.GetValString(idx++));
				AnzahlKinder = Read<int?>("AnzahlKinder",ps.GetValIntNull(idx++));
				FamilieIn = Read("FamilieIn",ps.GetValString(idx++));
				Aktenzeichen = Read("Aktenzeichen",ps.GetValString(idx++));
				Ethnie = Read("Ethnie",ps.GetValString(idx++));
				WarnHinweis = Read("WarnHinweis",ps.GetValString(idx++));
				DebitorKennung = Read("DebitorKennung",ps.GetValString(idx++));
				Marker = Read("Marker",ps.GetValBool(idx++));
				Familie = ps.GetValString(idx++);
				// Die Reihenfolge hier muss identisch zu GetLoadFields sein!
				lAktUnterbringung.Id = ps.GetValInt(idx++);
				lLastUnterbringung.Id = ps.GetValInt(idx++);
				lAktStatus.Id = ps.GetValInt(idx++);
				// Backing fields instead of properties keep StatusChanged and the other group
				// flags false after loading.
				_status = ps.GetValString(idx++);
				_statusSeit = ps.GetValDateNull(idx++);
				_statusBis = ps.GetValDateNull(idx++);
				lAktGebStatus.Id = ps.GetValInt(idx++);
				_gebStatus = ps.GetValString(idx++);
				_gebStatusSeit = ps.GetValDateNull(idx++);
				_gebStatusBis = ps.GetValDateNull(idx++);
				lAktKostenTraeger.Id = ps.GetValInt(idx++);
				_kostenTraeger = ps.GetValString(idx++);
				_kostenTraegerSeit = ps.GetValDateNull(idx++);
				_kostenTraegerBis = ps.GetValDateNull(idx++);
				lAktTitel.Id = ps.GetValInt(idx++);
				_aufenthaltsTitel = ps.GetValString(idx++);
				_aufenthaltsTitelSeit = ps.GetValDateNull(idx++);
				_aufenthaltsTitelBis = ps.GetValDateNull(idx++);
				// Last column, at index 50.
				lLastTitel.Id = ps.GetValInt(idx++);
			}
		}

		/// <summary>
		/// Saves the plain columns first, then replaces the current history entry for each dated
		/// group that was changed.
		/// </summary>
		/// <summary>
		/// Führt eine Verlaufstabelle (Status, GebStatus, Titel, KostenTraeger) nach: ohne
		/// Bezeichnung wird der aktuelle Eintrag beendet, bei gleicher Bezeichnung bekommt er die
		/// neuen Daten, bei einer anderen wird er mit dem Beginn des neuen beendet und ein neuer
		/// angelegt. Liefert den nun aktuellen Eintrag oder null.
		/// </summary>
		private T SetVonBisBezeichnung<T>(IFlueMa fm, T akt, string bezeichnung, DateTime? von, DateTime? bis) where T : class, IVonBisBezeichnung {
			// Serves as the start of a new entry and as the end of the replaced one. A missing von
			// means today, so both meet on the same day.
			var beginn = von ?? DateTime.Today;
			// Only an entry that is already stored (id above 0) is updated or ended.
			if ( akt != null && akt.id > 0 ) {
				// Same non-blank name: the entry keeps its identity and only gets the new dates. A
				// null von keeps its old start, but bis is taken as given, so a null bis reopens
				// the entry.
				if ( !string.IsNullOrWhiteSpace(bezeichnung) && Tools.Gleich(akt.Bezeichnung, bezeichnung) ) {
					akt.DatumVon = von ?? akt.DatumVon;
					akt.DatumBis = bis;
					akt.DatenSpeichern(fm);
					return akt;
				}
				// Different or blank name: the old entry is ended at beginn, unless it already
				// ended on or before that day. Example: an open entry and a new name from day 10
				// give an old end of day 10 and a new start of day 10; an old entry ending on day
				// 5 keeps day 5.
				if ( !akt.DatumBis.HasValue || akt.DatumBis > beginn ) {
					akt.DatumBis = beginn;
					akt.DatenSpeichern(fm);
				}
			}
			// A blank name only ends the old entry; the null result makes the caller clear its
			// cached fields.
			if ( string.IsNullOrWhiteSpace(bezeichnung) ) return null;
			// The new entry is created through fm.NewItem, linked to this person and saved at
			// once.
			T neu = fm.NewItem<T>();
			neu.Fluechtling = this;
			neu.Bezeichnung = bezeichnung;
			neu.DatumVon = beginn;
			neu.DatumBis = bis;
			neu.DatenSpeichern(fm);
			return neu;
		}

		/// <summary>
		/// Plain columns are written between BeginUpdate and EndUpdate before any history entry.
		/// Then the four groups run in the order Status, GebStatus, Titel, KostenTraeger; each
		/// changed group goes through SetVonBisBezeichnung, and its cached fields are refilled from
		/// the returned entry.
		/// </summary>
		public override void DatenSpeichern(IFlueMa fm) {
			fm.GetDB();
			try {
				BeginUpdate(fm);
				Update("Name",Name);
				Update("Vorname",Vorname);
				Update("KennNummer",KennNummer);
				Update("ImportNummer",ImportNummer);
				Update("Nationalitaet",Nationalitaet);
				Update("Anschrift",Anschrift);
				Update("Religion",Religion);
				Update("GeburtsDatum",GeburtsDatum);
				Update("Geschlecht",Geschlecht);
				Update("ZugangDatum",ZugangDatum);
				Update("AbgangDatum",AbgangDatum);
				Update("AbgangGrund",AbgangGrund);
				Update("KurseFortsetzen",KurseFortsetzen);
				Update("WarteListeAb",WarteListeAb);
				Update("aufWarteliste",_aufWarteliste);
				Update("SprachNiveau",SprachNiveau);
				Update("SprachTestEinladung",SprachTestEinladung);
				Update("Anmerkungen",Anmerkungen,true);
				Update("KrankenKarte",KrankenKarte);
				Update("EMail",EMail);
				Update("FamilienStand",FamilienStand);
				Update("AnzahlKinder",AnzahlKinder);
				Update("FamilieIn",FamilieIn);
				Update("Aktenzeichen",Aktenzeichen);
				Update("Ethnie",Ethnie);
				Update("WarnHinweis",WarnHinweis);
				Update("DebitorKennung",DebitorKennung);
				Update("Marker",Marker);
				EndUpdate();
				if ( StatusChanged ) {
					IStatus s = SetVonBisBezeichnung(fm,lAktStatus.Objekt,_status,_statusSeit,_statusBis);
					lAktStatus.Objekt = s;
					// Refilled from the stored entry, so a null StatusSeit comes back as the date
					// SetVonBisBezeichnung used, and a blank Status clears all three fields.
					_status = s?.Status;
					_statusSeit = s?.DatumVon;
					_statusBis = s?.DatumBis;
				}
				if ( GebStatusChanged ) {
					IGebStatus s = SetVonBisBezeichnung(fm,lAktGebStatus.Objekt,_gebStatus,_gebStatusSeit,_gebStatusBis);
					lAktGebStatus.Objekt = s;
					_gebStatus = s?.GebStatus;
					_gebStatusSeit = s?.DatumVon;
					_gebStatusBis = s?.DatumBis;
				}
				if ( TitelChanged ) {
					ITitel t = SetVonBisBezeichnung(fm,lAktTitel.Objekt,_aufenthaltsTitel,_aufenthaltsTitelSeit,_aufenthaltsTitelBis);
					lAktTitel.Objekt = t;
					// The last title link moves only to a real entry, so ending a title keeps
					// LastTitel on the former one.
					if ( t != null )
						lLastTitel.Objekt = t;
					_aufenthaltsTitel = t?.Titel;
					_aufenthaltsTitelSeit = t?.DatumVon;
					_aufenthaltsTitelBis = t?.DatumBis;
				}
				if ( KostenTraegerChanged ) {
					IKostenTraeger s = SetVonBisBezeichnung(fm,lAktKostenTraeger.Objekt,_kostenTraeger,_kostenTraegerSeit,_kostenTraegerBis);
					lAktKostenTraeger.Objekt = s;
					_kostenTraeger = s?.KostenTraeger;
					_kostenTraegerSeit = s?.DatumVon;
					_kostenTraegerBis = s?.DatumBis;
				}
			}
			finally {
				fm.ReleaseDB();
			}
		}
		
		/// <summary>
		/// Reads an edited grid row from index 1 in the column order WerteLaden writes. up becomes
		/// true when any value differs, and idx ends one past the last cell read. The skipped cells
		/// (Familie, two value-list cells, Raum, Alter, AktUntDauer) are never written back.
		/// </summary>
		public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx) {
			DateTime? dt;
			idx = 1;
			string s = (string)o[idx++];
			up |= !StringTools.Gleich(KennNummer,s);
			KennNummer = s;
			s = (string)o[idx++];
			up |= !StringTools.Gleich(Name,s);
			Name = s;
			s = (string)o[idx++];
			up |= !StringTools.Gleich(Vorname,s);
			Vorname = s;
			// Familie cell; Familie changes only through SetFamilie.
			idx++;
			s = (string)o[idx++]; // Nationalitaet
			up |= !StringTools.Gleich(Nationalitaet,s);
			Nationalitaet = s;
			s = (string)o[idx++]; // Religion
			up |= !StringTools.Gleich(Religion,s);
			Religion = s;
			idx++;
			dt = Tools.GetDateNull(o[idx++]);
			up |= !StringTools.Gleich(GeburtsDatum,dt);
			GeburtsDatum = dt;
			idx++;
			s = (string)o[idx++];
			up |= !StringTools.Gleich(SprachNiveau,s);
			SprachNiveau = s;
			dt = Tools.GetDateNull(o[idx++]);
			up |= !StringTools.Gleich(SprachTestEinladung,dt);
			SprachTestEinladung = dt;
			dt = Tools.GetDateNull(o[idx++]);
			up |= !StringTools.Gleich(WarteListeAb,dt);
			WarteListeAb = dt;
			bool b = Tools.GetBool(o[idx++]);
			// Compared as bool?, so a loaded null against an unticked cell also counts as a
			// change.
			up |= AufWarteliste != b;
			// The setter stamps WarteListeAb with today when the value turns true, replacing the
			// date read two cells earlier. Example: a grid date plus a newly ticked box gives
			// today's date, not the grid date.
			AufWarteliste = b;
			s = (string)o[idx++]; // Status
			up |= !StringTools.Gleich(Status,s);
			// Set through the property, so StatusChanged rises and the next DatenSpeichern writes
			// a status history entry. StatusBis has no grid cell and keeps its value.
			Status = s;
			dt = Tools.GetDateNull(o[idx++]);
			up |= !StringTools.Gleich(StatusSeit,dt);
			StatusSeit = dt;
			dt = Tools.GetDateNull(o[idx++]);
			up |= !StringTools.Gleich(AbgangDatum,dt);
			AbgangDatum = dt;
			s = (string)o[idx++];
			up |= !StringTools.Gleich(AbgangGrund,s);
			AbgangGrund = s;
			dt = Tools.GetDateNull(o[idx++]);
			up |= !StringTools.Gleich(KrankenKarte,dt);
			KrankenKarte = dt;
			s = (string)o[idx++];
			up |= !StringTools.Gleich(Anmerkungen,s);
			Anmerkungen = s;
			s = (string)o[idx++];
			up |= !StringTools.Gleich(FamilienStand,s);
			FamilienStand = s;
			int? i = Tools.GetIntNull(o[idx++]);
			up |= !StringTools.Gleich(AnzahlKinder,i);
			AnzahlKinder = i;
			s = (string)o[idx++];
			up |= !StringTools.Gleich(FamilieIn,s);
			FamilieIn = s;
			s = (string)o[idx++];
			up |= !StringTools.Gleich(Aktenzeichen,s);
			Aktenzeichen = s;
			s = (string)o[idx++];
			up |= !StringTools.Gleich(Ethnie,s);
			Ethnie = s;
			s = (string)o[idx++];
			up |= !StringTools.Gleich(AufenthaltsTitel,s);
			// Also set through the property, so a title edit raises TitelChanged.
			AufenthaltsTitel = s;
			s = (string)o[idx++];
			up |= !StringTools.Gleich(ImportNummer,s);
			ImportNummer = s;
			s = (string)o[idx++];
			up |= !StringTools.Gleich(Anschrift,s);
			Anschrift = s;
			dt = Tools.GetDateNull(o[idx++]);
			up |= !StringTools.Gleich(ZugangDatum,dt);
			ZugangDatum = dt;
			s = (string)o[idx++];
			up |= !StringTools.Gleich(Geschlecht,s);
			Geschlecht = s;
			idx++;	// Raum
			idx++;	// Alter
			s = (string)o[idx++];
			up |= !StringTools.Gleich(WarnHinweis,s);
			WarnHinweis = s;
			idx++; // AktUntDauer
			s = (string)o[idx++];
			up |= !StringTools.Gleich(DebitorKennung,s);
			DebitorKennung = s;
			// From here the WertSpeichern helper takes the cell, the current value and up. The
			// result is assigned through the properties, so the cost bearer and fee status flags
			// rise as for the cells above.
			KostenTraeger = WertSpeichern(o[idx++],KostenTraeger,ref up);
			KostenTraegerSeit = WertSpeichern(o[idx++],KostenTraegerSeit,ref up);
			AufenthaltsTitelSeit = WertSpeichern(o[idx++],AufenthaltsTitelSeit,ref up);
			GebStatus = WertSpeichern(o[idx++],GebStatus,ref up);
			GebStatusSeit = WertSpeichern(o[idx++],GebStatusSeit,ref up);
			Marker = WertSpeichern(o[idx++],Marker,ref up);
			EMail = WertSpeichern(o[idx++],EMail,ref up);
			KurseFortsetzen = WertSpeichern(o[idx++],KurseFortsetzen,ref up);
		}

		/// <summary>
		/// Fills a display row from idx on, in the order WerteSpeichern reads back. Most dates
		/// become ShortDate strings, but ZugangDatum and the three Seit dates go in as DateTime?
		/// values. Alter, the stay address and the stay length are computed.
		/// </summary>
		public override void WerteLaden(object[] row,IFlueMa fm,ref int idx) {
			// Achtung, hier nichts ändern
			row[idx++] = KennNummer;
			row[idx++] = Name;
			row[idx++] = Vorname;
			row[idx++] = Familie;
			row[idx++] = Nationalitaet;
			row[idx++] = Religion;
			// Skipped cells keep whatever the caller put there.
			idx++;	// Werteliste
			row[idx++] = Tools.ShortDate(GeburtsDatum);
			idx++;	// Werteliste
			row[idx++] = SprachNiveau;
			row[idx++] = Tools.ShortDate(SprachTestEinladung);
			row[idx++] = Tools.ShortDate(WarteListeAb);
			row[idx++] = AufWarteliste;
			row[idx++] = Status;
			row[idx++] = Tools.ShortDate(StatusSeit);
			row[idx++] = Tools.ShortDate(AbgangDatum);
			row[idx++] = AbgangGrund;
			row[idx++] = Tools.ShortDate(KrankenKarte);
			row[idx++] = Anmerkungen;
			row[idx++] = FamilienStand;
			row[idx++] = Tools.GetString(AnzahlKinder);
			row[idx++] = FamilieIn;
			row[idx++] = Aktenzeichen;
			row[idx++] = Ethnie;
			row[idx++] = AufenthaltsTitel;
			row[idx++] = ImportNummer;
			row[idx++] = Anschrift;
			row[idx++] = ZugangDatum;
			row[idx++] = Geschlecht;
			row[idx++] = AktUnterbringung?.AnschriftMitRaum;
			row[idx++] = Alter;
			row[idx++] = WarnHinweis;
			row[idx++] = AktUnterbringungDauer;
			row[idx++] = DebitorKennung;
			row[idx++] = KostenTraeger;
			row[idx++] = KostenTraegerSeit;
			row[idx++] = AufenthaltsTitelSeit;
			row[idx++] = GebStatus;
			row[idx++] = GebStatusSeit;
			row[idx++] = Marker;
			row[idx++] = EMail;
			row[idx++] = KurseFortsetzen;
		}
		
		/// <summary>
		/// Returns true with a message for the first rule that fails, so the order of the checks
		/// decides which message is shown. The three uniqueness checks run only when their
		/// environment setting is on (default false), and each counts other rows of Fluechtlinge_a,
		/// excluding this id. If nothing fails, the base check decides.
		/// </summary>
		public override bool PlausiCheck(IFlueMa f,out string msg)
		{
			TFlueMa fm = (TFlueMa)f;
			fm.GetDB();
			try {
				if ( !string.IsNullOrWhiteSpace(KennNummer) && fm.GetEnvBool(EnvVal.PLAUSIS_KENN,false) ) {
					PreparedStatement p = fm.GetPrepared("SELECT COUNT(*) FROM Fluechtlinge_a WHERE KennNummer=? AND id<>?");
					p.SetParam(0,KennNummer);
					p.SetParam(1,id);
					// DoSQL(0) yields the count; a single other row with the value is enough.
					if ( p.DoSQL(0) >= 1 ) {
						msg = string.Format("Die Kennnummer '{0}' wird bereits verwendet",KennNummer);
						return true;
					}
				}
				if ( !string.IsNullOrWhiteSpace(ImportNummer) && fm.GetEnvBool(EnvVal.PLAUSIS_IMPORT,false) ) {
					PreparedStatement p = fm.GetPrepared("SELECT COUNT(*) FROM Fluechtlinge_a WHERE ImportNummer=? AND id<>?");
					p.SetParam(0,ImportNummer);
					p.SetParam(1,id);
					if ( p.DoSQL(0) >= 1 ) {
						msg = string.Format("Die Import-Nummer '{0}' wird bereits verwendet",ImportNummer);
						return true;
					}
				}
				if ( !string.IsNullOrWhiteSpace(DebitorKennung) && fm.GetEnvBool(EnvVal.PLAUSIS_DEBIT,false) ) {
					PreparedStatement p = fm.GetPrepared("SELECT COUNT(*) FROM Fluechtlinge_a WHERE DebitorKennung=? AND id<>?");
					p.SetParam(0,DebitorKennung);
					p.SetParam(1,id);
					if ( p.DoSQL(0) >= 1 ) {
						msg = string.Format("Die Debitor-Kennung '{0}' wird bereits verwendet",DebitorKennung);
						return true;
					}
				}
				if ( GeburtsDatum.HasValue ) {
					// Compared with today's date at midnight, so a birth date of today passes.
					if ( GeburtsDatum.Value > DateTime.Today ) {
						msg = string.Format("Das Geburtsdatum '{0}' liegt in der Zukunft",Tools.ShortDate(GeburtsDatum));
						return true;
					}
				}
				if ( !string.IsNullOrWhiteSpace(EMail) && !Tools.IsEMail(EMail) ) {
					msg = string.Format("Die Mailadresse '{0}' ist syntaktisch fehlerhaft.",EMail);
					return true;
				}
				// With a birth date, the name only has to be unique together with it. Without one,
				// any other row with the same Name and Vorname counts, whatever its birth date. So
				// an entry without a birth date is refused when the name exists with a birth date.
				if ( fm.GetEnvBool(EnvVal.PLAUSI_NAMEN_EINDEUTIG,false) ) {
					if ( GeburtsDatum.HasValue ) {
						PreparedStatement p = fm.GetPrepared("SELECT COUNT(*) FROM Fluechtlinge_a WHERE Name=? AND Vorname=? AND GeburtsDatum=? AND id<>?");
						p.SetParam(0,Name);
						p.SetParam(1,Vorname);
						p.SetParam(2,GeburtsDatum);
						p.SetParam(3,id);
						if ( p.DoSQL(0) >= 1 ) {
							msg = "Es gibt bereits eine Person mit dem Namen '"+Name+", "+Vorname+"', geb. "+Tools.ShortDate(GeburtsDatum);
							return true;
						}
					} else {
						PreparedStatement p = fm.GetPrepared("SELECT COUNT(*) FROM Fluechtlinge_a WHERE Name=? AND Vorname=? AND id<>?");
						p.SetParam(0,Name);
						p.SetParam(1,Vorname);
						p.SetParam(2,id);
						if ( p.DoSQL(0) >= 1 ) {
							msg = "Es gibt bereits eine Person mit dem Namen '"+Name+", "+Vorname+"'";
							return true;
						}
					}
				}
			}
			finally {
				fm.ReleaseDB();
			}
			// Runs after ReleaseDB, outside this method's database hold.
			return base.PlausiCheck(fm,out msg);
		}

		/// <summary>
		/// Cache for GetUnterbringung, valid for the GelöschteLaden setting kept in
		/// UnterbringungenGeloeschte; Load clears both.
		/// </summary>
		private IUnterbringung[] Unterbringungen;
		private bool UnterbringungenGeloeschte;

		public IArbeit[] GetArbeit(IFlueMa fm,bool aktuell = false)
		{
			// DatumBis>CURRENT_DATE also leaves out jobs that end today.
			return ((TFlueMa)fm).GetAll<IArbeit>(aktuell ? "Fluechtling=? AND (DatumBis IS NULL OR DatumBis>CURRENT_DATE)" : "Fluechtling=?",
												"DatumVon,DatumBis",id);
		}
		public IArbeit AktArbeit(IFlueMa fm)
		{
			// Same filter as the current branch of GetArbeit, with the newest start first.
			return ((TFlueMa)fm).GetFirst<IArbeit>("Fluechtling=? AND (DatumBis IS NULL OR DatumBis>CURRENT_DATE)","DatumVon DESC",id);
		}
		
		/// <summary>
		/// Cache of languages. spLoeschung remembers the GelöschteLaden setting the cache was read
		/// with; a different setting, or Load, forces a new query.
		/// </summary>
		private ISprache[] sprachen;
		private bool spLoeschung;
		public ISprache[] GetSprachen(IFlueMa fm)
		{
			if ( sprachen == null || spLoeschung != fm.GelöschteLaden )
				sprachen = ((TFlueMa)fm).GetAll<ISprache>("Fluechtling=?","Sprache",id);
			spLoeschung = fm.GelöschteLaden;
			return sprachen;
		}
		/// <summary>
		/// A blank SelbstEinschätzung matches any level; otherwise language and level must both
		/// match. Example: a stored pair with level B1 matches (language, null) and (language,
		/// "B1") but not (language, "A2").
		/// </summary>
		public bool HatSprache(IFlueMa fm,string Sprache,string SelbstEinschätzung = null)
		{
			ISprache[] sprachen = GetSprachen(fm);
			foreach ( ISprache s in sprachen ) {
				if ( StringTools.Gleich(Sprache,s.Sprache) ) {
					if ( string.IsNullOrWhiteSpace(SelbstEinschätzung) ||
						StringTools.Gleich(SelbstEinschätzung,s.SelbstEinschaetzung) )
					{
						return true;
					}
				}
			}
			return false;
		}
		public bool HatSprache(IFlueMa fm,string[] Sprachen,string SelbstEinschätzung = null)
		{
			ISprache[] sprachen = GetSprachen(fm);
			foreach ( ISprache s in sprachen ) {
				// Membership in the given array is tested with Contains, instead of the
				// StringTools.Gleich used by the single-language overload.
				if ( Sprachen.Contains(s.Sprache) ) {
					if ( string.IsNullOrWhiteSpace(SelbstEinschätzung) ||
						StringTools.Gleich(SelbstEinschätzung,s.SelbstEinschaetzung) )
					{
						return true;
					}
				}
			}
			return false;
		}

		public IBildung[] GetBildung(IFlueMa fm)
		{
			return ((TFlueMa)fm).GetAll<IBildung>("Fluechtling=?", "Anfang",id);
		}
		/// <summary>
		/// All course entries come back, newest first. With NurAktuelle, only entries are kept that
		/// have a course, are not aborted, and where today lies both in the course's Anfang–Ende
		/// and in the entry's DatumVon–DatumBis.
		/// </summary>
		public IFluechtlingKurs[] GetKurse(IFlueMa fm,bool NurAktuelle)
		{
			List<IFluechtlingKurs> ret = new List<IFluechtlingKurs>();
			foreach ( IFluechtlingKurs k in ((TFlueMa)fm).GetAll<IFluechtlingKurs>("Fluechtling=?", "DatumVon DESC,DatumBis DESC",id) ) {
				if ( !NurAktuelle || (k.Kurs != null && !k.Abgebrochen
								   && DateTime.Today.VonBis(k.Kurs.Anfang,k.Kurs.Ende)
								   && DateTime.Today.VonBis(k.DatumVon,k.DatumBis) ) )
				{
					ret.Add(k);
				}
			}
			return ret.ToArray();
		}
		public IFluechtlingKurs AktKurs(IFlueMa fm,bool Abgebrochen = false)
		{
			// With Abgebrochen true, aborted entries count too; by default only entries whose
			// Abgebrochen is null or 0. As in AktArbeit, entries ending today are excluded.
			return ((TFlueMa)fm).GetFirst<IFluechtlingKurs>(
					Abgebrochen ? "Fluechtling=? AND (DatumBis IS NULL OR DatumBis>CURRENT_DATE)"
								: "Fluechtling=? AND (DatumBis IS NULL OR DatumBis>CURRENT_DATE) AND (Abgebrochen IS NULL OR Abgebrochen=0)",
					"DatumVon DESC",id);
		}

		public IPruefung[] GetPruefungen(IFlueMa fm)
		{
			return ((TFlueMa)fm).GetAll<IPruefung>("Fluechtling=?","Datum",id);
		}
		public IPruefung LetztePruefung(IFlueMa fm,bool erfolg = true)
		{
			// By default only successful exams, with the newest Datum first.
			return ((TFlueMa)fm).GetFirst<IPruefung>(erfolg ? "Fluechtling=? AND Erfolgreich<>0" : "Fluechtling=?",
													"Datum DESC",id);
		}

		public IWarnung[] GetWarnungen(IFlueMa fm)
		{
			return ((TFlueMa)fm).GetAll<IWarnung>("Fluechtling=?","Datum",id);
		}

		/// <summary>
		/// Filters a copy of the cached list, so the cache stays intact. dVon drops stays that
		/// ended before it, dBis drops stays starting after it, open ends are kept, and
		/// ohneUnvollständige drops stays without an Unterkunft. The order is the load order,
		/// newest start first.
		/// </summary>
		public IUnterbringung[] GetUnterbringung(IFlueMa fm,DateTime? dVon=null,DateTime? dBis=null,bool ohneUnvollständige=false)
		{
			// If the GelöschteLaden setting changed since the cache was filled, the cache is
			// discarded.
			if ( fm.GelöschteLaden != UnterbringungenGeloeschte ) {
				Unterbringungen = null;
				UnterbringungenGeloeschte = fm.GelöschteLaden;
			}
			if ( Unterbringungen == null )
				Unterbringungen = LoadUnterbringungen(fm);
			List<IUnterbringung> ret = new List<IUnterbringung>(Unterbringungen);
			if ( dVon.HasValue )
				ret.RemoveAll((u)=>{return u.DatumBis.HasValue
									&& Tools.DatumCompare(u.DatumBis,dVon)<0;});
			if ( dBis.HasValue )
				ret.RemoveAll((u)=>{ return u.DatumVon.HasValue
									&& Tools.DatumCompare(u.DatumVon,dBis)>0; });
			if ( ohneUnvollständige )
				ret.RemoveAll((u)=>{ return u.Unterkunft==null;});
			return ret.ToArray();
		}
		public IUnterbringung GetUnterbringung(IFlueMa fm,DateTime Stichtag)
		{
			// Both bounds on the same day return the stays with an Unterkunft that cover it,
			// latest start first. Example: stays from day 1 (open) and from day 5 to day 20, with
			// Stichtag day 10, return the day-5 stay.
			IUnterbringung[] ret = GetUnterbringung(fm,Stichtag,Stichtag,true);
			if ( ret==null || ret.Length==0 ) return null;
			return ret[0];
		}

		private IUnterbringung[] LoadUnterbringungen(IFlueMa fm)
		{
			TFlueMa f = (TFlueMa)fm;
			fm.GetDB();
			try {
				// For equal starts, this order puts the open-ended stay first.
				return f.GetAll<IUnterbringung>("Fluechtling=?","DatumVon DESC,DatumBis DESC NULLS FIRST",id);
			} finally {
				fm.ReleaseDB();
			}
		}

		/// <summary>
		/// Returns entries overlapping dVon..dBis, with both bounds inclusive and null dates
		/// treated as open. The newest start comes first, and on a tie the open end. GetGebStatus,
		/// GetKostenTraeger and GetTitel build the same query on their own tables.
		/// </summary>
		public IStatus[] GetStatus(IFlueMa fm,DateTime? dVon=null,DateTime? dBis=null)
		{
			TFlueMa f = (TFlueMa)fm;
			fm.GetDB();
			try {
				StringBuilder sb = new StringBuilder("Fluechtling=?");
				List<object> p = new List<object> { id };
				if ( dVon.HasValue ) {
					sb.Append(" AND (DatumBis IS NULL OR DatumBis>=?)");
					p.Add(dVon);
				}
				if ( dBis.HasValue ) {
					sb.Append(" AND (DatumVon IS NULL OR DatumVon<=?)");
					p.Add(dBis);
				}
				return f.GetAll<IStatus>(sb.ToString(),"DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST",p.ToArray());
			} finally {
				fm.ReleaseDB();
			}
		}
		/// <summary>
		/// Returns the first entry overlapping the day, which is the one with the latest start.
		/// Example: entries from day 1 to day 31 and from day 20 (open), with Stichtag day 25, give
		/// the day-20 entry. The other Stichtag overloads below work the same way.
		/// </summary>
		public IStatus GetStatus(IFlueMa fm,DateTime Stichtag)
		{
			IStatus[] ret = GetStatus(fm,Stichtag,Stichtag);
			if ( ret==null || ret.Length ==0 ) return null;
			return ret[0];
		}

		public IGebStatus[] GetGebStatus(IFlueMa fm,DateTime? dVon=null,DateTime? dBis=null)
		{
			TFlueMa f = (TFlueMa)fm;
			fm.GetDB();
			try {
				StringBuilder sb = new StringBuilder("Fluechtling=?");
				List<object> p = new List<object> { id };
				if ( dVon.HasValue ) {
					sb.Append(" AND (DatumBis IS NULL OR DatumBis>=?)");
					p.Add(dVon);
				}
				if ( dBis.HasValue ) {
					sb.Append(" AND (DatumVon IS NULL OR DatumVon<=?)");
					p.Add(dBis);
				}
				return f.GetAll<IGebStatus>(sb.ToString(),"DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST",p.ToArray());
			} finally {
				fm.ReleaseDB();
			}
		}
		public IKostenTraeger[] GetKostenTraeger(IFlueMa fm,DateTime? dVon=null,DateTime? dBis=null)
		{
			TFlueMa f = (TFlueMa)fm;
			fm.GetDB();
			try {
				StringBuilder sb = new StringBuilder("Fluechtling=?");
				List<object> p = new List<object> { id };
				if ( dVon.HasValue ) {
					sb.Append(" AND (DatumBis IS NULL OR DatumBis>=?)");
					p.Add(dVon);
				}
				if ( dBis.HasValue ) {
					sb.Append(" AND (DatumVon IS NULL OR DatumVon<=?)");
					p.Add(dBis);
				}
				return f.GetAll<IKostenTraeger>(sb.ToString(),"DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST",p.ToArray());
			} finally {
				fm.ReleaseDB();
			}
		}
		public ITitel[] GetTitel(IFlueMa fm,DateTime? dVon=null,DateTime? dBis=null)
		{
			TFlueMa f = (TFlueMa)fm;
			fm.GetDB();
			try {
				StringBuilder sb = new StringBuilder("Fluechtling=?");
				List<object> p = new List<object> { id };
				if ( dVon.HasValue ) {
					sb.Append(" AND (DatumBis IS NULL OR DatumBis>=?)");
					p.Add(dVon);
				}
				if ( dBis.HasValue ) {
					sb.Append(" AND (DatumVon IS NULL OR DatumVon<=?)");
					p.Add(dBis);
				}
				return f.GetAll<ITitel>(sb.ToString(),"DatumVon DESC NULLS LAST,DatumBis DESC NULLS FIRST",p.ToArray());
			} finally {
				fm.ReleaseDB();
			}
		}
		public IGebStatus GetGebStatus(IFlueMa fm,DateTime Stichtag)
		{
			IGebStatus[] ret = GetGebStatus(fm,Stichtag,Stichtag);
			if ( ret==null || ret.Length==0 ) return null;
			return ret[0];
		}
		public IKostenTraeger GetKostenTraeger(IFlueMa fm,DateTime Stichtag)
		{
			IKostenTraeger[] ret = GetKostenTraeger(fm,Stichtag,Stichtag);
			if ( ret==null || ret.Length==0 ) return null;
			return ret[0];
		}
		public ITitel GetTitel(IFlueMa fm,DateTime Stichtag)
		{
			ITitel[] ret = GetTitel(fm,Stichtag,Stichtag);
			if ( ret==null || ret.Length==0 ) return null;
			return ret[0];
		}

		/// <summary>
		/// Both bounds are inclusive on Datum, and each of the four combinations has its own query
		/// text. Results are newest first, then by Buchung.
		/// </summary>
		public IFinanz[] GetFinanzen(IFlueMa fm,DateTime? dVon=null,DateTime? dBis=null)
		{
			TFlueMa f = (TFlueMa)fm;
			if ( dVon.HasValue && dBis.HasValue )
				return f.GetAll<IFinanz>("Fluechtling=? AND Datum>=? AND Datum<=?","Datum DESC,Buchung",id,dVon.Value,dBis.Value);
			if ( dVon.HasValue )
				return f.GetAll<IFinanz>("Fluechtling=? AND Datum>=?","Datum DESC,Buchung",id,dVon.Value);
			if ( dBis.HasValue )
				return f.GetAll<IFinanz>("Fluechtling=? AND Datum<=?","Datum DESC,Buchung",id,dBis.Value);
			else
				return f.GetAll<IFinanz>("Fluechtling=?","Datum DESC,Buchung",id);
		}
		/// <summary>
		/// Same scheme as GetFinanzen on Datum, with Von as the second sort key.
		/// </summary>
		public ISollStellung[] GetSollstellungenAus(IFlueMa fm,DateTime? dVon=null,DateTime? dBis=null)
		{
			TFlueMa f = (TFlueMa)fm;
			if ( dVon.HasValue && dBis.HasValue )
				return f.GetAll<ISollStellung>("Fluechtling=? AND Datum>=? AND Datum<=?","Datum DESC,Von",id,dVon.Value,dBis.Value);
			if ( dVon.HasValue )
				return f.GetAll<ISollStellung>("Fluechtling=? AND Datum>=?","Datum DESC,Von",id,dVon.Value);
			if ( dBis.HasValue )
				return f.GetAll<ISollStellung>("Fluechtling=? AND Datum<=?","Datum DESC,Von",id,dBis.Value);
			else
				return f.GetAll<ISollStellung>("Fluechtling=?","Datum DESC,Von",id);
		}
		/// <summary>
		/// Returns entries overlapping dVon..dBis: Bis on or after dVon and Von on or before dBis.
		/// The DebitorKennung parameter hides the property of the same name, so the filter uses the
		/// caller's value, and a blank one adds no filter.
		/// </summary>
		public ISollStellung[] GetSollstellungenFür(IFlueMa fm,DateTime dVon,DateTime dBis,bool AuchStornierte,string DebitorKennung,bool ganzeFamilie)
		{
			List<object> p = new List<object>();
			StringBuilder sb = new StringBuilder();
			// With ganzeFamilie and a known Familie, every person currently listed for that family
			// in FamilienMitglied_cur is included; otherwise only this id.
			if ( ganzeFamilie && !string.IsNullOrWhiteSpace(Familie) ) {
				sb.Append("EXISTS (SELECT * FROM FamilienMitglied_cur WHERE Familie=? AND Fluechtling=T.Fluechtling)");
				p.Add(Familie);
			} else {
				sb.Append("Fluechtling=?");
				p.Add(id);
			}
			sb.Append(" AND Bis>=?");
			p.Add(dVon);
			sb.Append(" AND Von<=?");
			p.Add(dBis);
			if ( !AuchStornierte ) {
				// Without AuchStornierte, cancelled rows and rows with a zero or negative Betrag
				// are left out.
				sb.Append(" AND Storniert=0 AND Betrag>0");
			}
			if ( !string.IsNullOrWhiteSpace(DebitorKennung) ) {
				sb.Append(" AND DebitorKennung=?");
				p.Add(DebitorKennung);
			}
			return ((TFlueMa)fm).GetAll<ISollStellung>(sb.ToString(),"Datum DESC,Von",p.ToArray());
		}

		public IFamilienMitglied[] GetFamilienMitgliedschaften(IFlueMa fm)
		{
			// Memberships without a start come first, and among equal starts the open ones come
			// last.
			return ((TFlueMa)fm).GetAll<IFamilienMitglied>("Fluechtling=?","ZuordnungAnfang NULLS FIRST,ZuordnungEnde NULLS LAST",id);
		}
		public IFamilienMitglied[] GetFamilienMitgliedschaften(IFlueMa fm,DateTime dVon,DateTime dBis)
		{
			// Memberships overlapping dVon..dBis, with null ends treated as open.
			return ((TFlueMa)fm).GetAll<IFamilienMitglied>("Fluechtling=? "+
								"AND (ZuordnungEnde IS NULL OR ZuordnungEnde>=?) "+
								"AND (ZuordnungAnfang IS NULL OR ZuordnungAnfang<=?)",
								"ZuordnungAnfang NULLS FIRST,ZuordnungEnde NULLS LAST",id,dVon,dBis);
		}
		public IFamilienMitglied GetFamilienMitgliedschaft(IFlueMa fm,DateTime Stichtag)
		{
			// The membership valid at Stichtag; if several overlap, the one with the earliest
			// start is returned.
			return ((TFlueMa)fm).GetFirst<IFamilienMitglied>("Fluechtling=? "+
								"AND (ZuordnungEnde IS NULL OR ZuordnungEnde>=?) "+
								"AND (ZuordnungAnfang IS NULL OR ZuordnungAnfang<=?)",
								"ZuordnungAnfang NULLS FIRST,ZuordnungEnde NULLS LAST",id,Stichtag,Stichtag);
		}

		/// <summary>
		/// A null Typ returns all types. Date bounds are inclusive on Datum, and results are newest
		/// first, then by Kategorie.
		/// </summary>
		public IKrankenschein[] GetKrankenscheine(IFlueMa fm,int? Typ,DateTime? dVon=null,DateTime? dBis=null)
		{
			TFlueMa f = (TFlueMa)fm;
			fm.GetDB();
			try {
				StringBuilder sb = new StringBuilder("Fluechtling=?");
				List<object> p = new List<object>();
				p.Add(id);
				if ( dVon.HasValue && dBis.HasValue ) {
					sb.Append(" AND Datum>=? AND Datum<=?");
					p.Add(dVon);
					p.Add(dBis);
				}
				else if ( dVon.HasValue ) {
					sb.Append(" AND Datum>=?");
					p.Add(dVon);
				}
				else if ( dBis.HasValue ) {
					sb.Append(" AND Datum<=?");
					p.Add(dBis);
				}
				if ( Typ.HasValue ) {
					sb.Append(" AND Typ=?");
					p.Add(Typ);
				}
				return f.GetAll<IKrankenschein>(sb.ToString(),"Datum DESC,Kategorie",p.ToArray());
			}
			finally {
				fm.ReleaseDB();
			}
		}

		public IAntrag[] GetAntraege(IFlueMa fm)
		{
			// Unprocessed entries (Bearbeitet null) come first, then the processed ones, most
			// recent first.
			return ((TFlueMa)fm).GetAll<IAntrag>("Fluechtling=?","Bearbeitet DESC NULLS FIRST,Erstellt DESC",id);
		}

		/// <summary>
		/// Returns talks linked through GespraecheFluechtlinge to this person, or with familie to
		/// anyone now in this family; familie is switched off when Familie is blank. The result
		/// passes through fm.LabelFilter before it is returned.
		/// </summary>
		public IGespraech[] GetGespraeche(IFlueMa fm,bool familie,string kategorie = null,
										  DateTime? dtVon = null,DateTime? dtBis = null,string verfasser=null)
		{
			TFlueMa f = (TFlueMa)fm;
			fm.GetDB();
			try {
				familie &= !string.IsNullOrWhiteSpace(Familie);
				StringBuilder sb = new StringBuilder();
				List<object> p = new List<object>();
				if ( familie ) {
					// Only memberships that are open or end today or later count, so talks of
					// former family members are left out.
					sb.Append("id IN (SELECT gf.Gespraech FROM GespraecheFluechtlinge gf INNER JOIN FamilienMitglied fm ON fm.Fluechtling=gf.Fluechtling WHERE fm.Familie=? AND (fm.ZuordnungEnde IS NULL OR fm.ZuordnungEnde>=CURRENT_DATE))");
					p.Add(Familie);
				} else {
					sb.Append("id IN (SELECT Gespraech FROM GespraecheFluechtlinge WHERE Fluechtling=?)");
					p.Add(id);
				}
				if ( !string.IsNullOrWhiteSpace(kategorie) ) {
					sb.Append(" AND Kategorie=?");
					p.Add(kategorie);
				}
				if ( dtVon.HasValue ) {
					// The cast compares only the date part of Erstellt, so both bounds cover whole
					// days.
					sb.Append(" AND cast(Erstellt as Date)>=?");
					p.Add(dtVon);
				}
				if ( dtBis.HasValue ) {
					sb.Append(" AND cast(Erstellt as Date)<=?");
					p.Add(dtBis);
				}
				if ( !string.IsNullOrWhiteSpace(verfasser) ) {
					sb.Append(" AND Lower(VerfasserName) LIKE ?");
					// The trimmed, lowered text must appear anywhere in the lowered author name,
					// so " AB " matches every name containing "ab" in any case.
					p.Add("%"+verfasser.Trim().ToLower()+"%");
				}
				return fm.LabelFilter(f.GetAll<IGespraech>(sb.ToString(),"Erstellt DESC",p.ToArray()));
			} finally {
				fm.ReleaseDB();
			}
		}
		public IGespraech LetztesGespraech(IFlueMa fm)
		{
			// Always uses the family variant, newest Erstellt first, so the talk returned can
			// belong to another family member.
			IGespraech[] ret = GetGespraeche(fm,true);
			if ( ret.Length != 0 ) return ret[0];
			return null;
		}

		public IWiderspruch[] GetWiderspruch(IFlueMa fm)
		{
			return ((TFlueMa)fm).GetAll<IWiderspruch>("Fluechtling=? ","Datum,Kategorie",id);
		}

		public IDokument[] GetDokumente(IFlueMa fm,bool familie,string kategorie,DateTime? dtVon,DateTime? dtBis,string ersteller,string titel)
		{
			// Just this person, or, with familie and a known Familie, every person fm.GetFamilieFl
			// returns for it.
			IFluechtling[] F = new[] {this};
			if ( familie && !string.IsNullOrWhiteSpace(Familie) )
				F = fm.GetFamilieFl(Familie);
			return fm.GetDokumente(F,kategorie,dtVon,dtBis,ersteller,titel);
		}
		public bool HatDokumente(IFlueMa fm)
		{
			return fm.HatDokumente(this);
		}

		public IProtokoll[] GetProtokoll(IFlueMa fm,DateTime? Von,DateTime? Bis)
		{
			// Protocol rows of this id within the fixed Bereich of this query. Both date bounds
			// are inclusive, and rows are ordered by Datum, then Benutzer.
			StringBuilder sb = new StringBuilder("MainID=? AND Bereich=1");
			List<object> p = new List<object>();
			p.Add(id);
			if ( Von.HasValue ) {
				sb.Append(" AND Datum>=?");
				p.Add(Von.Value);
			}
			if ( Bis.HasValue ) {
				sb.Append(" AND Datum<=?");
				p.Add(Bis.Value);
			}
			return ((TFlueMa)fm).GetAll<IProtokoll>(sb.ToString(),"Datum,Benutzer",p.ToArray());
		}

		/// <param name="u">Unterkunft</param>
		/// <param name="r">Raum</param>
		/// <param name="dVon">Ab Datum, d.h. Ende der alten Unterkunft muß >= dVon sein</param>
		/// <param name="dBis">Bis Datum</param>
		/// <param name="Anmerkung">Anmerkung</param>
		/// <param name="Benachrichtigungen">Mails an Betreuer, ggf. alter Positionen versenden.</param>
		/// <param name="druck">Haus-Info drucken</param>
		/// <param name="archiv">Haus-Info archivieren</param>
		/// <param name="fam">Familie, falls nicht null, muss <druck> true sein.</param>
		public string NeueUnterkunft(IFlueMa fm,IUnterkunft u,IUnterkunftRaum r,DateTime dVon,DateTime? dBis,string Anmerkung,
									 bool Benachrichtigungen,bool druck,bool archiv,IFluechtling[] fam)
		{
			// Everything runs in one database hold: on any exception the changes are rolled back,
			// the exception is logged and its message returned; success returns "".
			fm.GetDB();
			try {
				IUnterbringung aktUnterkunft = AktUnterbringung;
				if ( aktUnterkunft != null ) {
					// The old stay ends on dVon, the same day the new one starts.
					aktUnterkunft.DatumBis = dVon;
					aktUnterkunft.DatenSpeichern(fm);
					IUnterkunftRaum alteR = aktUnterkunft.Raum;
					// An exclusive room loses its mark when GetBelegung reports no occupancy for
					// the day after dVon; a move on day 10 checks day 11.
					if ( alteR != null && alteR.Exklusiv && aktUnterkunft.Raum.GetBelegung(fm,dVon.AddDays(1),false)==0 ) {
						aktUnterkunft.Raum.Exklusiv = false;
						aktUnterkunft.Raum.DatenSpeichern(fm);
					}
				}

				IUnterbringung neueUnterkunft = fm.NewItem<IUnterbringung>();
				neueUnterkunft.Fluechtling = this;
				neueUnterkunft.Unterkunft = u;
				neueUnterkunft.Raum = r;
				neueUnterkunft.DatumVon = dVon;
				neueUnterkunft.DatumBis = dBis;
				neueUnterkunft.Anmerkung = Anmerkung;
				// Bed number for dVon, taken from the room; without a room the bed stays null.
				neueUnterkunft.Bett = r?.GetBettNr(fm, dVon);
				neueUnterkunft.DatenSpeichern(fm);
				// The setter also moves LastUnterbringung to the new stay.
				AktUnterbringung = neueUnterkunft;
				Anschrift = neueUnterkunft.AnschriftMitRaum;
				// Only the first arrival sets ZugangDatum, and a move back in clears an earlier
				// departure and its reason.
				if ( !ZugangDatum.HasValue ) {
					ZugangDatum = dVon;
				}
				if ( AbgangDatum.HasValue ) {
					AbgangDatum = null;
					AbgangGrund = null;
				}
				// Saves the person after the stay is stored, so any pending status, title, fee or
				// cost bearer changes are written in the same call.
				DatenSpeichern(fm);
				r?.Load(fm, false);

				// Recipients are the current carers, then the persons that GetPersonen returns for
				// the old and for the new Unterkunft. Exact string comparison drops repeats, so
				// addresses that differ only in case are both kept.
				List<string> empf = new List<string>();
				foreach ( IPerson p in GetBetreuer(fm) ) {
					if ( !string.IsNullOrWhiteSpace(p.eMail) && !empf.Contains(p.eMail) )
						empf.Add(p.eMail);
				}
				if ( aktUnterkunft != null && aktUnterkunft.Unterkunft != null ) {
					IUnterkunftPerson[] persons = aktUnterkunft.Unterkunft.GetPersonen(fm,true);
					if ( persons != null ) {
						foreach ( IUnterkunftPerson uPerson in persons ) {
							if ( uPerson.Person != null && !string.IsNullOrWhiteSpace(uPerson.Person.eMail) && !empf.Contains(uPerson.Person.eMail) )
								empf.Add(uPerson.Person.eMail);
						}
					}
				}
				if ( neueUnterkunft != null && neueUnterkunft.Unterkunft != null ) {
					IUnterkunftPerson[] persons = neueUnterkunft.Unterkunft.GetPersonen(fm,true);
					if ( persons != null ) {
						foreach ( IUnterkunftPerson uPerson in persons ) {
							if ( uPerson.Person != null && !string.IsNullOrWhiteSpace(uPerson.Person.eMail) && !empf.Contains(uPerson.Person.eMail) )
								empf.Add(uPerson.Person.eMail);
						}
					}
				}

				// Template values are "fl" and "uNeu" always, "uAlt" only when a previous stay had
				// an Unterkunft, plus the family lists from PlatzhalterTools.FamListen.
				SDict<string,object> p1 = new SDict<string, object>();
				p1["fl"] = this;
				p1["uNeu"] = neueUnterkunft;
				PlatzhalterTools.FamListen(p1,fam);
				// The template depends on whether a previous stay with an Unterkunft exists.
				if ( Benachrichtigungen ) {
					if ( aktUnterkunft != null && aktUnterkunft.Unterkunft != null ) {
						p1["uAlt"] = aktUnterkunft;
						fm.SendMailTemplate(null, empf.ToArray(), "Unterbringung_Wechsel", null, p1);
					} else {
						fm.SendMailTemplate(null, empf.ToArray(), "Unterbringung_Neu", null, p1);
					}
				}
				// One print job is made for druck or archiv; archiv also sets this person as
				// ArchivZiel.
				if ( druck | archiv ) {
					IDruckJob dj = fm.NewItem<IDruckJob>();
					dj.Nationalitaet = Nationalitaet;
					if ( aktUnterkunft != null && aktUnterkunft.Unterkunft != null ) {
						// Set again here because the mail branch may have been skipped.
						p1["uAlt"] = aktUnterkunft;
						dj.Titel = "Unterbringung Wechsel";
						dj.FormularName = "Unterbringung Wechsel";
					} else {
						dj.Titel = "Unterbringung Neu";
						dj.FormularName = "Unterbringung Neu";
					}
					dj.Unterkunft = u;
					// RaumNr is the floor name and the room name joined by a slash, e.g. floor "2"
					// and room "14" give "2/14"; no room gives "".
					dj.RaumNr = r == null ? "" : string.Format("{0}/{1}",r.Etage?.Name,r.rName(fm));
					dj.DruckParameter = fm.GetPlatzhalter(FormularArt.BIS,dj.FormularName,p1,null,null,false);
					if ( archiv )
						dj.ArchivZiel = this;
					dj.DatenSpeichern(fm);
				}
			} catch (Exception ex) {
				fm.RollbackDB();
				Tools.LogException(ex);
				return ex.Message;
			} finally {
				fm.ReleaseDB();
			}
			return "";
		}

		/// <summary>
		/// Setzt einen neuen Betreuer; alte Betreuer werden bei <ersetzen> beendet, nicht gelöscht.
		/// Benachrichtigungen gehen an den neuen und, bei <ersetzen>, an die alten Betreuer.
		/// </summary>
		/// <param name="bNeu">Neuer Betreuer</param>
		/// <param name="Benachrichtigungen">Benachrichtigungen als Mail durchführen</param>
		/// <param name="ersetzen">true, wenn der neue Betreuer die alten ersetzen soll</param>
		public string NeuerBetreuer(IFlueMa fm,IPerson bNeu,bool Benachrichtigungen,bool ersetzen)
		{
			// One database hold; errors roll back and return the message, as in NeueUnterkunft.
			fm.GetDB();
			try {
				// Read before any change, so the list still holds the carers being replaced, and
				// their addresses reach the change mail.
				IPerson[] alt = GetBetreuer(fm);
				if ( ersetzen ) {
					// Each old carer's row is kept but gets today as its end date and
					// "Betreuerwechsel" as info. Because that end date is not after today,
					// AddBetreuer does not put these entries into the cached list.
					foreach ( IPerson p in alt )
						AddBetreuer(fm,p,System.DateTime.Today,"Betreuerwechsel");
				}
				// AddBetreuer ignores a null bNeu; the mail then has no address of a new carer.
				AddBetreuer(fm,bNeu);

				List<string> empf = new List<string>();
				if ( bNeu != null && !string.IsNullOrWhiteSpace(bNeu.eMail) )
					empf.Add(bNeu.eMail);
				if ( ersetzen ) {
					foreach ( IPerson p in alt ) {
						if ( !string.IsNullOrWhiteSpace(p.eMail) && !empf.Contains(p.eMail) )
							empf.Add(p.eMail);
					}
				}

				if ( Benachrichtigungen ) {
					SDict<string,object> p1 = new SDict<string, object>();
					p1["fl"] = this;
					p1["Neu"] = bNeu;
					// "Alt" is the first old carer in name order. Without old carers, or without
					// ersetzen, the mail for a new carer is sent instead.
					if ( alt.Length != 0 & ersetzen ) {
						p1["Alt"] = alt[0];
						fm.SendMailTemplate(null, empf.ToArray(), "Betreuung_Wechsel", null, p1);
					} else {
						fm.SendMailTemplate(null, empf.ToArray(), "Betreuung_Neu", null, p1);
					}
				}
			} catch (Exception ex) {
				fm.RollbackDB();
				Tools.LogException(ex);
				return ex.Message;
			} finally {
				fm.ReleaseDB();
			}
			return "";
		}

		public string WarnungSenden(IFlueMa fm,IFluechtlingKurs kt,bool Rauswurf,string Anmerkung)
		{
			// One database hold, with rollback and an error message as in the other workflows.
			fm.GetDB();
			try {
				IWarnung w = fm.NewItem<IWarnung>();
				w.Anmerkung = Anmerkung;
				// The warning is filed for the course entry's person, while the recipients come
				// from this person's carers and current stay.
				w.Fluechtling = kt.Fluechtling;
				w.Kurs = kt;
				w.Datum = DateTime.Now;
				w.Erledigt = false;
				w.Rauswurf = Rauswurf;
				w.DatenSpeichern(fm);

				List<string> empf = new List<string>();
				foreach ( IPerson p in GetBetreuer(fm) ) {
					if ( !string.IsNullOrWhiteSpace(p.eMail) && !empf.Contains(p.eMail) )
						empf.Add(p.eMail);
				}
				IUnterbringung ubrg = AktUnterbringung;
				if ( ubrg != null && ubrg.Unterkunft != null ) {
					IUnterkunftPerson[] persons = ubrg.Unterkunft.GetPersonen(fm,true);
					if ( persons != null ) {
						foreach ( IUnterkunftPerson uPerson in persons ) {
							if ( uPerson.Person != null && !string.IsNullOrWhiteSpace(uPerson.Person.eMail) && !empf.Contains(uPerson.Person.eMail) )
								empf.Add(uPerson.Person.eMail);
						}
					}
				}

				SDict<string,object> p1 = new SDict<string, object>();
				List<DruckPlatzhalter> p3 = new List<DruckPlatzhalter>();
				p1["kt"] = kt;
				p1["Anmerkung"] = Anmerkung;
				// For an exclusion the mail goes out first, then the course entry is marked
				// aborted and ended now; a plain warning only sends its mail.
				if ( Rauswurf ) {
					fm.SendMailTemplate(null, empf.ToArray(), "Sprachkurs_Ausschluss", null, p1);
					kt.Abgebrochen = true;
					kt.DatumBis = DateTime.Now;
					kt.DatenSpeichern(fm);
				} else {
					fm.SendMailTemplate(null, empf.ToArray(), "Sprachkurs_Warnung", null, p1);
				}
				// Only an exclusion creates a print job. It is linked to the course and, when
				// there is a current stay, to that stay's accommodation and room.
				if ( Rauswurf ) {
					IDruckJob dj = fm.NewItem<IDruckJob>();
					dj.Kurs = kt.Kurs;
					dj.Nationalitaet = Nationalitaet;
					dj.Titel = "Sprachkurs Abmeldung";
					dj.FormularName = "StornierungSprachkurs";
					if ( ubrg != null ) {
						dj.Unterkunft = ubrg.Unterkunft;
						dj.RaumNr = ubrg.Raum == null ? "" : string.Format("{0}/{1}",ubrg.Raum.Etage?.Name,ubrg.Raum.rName(fm));
					}
					dj.DruckParameter = p3.ToArray();
					dj.DatenSpeichern(fm);
				}
			} catch (Exception ex) {
				fm.RollbackDB();
				Tools.LogException(ex);
				return ex.Message;
			} finally {
				fm.ReleaseDB();
			}
			return "";
		}

		/// <param name="d">Abgangsdatum</param>
		/// <param name="grund">Abgangsgrund</param>
		/// <param name="anschrift">Neue Anschrift</param>
		/// <param name="anmerkung">Unterkunft-Anmerkung</param>
		/// <param name="KurseFortsetzen">Kurse fortsetzen</param>
		/// <param name="Benachrichtigungen">Mails an Betreuer senden</param>
		/// <param name="druck">Haus-Info drucken</param>
		/// <param name="archiv">Haus-Info archivieren</param>
		/// <param name="fam">Familie für die Platzhalter</param>
		public string Abgang(IFlueMa fm,DateTime d,string grund,string anschrift,string anmerkung,
								   bool KurseFortsetzen,bool Benachrichtigungen,bool druck,bool archiv,IFluechtling[] fam)
		{
			// One database hold; errors roll back and return the message, and success returns "".
			fm.GetDB();
			try {
				IUnterbringung aktUnterkunft = AktUnterbringung;
				// The current stay ends on d, and a given anmerkung is added on a new line below
				// any existing note. Clearing AktUnterbringung keeps LastUnterbringung on this
				// stay.
				if ( aktUnterkunft != null ) {
					aktUnterkunft.DatumBis = d;
					if ( !string.IsNullOrWhiteSpace(anmerkung) ) {
						aktUnterkunft.Anmerkung = string.IsNullOrWhiteSpace(aktUnterkunft.Anmerkung) ? anmerkung :aktUnterkunft.Anmerkung+"\n"+anmerkung;
					}
					aktUnterkunft.DatenSpeichern(fm);
					AktUnterbringung = null;
				}
				AbgangDatum = d;
				AbgangGrund = grund;
				// The parameter hides the property, so only the this. prefix stores it.
				this.KurseFortsetzen = KurseFortsetzen;
				Anschrift = anschrift;
				DatenSpeichern(fm);

				StringBuilder sbKurse = new StringBuilder();
				// The current course entries as GetKurse(fm,true) defines them; entries that ended
				// before today are skipped again in the loop.
				IFluechtlingKurs[] kurse = GetKurse(fm,true);
				foreach ( IFluechtlingKurs k in kurse ) {
					if ( k.DatumBis != null && k.DatumBis < DateTime.Today )
						continue;
					if ( k.Kurs != null ) {
						// Each entry that has a course adds the course name and its date range to
						// the text passed as the Kurse template value.
						sbKurse.AppendFormat("{0}: {1}-{2}",k.Kurs.Bezeichnung,
								 Tools.ShortDate(k.Kurs.Anfang),
								 Tools.ShortDate(k.Kurs.Ende));
						// Without KurseFortsetzen, each course entry is aborted on d with the
						// reason "Abgang (grund)" and NeuerKurs cleared.
						if ( !KurseFortsetzen ) {
							k.Abgebrochen = true;
							k.Begruendung = string.Format("Abgang ({0})",grund);
							k.DatumBis = d;
							k.NeuerKurs = false;
							k.DatenSpeichern(fm);
						}
					}
				}
				List<string> empf = new List<string>();
				foreach ( IPerson p in GetBetreuer(fm) ) {
					if ( !string.IsNullOrWhiteSpace(p.eMail) && !empf.Contains(p.eMail) )
						empf.Add(p.eMail);
				}
				if ( aktUnterkunft != null && aktUnterkunft.Unterkunft != null ) {
					IUnterkunftPerson[] persons = aktUnterkunft.Unterkunft.GetPersonen(fm,true);
					if ( persons != null ) {
						foreach ( IUnterkunftPerson uPerson in persons ) {
							if ( uPerson.Person != null && !string.IsNullOrWhiteSpace(uPerson.Person.eMail) && !empf.Contains(uPerson.Person.eMail) )
								empf.Add(uPerson.Person.eMail);
						}
					}
				}
				// The contact persons (zHd) of the course providers get the mail as well, also
				// when the courses continue.
				foreach ( IFluechtlingKurs fk in kurse ) {
					if ( fk.Kurs != null && fk.Kurs.Traeger != null && fk.Kurs.Traeger.zHd != null ) {
						if ( !string.IsNullOrWhiteSpace(fk.Kurs.Traeger.zHd.eMail) && !empf.Contains(fk.Kurs.Traeger.zHd.eMail) )
							empf.Add(fk.Kurs.Traeger.zHd.eMail);
					}
				}

				SDict<string,object> p1 = new SDict<string, object>();
				p1["fl"] = this;
				p1["Kurse"] = sbKurse.ToString();
				p1["uAlt"] = aktUnterkunft;
				p1["KurseFortsetzen"] = KurseFortsetzen;
				PlatzhalterTools.FamListen(p1,fam);
				// Template "Fortzug_Fortsetzen" when courses continue, otherwise "Fortzug".
				if ( Benachrichtigungen ) {
					fm.SendMailTemplate(null, empf.ToArray(), KurseFortsetzen ? "Fortzug_Fortsetzen" : "Fortzug", null, p1);
				}
				// Print job for the end of the stay, using the old stay's accommodation and room
				// when there was one.
				if ( druck | archiv ) {
					IDruckJob dj = fm.NewItem<IDruckJob>();
					dj.Nationalitaet = Nationalitaet;
					dj.Titel = "Unterbringung Ende";
					dj.FormularName = "Unterbringung Ende";
					dj.Unterkunft = aktUnterkunft?.Unterkunft;
					IUnterkunftRaum r = aktUnterkunft?.Raum;
					dj.RaumNr = r == null ? "" : string.Format("{0}/{1}",r.Etage?.Name,r.rName(fm));
					dj.DruckParameter = fm.GetPlatzhalter(FormularArt.BIS,dj.FormularName,p1,null,null,false);
					if ( archiv )
						dj.ArchivZiel = this;
					dj.DatenSpeichern(fm);
				}
			} catch (Exception ex) {
				fm.RollbackDB();
				Tools.LogException(ex);
				return ex.Message;
			} finally {
				fm.ReleaseDB();
			}
			return "";
		}

		/// <summary>
		/// Computes the next number but only sets the property; the caller still has to save the
		/// record.
		/// </summary>
		public void SetKennNummer(IFlueMa fm)
		{
			fm.GetDB();
			try {
				string pre = fm.GetEnv(EnvVal.START_KENNNUMMER,"");
				// Prefix mode needs INKREMENT_KENNNUMMER and a non-blank START_KENNNUMMER, and
				// only numbers of the form prefix, space, rest count. The rest is read from
				// position pre.Length+1 in 1-based SQL terms. Example: prefix "AB" reads from
				// position 3 of "AB 0007"; with 7 as the largest value, the new number is "AB "
				// followed by 8, padded with Pad0 to LAENGE_KENNNUMMER.
				if ( fm.GetEnvBool(EnvVal.INKREMENT_KENNNUMMER,false) && !string.IsNullOrWhiteSpace(pre) ) {
					pre = pre.Trim();
					PreparedStatement p = ((TFlueMa)fm).GetPrepared(dConv.PrintF("SELECT max(val(substring(kennnummer FROM {I}))) "+
							"FROM Fluechtlinge "+
							"WHERE KennNummer LIKE {SQ}",pre.Length+1,string.Format("{0} %",pre)),false);
					KennNummer = string.Format("{0} {1}",pre,Tools.Pad0((p.DoSQL()+1).ToString(),fm.GetEnvInt(EnvVal.LAENGE_KENNNUMMER,0)));
				}
				else {
					// Otherwise the largest val(KennNummer) over all rows plus one, padded the
					// same way.
					PreparedStatement p = ((TFlueMa)fm).GetPrepared("SELECT max(val(kennnummer)) FROM Fluechtlinge");
					KennNummer = Tools.Pad0((p.DoSQL()+1).ToString(),fm.GetEnvInt(EnvVal.LAENGE_KENNNUMMER,0));
				}
			} finally {
				fm.ReleaseDB();
			}
		}

		/// <summary>
		/// Cache of carers whose Betreuer row is open or ends today or later, sorted by name. Load
		/// clears it, and AddBetreuer and RemoveBetreuer keep it in step.
		/// </summary>
		private List<IPerson> btListe;
		/// <summary>
		/// Laden Betreuer.
		/// </summary>
		public IPerson[] GetBetreuer(IFlueMa fm)
		{
			if ( btListe == null ) {
				btListe = new List<IPerson>();
				// An unsaved record (id 0) gets an empty list without a query.
				if ( id != 0 )
					btListe.AddRange(((TFlueMa)fm).GetAll<IPerson>( "EXISTS (SELECT * FROM Betreuer WHERE Fluechtling=? AND Person=t.id AND (Ende IS NULL OR Ende>=CURRENT_DATE))","Name,Vorname",id));
			}
			return btListe.ToArray();
		}

		/// <summary>
		/// Not cached: each call reads the Betreuer rows, only open or not yet ended ones with
		/// aktuelle. The result is sorted by carer name after the hold is released.
		/// </summary>
		public BetreuerInfo[] GetBetreuerInfo(IFlueMa fm,bool aktuelle)
		{
			List<BetreuerInfo> ret = new List<BetreuerInfo>();
			fm.GetDB();
			try {
				PreparedStatement p = ((TFlueMa)fm).GetPrepared("SELECT Person,Ende,Info FROM Betreuer WHERE Fluechtling=?"+(aktuelle?" AND (Ende IS NULL OR Ende>=CURRENT_DATE)":""));
				p.SetParam(0,id);
				p.Execute();
				try {
					while(p.Fetch()) {
						// Used as an unassigned local whose three fields are all set before use,
						// which C# allows only when BetreuerInfo is a struct.
						BetreuerInfo b;
						b.Betreuer = fm.GetItem<IPerson>(p.GetValInt(0),true,false,false,true);
						b.EndDatum = p.GetValDateNull(1);
						b.Info = p.GetValString(2);
						ret.Add(b);
					}
				} finally {
					p.CloseCursor();
				}
			} finally {
				fm.ReleaseDB();
			}
			ret.Sort((a,b)=>{return Tools.Compare(a.Betreuer.NameVorname,b.Betreuer.NameVorname);});
			return ret.ToArray();
		}
		
		/// <summary>
		/// Fügt der Liste der Betreuer einen Betreuer hinzu. Der wird auch gleich
		/// in der Datenbank gespeichert (This.DatenSpeichern muss nicht extra aufgerufen werden).
		/// </summary>
		/// <param name="fm">flüM</param>
		/// <param name="p">Der neue Betreuer</param>
		public void AddBetreuer(IFlueMa fm,IPerson p,DateTime? EndDatum=null,string Info=null)
		{
			// A null person is ignored. GetBetreuer fills the cache first. The person enters the
			// cache only when the assignment has no end or ends after today, but the row is
			// written by UPDATE OR INSERT either way.
			if ( p==null ) return;
			GetBetreuer(fm);
			if ( !EndDatum.HasValue || EndDatum.Value.CompareTo(DateTime.Today)>0 ) {
				if ( !btListe.Contains(p) ) {
					btListe.Add(p);
					// Re-sorted by NameVorname to keep the name order GetBetreuer gives.
					btListe.Sort((a,b)=>{return Tools.Compare(a.NameVorname,b.NameVorname);});
				}
			}
			fm.GetDB();
			try {
				PreparedStatement dl = ((TFlueMa)fm).GetPrepared("UPDATE OR INSERT INTO Betreuer (Fluechtling,Person,Ende,Info) VALUES (?,?,?,?)");
				dl.SetParam(0,id);
				dl.SetParam(1,p.id);
				dl.SetParam(2,EndDatum);
				dl.SetParam(3,Info);
				dl.Execute();
			} finally {
				fm.ReleaseDB();
			}
		}
		
		/// <summary>
		/// Löscht einen Betreuer <p> aus der Betreuer-Liste und aus der Datenbank.
		/// This.DatenSpeichern muss nicht extra aufgerufen werden.
		/// </summary>
		/// <param name="fm">flüM</param>
		/// <param name="p">Der zu löschende Betreuer</param>
		public void RemoveBetreuer(IFlueMa fm,IPerson p)
		{
			if ( p==null ) return;
			GetBetreuer(fm);
			// Only carers in the cache, that is with an open or not yet ended assignment, are
			// deleted; for others nothing is written.
			if ( btListe.Contains(p) ) {
				btListe.Remove(p);
				fm.GetDB();
				try {
					PreparedStatement dl = ((TFlueMa)fm).GetPrepared("DELETE FROM Betreuer WHERE Fluechtling=? AND Person=?");
					dl.SetParam(0,id);
					dl.SetParam(1,p.id);
					dl.Execute();
				} finally {
					fm.ReleaseDB();
				}
			}
		}

		/// <summary>
		/// Setzt die Familiennummer für diesen Flüchtling und setzt ihn in die FamilienMitglied-Tabelle.
		/// </summary>
		/// <param name="fm">flüM</param>
		/// <param name="Familie">Familiennummer des Flüchtlings</param>
		/// <param name="DatumAb">Datum "Ab". Falls null, wird das heutige Datum angenommen.</param>
		/// <param name="Oberhaupt">Wenn nicht null, wird das Oberhaupt gesetzt.</param>
		public void SetFamilie(IFlueMa fm,string Familie,DateTime? DatumAb = null,bool? Oberhaupt = null)
		{
			fm.GetDB();
			try {
				// The property changes before the queries, and it stays changed if one of them
				// throws.
				this.Familie = Familie;
				PreparedStatement p = ((TFlueMa)fm).GetPrepared("UPDATE FamilienMitglied SET ZuordnungEnde=? WHERE Fluechtling=? AND ZuordnungEnde IS NULL AND Familie<>?");
				// Open memberships in other families end on the day before DatumAb, or yesterday
				// when DatumAb is missing; DatumAb on day 10 ends them on day 9. If any row was
				// ended and no DatumAb was given, the new membership starts today; otherwise it
				// has no start date.
				bool chg = p.ExecuteCount((DatumAb??System.DateTime.Today).AddDays(-1),id,Familie) != 0;
				if ( chg && !DatumAb.HasValue )
					DatumAb = System.DateTime.Today;
				// There are four variants. With Oberhaupt the head flag is written; without it the
				// column is left as it is on update. MATCHING includes the start date only when
				// one is given.
				if ( Oberhaupt.HasValue ) {
					if ( DatumAb.HasValue ) {
						((TFlueMa)fm).GetPrepared("UPDATE OR INSERT INTO FamilienMitglied "+
								"(Fluechtling,Familie,ZuordnungAnfang,ZuordnungEnde,Oberhaupt) "+
								"VALUES (?,?,?,NULL,?) "+
								"MATCHING(Fluechtling,Familie,ZuordnungAnfang)").Execute(id,Familie,DatumAb.Value,Oberhaupt.Value); // Wichtig, muss genau MIT der PK Überdeckung übereinstimmen!
					} else {
						((TFlueMa)fm).GetPrepared("UPDATE OR INSERT INTO FamilienMitglied "+
								"(Fluechtling,Familie,ZuordnungAnfang,ZuordnungEnde,Oberhaupt) "+
								"VALUES (?,?,NULL,NULL,?) "+
								"MATCHING(Fluechtling,Familie)").Execute(id,Familie,Oberhaupt.Value); // Wichtig, muss genau MIT der PK Überdeckung übereinstimmen!
					}
				} else {
					if ( DatumAb.HasValue ) {
						((TFlueMa)fm).GetPrepared("UPDATE OR INSERT INTO FamilienMitglied "+
								"(Fluechtling,Familie,ZuordnungAnfang,ZuordnungEnde) "+
								"VALUES (?,?,?,NULL) "+
								"MATCHING(Fluechtling,Familie,ZuordnungAnfang)").Execute(id,Familie,DatumAb.Value); // Wichtig, muss genau MIT der PK Überdeckung übereinstimmen!
					} else {
						((TFlueMa)fm).GetPrepared("UPDATE OR INSERT INTO FamilienMitglied "+
								"(Fluechtling,Familie,ZuordnungAnfang,ZuordnungEnde) "+
								"VALUES (?,?,NULL,NULL) "+
								"MATCHING(Fluechtling,Familie)").Execute(id,Familie); // Wichtig, muss genau MIT der PK Überdeckung übereinstimmen!
					}
				}
			} finally {
				fm.ReleaseDB();
			}
		}
		
		/// <summary>
		/// Ermittelt das Familien-Oberhaupt einer Familie. Wird eine entsprechende
		/// Kennung in die Tabelle "FamilienMitglied" geschrieben, ist die Ermittlung
		/// einfach. Gibt es das Oberhaupt mit der geforderten Kennung nicht, so wird
		/// folgendermaßen vorgegangen, um ein Familienoberhaupt zu bestimmen:
		/// Wenn es Männer mit Erreichen/Überschreiten des 18. Lebensjahres (=GeburtsDatum+18)
		/// in der Familie gibt, so wird der Mann mit dem/das höchsten Lebensalter als "Oberhaupt" bestimmt.
		/// Gibt es keine Männer ab 18, so wird analog dazu mit den weiblichen
		/// Personen der Familie verfahren.
		/// Gibt es überhaupt keine Erwachsenen, so ist das älteste Familienmitglied das "Oberhaupt".
		/// </summary>
		public IFluechtling GetOberhaupt(IFlueMa fm,DateTime? Stichtag = null)
		{
			// A blank Familie, or fewer than two members returned by fm.GetFamilie, gives null.
			if ( string.IsNullOrWhiteSpace(Familie) ) return null;
			IFamilienMitglied[] fam = Stichtag.HasValue ? fm.GetFamilie(Familie,Stichtag.Value) : fm.GetFamilie(Familie);
			if ( fam.Length <= 1 ) return null;
			IFluechtling m = null, w = null, j = null;
			foreach ( IFamilienMitglied fm1 in fam ) {
				IFluechtling f = fm1.Fluechtling;
				// An explicit head mark wins at once; the first marked member in list order is
				// returned.
				if ( fm1.Oberhaupt )
					return f;
				// Members without a known age are skipped.
				int? alt = f.Alter;
				if ( alt.HasValue ) {
					if ( alt >= 18 ) {
						// Only the exact value "m" counts as male; any other value, empty
						// included, goes to the w group. Ties keep the first one found, so of two
						// 40-year-old men the one earlier in the list wins.
						if ( f.Geschlecht == "m" ) {
							if ( m == null || (alt >= 18 && m.Alter<f.Alter) )
								m = f;
						} else {
							if ( w == null || (alt >= 18 && w.Alter<f.Alter) )
								w = f;
						}
					} else {
						// Among minors, the oldest is kept.
						if ( j == null || j.Alter<f.Alter )
							j = f;
					}
				}
			}
			if ( m != null ) return m;
			if ( w != null ) return w;
			if ( j != null ) return j;
			// Reached only when no member has a known age.
			return this;
		}

		/// <summary>
		/// Festlegung planbarer Werte für die Excel-Tabellenvorlagen.
		/// </summary>
		/// <remarks>
		/// Wenn <dummies> gesetzt ist, dürfen außer <this>, dessen Unterbringung und dem Datum
		/// keine Datenbankabfragen erfolgen.
		/// </remarks>
		public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm,string prefix,DateTime? Stichtag,PlatzhalterIndex pIndex,bool dummies=false)
		{
			// Fills the placeholders under prefix. A null pIndex produces every group; otherwise a
			// group is built only when pIndex.HatPrefix reports its prefix. With a Stichtag the
			// dated groups are looked up in their history for that day; without one the cached
			// current values are used.
			List<DruckPlatzhalter> ret = new List<DruckPlatzhalter>();
			ret.Add(DruckPlatzhalter.Create(prefix+"NameVorname",NameVorname,DynBereiche.PERSON,2));
			ret.Add(DruckPlatzhalter.Create(prefix+"Name",Name,DynBereiche.PERSON,2));
			ret.Add(DruckPlatzhalter.Create(prefix+"Vorname",Vorname,DynBereiche.PERSON,3));
			ret.Add(DruckPlatzhalter.Create(prefix+"KennNummer",KennNummer,DynBereiche.PERSON,1));
			ret.Add(DruckPlatzhalter.Create(prefix+"ImportNummer",ImportNummer,DynBereiche.PERSON,26));
			ret.Add(DruckPlatzhalter.Create(prefix+"Familie",Familie));
			ret.Add(DruckPlatzhalter.Create(prefix+"Anrede",StringTools.GetAnrede(Geschlecht),DynBereiche.PERSON,29));		// Anrede der Person (Frau/Herr)
			ret.Add(DruckPlatzhalter.Create(prefix+"AnredeN",StringTools.GetAnredeN(Geschlecht),DynBereiche.PERSON,29));		// Anrede der Person (Frau/Herrn)
			ret.Add(DruckPlatzhalter.Create(prefix+"AnredeS",StringTools.GetAnredeS(Geschlecht),DynBereiche.PERSON,29));
			ret.Add(DruckPlatzhalter.Create(prefix+"Geschlecht",Geschlecht,DynBereiche.PERSON,29));
			ret.Add(DruckPlatzhalter.Create(prefix+"Nationalitaet",Nationalitaet,DynBereiche.PERSON,5));
			ret.Add(DruckPlatzhalter.Create(prefix+"Nationalitaet_Key",fm.GetWerteliste(Werteliste.NATIONALITAET).GetSchluessel(fm,Nationalitaet),DynBereiche.PERSON,5));
			ret.Add(DruckPlatzhalter.Create(prefix+"Anschrift",Anschrift,DynBereiche.PERSON,27));
			ret.Add(DruckPlatzhalter.Create(prefix+"Religion",Religion,DynBereiche.PERSON,6));
			ret.Add(DruckPlatzhalter.Create(prefix+"Religion_Key",fm.GetWerteliste(Werteliste.RELIGIONEN).GetSchluessel(fm,Religion),DynBereiche.PERSON,6));
			ret.Add(DruckPlatzhalter.Create(prefix+"GeburtsDatum",Tools.ShortDate(GeburtsDatum),DynBereiche.PERSON,8));
			ret.Add(DruckPlatzhalter.Create(prefix+"Alter",Alter,DynBereiche.PERSON,8));
			// An age of 18 gives "ja", and 17 gives "nein".
			ret.Add(DruckPlatzhalter.Create(prefix+"Volljährig",(Tools.GetInt(Alter)>=18) ? "ja" : "nein",DynBereiche.PERSON,8));
			ret.Add(DruckPlatzhalter.Create(prefix+"UBDauer",AktUnterbringungDauer));
			ret.Add(DruckPlatzhalter.Create(prefix+"ZugangDatum",Tools.ShortDate(ZugangDatum),DynBereiche.PERSON,28));
			ret.Add(DruckPlatzhalter.Create(prefix+"AbgangDatum",Tools.ShortDate(AbgangDatum),DynBereiche.PERSON,16));
			ret.Add(DruckPlatzhalter.Create(prefix+"AbgangGrund",AbgangGrund,DynBereiche.PERSON,17));
			ret.Add(DruckPlatzhalter.Create(prefix+"KurseFortsetzen",KurseFortsetzen,DynBereiche.PERSON,42));
			ret.Add(DruckPlatzhalter.Create(prefix+"WarteListeAb",Tools.ShortDate(WarteListeAb),DynBereiche.PERSON,12));
			ret.Add(DruckPlatzhalter.Create(prefix+"AufWarteliste",Tools.GetBool(AufWarteliste),DynBereiche.PERSON,13));
			ret.Add(DruckPlatzhalter.Create(prefix+"SprachNiveau",SprachNiveau,DynBereiche.PERSON,10));
			ret.Add(DruckPlatzhalter.Create(prefix+"SprachTestEinladung",Tools.ShortDate(SprachTestEinladung),DynBereiche.PERSON,11));
			ret.Add(DruckPlatzhalter.Create(prefix+"Anmerkungen",Anmerkungen,DynBereiche.PERSON,19));
			// The photo may need a database read, so with dummies it is left empty.
			if ( !dummies && (pIndex == null || pIndex.HatPrefix(prefix+"Foto")) ) {
				ret.Add(DruckPlatzhalter.Create(prefix+"Foto",MetaFileDrucker.AddNamed(GetBildDaten(fm))));
			} else {
				ret.Add(DruckPlatzhalter.Create(prefix+"Foto",""));
			}
			if ( Stichtag.HasValue )
			{
				if ( pIndex == null || pIndex.HatPrefix(prefix+"Status") ) {
					IStatus s = GetStatus(fm,Stichtag.Value);
					ret.Add(DruckPlatzhalter.Create(prefix+"Status",s?.Status));
					ret.Add(DruckPlatzhalter.Create(prefix+"Status_Key",fm.GetWerteliste(Werteliste.STATUS).GetSchluessel(fm,s?.Status)));
					ret.Add(DruckPlatzhalter.Create(prefix+"StatusSeit",Tools.ShortDate(s?.DatumVon)));
					ret.Add(DruckPlatzhalter.Create(prefix+"StatusBis",Tools.ShortDate(s?.DatumBis)));
				}
			    if ( pIndex == null || pIndex.HatPrefix(prefix+"Aufenthalts-Titel") ) {
					ITitel t = GetTitel(fm,Stichtag.Value);
					ret.Add(DruckPlatzhalter.Create(prefix+"Aufenthalts-Titel"     ,t?.Titel));
					ret.Add(DruckPlatzhalter.Create(prefix+"Aufenthalts-Titel_Key" ,fm.GetWerteliste(Werteliste.AUFENTHALT_TITEL).GetSchluessel(fm,t?.Titel)));
					ret.Add(DruckPlatzhalter.Create(prefix+"Aufenthalts-Titel-seit",Tools.ShortDate(t?.DatumVon)));
					ret.Add(DruckPlatzhalter.Create(prefix+"Aufenthalts-Titel-bis" ,Tools.ShortDate(t?.DatumBis)));
				}
			    if ( pIndex == null || pIndex.HatPrefix(prefix+"LAufenthalts-Titel") ) {
					// Uses the latest title starting on or before Stichtag, even if it ended
					// before that day; GetTitel(fm,Stichtag) above only returns one still valid on
					// that day.
					ITitel[] tt = GetTitel(fm,null,Stichtag);
					ITitel t = tt.Length==0 ? null : tt[0];
					ret.Add(DruckPlatzhalter.Create(prefix+"LAufenthalts-Titel"     ,t?.Titel));
					ret.Add(DruckPlatzhalter.Create(prefix+"LAufenthalts-Titel_Key" ,fm.GetWerteliste(Werteliste.AUFENTHALT_TITEL).GetSchluessel(fm,t?.Titel)));
					ret.Add(DruckPlatzhalter.Create(prefix+"LAufenthalts-Titel-seit",Tools.ShortDate(t?.DatumVon)));
					ret.Add(DruckPlatzhalter.Create(prefix+"LAufenthalts-Titel-bis" ,Tools.ShortDate(t?.DatumBis)));
				}
				if ( pIndex == null || pIndex.HatPrefix(prefix+"Gebühren_Status") ) {
					IGebStatus s = GetGebStatus(fm,Stichtag.Value);
					ret.Add(DruckPlatzhalter.Create(prefix+"Gebühren_Status",s?.GebStatus));
					ret.Add(DruckPlatzhalter.Create(prefix+"Gebühren_Status_Seit",Tools.ShortDate(s?.DatumVon)));
					ret.Add(DruckPlatzhalter.Create(prefix+"Gebühren_Status_Bis",Tools.ShortDate(s?.DatumBis)));
				}
				if ( pIndex == null || pIndex.HatPrefix(prefix+"Kostenträger") ) {
					IKostenTraeger k = GetKostenTraeger(fm,Stichtag.Value);
					ret.Add(DruckPlatzhalter.Create(prefix+"Kostenträger",k?.KostenTraeger));
					ret.Add(DruckPlatzhalter.Create(prefix+"Kostenträger_Key",fm.GetWerteliste(Werteliste.KOSTENTRAEGER).GetSchluessel(fm,k?.KostenTraeger)));
					ret.Add(DruckPlatzhalter.Create(prefix+"KostenträgerSeit",Tools.ShortDate(k?.DatumVon)));
					ret.Add(DruckPlatzhalter.Create(prefix+"KostenträgerBis",Tools.ShortDate(k?.DatumBis)));
				}
			}
			else
			{
				// Unlike the Stichtag branch, these are always added, whatever pIndex holds.
				ret.Add(DruckPlatzhalter.Create(prefix+"Status",Status));
				ret.Add(DruckPlatzhalter.Create(prefix+"Status_Key",fm.GetWerteliste(Werteliste.STATUS).GetSchluessel(fm,Status)));
				ret.Add(DruckPlatzhalter.Create(prefix+"StatusSeit",Tools.ShortDate(StatusSeit)));
				ret.Add(DruckPlatzhalter.Create(prefix+"StatusBis",Tools.ShortDate(StatusBis)));
				ret.Add(DruckPlatzhalter.Create(prefix+"Aufenthalts-Titel",AufenthaltsTitel));
				ret.Add(DruckPlatzhalter.Create(prefix+"Aufenthalts-Titel_Key",fm.GetWerteliste(Werteliste.AUFENTHALT_TITEL).GetSchluessel(fm,AufenthaltsTitel)));
				ret.Add(DruckPlatzhalter.Create(prefix+"Aufenthalts-Titel-seit",Tools.ShortDate(AufenthaltsTitelSeit)));
				ret.Add(DruckPlatzhalter.Create(prefix+"Aufenthalts-Titel-bis",Tools.ShortDate(AufenthaltsTitelBis)));
			    if ( pIndex == null || pIndex.HatPrefix(prefix+"LAufenthalts-Titel") ) {
					ret.Add(DruckPlatzhalter.Create(prefix+"LAufenthalts-Titel"     ,LastTitel?.Titel));
					ret.Add(DruckPlatzhalter.Create(prefix+"LAufenthalts-Titel_Key" ,fm.GetWerteliste(Werteliste.AUFENTHALT_TITEL).GetSchluessel(fm,LastTitel?.Titel)));
					ret.Add(DruckPlatzhalter.Create(prefix+"LAufenthalts-Titel-seit",Tools.ShortDate(LastTitel?.DatumVon)));
					ret.Add(DruckPlatzhalter.Create(prefix+"LAufenthalts-Titel-bis" ,Tools.ShortDate(LastTitel?.DatumBis)));
				}
				ret.Add(DruckPlatzhalter.Create(prefix+"Gebühren_Status",GebStatus));
				ret.Add(DruckPlatzhalter.Create(prefix+"Gebühren_Status_Seit",Tools.ShortDate(GebStatusSeit)));
				ret.Add(DruckPlatzhalter.Create(prefix+"Gebühren_Status_Bis",Tools.ShortDate(GebStatusBis)));
				ret.Add(DruckPlatzhalter.Create(prefix+"Kostenträger",KostenTraeger));
				ret.Add(DruckPlatzhalter.Create(prefix+"Kostenträger_Key",fm.GetWerteliste(Werteliste.KOSTENTRAEGER).GetSchluessel(fm,KostenTraeger)));
				ret.Add(DruckPlatzhalter.Create(prefix+"KostenträgerSeit",Tools.ShortDate(KostenTraegerSeit)));
				ret.Add(DruckPlatzhalter.Create(prefix+"KostenträgerBis",Tools.ShortDate(KostenTraegerBis)));
			}
			ret.Add(DruckPlatzhalter.Create(prefix+"KrankenKarte",Tools.ShortDate(KrankenKarte),DynBereiche.PERSON,18));
			ret.Add(DruckPlatzhalter.Create(prefix+"EMail",EMail,DynBereiche.PERSON,41));
			ret.Add(DruckPlatzhalter.Create(prefix+"FamilienStand",FamilienStand,DynBereiche.PERSON,20));
			ret.Add(DruckPlatzhalter.Create(prefix+"AnzahlKinder",AnzahlKinder,DynBereiche.PERSON,21));
			ret.Add(DruckPlatzhalter.Create(prefix+"FamilieIn",FamilieIn,DynBereiche.PERSON,22));
			ret.Add(DruckPlatzhalter.Create(prefix+"Aktenzeichen",Aktenzeichen,DynBereiche.PERSON,23));
			ret.Add(DruckPlatzhalter.Create(prefix+"Ethnie",Ethnie,DynBereiche.PERSON,24));				// Bevölkergungsgruppe / ethnische Zugehörigkeit
			ret.Add(DruckPlatzhalter.Create(prefix+"Ethnie_Key",fm.GetWerteliste(Werteliste.ETHNIE).GetSchluessel(fm,Ethnie),DynBereiche.PERSON,24));				// Bevölkergungsgruppe / ethnische Zugehörigkeit
			ret.Add(DruckPlatzhalter.Create(prefix+"Warn-Hinweis",WarnHinweis,DynBereiche.PERSON,32));
			ret.Add(DruckPlatzhalter.Create(prefix+"DebitorKennung",DebitorKennung,DynBereiche.PERSON,34));
			if( pIndex == null || pIndex.HatPrefix(prefix+"B_")) {
				// Uses the IPerson item from GetCur if there is one. Otherwise it takes the first
				// carer in name order, or an empty TPerson(0) so the B_ names still appear.
				IPerson b = GetCur(typeof(IPerson)) as IPerson;
				if ( b == null ) {
					IPerson[] bt = GetBetreuer(fm);
					b = bt.Length==0 ? new TPerson(0) : bt[0];
				}
				ret.AddRange(b.GetPlatzhalter(fm,prefix+"B_",Stichtag,pIndex,dummies));
			}
			if ( pIndex == null || pIndex.HatPrefix(prefix+"U_")) {
				IUnterbringung u = LastUnterbringung;
				// When the last stay starts after Stichtag, the latest stay with an Unterkunft
				// that starts on or before Stichtag is used instead, even one that had already
				// ended.
				if ( Stichtag.HasValue && u!=null && u.DatumVon.HasValue && u.DatumVon.Value>Stichtag.Value ) {
					IUnterbringung[] ub = GetUnterbringung(fm,null,Stichtag.Value,true);
					if ( ub.Length != 0 )
						u = ub[0];
				}
				// An empty TUnterbringung(0) keeps the U_ names present when no stay is found.
				ret.AddRange((u??new TUnterbringung(0)).GetPlatzhalter(fm,prefix+"U_",Stichtag,pIndex,dummies));
			}
			if ( pIndex == null || pIndex.HatPrefix(prefix+"Sprache_")) {
				int i = 1;
				// One name and level pair per language. Slots up to 4 are filled with "", and with
				// more than four languages all of them appear.
				foreach ( ISprache s in  GetSprachen(fm) ) {
					ret.Add(DruckPlatzhalter.Create(prefix+"Sprache_Name_"+i.ToString(),s.Sprache));
					ret.Add(DruckPlatzhalter.Create(prefix+"Sprache_SelbstEinschätzung_"+i.ToString(),s.SelbstEinschaetzung));
					++i;
				}
				for ( ; i<=4 ; ++i ) {
					ret.Add(DruckPlatzhalter.Create(prefix+"Sprache_Name_"+i.ToString(),""));
					ret.Add(DruckPlatzhalter.Create(prefix+"Sprache_SelbstEinschätzung_"+i.ToString(),""));
				}
			}
			if ( pIndex == null || pIndex.HatPrefix(prefix+"KS_")) {
				// As for B_: the item from GetCur, otherwise the newest sick note dated on or
				// before Stichtag (all notes when Stichtag is null), otherwise an empty
				// TKrankenschein(0).
				IKrankenschein ks = GetCur(typeof(IKrankenschein)) as IKrankenschein;
				if ( ks == null ) {
					IKrankenschein[] kss = GetKrankenscheine(fm,null,null,Stichtag);
					ks = kss.Length==0 ? new TKrankenschein(0) : kss[0];
				}
				ret.AddRange(ks.GetPlatzhalter(fm,prefix+"KS_",Stichtag,pIndex,dummies));
			}
			// The dynamic person placeholders are appended last, and then the list is finalized.
			AddDynPlatzhalter(fm,ret,prefix,pIndex,DynBereiche.PERSON);
			return FinalizePlatzhalter(ret);
		}
	}
}
