/*
 * Holds one log entry: who changed what in which area and main record, and when. Its field changes
 * are stored as a single string of old and new value triples. PackAenderungen builds that string
 * for DatenSpeichern, which stores it in Data or, when longer than 5120 characters, in the BLOB
 * column BData. Load reads BData in preference to Data, splits it back into triples and resolves
 * the user id into a person.
 */
using flInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DBTools;
using Utils;

namespace flDatabase {

public class TProtokoll: DBObjekt, IProtokoll {

		public DynBereiche Bereich { get; set; }
        public int MainID          { get; set; }
        public String MainTitel    { get; set; }
        public DateTime? Datum     { get; set; }
        public IPerson Benutzer    { get; set; }
        public String BenutzerName { get; set; }
        public List<Aenderung> Aenderungen { get; set; }


		public TProtokoll( int id ) {
			this.id = id;
			DoLog = false;		// wir loggen uns nicht selbst
			Aenderungen = new List<Aenderung>();
		}

		public override string GetLoadFields() {
			return "id,Bereich,MainID,MainTitel,Datum,Benutzer,BenutzerName,Data,BData";
		}

		public override void Load( IFlueMa fm, PreparedStatement ps ) {
			SetLoadMarker( fm );
			int userid = 0;
			if (ps != null) {
				BeginRead();
				int idx = 0;
				id=ps.GetValInt( idx++ );
				Bereich=(DynBereiche)Read<int>("Bereich",ps.GetValInt( idx++ ), false);
				MainID=Read<int>( "MainID",ps.GetValInt( idx++ ), false );
				MainTitel=Read<String>( "MainTitel",ps.GetValString( idx++ ), false );
				Datum=Read<DateTime?>( "Datum",ps.GetValDateNull( idx++ ), false );
				// The user is read as a plain id under the name iBenutzer and resolved into a
				// person after reading.
				userid=Read<int>( "iBenutzer",ps.GetValInt( idx++ ),true );
				BenutzerName=Read<String>( "BenutzerName",ps.GetValString( idx++ ), false );
				String data = Read<String>( "Data",ps.GetValString( idx++ ), false );
				String bdata = Read<String>( "BData",fm.GetBLOB( ps.GetValString( idx++ ), true ), false );
				// A non-blank BLOB value replaces Data, matching how DatenSpeichern stores long
				// texts.
				if (!String.IsNullOrWhiteSpace( bdata ))
					data = bdata;
				Aenderungen.Clear();
				if (!string.IsNullOrWhiteSpace( data )) {
					String[] fields = data.Split( '\u0001' );
					for ( int i = 0; i + 2 < fields.Length; i+=3 )
						AddAenderung( fields[i], fields[i+1], fields[i+2], false );
				}
			}
			// This runs even when ps is null, in which case user id 0 is looked up.
			Benutzer=fm.GetItem<TPerson>( userid, true, false, false, true );
		}

		public static String PackAenderungen( List<Aenderung> al ) {
			StringBuilder sb = new StringBuilder();
			foreach (var a in al) {
				sb.Append( a.FeldName );
				sb.Append( '\u0001' );
				sb.Append( a.AlterWert );
				sb.Append( '\u0001' );
				sb.Append( a.NeuerWert );
				// Every value, including the last, ends with the separator that Load splits on.
				sb.Append( '\u0001' );
			}
			return sb.ToString();
		}


		public override void DatenSpeichern( IFlueMa fm ) {
			fm.GetDB();
			try {
				BeginUpdate( fm );
				Update( "Bereich", (int)Bereich, false, true );
				Update( "MainID", MainID, false, true );
				Update( "MainTitel", MainTitel, false, true );
				Update( "Datum", Datum, false, true );
				Update( "Benutzer", Benutzer, false, true );
				Update( "BenutzerName", BenutzerName, false, true );
				String data = PackAenderungen( Aenderungen );
				// Above 5*1024 = 5120 characters, the text goes to BData and Data is cleared.
				// Otherwise Data is set and BData cleared, so only one column holds the changes.
				if (data.Length>5*1024) {
					Update( "Data", null, false, true );
					Update( "BData", data, true, true );
				} else {
					Update( "Data", data, false, true );
					Update( "BData", null, false, true );
				}
				EndUpdate();
			} finally {
				fm.ReleaseDB();
			}
		}

		public void AddAenderung( String feldName, String alterWert, String neuerWert, bool DoLog=true ) {
			// The DoLog parameter hides the inherited member of the same name here. Load passes
			// false, so reading entries writes no log messages.
			if (DoLog) 
				Cfg.LogMsg( "AddAenderung({0}: '{1}' -> '{2}')", feldName, alterWert, neuerWert );
			Aenderungen.Add( new Aenderung() { FeldName=feldName, AlterWert=alterWert, NeuerWert=neuerWert } );
		}

	}
}
