/*
 * Represents one accommodation record and everything hung off it: loading and saving its columns,
 * validating the postcode, querying rooms, units, floors, people, contracts, costs, logs,
 * placements and refugees, and building print placeholders. Almost every query casts the IFlueMa
 * to TFlueMa and filters on "Unterkunft=?" with this id, bracketed by GetDB/ReleaseDB. Room, unit
 * and floor lookups by name use caches that the matching Get methods rebuild and the Find methods
 * fill lazily on first use. Ids -1 to -6 are pseudo-accommodations that are never loaded from the
 * database; instead they select groups of refugees by status.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using flInterface;
using Utils;
using DBTools;
using System.Linq;

namespace flDatabase
{


	public class TUnterkunft : DBObjekt, IUnterkunft
	{
		/// <summary>
		/// Room cache keyed by lower-case name with spaces removed; Get returns an array, so
		/// several rooms can share a key. Null until GetRaeume or FindRaum runs.
		/// </summary>
		private Collector<string, IUnterkunftRaum> iUnterkunftRaum;
		/// <summary>
		/// Unit cache keyed by lower-case name with spaces kept; a later unit with the same key
		/// overwrites an earlier one.
		/// </summary>
		private Dictionary<string, IUnterkunftWohnEinheit> iUnterkunftWohnEinheit;
		/// <summary>
		/// Floor cache with the same keying and overwrite rule as the unit cache.
		/// </summary>
		private Dictionary<string, IUnterkunftEtage> iUnterkunftEtage;

		public string Name { get; set; }
		public string Strasse { get; set; }
		public string PLZ { get; set; }
		public string Ort { get; set; }
		public string StadtTeil { get; set; }
		public string Eignung { get; set; }
		public string Art { get; set; }
		public string Ueberlassung { get; set; }
		public string AnbieterArt { get; set; }
		public string GemeindeSchluessel { get; set; }
		public string Kennung { get; set; }
		public DateTime? MietEnde { get; set; }
		public bool inaktiv { get; set; }
		public bool privat { get; set; }
		public double? GemFläche { get; set; }
		/// <summary>
		/// Filled only from the last load column (a count of current placements); it is not written
		/// back by DatenSpeichern.
		/// </summary>
		public int BewohnerZahl { get; private set; }

		public string RefLabel
		{
			// For example, id 42 gives "UK_42".
			get { return string.Format( "UK_{0}", id ); }
		}

		public string OwnerFeld
		{
			get { return "Unterkunft"; }
		}

		public string Anschrift
		{
			get
			{
				// The compact form drops the street; the flag comes from the environment value and
				// is read as false when flm is null.
				bool kompakt = Tools.GetBool( flm?.GetEnv( EnvVal.AnschriftenKompakt ) );
				string result = kompakt
					? Name + " - " + PLZ + " " + Ort
					: Name + " - " + Strasse + " - " + PLZ + " " + Ort;
				// When every part is empty or null the result is only separators, e.g. compact
				// with empty Name, PLZ and Ort gives " - " + "" + " " + "" = " -  ", which is
				// turned into "".
				if (result == (kompakt ? " -  " : " -  -  "))
					result = "";
				return result;
			}
		}

		public override String ToString()
		{
			// Art is appended only when it has non-blank text, otherwise the plain Name is shown.
			if (string.IsNullOrWhiteSpace( Art ))
				return Name;
			else
				return string.Format( "Unterkunft: {0} / {1}", Name, Art );
		}

		public TUnterkunft( int id )
		{
			this.id = id;
		}

		public override String GetLoadFields()
		{
			// The column order here must match the read order in Load(fm, ps); the last column is
			// a subquery that refers to the outer row as t and becomes BewohnerZahl.
			return "id,Name,Strasse,PLZ,Ort,StadtTeil,Eignung,Art,Ueberlassung,AnbieterArt,GemeindeSchluessel,Kennung,inaktiv,privat,MietEnde,GemFlaeche,(SELECT COUNT(*) FROM Unterbringungen_cur ub WHERE ub.Unterkunft=t.id)";
		}

		public override void Load( IFlueMa fm, PreparedStatement ps )
		{
			// The load marker is set even when no statement is given, so a null ps leaves the
			// fields untouched but still marks the object.
			SetLoadMarker( fm );
			if (ps == null)
				return;
			BeginRead();
			// idx advances once per column, so inserting or reordering a Read shifts every later
			// value unless GetLoadFields changes the same way.
			int idx = 0;
			id = ps.GetValInt( idx++ );
			Name               = Read( "Name"              , ps.GetValString( idx++ ), false );
			Strasse            = Read( "Strasse"           , ps.GetValString( idx++ ), false );
			PLZ                = Read( "PLZ"               , ps.GetValString( idx++ ), false );
			Ort                = Read( "Ort"               , ps.GetValString( idx++ ), false );
			StadtTeil          = Read( "StadtTeil"         , ps.GetValString( idx++ ), false );
			Eignung            = Read( "Eignung"           , ps.GetValString( idx++ ), false );
			Art                = Read( "Art"               , ps.GetValString( idx++ ), false );
			Ueberlassung       = Read( "Ueberlassung"      , ps.GetValString( idx++ ), false );
			AnbieterArt        = Read( "AnbieterArt"       , ps.GetValString( idx++ ), false );
			GemeindeSchluessel = Read( "GemeindeSchluessel", ps.GetValString( idx++ ), false );
			Kennung            = Read( "Kennung"           , ps.GetValString( idx++ ), false );
			inaktiv            = Read( "inaktiv"           , ps.GetValBool  ( idx++ ), false );
			privat             = Read( "privat"            , ps.GetValBool  ( idx++ ), false );
			MietEnde           = Read( "MietEnde"          , ps.GetValDateNull( idx++ ), false );
			GemFläche          = Read( "GemFlaeche"        , ps.GetValDoubleNull( idx++ ), false );
			BewohnerZahl       = ps.GetValInt( idx++ );
		}

		public override void Load( IFlueMa fm, bool isNew )
		{
			SetLoadMarker( fm );
			// Address parts are blanked first so the pseudo-accommodations below show an empty
			// Anschrift-style address.
			Strasse = PLZ = Ort = "";
			// Negative ids -1 to -6 are fixed groups with a display name only and return before
			// any database load; GetFluechtlingePS gives each of them its own selection.
			if (id == -1)
			{
				Name = "<Neuankömmlinge>";
				return;
			}
			if (id == -2)
			{
				Name = "<Ehemalige>";
				return;
			}
			if (id == -3)
			{
				Name = "<Neu untergebracht>";
				return;
			}
			if (id == -4)
			{
				Name = "<Neu offen>";
				return;
			}
			if (id == -5)
			{
				Name = "<Aktive>";
				return;
			}
			if (id == -6)
			{
				Name = "<Privat untergebracht>";
				return;
			}
			base.Load( fm, isNew );
		}

		public override void DatenSpeichern( IFlueMa fm )
		{
			// GetDB is paired with ReleaseDB in the finally block so the connection is released
			// even if an Update or EndUpdate throws.
			fm.GetDB();
			try
			{
				BeginUpdate( fm );
				Update( "Name", Name, false );
				Update( "Strasse", Strasse, false );
				Update( "PLZ", PLZ, false );
				Update( "Ort", Ort, false );
				Update( "StadtTeil", StadtTeil, false );
				Update( "Eignung", Eignung, false );
				Update( "Art", Art, false );
				Update( "Ueberlassung", Ueberlassung, false );
				Update( "AnbieterArt", AnbieterArt, false );
				Update( "GemeindeSchluessel", GemeindeSchluessel, false );
				Update( "Kennung", Kennung, false );
				// BewohnerZahl is not among the updated columns because it is derived from the
				// placements table.
				Update( "inaktiv", inaktiv, false );
				Update( "privat", privat, false );
				Update( "MietEnde", MietEnde, false );
				Update( "GemFlaeche", GemFläche, false );
				EndUpdate();
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		public override void WerteSpeichern( object[] o, IFlueMa fm, ref bool up, out int idx )
		{
			// Reading starts at slot 1, so slot 0 of o is not read here; the order below must
			// match WerteLaden, not GetLoadFields.
			idx = 1;
			Name               = WertSpeichern( o[idx++], Name, ref up );
			Strasse            = WertSpeichern( o[idx++], Strasse, ref up );
			PLZ                = WertSpeichern( o[idx++], PLZ, ref up );
			Ort                = WertSpeichern( o[idx++], Ort, ref up );
			StadtTeil          = WertSpeichern( o[idx++], StadtTeil, ref up );
			Art                = WertSpeichern( o[idx++], Art, ref up );
			inaktiv            = WertSpeichern( o[idx++], inaktiv, ref up );
			MietEnde           = WertSpeichern( o[idx++], MietEnde, ref up );
			Eignung            = WertSpeichern( o[idx++], Eignung, ref up );
			GemFläche          = WertSpeichern( o[idx++], GemFläche, ref up );
			privat             = WertSpeichern( o[idx++], privat, ref up );
			Ueberlassung       = WertSpeichern( o[idx++], Ueberlassung, ref up );
			AnbieterArt        = WertSpeichern( o[idx++], AnbieterArt, ref up );
			GemeindeSchluessel = WertSpeichern( o[idx++], GemeindeSchluessel, ref up );
			Kennung            = WertSpeichern( o[idx++], Kennung, ref up );
		}

		public override void WerteLaden( object[] row, IFlueMa fm, ref int idx )
		{
			// Writes start at the caller's idx and advance it, in the same order WerteSpeichern
			// reads them back.
			row[idx++] = Name;
			row[idx++] = Strasse;
			row[idx++] = PLZ;
			row[idx++] = Ort;
			row[idx++] = StadtTeil;
			row[idx++] = Art;
			row[idx++] = inaktiv;
			row[idx++] = MietEnde;
			row[idx++] = Eignung;
			row[idx++] = GemFläche;
			row[idx++] = privat;
			row[idx++] = Ueberlassung;
			row[idx++] = AnbieterArt;
			row[idx++] = GemeindeSchluessel;
			row[idx++] = Kennung;
		}

		public override bool PlausiCheck( IFlueMa fm, out string msg )
		{
			// A postcode rejected by Tools.IsPLZ returns true together with the message; otherwise
			// the base check decides both.
			if (!Tools.IsPLZ( PLZ ))
			{
				msg = "Die Postleitzahl '" + PLZ + "' ist syntaktisch fehlerhaft.";
				return true;
			}
			return base.PlausiCheck( fm, out msg );
		}

		public IUnterkunftPerson[] GetPersonen( IFlueMa fm, bool NurBenachrichtigungen )
		{
			// With NurBenachrichtigungen only links whose Nachrichten value is non-zero are
			// returned.
			return ((TFlueMa)fm).GetAll<IUnterkunftPerson>( "Unterkunft=?" + (NurBenachrichtigungen ? " AND Nachrichten<>0" : ""), "", id );
		}

		public IUnterkunftPerson FindPerson( IFlueMa fm, string name, string vorname )
		{
			// Matches name and first name exactly through a subquery on Personen_a and returns the
			// first link found.
			return ((TFlueMa)fm).GetFirst<IUnterkunftPerson>( "Unterkunft=? AND Person IN (SELECT id FROM Personen_a WHERE Name=? AND Vorname=?)", "", id, name, vorname );
		}
		public IUnterkunftPerson FindPerson( IFlueMa fm, IPerson p )
		{
			// Loads every link and compares persons by reference, so p must be the same object the
			// links return.
			var ups = GetPersonen( fm, false );
			foreach (var up in ups)
				if (up.Person == p)
					return up;
			return null;
		}

		public IUnterkunftRaum[] GetRaeume( IFlueMa fm )
		{
			// Sorted by unit name, then floor name, then room name, using subqueries on the outer
			// row t.
			var r = ((TFlueMa)fm).GetAll<IUnterkunftRaum>( "Unterkunft=?", "(SELECT Name FROM UnterkunftWohneinheiten WHERE id=t.WohnEinheit),(SELECT Name FROM UnterkunftEtagen WHERE id=t.Etage),Name", id );
			// Each call replaces the room cache, so it reflects the rooms just loaded.
			iUnterkunftRaum = new Collector<string, IUnterkunftRaum>();
			foreach (var raum in r)
				iUnterkunftRaum.Add( Tools.NoNull(raum.Name).ToLower().Replace(" ",""), raum, Array.Empty<IUnterkunftRaum>() );
			return r;
		}

		public IUnterkunftRaum FindRaum( IFlueMa fm, string Name, IUnterkunftEtage et = null, IUnterkunftWohnEinheit we = null )
		{
			if (string.IsNullOrWhiteSpace( Name ))
				return null;
			if (iUnterkunftRaum == null)
				GetRaeume( fm );
			// The key is normalized the same way as in GetRaeume, e.g. "Raum 1 A" becomes
			// "raum1a".
			string key=Name.ToLower().Replace( " ", "" );
			IUnterkunftRaum[] rs = iUnterkunftRaum.Get( key );
			foreach (var r in rs)
			{
				// Optional floor and unit filters compare by reference and skip non-matching
				// rooms; the first room passing both is returned.
				if (et != null)
					if (et != r.Etage)
						continue;
				if (we != null)
					if (we != r.WohnEinheit)
						continue;
				return r;
			}
			return null;
		}

		public IUnterkunftWohnEinheit[] GetWohneinheiten( IFlueMa fm )
		{
			iUnterkunftWohnEinheit = new Dictionary<string, IUnterkunftWohnEinheit>();
			var r = ((TFlueMa)fm).GetAll<IUnterkunftWohnEinheit>( "Unterkunft=?", "Name", id );
			foreach (var wohnEinheit in r)
				iUnterkunftWohnEinheit[Tools.NoNull(wohnEinheit.Name).ToLower()] = wohnEinheit;
			return r;
		}

		public IUnterkunftEtage[] GetEtagen( IFlueMa fm )
		{
			iUnterkunftEtage = new Dictionary<string, IUnterkunftEtage>();
			var r = ((TFlueMa)fm).GetAll<IUnterkunftEtage>( "Unterkunft=?", "Name", id );
			foreach (var etage in r)
				iUnterkunftEtage[Tools.NoNull( etage.Name ).ToLower()] = etage;
			return r;
		}

		public IUnterkunftHaftungsFall[] GetHaftungsFaelle( IFlueMa fm, DateTime? dVon = null, DateTime? dBis = null )
		{
			TFlueMa flm = (TFlueMa)fm;
			fm.GetDB();
			try
			{
				StringBuilder sb = new StringBuilder();
				List<object> pars = new List<object>();
				// Conditions and parameters are appended in step so each "?" lines up with its
				// value in pars.
				sb.Append( "Unterkunft=?" );
				pars.Add( id );
				if (dVon != null)
				{
					sb.Append( " AND Datum>=?" );
					pars.Add( dVon.Value );
				}
				if (dBis != null)
				{
					sb.Append( " AND Datum<=?" );
					pars.Add( dBis.Value );
				}
				// Without a date range the newest cases come first; with either bound set the
				// order is ascending by date, then by title.
				return flm.GetAll<IUnterkunftHaftungsFall>( sb.ToString(), dVon==null && dBis==null ? "Datum DESC,Titel" : "Datum,Titel", pars.ToArray() );
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		public IUnterkunftZähler[] GetZähler( IFlueMa fm )
		{
			var flm = (TFlueMa)fm;
			fm.GetDB();
			try
			{
				return flm.GetAll<IUnterkunftZähler>( "Unterkunft=?", "Art", id );
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		public IUnterkunftBetriebskosten[] GetBetriebskosten( IFlueMa fm, DateTime? dVon = null, DateTime? dBis = null, string Art = null, IUnterkunftWohnEinheit we = null, IUnterkunftRaum ra = null )
		{
			var flm = (TFlueMa)fm;
			fm.GetDB();
			try
			{
				StringBuilder sb = new StringBuilder( "Unterkunft=?" );
				List<object> pars = new List<object>() { id };
				if (dVon != null)
				{
					// A cost period overlaps the range when it has no end or ends on or after
					// dVon; missing bounds count as open.
					sb.Append( " AND (BIS IS NULL OR Bis>=?)" );
					pars.Add( dVon );
				}
				if (dBis != null)
				{
					// Likewise a missing start (Von null) counts as unbounded toward the past.
					sb.Append( " AND (VON IS NULL OR Von<=?)" );
					pars.Add( dBis );
				}
				if (!string.IsNullOrWhiteSpace(Art))
				{
					sb.Append( " AND Art=?" );
					pars.Add( Art );
				}
				if (we != null)
				{
					// Costs with no unit are kept, so costs for the whole accommodation appear for
					// every unit.
					sb.Append( " AND (WohnEinheit=? OR WohnEinheit IS NULL)" );
					pars.Add( we.id );
				}
				if (ra != null)
				{
					// Costs with no room are kept in the same way when filtering by room.
					sb.Append( " AND (Raum=? OR Raum IS NULL)" );
					pars.Add( ra.id );
				}
				return flm.GetAll<IUnterkunftBetriebskosten>( sb.ToString(), "Von DESC,Art", pars.ToArray() );
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		public IUnterkunftVertrag[] GetVerträge( IFlueMa fm, DateTime? dVon = null, DateTime? dBis = null, string Art = null )
		{
			var flm = (TFlueMa)fm;
			fm.GetDB();
			try
			{
				StringBuilder sb = new StringBuilder( "Unterkunft=?" );
				List<object> pars = new List<object>() { id };
				if (dVon != null)
				{
					// Contracts use the same overlap rule as the operating costs, with null Bis or
					// Von as open ends.
					sb.Append( " AND (BIS IS NULL OR Bis>=?)" );
					pars.Add( dVon );
				}
				if (dBis != null)
				{
					sb.Append( " AND (VON IS NULL OR Von<=?)" );
					pars.Add( dBis );
				}
				if (!string.IsNullOrWhiteSpace( Art ))
				{
					sb.Append( " AND Art=?" );
					pars.Add( Art );
				}
				return flm.GetAll<IUnterkunftVertrag>( sb.ToString(), "Von DESC,Art", pars.ToArray() );
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		public IUnterkunftProtokoll[] GetProtokoll( IFlueMa fm, string kategorie, DateTime? dtVon, DateTime? dtBis, string verfasser )
		{
			var flm = (TFlueMa)fm;
			fm.GetDB();
			try
			{
				StringBuilder sb = new StringBuilder( "Unterkunft=?" );
				List<object> pars = new List<object>() { id };
				if (!string.IsNullOrWhiteSpace( kategorie ))
				{
					sb.Append( " AND Kategorie=?" );
					pars.Add( kategorie );
				}
				if (dtVon != null)
				{
					// Only the date part of Erstellt is compared, so a log written late on dtBis
					// still matches "<= dtBis".
					sb.Append( " AND cast(Erstellt as Date)>=?" );
					pars.Add( dtVon );
				}
				if (dtBis != null)
				{
					sb.Append( " AND cast(Erstellt as Date)<=?" );
					pars.Add( dtBis );
				}
				if (!string.IsNullOrWhiteSpace( verfasser ))
				{
					sb.Append( " AND Lower(VerfasserName) LIKE ?" );
					// The author filter is a case-insensitive substring match, e.g. "  Ab "
					// becomes the pattern "%ab%".
					pars.Add( "%" + verfasser.Trim().ToLower() + "%" );
				}
				var ret = flm.GetAll<IUnterkunftProtokoll>( sb.ToString(), "Erstellt DESC", pars.ToArray() );
				// The loaded rows pass through fm.LabelFilter before they are returned.
				return fm.LabelFilter( ret );
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		public IUnterkunftWohnEinheit FindWohnEinheit( IFlueMa fm, string Name )
		{
			if (string.IsNullOrWhiteSpace( Name ))
				return null;
			// The unit cache is filled on first use and then reused until GetWohneinheiten runs
			// again.
			if (iUnterkunftWohnEinheit == null)
				GetWohneinheiten( fm );
			if (iUnterkunftWohnEinheit.TryGetValue( Name.ToLower(), out var wohnEinheit ))
				return wohnEinheit;
			return null;
		}

		public IUnterkunftEtage FindEtage( IFlueMa fm, string Name )
		{
			if (string.IsNullOrWhiteSpace( Name ))
				return null;
			// The floor cache is filled on first use in the same way.
			if (iUnterkunftEtage == null)
				GetEtagen( fm );
			if (iUnterkunftEtage.TryGetValue( Name.ToLower(), out var etage ))
				return etage;
			return null;
		}

		public IUnterbringung[] GetUnterbringungen( IFlueMa fm, Boolean NurAktuelle, bool OhneRaum = false )
		{
			// Current means placements that overlap today; otherwise no date limits apply.
			if (NurAktuelle)
				return GetUnterbringungen( fm,  DateTime.Today,  DateTime.Today, OhneRaum );
			else
				return GetUnterbringungen( fm, null, null, OhneRaum );
		}

		public IUnterbringung[] GetUnterbringungen( IFlueMa fm, DateTime Stichtag, bool OhneRaum = false )
		{
			// A single day is queried as a range whose start and end are both Stichtag.
			return GetUnterbringungen( fm, Stichtag, Stichtag, OhneRaum );
		}

		public IUnterbringung[] GetUnterbringungen( IFlueMa fm, DateTime? dVon, DateTime? dBis, bool OhneRaum = false, IUnterkunftRaum raum = null )
		{
			var flm = (TFlueMa)fm;
			fm.GetDB();
			try
			{
				StringBuilder sb = new StringBuilder( "Unterkunft=?" );
				List<object> pars = new List<object>() { id };
				// Placements belonging to refugees that carry a LoeschMarker are left out.
				sb.Append( "AND NOT EXISTS (SELECT * FROM Fluechtlinge WHERE id=t.Fluechtling AND LoeschMarker IS NOT NULL)" );
				if (dVon != null)
				{
					// A placement overlaps the range when it has no end or ends on or after dVon,
					// and has no start or starts on or before dBis.
					sb.Append( " AND (DatumBis IS NULL OR DatumBis>=?)" );
					pars.Add( dVon );
				}
				if (dBis != null)
				{
					sb.Append( " AND (DatumVon IS NULL OR DatumVon<=?)" );
					pars.Add( dBis );
				}
				// OhneRaum keeps only placements without a room; raum keeps only those in the
				// given room.
				if (OhneRaum)
					sb.Append( " AND Raum IS NULL" );
				if (raum != null)
				{
					sb.Append( " AND Raum=?" );
					pars.Add( raum.id );
				}
				// Sorted by room name and bed, then open-ended placements last and those without a
				// start date first.
				return flm.GetAll<IUnterbringung>( sb.ToString(), "(SELECT Name FROM UnterkunftRaeume WHERE id=t.Raum),(SELECT Bett FROM UnterkunftRaeume WHERE id=t.Raum),DatumBis NULLS LAST,DatumVon NULLS FIRST", pars.ToArray() );
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		public int CountUnterbringungen( IFlueMa fm, DateTime Stichtag )
		{
			var flm = (TFlueMa)fm;
			fm.GetDB();
			try
			{
				// Counts placements at this accommodation that overlap the single day Stichtag,
				// using the same null-as-open rule.
				return flm.GetCount<IUnterbringung>( "Unterkunft=? AND (DatumBis IS NULL OR DatumBis>=?) AND (DatumVon IS NULL OR DatumVon<=?)", id, Stichtag, Stichtag );
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		public int CountBetten( IFlueMa fm )
		{
			var flm = (TFlueMa)fm;
			fm.GetDB();
			try
			{
				// Null bed counts are treated as 0, e.g. Betten 2 and BettenAdd null add 2 for
				// that room.
				return flm.GetSum<IUnterkunftRaum>( "Unterkunft=?", "sum(coalesce(Betten,0)+coalesce(BettenAdd,0))", id );
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		public double FlächenSumme( IFlueMa fm )
		{
			var flm = (TFlueMa)fm;
			fm.GetDB();
			try
			{
				// Sums the Flaeche column over all rooms of this accommodation.
				return flm.GetSum<IUnterkunftRaum>( "Unterkunft=?", "sum(Flaeche)", id );
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		/// <summary>
		/// Builds the refugee query for both GetFluechtlinge and GetFluechtlingeID; sSum is handed
		/// to GetPs unchanged, and pseudo ids pick a group filter instead of this accommodation.
		/// </summary>
		private PreparedStatement GetFluechtlingePS( TFlueMa flm, DateTime? Stichtag, string sSum, string OrderBy = "Name,Vorname" )
		{
			if (id == -1)
			{ // Neuankömmlingsunterkunft
				// Not departed, and no placement that started before today or has no start date,
				// so only placements from today on are allowed.
				return flm.GetPs( typeof( IFluechtling ), null, sSum,
					"AbgangDatum IS NULL AND "+
					"NOT EXISTS (SELECT * FROM Unterbringungen_a WHERE Fluechtling=t.id AND (DatumVon IS NULL OR DatumVon<CURRENT_DATE))",
					OrderBy );
			}

			if (id == -2)
			{ // Ehemalige
				// Departure date is set and lies today or earlier.
				return flm.GetPs( typeof( IFluechtling ), null, sSum,
					"(AbgangDatum IS NOT NULL AND AbgangDatum<=CURRENT_DATE)",
					OrderBy );
			}

			if (id == -3)
			{ // Neu untergebracht
				// The same condition as -1, plus at least one placement starting today or later.
				return flm.GetPs( typeof( IFluechtling ), null, sSum,
					"AbgangDatum IS NULL AND "+
					"NOT EXISTS (SELECT * FROM Unterbringungen_a WHERE Fluechtling=t.id AND (DatumVon IS NULL OR DatumVon<CURRENT_DATE)) "+
					"AND "+
					"EXISTS (SELECT * FROM Unterbringungen_a WHERE Fluechtling=t.id AND DatumVon>=CURRENT_DATE)", OrderBy );
			}

			if (id == -4)
			{ // Neu offen
				// Not departed and no placement at all.
				return flm.GetPs( typeof(IFluechtling), null, sSum,
					"AbgangDatum IS NULL AND NOT "+
					"EXISTS (SELECT * FROM Unterbringungen_a WHERE Fluechtling=t.id)", OrderBy );
			}

			if (id == -5)
			{ // aktive
				// Active means no departure date or one after today.
				return flm.GetPs( typeof( IFluechtling ), null, sSum,
					"(AbgangDatum IS NULL OR AbgangDatum>CURRENT_DATE)", OrderBy );
			}
			
			if (id == -6)
			{ // privat untergebracht
				// Picks the placement overlapping Stichtag with the latest start (nulls last) and
				// keeps the refugee when its accommodation's privat flag is non-zero.
				if (Stichtag!=null)
				{ // zum Stichtag
					DateTime heute = (DateTime)Stichtag;
					return flm.GetPs( typeof( IFluechtling ), null, sSum,
						"(AbgangDatum IS NULL OR AbgangDatum>CURRENT_DATE) "+
						"AND "+
						"0<>"+
						"("+
						"SELECT FIRST 1 uk.privat FROM Unterbringungen_a ub "+
						"INNER JOIN Unterkuenfte uk ON ub.Unterkunft=uk.id "+
						"WHERE ub.Fluechtling = t.id AND (DatumBis IS NULL OR DatumBis>=?) AND (DatumVon IS NULL OR DatumVon<=?) "+
						"ORDER BY ub.DatumVon DESC NULLS LAST,ub.DatumBis DESC NULLS FIRST"+
						")",
						OrderBy, heute, heute );
				}
				else
				{ // aktuell
					// Without a key date the latest placement overall decides, again by start date
					// with nulls last.
					return flm.GetPs( typeof( IFluechtling ), null, sSum,
						"0<>"+
						"("+
						"SELECT FIRST 1 uk.privat FROM Unterbringungen_a ub "+
						"INNER JOIN Unterkuenfte_a uk ON ub.Unterkunft=uk.id "+
						"WHERE ub.Fluechtling = t.id "+
						"ORDER BY ub.DatumVon DESC NULLS LAST,ub.DatumBis DESC NULLS FIRST"+
						")",
						OrderBy );
				}
			}

			// For a real accommodation with a key date: active refugees with a current placement
			// here that overlaps Stichtag.
			if (Stichtag != null)
			{
				return flm.GetPs( typeof( IFluechtling ), null, sSum,
					"(AbgangDatum IS NULL OR AbgangDatum>CURRENT_DATE) "+
					"AND "+
					"EXISTS ( "+
					"SELECT * FROM Unterbringungen_cur ub WHERE ub.Fluechtling = t.id "+
					"AND ub.Unterkunft=? AND (DatumBis IS NULL OR DatumBis>=?) AND (DatumVon IS NULL OR DatumVon<=?)"+
					")", OrderBy,
					id, Stichtag, Stichtag );
			}
			else
			{
				// Without a key date: anyone who ever had a placement here, active or not.
				return flm.GetPs( typeof( IFluechtling ), null, sSum,
					"EXISTS ( SELECT * FROM Unterbringungen_a ub WHERE ub.Fluechtling = t.id "+
					"AND ub.Unterkunft=?)", OrderBy, id );
			}
		}

		public IFluechtling[] GetFluechtlinge( IFlueMa fm, DateTime? Stichtag = null )
		{
			var flm = (TFlueMa)fm;
			fm.GetDB();
			try
			{
				return flm.GetItem<IFluechtling>( GetFluechtlingePS( flm, Stichtag, null ) );
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		public int[] GetFluechtlingeID( IFlueMa fm, DateTime? Stichtag = null )
		{
			var flm = (TFlueMa)fm;
			fm.GetDB();
			try
			{
				// Passing "id" as sSum and reading the statement with aDoSQL_i yields the ids
				// only.
				return GetFluechtlingePS( flm, Stichtag, "id" ).aDoSQL_i();
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		public IDokument[] GetDokumente( IFlueMa fm, bool familie, string kategorie, DateTime? dtVon, DateTime? dtBis, string ersteller, string titel )
		{
			// The accommodation is passed as the only owner; the other filters are handed on
			// unchanged.
			return fm.GetDokumente( new IDokumentEigentümer[] { this }, kategorie, dtVon, dtBis, ersteller, titel );
		}

		public bool HatDokumente( IFlueMa fm )
		{
			return fm.HatDokumente( this );
		}

		public IAntrag[] GetAntraege( IFlueMa fm )
		{
			var flm = (TFlueMa)fm;
			// Includes requests linked to this accommodation directly and those of refugees with a
			// current placement here; null Bearbeitet sorts first.
			return flm.GetAll<IAntrag>( "Unterkunft=? OR EXISTS (SELECT * FROM Unterbringungen_CUR WHERE Unterkunft=? AND Fluechtling=t.Fluechtling)", "Bearbeitet DESC NULLS FIRST,Erstellt DESC", id, id );
		}

		public override DruckPlatzhalter[] GetPlatzhalter( IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false )
		{
			List<DruckPlatzhalter> erg = new List<DruckPlatzhalter>();
			// For a private accommodation a non-blank Name is shown as "c/o Name", e.g. "Haus A"
			// becomes "c/o Haus A"; CO holds the same text or stays empty.
			erg.Add( DruckPlatzhalter.Create( prefix + "Name", privat && !string.IsNullOrWhiteSpace(Name) ? string.Format( "c/o {0}", Name ) : Name ) );
			erg.Add( DruckPlatzhalter.Create( prefix + "CO", privat && !string.IsNullOrWhiteSpace( Name ) ? string.Format( "c/o {0}", Name ) : "" ) );
			erg.Add( DruckPlatzhalter.Create( prefix + "Straße", Strasse ) );
			// Tools.SplitStrasse separates the street part from the house number, and
			// Tools.SplitHausnummer splits that number again into the number and its suffix.
			Tools.SplitStrasse( Strasse, out var sOhneNr, out var sNr );
			erg.Add( DruckPlatzhalter.Create( prefix + "StraßeON", sOhneNr ) );
			erg.Add( DruckPlatzhalter.Create( prefix + "Hausnummer", sNr ) );
			Tools.SplitHausnummer( sNr, out var nrNr, out var nrZus );
			erg.Add( DruckPlatzhalter.Create( prefix + "HausnummerOZ", nrNr ) );
			erg.Add( DruckPlatzhalter.Create( prefix + "HausnummerZ", nrZus ) );
			erg.Add( DruckPlatzhalter.Create( prefix + "PLZ", PLZ ) );
			erg.Add( DruckPlatzhalter.Create( prefix + "Ort", Ort ) );
			erg.Add( DruckPlatzhalter.Create( prefix + "StadtTeil", StadtTeil ) );
			erg.Add( DruckPlatzhalter.Create( prefix + "Eignung", Eignung ) );
			erg.Add( DruckPlatzhalter.Create( prefix + "Art", Art ) );
			erg.Add( DruckPlatzhalter.Create( prefix + "Überlassung", Ueberlassung ) );
			erg.Add( DruckPlatzhalter.Create( prefix + "Anbieterart", AnbieterArt ) );
			erg.Add( DruckPlatzhalter.Create( prefix + "Gemeindeschluessel", GemeindeSchluessel ) );
			erg.Add( DruckPlatzhalter.Create( prefix + "Kennung", Kennung ) );
			erg.Add( DruckPlatzhalter.Create( prefix + "GemFläche", Tools.ShowDouble( GemFläche ) ) );
			erg.Add( DruckPlatzhalter.Create( prefix + "Privat", privat ? "ja" : "nein" ) );
			// Person placeholders are built only when no index is given or the index has the "P_"
			// prefix.
			if (pIndex == null || pIndex.HatPrefix( prefix + "P_" ))
			{
				IPerson dp = fm.DummyItem<IPerson>();
				// In dummy mode one template set with "#" in place of the number is produced, and
				// P_Anzahl is "0".
				if (dummies)
				{
					erg.AddRange( dp.GetPlatzhalter( fm, prefix + "P_#_", Stichtag, pIndex, dummies ) );
					erg.Add( DruckPlatzhalter.Create( prefix + "P_#_Nachrichten", "" ) );
					erg.Add( DruckPlatzhalter.Create( prefix + "P_#_Rolle", "" ) );
					erg.Add( DruckPlatzhalter.Create( prefix + "P_Anzahl", "0" ) );
				}
				else
				{
					var ups = GetPersonen( fm, false );
					// Persons are numbered from 1, e.g. two links give P_1_ and P_2_ placeholders
					// and P_Anzahl "2"; a link without a person uses the dummy person's
					// placeholders.
					int i = 0;
					foreach (var up in ups)
					{
						++i;
						erg.Add( DruckPlatzhalter.Create( prefix + string.Format( "P_{0}_Nachrichten", i ), Tools.GetString( up.Nachrichten ) ) );
						erg.Add( DruckPlatzhalter.Create( prefix + string.Format( "P_{0}_Rolle", i ), Tools.GetString( up.Rolle ) ) );
						erg.AddRange( (up.Person ?? dp).GetPlatzhalter( fm, prefix + string.Format( "P_{0}_", i ), Stichtag, pIndex, dummies ) );
					}
					erg.Add( DruckPlatzhalter.Create( prefix + "P_Anzahl", ups.Length.ToString() ) );
				}
			}
			// Dynamic placeholders are added last, and the list is finalized before it is
			// returned.
			AddDynPlatzhalter( fm, erg, prefix, pIndex );
			return FinalizePlatzhalter( erg );
		}

	}
}
