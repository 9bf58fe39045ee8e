/*
 * Represents a person record and maps its columns to and from the database and to a UI row array.
 * It lazily loads the person's roles, rights, protection labels and representation lists, and
 * caches them on the object until Load discards them. Role changes are held in memory by SetRolle
 * and are only written, as a diff against the loaded snapshot, by DatenSpeichern. Most query
 * methods wrap their database access in GetDB and ReleaseDB. They pass this person's id to filter
 * conditions on related tables.
 */
using flInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DBTools;
using Utils;

namespace flDatabase {

public class TPerson: DBObjekt, IPerson {

        public string Name { get; set; }
		public string Vorname { get; set; }

        private string geschlecht;
        public string Geschlecht {
			   get { return geschlecht; }
			   // The raw value is normalized through DecodeGeschlecht, so both Load and
			   // WerteSpeichern store the decoded form rather than the given text.
			   set { geschlecht=Utils.Tools.DecodeGeschlecht(value); }
        }

		public string Status      { get; set; }
        public string Strasse     { get; set; }
        public string PLZ         { get; set; }
        public string Ort         { get; set; }
        public string Festnetz    { get; set; }
        public string Mobil       { get; set; }
        public string Fax         { get; set; }
        public string eMail       { get; set; }
        public string Login       { get; set; }
		public bool AccountAktiv => !string.IsNullOrWhiteSpace(Login);
		/// <summary>
		/// False whenever flm is null, without checking any right.
		/// </summary>
		public bool DarfAntragsverfahrenBearbeiten => flm != null && HatRecht(flm, Berechtigung.ANTRAEGE_BEARBEITEN);
        public string Label       { get; set; }
        public bool   Note18      { get; set; }
        public bool   NoteStatus  { get; set; }
		public string DokManToken { get; set; }
		public DateTime? FirstLogin  { get; set; }
		public DateTime? LastLogin   { get; set; }


		public string NameVorname {
			get {
				// For example, Name "Meier" and Vorname "Anna" give "Meier, Anna". CompareTo sorts
				// on this string.
				return string.Format( "{0}, {1}", Name, Vorname );
			}
		}

		public TPerson( int id ) {
			this.id = id;
		}



		public override String ToString() {
			return "Person: "+Name+", "+Vorname+" ("+eMail+")";
		}

		public override string GetLoadFields() {
			// The order of these columns must match the index order read in Load.
			return "id,Name,Vorname,Geschlecht,Status,Strasse,PLZ,Ort,Festnetz,Mobil,Fax,eMail,Login,Label,Note18,NoteStatus,DokManToken,FirstLogin,LastLogin";
		}

		public override void Load( IFlueMa fm, PreparedStatement ps ) {
			SetLoadMarker( fm );
			// Drops the cached rights, labels and representation lists so that the next access
			// queries them again for the reloaded state.
			Berechtigungen = null;
			SchutzLabel = null;
			Vertreter = null;
			Vertretungen = null;

			// Rollen neu laden, wenn sich die Zusammensetzung geändert hat
			if (curRollen != null && Utils.Tools.ListenGleich<IRolle>( curRollen, loadRollen )) {
				// The snapshot is discarded only when the in-memory roles equal the loaded ones,
				// so the next DoLoadRollen reads them fresh. Unsaved role edits survive a reload
				// and are still written by DatenSpeichern.
				curRollen = null;
				loadRollen = null;
			}

			if (ps != null) {
				BeginRead();
				// Each idx++ advances one column in the GetLoadFields order, starting with id at
				// 0.
				int idx = 0;
				id=ps.GetValInt( idx++ );
				Name=this.Read<String>( "Name", ps.GetValString( idx++ ), false );
				Vorname=this.Read<String>( "Vorname", ps.GetValString( idx++ ), false );
				Geschlecht=this.Read<String>( "Geschlecht", ps.GetValString( idx++ ), false );
				Status=this.Read<String>( "Status", ps.GetValString( idx++ ), false );
				Strasse=this.Read<String>( "Strasse", ps.GetValString( idx++ ), false );
				PLZ=this.Read<String>( "PLZ", ps.GetValString( idx++ ), false );
				Ort=this.Read<String>( "Ort", ps.GetValString( idx++ ), false );
				Festnetz=this.Read<String>( "Festnetz", ps.GetValString( idx++ ), false );
				Mobil=this.Read<String>( "Mobil", ps.GetValString( idx++ ), false );
				Fax=this.Read<String>( "Fax", ps.GetValString( idx++ ), false );
				eMail=this.Read<String>( "eMail", ps.GetValString( idx++ ), false );
				Login=this.Read<String>( "Login", ps.GetValString( idx++ ), false );
				Label=this.Read<String>( "Label", ps.GetValString( idx++ ), false );
				Note18=this.Read<Boolean>( "Note18", ps.GetValBool( idx++ ), false );
				NoteStatus=this.Read<Boolean>( "NoteStatus", ps.GetValBool( idx++ ), false );
				DokManToken=this.Read<String>( "DokManToken", ps.GetValString( idx++ ), false );
				FirstLogin=this.Read<DateTime?>( "FirstLogin", ps.GetValDateNull( idx++ ), false );
				LastLogin=this.Read<DateTime?>( "LastLogin", ps.GetValDateNull( idx++ ), false );
				
			}
		}




		/// <summary>
		/// Änderungen speichern
		/// </summary>
		/// <param name="fm">Datenbankverbindung</param>
		public override void DatenSpeichern( IFlueMa fm ) {
			// GetDB is paired with ReleaseDB in the finally block, so the connection is released
			// even when an update throws.
			fm.GetDB();
			try {
				BeginUpdate( fm );
				Update( "Name", Name, false, true );
				Update( "Vorname", Vorname, false, true );
				Update( "Geschlecht", Geschlecht, false, true );
				Update( "Status", Status, false, true );
				Update( "Strasse", Strasse, false, true );
				Update( "PLZ", PLZ, false, true );
				Update( "Ort", Ort, false, true );
				Update( "Festnetz", Festnetz, false, true );
				Update( "Mobil", Mobil, false, true );
				Update( "Fax", Fax, false, true );
				Update( "eMail", eMail, false, true );
				Update( "Login", Login, false, true );
				Update( "Label", Label, false, true );
				Update( "Note18", Note18, false, true );
				Update( "NoteStatus", NoteStatus, false, true );
				Update( "DokManToken", DokManToken, false, true );
				Update( "FirstLogin", FirstLogin, false, true );
				Update( "LastLogin", LastLogin, false, true );

				// Rollen speichern, falls notwendig
				if (curRollen != null) {
					// Roles are written as a diff. For example, loaded {A,B} and current {B,C}
					// deletes the row for A and inserts C, while B is left untouched.
					bool upd = false;
					PreparedStatement del = null;
					foreach (IRolle r in loadRollen) {
						if (!curRollen.Contains( r )) {
							if (del==null) 
								del = ((TFlueMa)fm).GetPrepared( "DELETE FROM PersonenRollen WHERE Rolle=? AND Person=?" );
							del.Execute( r.id, id );
							upd = true;
						}
					}
					del = null;
					foreach (IRolle r in curRollen) {
						if (!loadRollen.Contains( r )) {
							if (del==null) 
								del = ((TFlueMa)fm).GetPrepared( "UPDATE OR INSERT INTO PersonenRollen (Rolle,Person) VALUES (?,?) MATCHING(Rolle,Person)" );
							del.Execute( r.id, id );
							upd = true;
						}
					}
					
					// Only a real change is logged, with old and new role names comma-joined in
					// list order. The snapshot then takes the current roles, so a second save
					// finds no difference.
					if (upd) {
						string o = String.Join( ",", loadRollen.ConvertAll( input => input.Name ).ToArray() ); ;
						string n = String.Join( ",", curRollen.ConvertAll( input => input.Name ).ToArray() );
						AddProt( "Rollen", o, n );

						loadRollen.Clear();
						loadRollen.AddRange( curRollen );
					}
				}

				EndUpdate();
			} finally {
				fm.ReleaseDB();
			}
		}

		public override void WerteSpeichern( object[] o, IFlueMa fm, ref bool up, out int idx ) {
			// Slot 0 of the row is skipped. The field order here must match WerteLaden exactly,
			// and it differs from GetLoadFields. After the call, idx points past the last field
			// read.
			idx = 1;
			Geschlecht = WertSpeichern( o[idx++], Geschlecht, ref up );
			Name = WertSpeichern( o[idx++], Name, ref up );
			Vorname = WertSpeichern( o[idx++], Vorname, ref up );
			Status = WertSpeichern( o[idx++], Status, ref up );
			Strasse = WertSpeichern( o[idx++], Strasse, ref up );
			PLZ = WertSpeichern( o[idx++], PLZ, ref up );
			Ort = WertSpeichern( o[idx++], Ort, ref up );
			Festnetz = WertSpeichern( o[idx++], Festnetz, ref up );
			Mobil = WertSpeichern( o[idx++], Mobil, ref up );
			Fax = WertSpeichern( o[idx++], Fax, ref up );
			eMail = WertSpeichern( o[idx++], eMail, ref up );
			Label = WertSpeichern( o[idx++], Label, ref up );
			Note18 = WertSpeichern( o[idx++], Note18, ref up );
			Login = WertSpeichern( o[idx++], Login, ref up );
			NoteStatus = WertSpeichern( o[idx++], NoteStatus, ref up );

			// A pending role edit marks the object as changed even when no column value differs.
			if (curRollen != null) 
				up |= !Tools.ListenGleich<IRolle>( curRollen, loadRollen );
		}

		public override void WerteLaden( object[] row, IFlueMa fm, ref int idx ) {
			// Writes the same fields in the same order that WerteSpeichern reads back. DokManToken
			// and the login dates are not part of the row.
			row[idx++] = Geschlecht;
			row[idx++] = Name;
			row[idx++] = Vorname;
			row[idx++] = Status;
			row[idx++] = Strasse;
			row[idx++] = PLZ;
			row[idx++] = Ort;
			row[idx++] = Festnetz;
			row[idx++] = Mobil;
			row[idx++] = Fax;
			row[idx++] = eMail;
			row[idx++] = Label;
			row[idx++] = Note18;
			row[idx++] = Login;
			row[idx++] = NoteStatus;
		}


		/// <summary>
		/// Datenprüfung
		/// </summary>
		/// <param name="fm">Datenbankverbindung</param>
		/// <param name="msg">Rückgabe des Fehlertextes</param>
		/// <returns>true, wenn Datenfehler vorhanden sind</returns>
		public override bool PlausiCheck( IFlueMa fm, out String msg ) {
			// The checks run in a fixed order and stop at the first failure. Only that message is
			// returned, and true means an error was found.
			if (!Tools.IsEMail( eMail, false )) {
				msg = "Die Mailadresse '"+eMail+"' ist syntaktisch fehlerhaft.";
				return true;
			}
			if (!Tools.IsPLZ( PLZ )) {
				msg = "Die Postleitzahl '"+PLZ+"' ist syntaktisch fehlerhaft.";
				return true;
			}
			if (!Tools.IsTelefon( Festnetz )) {
				msg = "Die Telefonnummer '"+Festnetz+"' ist syntaktisch fehlerhaft.";
				return true;
			}
			if (!Tools.IsTelefon( Mobil )) {
				msg = "Die Telefonnummer '"+Mobil+"' ist syntaktisch fehlerhaft.";
				return true;
			}
			if (!Tools.IsTelefon( Fax )) {
				msg = "Die Telefonnummer '"+Fax+"' ist syntaktisch fehlerhaft.";
				return true;
			}


			// When every field check passes, the result and message come from the base class
			// checks.
			return base.PlausiCheck( fm, out msg );
		}


		/// <summary>
		/// Unterkunftszuordnung holen
		/// </summary>
		/// <param name="fm">Datenbankverbindung</param>
		/// <returns>Array mit Unterkünften</returns>
		public IUnterkunftPerson[] GetUnterkuenfte( IFlueMa fm ) {
			fm.GetDB();
			try {
				TFlueMa fma = (TFlueMa)fm;
				// The person id fills the single placeholder, and "Rolle" is passed as the
				// ordering argument.
				return fma.GetAll<IUnterkunftPerson>( "Person=?", "Rolle", id );
			} finally {
				fm.ReleaseDB();
			}
		}

		/// <summary>
		/// Liste aller zugänglichen Fluechtlinge
		/// </summary>
		/// <param name="fm"></param>
		/// <returns></returns>
		public IFluechtling[] GetFluechtlinge( IFlueMa fm ) {
			fm.GetDB();
			try {
				TFlueMa fma = (TFlueMa)fm;
				// Returns refugees the person looks after directly, plus those currently housed in
				// an accommodation where the person is linked with Nachrichten set. "Currently"
				// means no end date or an end date after today. The id is passed twice, once for
				// each placeholder.
				return fma.GetAll<IFluechtling>( 
					"id IN (SELECT Fluechtling FROM Betreuer WHERE Person=?) OR id IN ( "+
					"SELECT DISTINCT ub.Fluechtling "+
					"FROM Unterbringungen_a ub "+
					"INNER JOIN UnterkunftPersonen_a up ON ub.Unterkunft=up.Unterkunft "+
					"WHERE up.Person=? AND up.Nachrichten<>0 AND (ub.DatumBis IS NULL OR ub.DatumBis>CURRENT_DATE) "+
					")", "Name,Vorname", id, id );
			} finally {
				fm.ReleaseDB();
			}
		}

		/// <summary>
		/// Unterkuenftsträgerliste holen
		/// </summary>
		/// <param name="fm"></param>
		/// <returns>Array, leer, wenn kein Träger mit dieser Person verknüpft ist</returns>
		public ITraeger[] GetTraeger( IFlueMa fm ) {
			TFlueMa fma = (TFlueMa)fm;
			// Selects bodies whose zHd column refers to this person, ordered by name.
			return fma.GetAll<ITraeger>( "zHd=?", "Name", id );
		}

		/// <summary>
		/// Kurszuordnung holen
		/// </summary>
		/// <param name="fm">Datenbankverbindung</param>
		/// <param name="laufende">Nur kommende und laufende Kurse</param>
		/// <returns>Array mit Kursen</returns>
		public IKurs[] GetKurse( IFlueMa fm, bool laufende ) {
			TFlueMa fma = (TFlueMa)fm;
			// With laufende set, courses with no end date or an end date of today or later are
			// included. Otherwise every course taught by this person is returned.
			return fma.GetAll<IKurs>( 
				laufende ? "Dozent=? AND (Ende IS NULL OR Ende>=CURRENT_DATE)" : "Dozent=?",
				"", id );
		}



		/// <summary>
		/// Zugriff auf bei dieser Person hinterlegte DruckJobs
		/// </summary>
		/// <param name="fm">Datenbankverbindung</param>
		/// <returns>Array mit Jobs (leer, wenn keine)</returns>
		public IDruckJob[] GetDruckJobs( IFlueMa fm ) {
			TFlueMa fma = (TFlueMa)fm;
			// Selects the print jobs stored under this person's id, with no ordering argument.
			return fma.GetAll<IDruckJob>( "Person=?", "", id );
		}


		/// <summary>
		/// Zugriff auf alle offenen Warnungen, die über eine Unterkunft
		///  oder über die Betreuung eines Flüchtlings mit dieser Person verbunden sind.
		/// </summary>
		/// <param name="fm"></param>
		/// <returns></returns>
		public IWarnung[] GetWarnungen( IFlueMa fm ) {
			fm.GetDB();
			try {
				TFlueMa fma = (TFlueMa)fm;
				// Only unresolved warnings (Erledigt=0) are returned. They are matched through a
				// direct Betreuer link or through a current accommodation, with no Nachrichten
				// condition. Results are ordered by date.
				return fma.GetAll<IWarnung>( 
					"Erledigt=0 AND ( "+
					"Fluechtling IN (SELECT Fluechtling FROM Betreuer WHERE Person=?) OR "+
					"Fluechtling in ( "+
					 "select ub.Fluechtling FROM Unterbringungen_a ub "+
					 "inner join UnterkunftPersonen_a up on ub.Unterkunft=up.Unterkunft "+
					 "where up.Person=? and (ub.DatumBis IS NULL OR ub.DatumBis>CURRENT_DATE)))", "Datum", id,id );
			} finally {
				fm.ReleaseDB();
			}
		}









		/// <summary>
		/// lade alle aktuell zugeordneten Anträge
		/// </summary>
		/// <param name="fm"></param>
		/// <returns>Antragsliste</returns>
		public IAntrag[] GetAntraege( IFlueMa fm ) {
			// The default includes applications where the person is either processor or caretaker,
			// with no status filter.
			return GetAntraege( fm, true, true );
		}

		/// <summary>
		/// erweiterte Antragssuche
		/// </summary>
		/// <param name="fm">DB</param>
		/// <param name="Bearbeiter">einbeziehen: ist Bearbeiter</param>
		/// <param name="Betreuer">einbeziehen: ist Betreuer</param>
		/// <returns></returns>
		public IAntrag[] GetAntraege( IFlueMa fm, bool Bearbeiter, bool Betreuer, bool NurOffene=false, bool WiedervorlageOffen=false ) {
			List<IAntrag> ret = new List<IAntrag>();

			fm.GetDB();
			try {
				StringBuilder sb = new StringBuilder();
				// The non-short-circuit & evaluates both flags. The combined form "? IN
				// (Betreuer,Bearbeiter)" still needs the id only once.
				if (Betreuer & Bearbeiter)
					sb.Append( "? IN (Betreuer,Bearbeiter)" );
				else if (Betreuer)
					sb.Append( "Betreuer=?" );
				else if (Bearbeiter)
					sb.Append( "Bearbeiter=?" );
				else return ret.ToArray();

				if (NurOffene)
					sb.Append( " AND Bearbeitet IS NULL" );
				if (WiedervorlageOffen)
					sb.Append( " AND (Wiedervorlage is null OR Wiedervorlage<=CURRENT_DATE)" );

				TFlueMa fma = (TFlueMa)fm;
				// The DESC NULLS FIRST ordering puts unprocessed applications first, then the
				// newest processed ones.
				return fma.GetAll<IAntrag>( 
					sb.ToString(), "Bearbeitet DESC NULLS FIRST,Erstellt DESC", id );
			} finally {
				fm.ReleaseDB();
			}
		}


		/// <summary>
		/// Gespräche holen
		/// </summary>
		/// <param name="fm">Datenbankverbindung</param>
		/// <param name="dVon">kein Gespräch vor diesem Datum</param>
		/// <param name="dBis">kein Gespräch nach diesem Datum</param>
		/// <returns>Array mit Gesprächen</returns>
		public IGespraech[] GetGespraeche( IFlueMa fm, DateTime? dVon, DateTime? dBis ) {
			TFlueMa fma = (TFlueMa)fm;
			fm.GetDB();
			try {
				StringBuilder sb = new StringBuilder( "Verfasser=?" );
				// The parameter list grows in step with each added placeholder. For example, with
				// only dBis set, the values are [id, dBis].
				List<Object> pl = new List<object>() { id };
				if (dVon != null) {
					sb.Append( " AND Erstellt>=?" );
					pl.Add( dVon.Value );
				}
				if (dBis != null) {
					sb.Append( " AND Erstellt<=?" );
					pl.Add( dBis.Value );
				}
				// The result is passed through the context's label filter, so conversations whose
				// label the current user may not see are removed.
				return fm.LabelFilter<IGespraech>( fma.GetAll<IGespraech>( sb.ToString(), "Erstellt DESC NULLS FIRST,Erstellt DESC", pl.ToArray() ) );
			} finally {
				fm.ReleaseDB();
			}
		}

		
		/// <summary>
		/// Loaded lazily by GetVertreter. Load and each change of fm.GelöschteLaden discard it.
		/// </summary>
		IPersonVertreter[] Vertreter;		// Liste der Personen, die diese Person vertreten
		/// <summary>
		/// Records the GelöschteLaden setting the cached Vertreter list was loaded with.
		/// </summary>
		bool Vertreter_del;
		/// <summary>
		/// Roles as currently edited, or null while not yet loaded.
		/// </summary>
		private List<IRolle> curRollen;
		/// <summary>
		/// Snapshot of the roles as stored in the database. DatenSpeichern and WerteSpeichern
		/// compare it against curRollen.
		/// </summary>
		private List<IRolle> loadRollen;
		IPersonVertreter[] Vertretungen;	// Liste der Personen, die von dieser Person vertreten werden
		bool Vertretungen_del;

		public IPersonVertreter[] GetVertreter( IFlueMa fm ) {
			// The cache is reused only if it was loaded under the same GelöschteLaden setting.
			// Switching that flag forces a new query.
			if (Vertreter == null || Vertreter_del != fm.GelöschteLaden)
				Vertreter = ((TFlueMa)fm).GetAll<IPersonVertreter>( "Person=?", "", id );
			Vertreter_del = fm.GelöschteLaden;
			return Vertreter;
		}

		public IPersonVertreter[] GetVertretungen( IFlueMa fm ) {
			if (Vertretungen == null || Vertretungen_del != fm.GelöschteLaden)
				Vertretungen = ((TFlueMa)fm).GetAll<IPersonVertreter>( "Vertreter=? AND Aktiv<>0", "", id );
			Vertretungen_del = fm.GelöschteLaden;
			return Vertretungen;
		}


		/// <summary>
		/// Protokolleinträge holen
		/// </summary>
		/// <param name="fm">Datenbankverbindung</param>
		/// <param name="Von">von</param>
		/// <param name="Bis">bis</param>
		/// <returns>Array, evtl. leer, wenn keine Einträge zu ermitteln</returns>
		public IProtokoll[] GetProtokoll( IFlueMa fm, DateTime? Von, DateTime? Bis ) {
			// Optional date bounds are added as inclusive conditions. Results are ordered by date,
			// area and main id.
			StringBuilder sb = new StringBuilder( "Benutzer=?" );
			List<Object> pl = new List<object>();
			pl.Add( id );
			if (Von != null) {
				sb.Append( " AND Datum>=?" );
				pl.Add( Von.Value );
			}
			if (Bis != null) {
				sb.Append( " AND Datum<=?" );
				pl.Add( Bis.Value );
			}

			return ((TFlueMa)fm).GetAll<IProtokoll>( sb.ToString(), "Datum,Bereich,MainID", pl.ToArray() );
		}



				/// <summary>
		/// Platzhalterliste für DruckJob holen
		/// </summary>
		/// <param name="fm">DB</param>
		/// <param name="prefix">Präfix des Symbols</param>
		/// <returns>Platzhalterarray</returns>
		public override DruckPlatzhalter[] GetPlatzhalter( IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies=false ) {
			List<DruckPlatzhalter> pl = new List<DruckPlatzhalter>();

			pl.Add( DruckPlatzhalter.Create( prefix+"Name", Name ) );
			pl.Add( DruckPlatzhalter.Create( prefix+"Vorname", Vorname ) );
			// Every placeholder name is the prefix followed by the field name. With prefix "P_",
			// for example, this one becomes "P_NameVorname".
			pl.Add( DruckPlatzhalter.Create( prefix+"NameVorname", NameVorname ) );
			// The three salutation variants are all derived from the decoded Geschlecht value.
			pl.Add( DruckPlatzhalter.Create( prefix+"Anrede", Utils.Tools.GetAnrede( Geschlecht )) );
			pl.Add( DruckPlatzhalter.Create( prefix+"AnredeN", Utils.Tools.GetAnredeN( Geschlecht )) );
			pl.Add( DruckPlatzhalter.Create( prefix+"AnredeS", Utils.Tools.GetAnredeS( Geschlecht )) );
			pl.Add( DruckPlatzhalter.Create( prefix+"Status", Status ) );
			pl.Add( DruckPlatzhalter.Create( prefix+"Strasse", Strasse ) );
			pl.Add( DruckPlatzhalter.Create( prefix+"PLZ", PLZ ) );
			pl.Add( DruckPlatzhalter.Create( prefix+"Ort", Ort ) );
			pl.Add( DruckPlatzhalter.Create( prefix+"Festnetz", Festnetz ) );
			pl.Add( DruckPlatzhalter.Create( prefix+"Mobil", Mobil ) );
			pl.Add( DruckPlatzhalter.Create( prefix+"Fax", Fax ) );
			pl.Add( DruckPlatzhalter.Create( prefix+"eMail", eMail ) );
			pl.Add( DruckPlatzhalter.Create( prefix+"Login", Login ) );
			pl.Add( DruckPlatzhalter.Create( prefix+"Label", Label ) );
			pl.Add( DruckPlatzhalter.Create( prefix+"Note18", Tools.o2s( Note18 ) ) );
			pl.Add( DruckPlatzhalter.Create( prefix+"NoteStatus", Tools.o2s( NoteStatus ) ) );
			// Pruefer and Betreuer are derived from the person's rights, not stored fields.
			pl.Add( DruckPlatzhalter.Create( prefix+"Pruefer",  HatRecht( fm, Berechtigung.BearbeitungAntraege ) ) );
			pl.Add( DruckPlatzhalter.Create( prefix+"Betreuer", HatRecht( fm, Berechtigung.SichtZugeordneteFluechtlinge ) ) );

			// Dynamic placeholders for the person area are added before the list is finalized.
			AddDynPlatzhalter( fm, pl, prefix, pIndex, DynBereiche.Person );

			return FinalizePlatzhalter( pl );
		}

		/// <summary>
		/// Passwort neu setzen
		/// </summary>
		/// <param name="fm">Datenbankverbindung</param>
		/// <param name="Passwort">neues Passwort</param>
		public void ChangePasswort( IFlueMa fm, String Passwort ) {
			// Only an admin user of the context may set a password. Any other caller gets an
			// exception before the database is touched.
			if (!fm.AdminAnwender)
				throw new Exception( "Fehlende Berechtigung" );
			fm.GetDB();
			try {
				String hash;
				String add;
				// GetPassHash yields two values, and both are stored. The same update also clears
				// the Sperre column.
				Tools.GetPassHash( Passwort, out hash, out add );
				((TFlueMa)fm).GetPrepared( "UPDATE Personen SET PassAdd=?,PassHash=?,Sperre=NULL WHERE id=?" )
					.Execute( add, hash, id );
			} finally {
				fm.ReleaseDB();
			}
		}



		/// <summary>
		/// Rolle zuordnen oder entfernen
		/// </summary>
		/// <param name="r">Rolle</param>
		public void SetRolle( IFlueMa fm, IRolle r, bool hatRolle ) {
			// The roles must be loaded first so that the edit applies to the full current list.
			// The change stays in memory until DatenSpeichern.
			DoLoadRollen( fm );
			if (hatRolle) {
				// Adding a role the person already has is ignored, and removing an absent role has
				// no effect.
				if (!curRollen.Contains( r ))
					curRollen.Add( r );
			} else {
				curRollen.Remove( r );
			}
		}


		/// <summary>
		/// zugeordnete Rollen holen
		/// </summary>
		/// <param name="fm"></param>
		/// <returns></returns>
		public IRolle[] GetRollen( IFlueMa fm ) {
			DoLoadRollen( fm );

			// A copy is returned, so changing the array does not alter the stored roles.
			return curRollen.ToArray();
		}

		private void DoLoadRollen( IFlueMa fm ) {
			// Roles are loaded only once per cycle. A non-null curRollen, including one with
			// unsaved edits, is never overwritten.
			if (curRollen != null)
				return;

			fm.GetDB();
			curRollen = new List<IRolle>();
			try {
				TFlueMa fma = (TFlueMa)fm;
				curRollen.AddRange( fma.GetAll<IRolle>( 
					"EXISTS (SELECT * FROM PersonenRollen WHERE Rolle=t.id AND Person=?)", "Name", id ) );

			} finally {
				fm.ReleaseDB();
			}
			// loadRollen gets its own list holding the same roles, so later edits to curRollen
			// stay detectable as a difference.
			loadRollen = new List<IRolle>();
			loadRollen.AddRange( curRollen );
		}


		/// <summary>
		/// Berechtigung für Zugriff auf Gesprächsnotizen dieser Person
		/// </summary>
		/// <param name="p">Person, deren Rolle ich ggf. handle; wenn null, geht es um mich selber</param>
		/// <returns>true, wenn Person in aktiver Vertretungsbeziehung steht und darf (oder es ist eben diese Person)</returns>
		public bool HatGesprächeZugriff( IFlueMa fm, IPerson p ) {
			// Access is granted for the person themself or for a null p. It is also granted
			// through an active representation with the Gespräche flag for person p.
			return p == null || this.id == p.id
				|| Array.Find( GetVertretungen( fm ),
					pv => pv.Aktiv && pv.Gespräche && pv.Person.id == p.id ) != null;
		}

		
		Dictionary<Berechtigung,int> Berechtigungen;

		public int GetRecht( IFlueMa fm, Berechtigung b ) {
			int n;
			// All rights are loaded in one query on first use and cached until Load resets them.
			if (Berechtigungen == null) {
				Berechtigungen = new Dictionary<Berechtigung, int>();
				// A person with id 0 gets an empty table, so every right reads as 0.
				if (id != 0) {
					fm.GetDB();
					try {
						PreparedStatement ps = ((TFlueMa)fm).GetPrepared(
							"SELECT rr.Recht,max(rr.Wert) FROM PersonenRollen pr INNER JOIN RollenRechte rr ON rr.Rolle=pr.Rolle WHERE pr.Person=? "
							+ " GROUP BY rr.Recht" );
						ps.SetParam( 0, id );
						ps.Execute();
						try {
							while (ps.Fetch()) {
								Berechtigung r = (Berechtigung)ps.GetValInt( 0 );
								Berechtigungen[r] = fm.MaxRecht( r, ps.GetValInt(1) );
							}
						} finally {
							// The cursor is closed even if reading a row throws.
							ps.CloseCursor();
						}
					} finally {
						fm.ReleaseDB();
					}
				}
			}
			if (Berechtigungen.TryGetValue( b, out n ))
				return n;

			// A right no role grants counts as 0, meaning not granted.
			return 0;
		}



		public bool HatRecht( IFlueMa fm, params Berechtigung[] bl ) {
			// Returns true as soon as any listed right is non-zero. An empty list gives false.
			foreach (Berechtigung b in bl) {
				if (GetRecht( fm, b ) != 0)
					return true;
			}
			return false;
		}




		/// <summary>
		/// Holds the labels of all the person's roles. It is filled by HatLabel on first use and
		/// reset by Load.
		/// </summary>
		Utils.Set<String> SchutzLabel;

		/// <summary>
		/// hat diese Person dieses Label?
		/// </summary>
		/// <param name="fm">aktueller Kontext</param>
		/// <param name="label">zu überprüfendes Label. Exakter Vergleich. Leeres Label kommt immer durch</param>
		/// <returns>true, wenn Zugehörigkeit zu aktuellem Label besteht</returns>
		public bool HatLabel( IFlueMa fm, string label ) {
			if (String.IsNullOrWhiteSpace( label )) return true;
			if (SchutzLabel == null) {
				// The set is created before the query runs, so a failed query leaves it empty but
				// non-null, and it is not retried.
				SchutzLabel = new Set<string>();
				fm.GetDB();
				try {
					PreparedStatement ps = ((TFlueMa)fm).GetPrepared( "SELECT Label FROM RollenLabel rl INNER JOIN PersonenRollen pr ON rl.Rolle=pr.Rolle WHERE pr.Person=?" );
					ps.SetParam( 0, id );
					SchutzLabel.Add( ps.aDoSQL_s() );
				} finally {
					fm.ReleaseDB();
				}
			}
			return SchutzLabel.Contains( label );
		}

		/// <summary>
		/// hole Liste der Schutzlabel, die diese Benutzerin einsehen darf
		/// </summary>
		/// <param name="fm"></param>
		/// <returns></returns>
		public string[] GetLabel( IFlueMa fm ) {
			// The non-empty dummy label only forces the label set to load. Its result is
			// discarded.
			HatLabel( fm, "x" );
			return SchutzLabel.asArray( true );
		}





		/// <summary>
		/// Gebe alle Dokumente dieser Person entsprechend Filtervorgaben zurück.
		/// </summary>
		/// <param name="fm">Datenbankkontext</param>
		/// <param name="familie">Familienkategorie einholen</param>
		/// <param name="kategorie">Dokumentenkategorie (null = alle)</param>
		/// <param name="dtVon">Dokumentendatum von (null = Limit entfernen)</param>
		/// <param name="dtBis">Dokumentendatum bis (null = Limit entfernen)</param>
		/// <param name="ersteller">Ersteller (null=alle)</param>
		/// <param name="titel">Titel, wenn vorhanden</param>
		/// <returns></returns>
		public IDokument[] GetDokumente( IFlueMa fm, bool familie, string kategorie, DateTime? dtVon, DateTime? dtBis, string ersteller, string titel ) {
			// The familie flag is not passed on. The person is the only owner searched.
			return fm.GetDokumente( new IDokumentEigentümer[] { this }, kategorie, dtVon, dtBis, ersteller, titel );
		}



		public bool HatDokumente( IFlueMa fm ) {
			return fm.HatDokumente( this );
		}





		public string RefLabel {
			get {
				// For example, id 42 gives "PER_42".
				return String.Format( "PER_{0}", id );
			}
		}

		public string OwnerFeld {
			get {
				return null;
			}
		}

		public int CompareTo( IPerson fb ) {
			return Tools.Compare( NameVorname, fb.NameVorname );
		}
	}
}
