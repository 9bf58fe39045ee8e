/*
 * Starts the program against its database. BaseInit fills the shared DBTools.Cfg settings and
 * hooks. ProgrammInit connects, runs the schema upgrade in DBAktualisierung, and either returns a
 * TFlueMaService or returns null with DoUpdate set. ProgrammEnde, hooked to quitDelegate,
 * disconnects and closes the service. DBAktualisierung walks a long ordered list of steps that add
 * tables and columns, move data out of old columns into their new homes and then drop the old
 * ones; most steps are guarded by schema checks or by the bool results of the update helper. All
 * state is static: the Cfg settings and connection, plus the fms field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using flInterface;
using Utils;
using DBTools;
using static Utils.Tools;
using static DBTools.Cfg;
using static DBTools.Datenbank;
using static DBTools.DatabaseUpdateHelper;
using static Utils.Extensions;

namespace flDatabase {

    /// <summary>
    /// Holds only static members. The connection lives in DBTools.Cfg.db and the service in fms, so
    /// one initialised state exists per process.
    /// </summary>
    public class DoInit {

		/// <summary>
		/// Service created at the end of a successful ProgrammInit and released in ProgrammEnde. It
		/// stays null when ProgrammInit returns early.
		/// </summary>
		static TFlueMaService fms;

		#region Base Init

		/// <summary>
		/// Sets the global Cfg values that every later step relies on: charset, error and raise
		/// handlers, error-report files, the schema definition from the embedded resource, program
		/// paths, version strings and the title. parser may be null, in which case the p and d
		/// switches are ignored. Must run before DBConnect, which reads Torbetro_Charset and the
		/// Cfg values filled here.
		/// </summary>
		public static void BaseInit( KommandozeilenParameterParser parser = null ) {
			// Charset handed to Connect in DBConnect. It is set first so it is in place before any
			// connection exists.
			DBTools.Cfg.Torbetro_Charset = "UTF8";

            // += adds a subscription on each call. Calling BaseInit more than once (ProgrammInit
            // already calls it) therefore runs these handlers more than once per event.
            fbDelegate += OnFehlerBericht;
            RaiseDelegate += DBTools.Cfg.OnRaiseDelegate;

			// File patterns, relative to the current directory, that are attached to error
			// reports; sending those reports is switched on by the next line.
			Utils.Tools.DateienFürReport = new[] { @".\*.lib", @".\*.exe", @".\hedbcon.dll" };
            Utils.Tools.FehlerBerichtSenden = true;

			// Aeneas.sql ist die Kernstruktur der FluLv Datenbank
            DBTools.Cfg.DefFile = LoadDefLines( ZeilenLesen( Assembly.GetExecutingAssembly().GetManifestResourceStream( "Aeneas.sql" ), true ) ).ToArray();

			// The default program name is the running process file name. The p parameter replaces
			// it for the title choice below, and d replaces the program directory.
			var exe = Path.GetFileName( Process.GetCurrentProcess().MainModule.FileName );
            if( parser != null ) {
                var pn = parser.GetParameterValue("p");
				if( !string.IsNullOrWhiteSpace(pn) ) exe = pn;
                var path = parser.GetParameterValue("d");
				if( !string.IsNullOrWhiteSpace(path) ) Tools.ProgrammVerzeichnis = path;
            }

            // Built from the process file name even when p gave another name, combined with the
            // directory possibly set by d.
            DBTools.Cfg.EXEPath = Path.Combine(ProgrammVerzeichnis, Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName));

			// DatenbankVersion is the value ProgrammInit compares with the HERAVERSION environment
			// entry. A mismatch makes ProgrammInit return null with DoUpdate true.
			DBTools.Cfg.Version = "2016";
            DBTools.Cfg.VersionJahr = 2016;
			DBTools.Cfg.DatenbankVersion = "2016";
			DBTools.Cfg.AnwendungName = "Aeneas";

            // Lower-casing makes the test case-insensitive, so any letter case of the two accepted
            // names picks the first title; every other name gets the second. ProgrammInit later
            // maps this title back to a short name for RunAutoUpdate.
            if ( exe.ToLower().In("fluv","fluv.exe") ) {
				DBTools.Cfg.ProgrammVersion = "FluV (Aeneas) Flüchtlings-Manager";
            } else {
				DBTools.Cfg.ProgrammVersion = "Aeneas Flüchtlings-Manager";
			}
			Tools.LicPrg = "Aeneas";
		}

		#endregion

		#region DatenBank verbinden

		/// <summary>
		/// Lets Cfg.GetDBConnect resolve server, mandant and createMDT into Cfg.ServerName and
		/// Cfg.mdt. It then opens a new Datenbank with those values and the Cfg credentials.
		/// Returns false when the connection is not up; in that case Cfg.db keeps whatever it held
		/// before.
		/// </summary>
		private static bool DBConnect( string server, string mandant, bool createMDT ) {

            DBTools.Cfg.GetDBConnect( server, mandant, createMDT );

			var dB = new DBTools.Datenbank();
            dB.Connect( DBTools.Cfg.ServerName, DBTools.Cfg.mdt.DbName, "TORBETRO", DBTools.Cfg.Torbetro_Passwort, DBTools.Cfg.Torbetro_Charset, DBTools.Cfg.mdt.DbKey );

			if ( !dB.isConnected() ) return false;

			// InitDB runs on the new connection before Cfg.db points to it, so Cfg.db only
			// receives a connection that has gone through InitDB here.
			DBTools.Cfg.InitDB( dB );
            DBTools.Cfg.db = dB;
            
            return true;
		}

		#endregion

		#region Programm Init

		/// <summary>
		/// Full start-up: BaseInit, connect, upgrade, then build the service. Returns null with
		/// DoUpdate true in four cases: the connection fails, the stored HERAVERSION differs from
		/// Cfg.DatenbankVersion, the update switch is set, or more than 200 metadata changes are
		/// reported. In those cases no service is created. Otherwise it returns the new
		/// TFlueMaService, which is also kept in fms. Both out values are assigned before any
		/// return, as C# requires.
		/// </summary>
		public static TFlueMaService ProgrammInit( KommandozeilenParameterParser parser, out bool DoUpdate, out bool forceUpdate) {

			BaseInit(parser);
			// Registered here rather than in BaseInit, so only a full program start disconnects
			// the database and closes the service on quit.
			quitDelegate += ProgrammEnde;

            var serverName = parser.GetParameterValue( "s" );
            var Mandant = parser.GetParameterValue( "m" );
            var lizenzDadenAusgeben = parser.IstSchalterGesetzt("lizenz") || parser.IstSchalterGesetzt("license") || parser.IstSchalterGesetzt( "licence" );
			forceUpdate = parser.IstSchalterGesetzt("update"); // Update auch erzwingen, wenn Datenbankversion aktuell ist
            // With the create switch set, DBConnect passes createMDT on to Cfg.GetDBConnect.
            var createMDT = parser.IstSchalterGesetzt("create");

            var connErr = false;
            // DatenBank verbinden
			{
                connErr = !DBConnect( serverName, Mandant, createMDT );
                
            }
            // DoUpdate starts false. The check below short-circuits, so GetTorbetroEnv is not
            // called when the connection failed. Example: connected, but HERAVERSION holds any
            // value other than 2016, so DoUpdate becomes true, no schema work runs here and null
            // is returned.
            DoUpdate = false;
			// DatenBank aktualisieren 
			if ( connErr || DBTools.Cfg.GetTorbetroEnv( "HERAVERSION" ) != DBTools.Cfg.DatenbankVersion ) {
				DoUpdate = true;
				return null;
			}

			// The schema upgrade runs, with dialogs enabled, only after the version check has
			// passed. It works on the connection that DBConnect stored in Cfg.db.
			DBAktualisierung( DBTools.Cfg.ServerName, DBTools.Cfg.MandantKürzel, DBTools.Cfg.db, true );

			// Checked after DBAktualisierung, so a forced update still gets the in-place upgrade
			// first and then also reports DoUpdate.
			if( forceUpdate ) {
				DoUpdate = true;
				return null;
            }

			// A count above 200 also returns null with DoUpdate true; a count of exactly 200
			// continues.
			if( DBTools.Cfg.db.GetMetaDataChangeCount() > 200 ) {
				DoUpdate = true;
				return null;

			}
			
			DBTools.Cfg.AddonDatAuswerten( null );

			// The short name depends on the title chosen in BaseInit: the default title maps to
			// the first name and any other title to the second. VersionJahr is passed as text.
			RunAutoUpdate( true, AnwenderEintrag, DBTools.Cfg.ProgrammVersion == "Aeneas Flüchtlings-Manager" ? "Aeneas" : "FluV", DBTools.Cfg.VersionJahr.ToString() );

			// Smart commit is switched on only now, after the upgrade and before the service
			// receives the connection.
			DBTools.Cfg.db.SetSmartCommit( true );
            // Created from the same Cfg values that DBConnect resolved and from the same
            // connection, then stored in fms so ProgrammEnde can close it.
            fms = new TFlueMaService( DBTools.Cfg.ServerName, DBTools.Cfg.MandantKürzel, DBTools.Cfg.mdt.DbName, DBTools.Cfg.mdt.DbKey, DBTools.Cfg.db );

            return fms;
		}

        /// <summary>
        /// Runs the helper's revision, version-view and temp-table checks. Then, if the helper
        /// reports Aenderbar or doShowDialog is set, it runs the ordered list of schema changes and
        /// data moves. It does nothing on a disconnected db and stops when CheckRevision returns
        /// false. Order matters throughout: data is copied into new columns or tables before the
        /// old ones are dropped, and later steps assume tables created by earlier ones.
        /// </summary>
        public static void   DBAktualisierung(string server, string mandant, DBTools.Datenbank db, bool doShowDialog ) {

            if ( !db.isConnected() ) return;

            // The helper is built over Cfg.DefFile, which BaseInit loads, so BaseInit must have
            // run first. The using block disposes the helper even when a step throws.
            using( var upd = new DBTools.DatabaseUpdateHelper( db, DBTools.Cfg.DefFile, false, server, mandant, true, true ) ) {

                upd.DoShowDialog = doShowDialog;
                upd.ServerName = server;
                upd.MandantKürzel = mandant;

                if ( !upd.CheckRevision( doShowDialog, false ) ) return; // Abbruch

                upd.CheckVersionView();

                upd.CheckTempTables();

                #region Aenderungen


                // With doShowDialog set, the list runs even when Aenderbar is false. Several
                // blocks near the end test Aenderbar again and are skipped in that case.
                if ( upd.Aenderbar || doShowDialog ) {

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2016.8.2 von Aeneas

                    {
                        // The foreign key is added only when the helper returns true for the
                        // Dozent column, which ties it to that single step. Here Cfg.db is used
                        // instead of the db parameter; the two are the same object when called
                        // from ProgrammInit.
                        if ( upd.NachtraeglichTabelleAendern( "Kurse", "Dozent", "Referenz" ) ) {
                            DBTools.Cfg.db.Execute( "ALTER TABLE Kurse ADD CONSTRAINT FK_DOZENT FOREIGN KEY(Dozent) REFERENCES Personen(id) ON DELETE SET NULL" );
                        }
                    }

                    upd.NachtraeglichTabelleAendern( "Fluechtlinge", "KrankenKarte", "DatumWert" );
                    upd.NachtraeglichTabelleAendern( "Fluechtlinge", "Religion", "Text" );

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2016.8.9 von Aeneas

                    upd.CreateTableIfNotExists( "Gespraeche" );
                    upd.CreateTableIfNotExists( "Antraege" );

                    // INSERT … SELECT * maps columns by position, so Antraege and Handlungen need
                    // the same column order. Handlungen is dropped right after, so this copy runs
                    // at most once.
                    if ( db.GibtTabelle( "Handlungen" ) ) {
                        db.Execute( "INSERT INTO Antraege SELECT * FROM Handlungen" );
                        upd.DropTableIfExists( "Handlungen", false );
                    }

                    upd.NachtraeglichTabelleAendern( "Fluechtlinge", "BildDaten", "Memo" );
                    upd.NachtraeglichTabelleAendern( "Fluechtlinge", "BildKey", "Text" );

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2017.8.3 von Aeneas

                    if ( db.GibtFeld( "Personen", "AdminUser" ) && db.GibtTabelle( "PersonenRechte" ) ) {
                        var cPers = db.CreatePrepared( "INSERT INTO PersonenRechte (Person,Recht,Wert) VALUES (?,?,?)", true );
                        var bNrW = db.GibtFeld( "Personen", "NurLesen" );
                        // When NurLesen is missing, a literal 0 keeps the column positions 0 to 6
                        // fixed for the reads below.
                        var rPers = db.CreatePrepared( "SELECT id," + (bNrW ? "NurLesen" : "0") + ",AdminUser,InternUser,ExternUser,Pruefer,Betreuer FROM Personen", false );
                        rPers.Execute();
                        while( rPers.Fetch() ) {
                            var nPID = rPers.GetValInt( 0 );
                            // bNrW is ANDed in, so bNr is false whenever the NurLesen column is
                            // absent.
                            var bNr = bNrW && rPers.GetValBool( 1 );
                            var bAdm = rPers.GetValBool( 2 );
                            var bInt = rPers.GetValBool( 3 );
                            var bExt = rPers.GetValBool( 4 );
                            var bPru = rPers.GetValBool( 5 );
                            var bBtr = rPers.GetValBool( 6 );

                            // Writes one row per enum value, so n persons and k values give n×k
                            // inserts.
                            foreach( Berechtigung rc in Enum.GetValues( typeof(Berechtigung) ) ) {
                                cPers.SetParam( 0, nPID );
                                cPers.SetParam( 1, (int)rc );
                                // Five rights take the matching old flag as 1 or 0. Every other
                                // right gets 1 when NurLesen was set, otherwise 2. Example: a
                                // person with only Pruefer set gets Pruefen=1, 0 for the other
                                // four named rights, and 2 for all the rest.
                                if( rc == Berechtigung.GewissenHafteAenderungen )
                                    cPers.SetParam( 2, bInt ? 1 : 0 );
                                else if( rc == Berechtigung.Pruefen )
                                    cPers.SetParam( 2, bPru ? 1 : 0 );
                                else if( rc == Berechtigung.BuchenAenderung )
                                    cPers.SetParam( 2, bBtr ? 1 : 0 );
                                else if( rc == Berechtigung.Zusagen )
                                    cPers.SetParam( 2, bExt ? 1 : 0 );
                                else if( rc == Berechtigung.Zugang )
                                    cPers.SetParam( 2, bAdm ? 1 : 0 );
                                else
                                    cPers.SetParam( 2, bNr ? 1 : 2 );
                                cPers.Execute();
                            }
                        }
                    }

                    // Dropped only after the loop above has read them; moving these drops before
                    // the loop would lose the values.
                    upd.DropFieldIfExists( "Personen", "AdminUser" );
                    upd.DropFieldIfExists( "Personen", "InternUser" );
                    upd.DropFieldIfExists( "Personen", "ExternUser" );
                    upd.DropFieldIfExists( "Personen", "NurLesen" );
                    upd.DropFieldIfExists( "Personen", "Pruefer" );
                    upd.DropFieldIfExists( "Personen", "Betreuer" );

                    // Adds a primary key on ID only when the table has none yet.
                    if( !db.GibtPrimaryKey( "Antraege" ) ) {
                        db.Execute( "ALTER TABLE ANTRAEGE ADD CONSTRAINT PK_ANTRAEGE_0 PRIMARY KEY (ID)" );
                    }

                    // Negated: the Weiterleiter column and its foreign key are handled only when
                    // CreateTableIfNotExists returns false.
                    if( !upd.CreateTableIfNotExists( "AntragHistorie" ) ) {
                        if( upd.NachtraeglichTabelleAendern( "AntragHistorie", "Weiterleiter", "Referenz" ) ) {
                            db.Execute( "ALTER TABLE AntragHistorie ADD CONSTRAINT FK_WEITERLEITER FOREIGN KEY(Weiterleiter) REFERENCES Personen(id) ON DELETE SET NULL" );
                        }
                    }

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2018.6.96 von Aeneas/FluV

                    upd.NachtraeglichTabelleAendern( "Antraege", "Wiedervorlage", "DatumWert" );

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2019.7.52 von Aeneas/FluV

                    if( !db.GibtFeld( "Fluechtlinge", "FamilienStand" ) ) {
                        // One statement adds five columns, guarded only by FamilienStand.
                        // AenderungsMarkierung is called before the raw ALTER.
                        upd.AenderungsMarkierung();
                        db.Execute( "ALTER TABLE Fluechtlinge ADD FamilienStand Text, ADD AnzahlKinder int, ADD FamilieIn Text, ADD Ethnie Text, ADD AktenZeichen Text" );
                    }
                    upd.NachtraeglichTabelleAendern( "Fluechtlinge", "ImportNummer", "Text" );
                    upd.NachtraeglichTabelleAendern( "Unterkuenfte", "StadtTeil", "Text" );
                    upd.NachtraeglichTabelleAendern( "Unterkuenfte", "Art", "Text" );
                    upd.NachtraeglichTabelleAendern( "Fluechtlinge", "Anschrift", "Text" );

                    upd.NachtraeglichTabelleAendern( "UnterkunftRaeume", "Sperre", "DatumWert" );
                    upd.NachtraeglichTabelleAendern( "UnterkunftRaeume", "Exklusiv", "Boolean" );

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2019.7.78 von Aeneas/FluV

                    upd.CreateTableIfNotExists( "Krankenscheine" );

                    // A right whose table is created in this pass is seeded from AnzeigeFinanzen
                    // through CopyRecht. CopyRecht itself adds rows only when the new right has
                    // none yet.
                    if ( upd.CreateTableIfNotExists( "Arbeit" ) ) {
                        CopyRecht( db, Berechtigung.UebergebeArbeit, Berechtigung.AnzeigeFinanzen );
                    }
                    upd.CreateTableIfNotExists( "Widersprueche" );
                    if ( upd.CreateTableIfNotExists( "Dokumente" ) ) {
                        CopyRecht( db, Berechtigung.UebergebeDokument, Berechtigung.AnzeigeFinanzen );
                    }


                    upd.NachtraeglichTabelleAendern( "Fluechtlinge", "ZugangDatum", "DatumWert" );

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2019.7.97 von Aeneas/FluV

                    upd.CreateTableIfNotExists( "DynamikFelder" );
                    upd.NachtraeglichTabelleAendern( "DynamikFelder", "Beschreibung", "Text" );
                    upd.CreateTableIfNotExists( "DatenSpalten" );
                    upd.NachtraeglichTabelleAendern( "DatenSpalten", "Spalte", "Zahl" );

                    // The XText domain must exist before the two Wert columns below are changed to
                    // it.
                    upd.CreateDomainIfNotExists( "XText" );

                    upd.CreateTableIfNotExists( "UserEnvironment" );
                    upd.NachtraeglichTabelleAendern( "TorbetroEnvironment", "Wert", "XText" );
                    upd.NachtraeglichTabelleAendern( "UserEnvironment", "Wert", "XText" );

                    // Each of the four per-person columns becomes UserEnvironment rows with a
                    // fixed name and is then dropped. Trim(x)<>'' is not true for NULL, so null
                    // and blank values are left out; for example, a person whose TabSpalten is
                    // only spaces gets no SP_TABELLE row.
                    if ( db.GibtFeld( "Personen", "DatenSpalten" ) ) {
                        upd.AenderungsMarkierung();
                        db.Execute( "INSERT INTO UserEnvironment (Person,Name,Wert) SELECT id,'SP_DATENSPALTEN',DatenSpalten FROM Personen WHERE Trim(DatenSpalten)<>''" );
                        upd.DropFieldIfExists( "Personen", "DatenSpalten" );
                    }
                    if ( db.GibtFeld( "Personen", "TabReihenfolge" ) ) {
                        upd.AenderungsMarkierung();
                        db.Execute( "INSERT INTO UserEnvironment (Person,Name,Wert) SELECT id,'SP_REIHENFOLGE',TabReihenfolge FROM Personen WHERE Trim(TabReihenfolge)<>''" );
                        upd.DropFieldIfExists( "Personen", "TabReihenfolge" );
                    }
                    if ( db.GibtFeld( "Personen", "TabSpalten" ) ) {
                        upd.AenderungsMarkierung();
                        db.Execute( "INSERT INTO UserEnvironment (Person,Name,Wert) SELECT id,'SP_TABELLE',TabSpalten FROM Personen WHERE Trim(TabSpalten)<>''" );
                        upd.DropFieldIfExists( "Personen", "TabSpalten" );
                    }
                    if ( db.GibtFeld( "Personen", "Spalten" ) ) {
                        upd.AenderungsMarkierung();
                        db.Execute( "INSERT INTO UserEnvironment (Person,Name,Wert) SELECT id,'SP_SICHTBAR',Spalten FROM Personen WHERE Trim(Spalten)<>''" );
                        upd.DropFieldIfExists( "Personen", "Spalten" );
                    }

                    upd.CreateTableIfNotExists( "Protokoll" );
                    // Existing DynamikFelder rows all receive the Fluechtling area, once, when the
                    // helper returns true for the new Bereich column.
                    if ( upd.NachtraeglichTabelleAendern( "DynamikFelder", "Bereich", "enum" ) ) {
                        db.Execute( "UPDATE DynamikFelder SET Bereich={I}", (int)DynBereiche.Fluechtling );
                    }
                    upd.CreateTableIfNotExists( "DynamikDaten" );
                    // Replaces Fluechtling with HauptDaten. The unique constraint over Fluechtling
                    // and DynamikFeld goes first, then the values are copied, then the old column
                    // is dropped.
                    if( db.GibtFeld( "DynamikDaten", "Fluechtling" ) ) {

                        upd.DropUniqueConstraintWithFieldsIfExists( "DynamikDaten", "Fluechtling", "DynamikFeld" );
                        upd.NachtraeglichTabelleAendern( "DynamikDaten", "HauptDaten", "Referenz" );
                        db.Execute( "UPDATE DynamikDaten SET HauptDaten=Fluechtling" );
                        upd.DropFieldIfExists( "DynamikDaten", "Fluechtling" );
                    }

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2019.7.101 von Aeneas/FluV

                    if( upd.NachtraeglichTabelleAendern( "DatenSpalten", "Bereich", "Enum" ) ) {
                        db.Execute( "UPDATE DatenSpalten SET Bereich={I}", (int)DynBereiche.Fluechtling );
                    }

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2019.7.104 von Aeneas/FluV

                    upd.CreateTableIfNotExists( "UnterkunftWohneinheiten" );
                    // Added with a foreign key that cascades deletes from UnterkunftWohneinheiten,
                    // which is created just above. SetDeleteRule near the end changes this rule to
                    // SET NULL.
                    upd.NachtraeglichTabelleAendern( "UnterkunftRaeume", "WohnEinheit", "Referenz", null, false, "REFERENCES UnterkunftWohneinheiten(id) ON DELETE CASCADE" );
                
                    // An existing Flaeche of another domain is swapped for a GLEITKOMMA column:
                    // rename it to fl, add the new column, copy, drop fl. The Commit puts the ADD
                    // into a committed state before the UPDATE writes the new column.
                    if( db.GibtFeld( "UnterkunftRaeume", "Flaeche" ) ) {
                        if( db.FieldDomain( "UnterkunftRaeume", "Flaeche" ) != "GLEITKOMMA" ) {

                            upd.AenderungsMarkierung();
                            db.Execute( "ALTER TABLE UnterkunftRaeume ALTER FLAECHE TO fl" );
                            db.Execute( "ALTER TABLE UnterkunftRaeume ADD Flaeche Gleitkomma" );
                            db.Commit( true );
                            db.Execute( "UPDATE UnterkunftRaeume SET Flaeche=fl" );
                            db.Execute( "ALTER TABLE UnterkunftRaeume DROP FL" );
                        }

                    } else {
                        // Without any Flaeche column, it is simply added as Gleitkomma.
                        upd.NachtraeglichTabelleAendern( "UnterkunftRaeume", "Flaeche", "Gleitkomma" );
                    }

                    // Converts old per-field protocol rows (Bereich NULL) into one row per
                    // Fluechtling, user name and day group, with the changes packed by
                    // TProtokoll.PackAenderungen. Runs only when the helper returns true for the
                    // new Bereich column.
                    if( upd.NachtraeglichTabelleAendern( "Protokoll", "Bereich", "Enum" ) ) {
                        upd.NachtraeglichTabelleAendern( "Protokoll", "MainID", "Referenz" );
                        upd.NachtraeglichTabelleAendern( "Protokoll", "MainTitel", "Text" );
                        upd.NachtraeglichTabelleAendern( "Protokoll", "Data", "XText" );

                        // aen collects the changes of the current group. The alt* variables, benId
                        // and lastZeit describe that group and are written out when it ends.
                        var aen = new List<Aenderung>();
                        var altBen = "";
                        // default(DateTime) makes the first row start a new group, because its
                        // Days difference to year 1 is non-zero; at that point aen is still empty,
                        // so nothing is written.
                        DateTime lastZeit = default(DateTime);
                        DateTime zeit;
                        int altId = 0;
                        int ben;
                        int? benId = null;
                        string altMainTitel = "";
                        string mainTitel;
                        // Bereich is written as the literal 1, so the new rows match neither the
                        // Bereich IS NULL filter of the SELECT nor the DELETE that follows.
                        using( var cIns = db.CreatePrepared( "INSERT INTO Protokoll (Bereich,Datum,Benutzer,BenutzerName,MainID,MainTitel,Data) VALUES (1,?,?,?,?,?,?)", true ) ) {
                            // Sorted by Fluechtling, BenutzerName and Datum so the rows of one
                            // group arrive together. The inner join leaves out rows whose
                            // Fluechtling has no match in Fluechtlinge; these are still removed by
                            // the final DELETE.
                            using( var rSel = db.OpenRecordset( "SELECT p.*,f.Name,f.Vorname,f.KennNummer FROM Protokoll p INNER JOIN Fluechtlinge f ON f.id=p.Fluechtling WHERE Bereich IS NULL ORDER BY Fluechtling,BenutzerName,Datum" ) ) {
                                while( !rSel.Eof ) {
                                    
                                    // ben holds the Fluechtling id and is compared with altId to
                                    // detect a new group.
                                    ben = rSel.GetInt( "Fluechtling" );
                                    zeit = rSel.GetDate( "Datum" );
                                    var neuBen = rSel.GetStr( "BenutzerName" );
                                    var neuBenId = rSel.GetIntNull( "Benutzer" );
                                    // The title text is 'Name, Vorname (KennNummer)'; for example,
                                    // X, Y and 12 give 'X, Y (12)'.
                                    mainTitel = $"{rSel.GetStr( "Name" )}, {rSel.GetStr( "Vorname" )} ({rSel.GetStr( "KennNummer" )})";
                                    var aenderung = new Aenderung {
                                        AlterWert = rSel.GetString( "Wert_Alt" ),
                                        NeuerWert = rSel.GetString( "Wert_Neu" ),
                                        FeldName = rSel.GetString( "Feld" )
                                    };

                                    // Änderung übernehmen
                                    if ( neuBen != altBen || zeit.Subtract( lastZeit ).Days != 0 || ben != altId ) {

                                        // A group ends when the user name or the Fluechtling
                                        // changes, or when TimeSpan.Days of the gap to the group's
                                        // first time is non-zero. Days counts whole 24-hour spans:
                                        // 08:00 and 18:00 on the same day stay together, and 08:00
                                        // followed by 07:00 the next day (23 hours) also stays
                                        // together, while 08:00 the next day starts a new group.
                                        if ( aen.Count > 0 ) {
                                            cIns.SetParam( 0, lastZeit );
                                            cIns.SetParam( 1, benId );
                                            cIns.SetParam( 2, altBen );
                                            cIns.SetParam( 3, altId );
                                            cIns.SetParam( 4, altMainTitel );
                                            cIns.SetParam( 5, TProtokoll.PackAenderungen( aen ) );
                                            cIns.Execute();
                                        }

                                        // The group's key values come from its first row; lastZeit
                                        // is not moved forward by later rows of the group.
                                        altBen = neuBen;
                                        lastZeit = zeit;
                                        altId = ben;
                                        altMainTitel = mainTitel;
                                        benId = neuBenId;
                                        aen.Clear();
                                    }

                                    // Added after the possible flush, so this row belongs to the
                                    // group it just opened or continued.
                                    aen.Add( aenderung );
                                    rSel.MoveNext();
                                }
                            }

                            // Writes the last group, which the loop leaves pending. With no input
                            // rows, aen is empty and nothing is written.
                            if ( aen.Count > 0 ) {
                                cIns.SetParam( 0, lastZeit );
                                cIns.SetParam( 1, benId );
                                cIns.SetParam( 2, altBen );
                                cIns.SetParam( 3, altId );
                                cIns.SetParam( 4, altMainTitel );
                                cIns.SetParam( 5, TProtokoll.PackAenderungen( aen ) );
                                cIns.Execute();
                            }
                        }

                        // Removes all old-format rows, including those skipped by the inner join,
                        // so it must stay after the insert loop.
                        db.Execute( "DELETE FROM Protokoll WHERE Bereich IS NULL" );

                    }
                    // The index, the trigger and the four columns of the old layout go after the
                    // conversion, whose SELECT still reads Fluechtling, Feld and the two value
                    // columns.
                    upd.DropIndexIfExists( "IDX_Protokoll" );
                    upd.DropTriggerIfExists( "T_Protokoll" );

                    upd.DropFieldIfExists( "Protokoll", "Fluechtling" );
                    upd.DropFieldIfExists( "Protokoll", "Feld" );
                    upd.DropFieldIfExists( "Protokoll", "Wert_Alt" );
                    upd.DropFieldIfExists( "Protokoll", "Wert_Neu" );

                    // Seven fee columns are dropped in one statement, guarded only by
                    // GrundGebuehr.
                    if ( db.GibtFeld( "Unterkuenfte", "GrundGebuehr" ) ) {
                        db.Execute( "ALTER TABLE Unterkuenfte DROP GrundGebuehr, DROP VerbrauchsGebuehr, DROP Grundmiete, DROP NK_Betriebskosten, DROP NK_Heizkosten, DROP NK_Strom, DROP S_Kaution" );
                    }

                    upd.NachtraeglichTabelleAendern( "Antraege", "Archiviert", "Boolean" );

                    upd.NachtraeglichTabelleAendern( "Dokumente", "Unterkunft", "Referenz", null, false, "REFERENCES Unterkuenfte(id) ON DELETE CASCADE" );

                    CopyRecht( db, Berechtigung.AendereUnterkuenfte, Berechtigung.UebergebeDokument );

                    upd.NachtraeglichTabelleAendern( "Formulare", "cOriginal", "Memo" );
                    upd.NachtraeglichTabelleAendern( "Formulare", "cBearbeitet", "Memo" );

                    // Renames rows that carry the earlier spelling of this field name. Once
                    // renamed, no row matches, and rerunning changes nothing.
                    db.Execute( "UPDATE DynamikFelder SET Name='Nebenkostenvorauszahlung' WHERE Name='Vebenkostenvorauszahlung'" );

                    CopyRecht( db, Berechtigung.AendereFinanzen, Berechtigung.AendereUnterbringungen );
                    CopyRecht( db, Berechtigung.Privilegien, Berechtigung.Eingreiffen );

                    upd.NachtraeglichTabelleAendern( "Finanzen", "Kategorie", "Text" );
                    upd.NachtraeglichTabelleAendern( "WerteListen", "Schluessel", "Text" );
                    upd.NachtraeglichTabelleAendern( "VersandAuftraege", "DatumPattern", "Text" );



                    // Betreuer moves from a single column of Fluechtlinge into its own table.
                    // Commit(true) comes before the INSERT into that table, and the column is
                    // dropped only afterwards.
                    upd.CreateTableIfNotExists( "Betreuer" );
                    if( db.GibtFeld( "Fluechtlinge", "Betreuer" ) ) {
                        db.Commit( true );
                        db.Execute( "INSERT INTO Betreuer (Fluechtling,Person) SELECT id,Betreuer FROM Fluechtlinge WHERE Betreuer IS NOT NULL" );
                    }
                    upd.DropFieldIfExists( "Fluechtlinge", "Betreuer" );
                    upd.NachtraeglichTabelleAendern( "Betreuer", "Ende", "DatumWert" );
                    upd.NachtraeglichTabelleAendern( "Betreuer", "Info", "Text" );

                    // When the rule of the Person foreign key is not CASCADE, that key is dropped
                    // and re-added with ON DELETE CASCADE, so deleting a person removes their
                    // Betreuer rows.
                    if( upd.GetContraintRules( "Betreuer", "'FOREIGN KEY'", true, "Person" ) != "CASCADE" ) {
                        upd.DropForeignWithFieldsIfExists( "Betreuer", "Person" );
                        db.Execute( "ALTER TABLE Betreuer ADD CONSTRAINT FK_BETREUER FOREIGN KEY(Person) REFERENCES Personen(id) ON DELETE CASCADE" );
                    }

                    
                    upd.CreateTableIfNotExists( "VersandAuftraege" );
                    // When a recipient is set, the global BListe_ settings become VersandAuftraege
                    // row 1. Clearing them afterwards, BListe_Empfaenger included, keeps this
                    // block from inserting id 1 again. FMT_BelegungsListe is read here and removed
                    // later along with the other FMT_ entries.
                    if( !string.IsNullOrWhiteSpace( DBTools.Cfg.GetTorbetroEnv( "BListe_Empfaenger" ) ) ) {
                        db.Execute( "INSERT INTO VersandAuftraege(id,Titel,WochenTag,Stunde,Empfaenger,Betreff,Anschreiben,LastSend,Opts) VALUES (1,'Belegungsliste',{I},{I},{SQ},{SQ},{SQ},{D},{SQ})",
                            DBTools.Cfg.GetTorbetroEnvInt( "BListe_WochenTag" ),
                            DBTools.Cfg.GetTorbetroEnvInt( "BListe_Stunde" ),
                            DBTools.Cfg.GetTorbetroEnv( "BListe_Empfaenger" ),
                            DBTools.Cfg.GetTorbetroEnv( "BListe_Betreff" ),
                            DBTools.Cfg.GetTorbetroEnv( "BListe_Anschreiben" ),
                            Tools.GetDateNull( DBTools.Cfg.GetTorbetroEnv( "BListe_LastSend" ) ),
                            DBTools.Cfg.GetTorbetroEnv( "FMT_BelegungsListe" )
                        );
                        DBTools.Cfg.SetTorbetroEnv( "BListe_WochenTag", "" );
                        DBTools.Cfg.SetTorbetroEnv( "BListe_Stunde", "" );
                        DBTools.Cfg.SetTorbetroEnv( "BListe_Empfaenger", "" );
                        DBTools.Cfg.SetTorbetroEnv( "BListe_Anschreiben", "" );
                        DBTools.Cfg.SetTorbetroEnv( "BListe_Betreff", "" );
                        DBTools.Cfg.SetTorbetroEnv( "BListe_LastSend", "" );
                    }

                    CopyRecht( db, Berechtigung.UnterkunftNutzenAendern, Berechtigung.AnzeigeFinanzen );
                    CopyRecht( db, Berechtigung.EditFileNames, Berechtigung.AnzeigeDokumente );
                    CopyRecht( db, Berechtigung.DokumenteLoeschen, Berechtigung.EditFileNames );

                    upd.NachtraeglichTabelleAendern( "Protokoll", "Datum", "Zeitpunkt" );

                    CopyRecht( db, Berechtigung.BelegungsBearbeitung, Berechtigung.AnzeigeFinanzen );

                    upd.NachtraeglichTabelleAendern( "Formulare", "Kategorie", "Text" );
                    upd.NachtraeglichTabelleAendern( "ImportDefinitionen", "Trenner", "Enum" );
                    upd.NachtraeglichTabelleAendern( "ImportDefinitionen", "Quote", "Enum" );
                    upd.NachtraeglichTabelleAendern( "ImportDefinitionen", "Vorschub", "Enum" );
                    upd.NachtraeglichTabelleAendern( "ImportDefinitionen", "UTF8", "Boolean" );
                    upd.NachtraeglichTabelleAendern( "Unterkuenfte", "inaktiv", "Boolean" );

                    // AendereAntraege is seeded from AendereUnterkuenfte in the same pass that
                    // adds the Unterkunft reference.
                    if ( upd.NachtraeglichTabelleAendern( "Antraege", "Unterkunft", "Referenz", null, false, "REFERENCES Unterkuenfte(id) ON DELETE CASCADE" ) ) {
                        CopyRecht( db, Berechtigung.AendereAntraege, Berechtigung.AendereUnterkuenfte );
                    }

                    if ( upd.CreateTableIfNotExists( "Status" ) ) {
                        CopyRecht( db, Berechtigung.DatenAmtAendern, Berechtigung.AnzeigeFinanzen );
                    }

                    // Both columns must exist. The Status row reuses the person's id as its own id
                    // and is written when either value is set.
                    if ( db.GibtFeld( "Fluechtlinge", "Status" ) && db.GibtFeld( "Fluechtlinge", "StatusSeit" ) ) {
                        db.Execute( "INSERT INTO Status (id,Fluechtling,Status,DatumVon) SELECT id,id,Status,StatusSeit FROM Fluechtlinge WHERE Status IS NOT NULL OR StatusSeit IS NOT NULL" );
                    }
                    // Drops both old columns after the copy above. On a rerun neither column
                    // exists, so the guarded INSERT is skipped too.
                    upd.DropFieldIfExists( "Fluechtlinge", "Status", "StatusSeit" );


                    upd.DropFieldIfExists( "Formulare", "Platzhalter" );

                    upd.CreateTableIfNotExists( "ImportDefinitionen" );

                    if ( upd.NachtraeglichTabelleAendern( "Formulare", "Sichtbar", "Boolean" ) ) {
                        // Existing forms become visible (1) once, when the helper returns true for
                        // Sichtbar.
                        db.Execute( "UPDATE Formulare SET Sichtbar=1" );
                    }


                    upd.NachtraeglichTabelleAendern( "DruckJobs", "ArchivZiel", "Referenz", null, false, "REFERENCES Fluechtlinge(id) ON DELETE CASCADE" );
                    upd.NachtraeglichTabelleAendern( "Antraege", "Privat", "Boolean" );

                    if ( upd.NachtraeglichTabelleAendern( "Gespraeche", "Privat", "Boolean" ) ) {
                        // A primary key on id is added in the same pass as the Privat column.
                        db.Execute( "ALTER TABLE Gespraeche ADD PRIMARY KEY(id)" );
                    }

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2019.7.110 von Aeneas/FluV

                    CopyRecht( db, Berechtigung.AendereWarnungen, Berechtigung.AendereKosten );
                    CopyRecht( db, Berechtigung.AendereBuchungen, Berechtigung.AnzeigeBuchungen );

                    upd.NachtraeglichTabelleAendern( "MaterialArten", "PruefArt", "Text" );
                    upd.NachtraeglichTabelleAendern( "Dokumente", "Kategorie", "Text" );
                    upd.NachtraeglichTabelleAendern( "Formulare", "DokKategorie", "Text" );

                    CopyRecht( db, Berechtigung.BeantragenSichten, Berechtigung.BeantragenKosten );


                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2019.7.118 von Aeneas/FluV

                    CopyRecht( db, Berechtigung.AendereSichtKosten, Berechtigung.AendereKosten );

                    upd.NachtraeglichTabelleAendern( "Fluechtlinge", "DebitorKennung", "Text" );
                    upd.NachtraeglichTabelleAendern( "VersandAuftraege", "StaatenZaehlung", "Boolean" );
                    upd.NachtraeglichTabelleAendern( "Kurse", "Material", "GrossText" );

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2019.7.119 von Aeneas/FluV

                    CopyRecht( db, Berechtigung.BelegungsLesen, Berechtigung.AendereUnterkuenfte );
                    CopyRecht( db, Berechtigung.NeueUnterkuenfte, Berechtigung.AendereUnterkuenfte );
                    upd.NachtraeglichTabelleAendern( "Gespraeche", "Kategorie", "Text" );
                    upd.NachtraeglichTabelleAendern( "UnterkunftProtokoll", "Kategorie", "Text" );
                    if( upd.NachtraeglichTabelleAendern( "UnterkunftProtokoll", "VerfasserName", "Text" ) ) {
                        // VerfasserName is filled from the author's Name and Vorname; for example,
                        // X and Y give 'X, Y'. Only empty names with a set Verfasser are touched.
                        db.Execute( "UPDATE UnterkunftProtokoll up SET VerfasserName=(SELECT Name || ', ' || Vorname FROM Personen where id=up.Verfasser) WHERE VerfasserName IS NULL AND Verfasser IS NOT NULL" );
                    }
                    if( upd.NachtraeglichTabelleAendern( "Gespraeche", "VerfasserName", "Text" ) ) {
                        db.Execute( "UPDATE Gespraeche up SET VerfasserName=(SELECT Name || ', ' || Vorname FROM Personen where id=up.Verfasser) WHERE VerfasserName IS NULL AND Verfasser IS NOT NULL" );
                    }

                    upd.NachtraeglichTabelleAendern( "MaterialArten", "Betreuer", "Referenz", null, false, "REFERENCES Personen(id) ON DELETE SET NULL" );
                    upd.NachtraeglichTabelleAendern( "MaterialArten", "HinweisAm", "DatumWert" );

                    CopyRecht( db, Berechtigung.BelegungsErgänzung, Berechtigung.AnzeigeBelegung );
                    CopyRecht( db, Berechtigung.AdminDebug, Berechtigung.Zugang );
                    CopyRecht( db, Berechtigung.GrundlagenAendern, Berechtigung.Zugang );
                    upd.NachtraeglichTabelleAendern( "Dokumente", "Krankenschein", "Referenz", null, false, "REFERENCES Krankenscheine(id) ON DELETE SET NULL" );
                    upd.NachtraeglichTabelleAendern( "Dokumente", "Gespraech", "Referenz", null, false, "REFERENCES Gespraeche(id) ON DELETE SET NULL" );
                    upd.NachtraeglichTabelleAendern( "Dokumente", "Arbeit", "Referenz", null, false, "REFERENCES Arbeit(id) ON DELETE SET NULL" );

                    upd.NachtraeglichTabelleAendern( "DynamikDaten", "Wert", "GrossText" );

                    upd.NachtraeglichTabelleAendern( "Unterkuenfte", "MietEnde", "DatumWert" );
                    upd.NachtraeglichTabelleAendern( "Unterkuenfte", "Eignung", "Text" );
                    upd.NachtraeglichTabelleAendern( "UnterkunftRaeume", "Eignung", "Text" );

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2020.7.157 von Aeneas/FluV

                    upd.CreateTableIfNotExists( "GebuehrenOrdnungen" );
                    upd.CreateTableIfNotExists( "BescheidPositionen" );
                    // Adds the link from BescheidPositionen to a GebuehrenOrdnungen row, plus a
                    // default for existing positions. RenewTrans follows the ALTER before the new
                    // columns are read or written.
                    if( !db.GibtFeld( "BescheidPositionen", "GebOrdnung" ) ) {
                        db.Execute( "ALTER TABLE BescheidPositionen ADD GebOrdnung Referenz REFERENCES GebuehrenOrdnungen(id) ON DELETE CASCADE "
                            + ",ADD Status Text "
                            + ",ADD MaxAlter Zahl "
                            + ",ADD FamVorstand Boolean "
                            + ",ADD Berechnung Enum" );

                        upd.RenewTrans();
                        // Picks the row with the earliest GueltigAb, with rows lacking GueltigAb
                        // first. The first argument 0 is the value the check below treats as no
                        // row found.
                        var dId = db.DoSQL( 0, "SELECT id FROM GebuehrenOrdnungen ORDER BY GueltigAb NULLS FIRST" );
                        // With an empty table, a row named Standard is created; its Monat30 comes
                        // from the BESCHEID30TAGE user setting, or 0 when none is stored. With a
                        // non-empty table, no row is added and the Bookmark of the first row read
                        // is used.
                        if ( dId == 0 ) {
                            using ( var rSet = db.OpenRecordset( "SELECT * FROM GebuehrenOrdnungen" ) ) {
                                if ( rSet.Eof ) {
                                    rSet.AddNew();
                                    rSet.SetField( "Name", "Standard" );
                                    rSet.SetField( "Monat30", Tools.GetInt( db.DoSQL( "0", "SELECT WERT FROM UserEnvironment where Name='BESCHEID30TAGE' AND Wert IS NOT NULL" ) ) );
                                    rSet.Update();
                                }
                                dId = rSet.Bookmark;
                            }
                        }
                        // All positions without an order get dId, and the BESCHEID30TAGE setting
                        // is then deleted.
                        db.Execute( "UPDATE BescheidPositionen SET GebOrdnung={I} WHERE GebOrdnung IS NULL", dId );
                        db.Execute( "DELETE FROM UserEnvironment where Name='BESCHEID30TAGE'" );
                    }

                    upd.NachtraeglichTabelleAendern( "Unterkuenfte", "GemFlaeche", "Gleitkomma" );
                    upd.NachtraeglichTabelleAendern( "UnterkunftWohneinheiten", "GemFlaeche", "Gleitkomma" );

                    upd.CreateTableIfNotExists( "FamilienMitglied" );
                    // Each Fluechtling with a non-blank Familie becomes a member row with a
                    // Random() id. Oberhaupt is -1 when Familie equals the person's own
                    // KennNummer, otherwise 0. Example: KennNummer 7 with Familie 7 gives -1, and
                    // Familie 7 on another person gives 0.
                    if( db.GibtFeld( "Fluechtlinge", "Familie" ) ) {
                        db.Execute( @"INSERT INTO FamilienMitglied (id,Fluechtling,Familie,Oberhaupt)
SELECT
    Random(),
    id as Fluechtling,
    Familie,
    CASE WHEN Familie=KennNummer THEN -1 ELSE 0 END AS Oberhaupt
FROM Fluechtlinge 
WHERE Familie IS NOT null
AND Trim(Familie)<>''" );
                    }
                    upd.DropFieldIfExists( "Fluechtlinge", "Familie" );

                    CopyRecht( db, Berechtigung.AnzeigeKosten, Berechtigung.AendereBuchungen );

                    // Alle ab hier sind wroteOnce-Meldungen außerhalb der Entwicklerliste

                    upd.NachtraeglichTabelleAendern( "Dokumente", "Antrag", "Referenz", null, false, "REFERENCES Antraege(id) ON DELETE SET NULL" );

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2020.7.158 von Aeneas/FluV

                    upd.NachtraeglichTabelleAendern( "SollStellungen", "Faellig", "DatumWert" );

                    upd.NachtraeglichTabelleAendern( "UnterkunftWohneinheiten", "Art", "Text" );
                    upd.NachtraeglichTabelleAendern( "UnterkunftRaeume", "Art", "Text" );

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2021.7.187 von Aeneas/FluV
                    upd.NachtraeglichTabelleAendern( "Dokumente", "Label", "Text" );
                    upd.NachtraeglichTabelleAendern( "Gespraeche", "Label", "Text" );
                    upd.NachtraeglichTabelleAendern( "UnterkunftProtokoll", "Label", "Text" );
                    upd.NachtraeglichTabelleAendern( "Personen", "Label", "Text" );

                    CopyRecht( db, Berechtigung.DatenAmtKopfEdit, Berechtigung.AendereKosten );

                    upd.NachtraeglichTabelleAendern( "Krankenscheine", "Sachbearbeiter", "Referenz", null, false, "REFERENCES Personen(id) ON DELETE SET NULL" );
                    if( upd.NachtraeglichTabelleAendern( "Krankenscheine", "Typ", "Enum" ) ) {
                        db.Execute( "UPDATE Krankenscheine SET Typ=1 WHERE Typ IS NULL" );
                    }
                    upd.NachtraeglichTabelleAendern( "Dokumente", "Widerspruch", "Referenz", null, false, "REFERENCES Widersprueche(id) ON DELETE SET NULL" );
                    CopyRecht( db, Berechtigung.InfoGalleryFix, Berechtigung.AendereBuchungen );

                    upd.NachtraeglichTabelleAendern( "Protokoll", "BData", "Memo" ); // Neu erste Version 2021.8.190
                    upd.NachtraeglichTabelleAendern( "Personen", "DokManToken", "Text" );
                    upd.NachtraeglichTabelleAendern( "Personen", "Sperre", "ZeitPunkt" );
                    upd.NachtraeglichTabelleAendern( "Personen", "ErrCount", "Zahl" );

                    upd.NachtraeglichTabelleAendern( "UnterkunftRaeume", "BettenAdd", "Zahl" );
                    upd.NachtraeglichTabelleAendern( "Personen", "Note18", "Boolean" );
                    upd.NachtraeglichTabelleAendern( "BescheidPositionen", "KostenTraeger", "Text" );
                    if( upd.NachtraeglichTabelleAendern( "Dokumente", "ErstellerRef", "Referenz", null, false, "REFERENCES Personen(id) ON DELETE SET NULL" ) ) {
                        db.Execute( "UPDATE Dokumente d SET ErstellerRef=(SELECT id FROM Personen WHERE Name||', '||Vorname = d.Ersteller) WHERE ErstellerRef IS NULL" );
                    }
                    upd.NachtraeglichTabelleAendern( "BescheidPositionen", "Familie", "Enum" );

                    // Kostenträger Tabelle mit Kostenträger Umsetzung
                    if( upd.CreateTableIfNotExists( "KostenTraeger" ) ) {
                        CopyRecht( db, Berechtigung.UebergebeKostenTraeger, Berechtigung.AnzeigeFinanzen );
                    }
                    // Same pattern as Status and Titel: the new row reuses the person's id, and
                    // the column is dropped afterwards, so the INSERT cannot run twice.
                    if( db.GibtFeld( "Fluechtlinge", "KostenTraeger" ) ) {
                        db.Execute( "INSERT INTO KostenTraeger (id,Fluechtling,KostenTraeger) SELECT id,id,KostenTraeger FROM Fluechtlinge WHERE KostenTraeger IS NOT NULL" );
                    }
                    upd.DropFieldIfExists( "Fluechtlinge", "KostenTraeger" );
                    // Ende Kostenträger Umsetzung

                    if( upd.NachtraeglichTabelleAendern( "WerteListen", "Sichtbar", "Boolean" ) ) {
                        // Sets every existing list to visible (-1), once.
                        db.Execute( "UPDATE WerteListen SET Sichtbar = -1" );
                    }

                    // Here and for Personen and Fluechtlinge below, an Anrede of 'Herr' maps to
                    // 'm' and any other non-null Anrede to 'w'; null stays null. Anrede is dropped
                    // after the copy.
                    if( upd.NachtraeglichTabelleAendern( "Adressen", "Geschlecht", "Text" ) ) {
                        db.Execute( "UPDATE Adressen SET Geschlecht=(CASE Anrede WHEN 'Herr' THEN 'm' ELSE 'w' END) WHERE Anrede IS NOT NULL" );
                    }
                    upd.DropFieldIfExists( "Adressen", "Anrede" );

                    if( upd.NachtraeglichTabelleAendern( "Personen", "Geschlecht", "Text" ) ) {
                        db.Execute( "UPDATE Personen SET Geschlecht=(CASE Anrede WHEN 'Herr' THEN 'm' ELSE 'w' END) WHERE Anrede IS NOT NULL" );
                    }
                    upd.DropFieldIfExists( "Personen", "Anrede" );

                    if( upd.NachtraeglichTabelleAendern( "Fluechtlinge", "Geschlecht", "Text" ) ) {
                        db.Execute( "UPDATE Fluechtlinge SET Geschlecht=(CASE Anrede WHEN 'Herr' THEN 'm' ELSE 'w' END) WHERE Anrede IS NOT NULL" );
                    }
                    upd.DropFieldIfExists( "Fluechtlinge", "Anrede" );

                    upd.NachtraeglichTabelleAendern( "Antraege", "Gespraech", "Referenz", null, false, "REFERENCES Gespraeche(id) ON DELETE SET NULL" );

                    upd.NachtraeglichTabelleAendern( "BescheidPositionen", "FamPos", "Zahl" );
                    upd.NachtraeglichTabelleAendern( "SollStellungen", "BescheidDatum", "DatumWert" );

                    CopyRecht( db, Berechtigung.AendereKopfDaten, Berechtigung.AnzeigeKosten );
                    upd.NachtraeglichTabelleAendern( "Unterkuenfte", "privat", "Boolean" );

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2021.9.199 von Aeneas/FluV

                    upd.NachtraeglichTabelleAendern( "Antraege", "InBearbeitung", "Boolean" );
                    CopyRecht( db, Berechtigung.AnzeigeFormulare, Berechtigung.AendereFinanzen );
                    upd.NachtraeglichTabelleAendern( "BescheidPositionen", "Betriebskosten", "Text" );
                    upd.NachtraeglichTabelleAendern( "VersandAuftraege", "RaumSortierung", "Boolean" );

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2021.9.202 von Aeneas/FluV
                    upd.CreateTableIfNotExists( "Rollen" );
                    upd.CreateTableIfNotExists( "RollenRechte" );
                    upd.CreateTableIfNotExists( "RollenLabel" );
                    upd.CreateTableIfNotExists( "PersonenRollen" );

                    // Moves from per-person rights to roles, but only while Rollen is empty.
                    // Person id 0 holds global restrictions: if it has any right with Wert>0,
                    // these become role 1. Row 0 is then deleted. Every remaining person gets a
                    // role with the same id, their rights and labels are copied under that id, and
                    // a PersonenRollen row links them to it.
                    if ( db.GibtTabelle( "PersonenRechte" ) && db.DoSQL( 0, "SELECT COUNT(*) FROM Rollen" ) == 0 ) {
                        if ( db.DoSQL( 0, "SELECT COUNT(*) FROM PersonenRechte WHERE Person=0 AND Wert>0" ) > 0 ) { //Test ob Restriktionen bestehen
                            db.Execute( "INSERT INTO Rollen (id,Name,Beschreibung) VALUES (1,'Globale Beschränkung','Globale Einschränkungen')" );
                            db.Execute( "INSERT INTO RollenRechte (Rolle,Recht,Wert) SELECT 1,Recht,Wert FROM PersonenRechte WHERE Person=0" );
                        }
                        db.Execute( "DELETE FROM Personen WHERE id=0" );
                        db.Execute( "INSERT INTO Rollen (id,Name,Beschreibung) SELECT id,'R_' || Concat(Vorname || ' ' , Name),'Verschobene Einzelberechtigungen von ' || Concat(Vorname || ' ' , Name) FROM Personen" );
                        db.Execute( "INSERT INTO RollenRechte (Rolle,Recht,Wert) SELECT Person,Recht,Wert FROM PersonenRechte" );
                        if ( db.GibtTabelle( "PersonenLabel" ) ) {
                            db.Execute( "INSERT INTO RollenLabel (Rolle,Label) SELECT Person,Label FROM PersonenLabel" );
                        }
                        db.Execute( "INSERT INTO PersonenRollen(Person,Rolle) SELECT id,id FROM Personen" );
                        upd.RenewTrans();
                    }
                    // Ping
                    db.DoSQL( 0, "SELECT COUNT(*) FROM RDB$DATABASE" );
                    // Dropped after the migration, so later CopyRecht calls only find
                    // RollenRechte.
                    upd.DropTableIfExists( "PersonenRechte", false );
                    upd.DropTableIfExists( "PersonenLabel", false );

                    // Aufenthaltstitel -> Titel
                    // Für Titel als eigene Tabelle
                    if ( upd.CreateTableIfNotExists( "Titel" ) ) {
                        // Rights for the new table are seeded from DatenAmtAendern.
                        CopyRecht( db, Berechtigung.AendereTitel, Berechtigung.DatenAmtAendern );
                    }
                    if ( db.GibtFeld( "Fluechtlinge", "AufenthaltsTitel" ) ) {
                        db.Execute( "INSERT INTO Titel (id,Fluechtling,Titel) SELECT id,id,AufenthaltsTitel FROM Fluechtlinge WHERE AufenthaltsTitel IS NOT NULL" );
                    }
                    upd.DropFieldIfExists( "Fluechtlinge", "AufenthaltsTitel" );

                    upd.NachtraeglichTabelleAendern( "BescheidPositionen", "GebStatus", "Text" );


                    CopyRecht( db, Berechtigung.PassStatusEdit, Berechtigung.AnzeigeAdmin );

                    // CreateIdTrigger runs only when UnterkunftEtagen was created in this pass.
                    if( upd.CreateTableIfNotExists( "UnterkunftEtagen" ) ) {
                        db.CreateIdTrigger();
                    }

                    CopyRecht( db, Berechtigung.BelegungsKopf, Berechtigung.AendereUnterbringungen );



                    // Converts a text Etage into a reference to UnterkunftEtagen. A temporary
                    // iEtage column gets the id of one floor row per distinct Etage and
                    // Unterkunft, the text column is dropped, and Etage is re-added as a reference
                    // and filled from iEtage. Example: rooms of one Unterkunft with Etage 'EG',
                    // 'EG' and '1' yield two floor rows. ReloadMetaData runs between dropping
                    // Etage and re-adding it under the same name.
                    if ( db.FieldDomain( "UnterkunftRaeume", "Etage" ) != "REFERENZ" ) {
                        upd.AenderungsMarkierung();
                        upd.NachtraeglichTabelleAendern( "UnterkunftRaeume", "iEtage", "Referenz" );
                        db.Execute( "INSERT INTO UnterkunftEtagen (Name,Unterkunft) SELECT DISTINCT Etage,Unterkunft FROM UnterkunftRaeume ur WHERE etage IS NOT NULL AND NOT EXISTS( SELECT * FROM UnterkunftEtagen WHERE Unterkunft=ur.Unterkunft AND Name=ur.Etage)" );
                        db.Execute( "UPDATE UnterkunftRaeume ur SET iEtage=(SELECT id FROM UnterkunftEtagen WHERE Name=ur.Etage AND Unterkunft=ur.Unterkunft) WHERE Etage IS NOT NULL" );
                        upd.DropFieldIfExists("UnterkunftRaeume","Etage");
                        db.ReloadMetaData();
                        upd.NachtraeglichTabelleAendern( "UnterkunftRaeume", "Etage", "Referenz", null, false, "REFERENCES UnterkunftEtagen(id) ON DELETE CASCADE" );
                        db.Execute( "UPDATE UnterkunftRaeume SET Etage=iEtage WHERE iEtage IS NOT NULL" );
                        upd.DropFieldIfExists( "UnterkunftRaeume", "iEtage" );
                    }

                    upd.NachtraeglichTabelleAendern( "UnterkunftRaeume", "PlanX", "Gleitkomma" );
                    upd.NachtraeglichTabelleAendern( "UnterkunftRaeume", "PlanY", "Gleitkomma" );

                    // Alle außerhalb Entwicklung

                    upd.SetDeleteRule( "UnterkunftRaeume", "Etage", "SET NULL" );
                    upd.SetDeleteRule( "UnterkunftRaeume", "WohnEinheit", "SET NULL" );

                    upd.SetDeleteRule( "VersandAuftraege", "Formular", "CASCADE" );

                    // Login is filled from EMail once, after RenewTrans, and made a visible column
                    // for the user area.
                    if ( upd.NachtraeglichTabelleAendern( "Personen", "Login", "Text", null, false, null, true ) ) {
                        upd.RenewTrans();
                        db.Execute( "UPDATE Personen SET Login=EMail" );
                        SpalteSichtbar( db, DynBereiche.BenutzerUser, "Login" );
                    }

                    upd.NachtraeglichTabelleAendern( "VersandAuftraege", "Person", "Referenz", null, false, "REFERENCES Personen(id) ON DELETE CASCADE ON UPDATE CASCADE" );

                    upd.NachtraeglichTabelleAendern( "VersandAuftraege", "PersonenListe", "Boolean" );

                    if ( upd.NachtraeglichTabelleAendern( "GebuehrenOrdnungen", "GF_Betten", "Boolean" ) ) {
                        // SpalteSichtbar adds the new column to the stored visible-column lists,
                        // again only in the pass where the helper returns true.
                        SpalteSichtbar( db, DynBereiche.Gebuehren, "Gemeinfläche nach Betten" );
                    }

                    if( upd.NachtraeglichTabelleAendern( "BescheidPositionen", "FremdKassenzeichen", "Text" ) ) {
                        SpalteSichtbar( db, DynBereiche.Bescheide, "Kassenzeichen" );
                    }

                    if( upd.CreateTableIfNotExists( "GebStatus" ) ) {
                        CopyRecht( db, Berechtigung.AendereGebStatus, Berechtigung.DatenAmtAendern );
                    }
                    if( db.GibtFeld( "Fluechtlinge", "GebStatus" ) ) {
                        db.Execute( "INSERT INTO GebStatus (id,Fluechtling,GebStatus) SELECT id,id,GebStatus FROM Fluechtlinge WHERE GebStatus IS NOT NULL" );
                    }
                    upd.DropField( "Fluechtlinge", true, "GebStatus" );

                    upd.NachtraeglichTabelleAendern( "Gespraeche", "Erstellt", "DatumWert" );
                    upd.NachtraeglichTabelleAendern( "UnterkunftProtokoll", "Erstellt", "DatumWert" );

                    upd.NachtraeglichTabelleAendern( "Dokumente", "FKurs", "Referenz", null, false, "REFERENCES FluechtlingKurse(id) ON DELETE SET NULL ON UPDATE CASCADE" );

                    if ( upd.NachtraeglichTabelleAendern( "Personen", "NoteStatus", "Boolean" ) ) {
                        SpalteSichtbar( db, DynBereiche.BenutzerUser, "Vorlage Status" );
                    }

                    upd.NachtraeglichTabelleAendern( "VersandAuftraege", "LeereRaeume", "Boolean" );

                    upd.NachtraeglichTabelleAendern( "SollStellungen", "StornoVon", "Referenz", null, false, "REFERENCES SollStellungen(id) ON DELETE SET NULL ON UPDATE CASCADE" );


                    CopyRecht( db, Berechtigung.ButtonPass, Berechtigung.AendereUnterbringungen );

                    if( upd.NachtraeglichTabelleAendern( "Fluechtlinge", "Marker", "Boolean" ) ) {
                        SpalteSichtbar( db, DynBereiche.Fluechtling, "Marker" );
                        SpalteSichtbar( db, DynBereiche.Finanzen, "Differenz" );
                    }

                    if( upd.NachtraeglichTabelleAendern( "GebuehrenOrdnungen", "GF_Freie", "Boolean" ) ) {
                        SpalteSichtbar( db, DynBereiche.Gebuehren, "Freie Räume als Gemeinfläche" );
                    }

                    if( upd.NachtraeglichTabelleAendern( "Unterkuenfte", "Ueberlassung", "Text" ) ) {
                        SpalteSichtbar( db, DynBereiche.Unterkunft, "Überlassung" );
                    }
                    if ( upd.NachtraeglichTabelleAendern( "Unterkuenfte", "AnbieterArt", "Text" ) ) {
                        SpalteSichtbar( db, DynBereiche.Unterkunft, "Anbieter-Art" );
                    }
                    if ( upd.NachtraeglichTabelleAendern( "Unterkuenfte", "GemeindeSchluessel", "Text" ) ) {
                        SpalteSichtbar( db, DynBereiche.Unterkunft, "Gemeindeschlüssel" );
                    }
                    upd.NachtraeglichTabelleAendern( "FamilienMitglied", "Rolle", "Enum" );

                    // Text columns become Memo columns under a new name. Only the Unterbringungen
                    // call passes recViews as true.
                    UpdateToMemo( upd, "Gespraeche", "Anmerkungen", "AnmerkungenText" );
                    UpdateToMemo( upd, "Antraege", "Anmerkungen", "AnmerkungenText" );
                    UpdateToMemo( upd, "Antraege", "Antwort", "AntwortText" );
                    UpdateToMemo( upd, "UnterkunftProtokoll", "Anmerkungen", "AnmerkungenText" );
                    UpdateToMemo( upd, "Unterbringungen", "Anmerkung", "AnmerkungText", true );

                    // Courses without a Traeger get a Traeger row named Default, created if
                    // missing, before NOT NULL is added; adding the constraint first would meet
                    // null values. The recordset's Bookmark serves as the id written into Kurse.
                    if ( db.DoSQL( 0, "SELECT COUNT(*) FROM Kurse WHERE Traeger IS NULL" ) > 0 ) {
                        using( var rTr = db.OpenRecordset( "SELECT * FROM Traeger WHERE Name='Default'" ) ) {
                            if( rTr.Eof ) {
                                rTr.AddNew();
                                rTr.SetField( "Name", "Default" );
                                rTr.Update();
                            }
                            db.Execute( "UPDATE Kurse SET Traeger={I} WHERE Traeger IS NULL", rTr.Bookmark );
                        }
                        upd.RenewTrans();
                    }
                    upd.AddNotNullConstraint( "Kurse", "Traeger" );

                    if ( upd.NachtraeglichTabelleAendern( "Unterkuenfte", "Kennung", "Text" ) ) {
                        SpalteSichtbar( db, DynBereiche.Unterkunft, "Kennung" );
                    }

                    CopyRecht( db, Berechtigung.UnterkunftStatusEdit, Berechtigung.AnzeigeFinanzen );

                    upd.NachtraeglichTabelleAendern( "VersandAuftraege", "BildHoehe", "Gleitkomma" );

                    if ( upd.NachtraeglichTabelleAendern( "Unterbringungen", "Bett", "Zahl" ) ) {
                        SpalteSichtbar( db, DynBereiche.Unterbringung, "Bett" );
                    }

                    upd.NachtraeglichTabelleAendern( "VersandAuftraege", "FreieBetten", "Boolean" );
                    if ( upd.NachtraeglichTabelleAendern( "BescheidPositionen", "RaumBelegung", "Zahl" ) ) {
                        SpalteSichtbar( db, DynBereiche.Bescheide, "Raum Belegung" );
                    }

                    if( upd.NachtraeglichTabelleAendern( "UnterkunftBetriebskosten", "MonatsWert", "Boolean" ) ) {
                        SpalteSichtbar( db, DynBereiche.uBetriebsKosten, "Monatswert" );
                    }


                    if ( upd.NachtraeglichTabelleAendern( "UnterkunftBetriebskosten", "WohnEinheit", "Referenz", null, false, "REFERENCES UnterkunftWohneinheiten(id) ON DELETE SET NULL ON UPDATE CASCADE" ) ) {
                        SpalteSichtbar( db, DynBereiche.uBetriebsKosten, "Wohneinheit" );
                    }
                    if ( upd.NachtraeglichTabelleAendern( "UnterkunftBetriebskosten", "Raum", "Referenz", null, false, "REFERENCES UnterkunftRaeume(id) ON DELETE SET NULL ON UPDATE CASCADE" ) ) {
                        SpalteSichtbar( db, DynBereiche.uBetriebsKosten, "Raum" );
                    }
                    if( upd.NachtraeglichTabelleAendern( "UnterkunftBetriebskosten", "RaumWert", "Boolean" ) ) {
                        SpalteSichtbar( db, DynBereiche.uBetriebsKosten, "Raumwert" );
                    }
                    if( upd.NachtraeglichTabelleAendern( "BescheidPositionen", "FamGroesse", "Zahl" ) ) {
                        SpalteSichtbar( db, DynBereiche.Bescheide, "Fam. Größe" );
                    }

                    if( upd.NachtraeglichTabelleAendern( "Fluechtlinge", "EMail", "Text" ) ) {
                        SpalteSichtbar( db, DynBereiche.Fluechtling, "E-Mail" );
                    }

                    upd.NachtraeglichTabelleAendern( "UserPlatzhalter", "Wert", "XText" );
                    upd.NachtraeglichTabelleAendern( "Kurse", "HerkunftsLaender", "XText" );

                    if ( upd.NachtraeglichTabelleAendern( "BescheidPositionen", "KindPos", "Zahl" ) ) {
                        SpalteSichtbar( db, DynBereiche.Bescheide, "Kind Pos." );
                    }

                    upd.DropFieldIfExists( "DruckJobs", "mData" );

                    upd.NachtraeglichTabelleAendern( "Fluechtlinge", "WarnHinweis", "GrossText" );

                    if ( upd.NachtraeglichTabelleAendern( "UserVertreter", "Gespraeche", "Boolean" ) ) {
                        upd.RenewTrans();
                        db.Execute( "UPDATE UserVertreter SET Gespraeche=-1 WHERE Gespraeche IS NULL" );
                        SpalteSichtbar( db, DynBereiche.UserVertreter, "Gespräche" );
                    }
                    if ( upd.NachtraeglichTabelleAendern( "UserVertreter", "WVorlagen", "Boolean" ) ) {
                        SpalteSichtbar( db, DynBereiche.UserVertreter, "Wiedervorlagen" );
                    }

                    // Alle außerhalb Entwicklung

                    upd.NachtraeglichTabelleAendern( "VersandAuftraege", "FileType", "Text" );

                    // The unique key over Fluechtling and Kurs is replaced by one that also
                    // includes LoeschMarker, so two rows for the same Fluechtling and Kurs can
                    // exist when their LoeschMarker values differ.
                    upd.DropUniqueConstraintWithFieldsIfExists( "FluechtlingKurse", "Fluechtling", "Kurs" );
                    upd.CreateUniqueConstraintWithFields( "FluechtlingKurse", "Fluechtling", "Kurs", "LoeschMarker" );

                    upd.NachtraeglichTabelleAendern( "CheckListInstanz", "Unterkunft", "Referenz", null, false, "REFERENCES Unterkuenfte(id) ON DELETE CASCADE ON UPDATE CASCADE" );

                    if ( upd.NachtraeglichTabelleAendern( "Adressen", "Firma", "Text" ) ) {
                        SpalteSichtbar( db, DynBereiche.Adressen, "Firma" );
                    }

                    // Every global FMT_ setting is copied to each person's UserEnvironment,
                    // overwriting an existing value of the same name, and is then removed from
                    // TorbetroEnvironment. This must stay after the VersandAuftraege transfer, which
                    // still reads FMT_BelegungsListe.
                    db.Execute( "MERGE INTO UserEnvironment ue USING ( SELECT p.id AS Person,e.Name,e.Wert FROM Personen p,TorbetroEnvironment e WHERE e.Name LIKE 'FMT_%' ) as e ON ue.Person=e.Person AND ue.Name=e.Name WHEN matched THEN UPDATE SET ue.Wert=e.Wert WHEN not matched THEN insert (Person,Name,Wert) VALUES (e.Person,e.Name,e.Wert)" );
                    db.Execute( "DELETE FROM TorbetroEnvironment WHERE Name LIKE 'FMT_%'" );

                    upd.CreateTableIfNotExists( "UnterkunftVertrag" );
                    upd.NachtraeglichTabelleAendern( "Dokumente", "Vertrag", "Referenz", null, false, "REFERENCES UnterkunftVertrag(id) ON DELETE SET NULL ON UPDATE CASCADE" );

                    CopyRecht( db, Berechtigung.AendereVertraege, Berechtigung.AnzeigeFormulare );

                    if ( upd.NachtraeglichTabelleAendern( "BescheidPositionen", "ErwPos", "Zahl" ) ) {
                        SpalteSichtbar( db, DynBereiche.Bescheide, "Erw. Pos." );
                    }
                    if ( upd.NachtraeglichTabelleAendern( "BescheidPositionen", "ErwZahl", "Zahl" ) ) {
                        SpalteSichtbar( db, DynBereiche.Bescheide, "Erw. Zahl" );
                    }

                    upd.NachtraeglichTabelleAendern( "Personen", "FirstLogin", "ZeitPunkt" );
                    upd.NachtraeglichTabelleAendern( "Personen", "LastLogin", "ZeitPunkt" );

                    upd.NachtraeglichTabelleAendern( "AntragHistorie", "Hinweis", "XText" );

                    // Gespraeche.Fluechtling moves into the link table GespraecheFluechtlinge. The
                    // final cleanup deletes Gespraeche without a link row, so this copy must come
                    // first.
                    if( db.GibtFeld( "Gespraeche", "Fluechtling" ) ) {
                        upd.CreateTableIfNotExists("GespraecheFluechtlinge");
                        db.Execute( @"INSERT INTO GespraecheFluechtlinge (Gespraech,Fluechtling) SELECT id,Fluechtling FROM Gespraeche WHERE Fluechtling IS NOT NULL" );
                        upd.RenewTrans();
                        upd.DropField( "Gespraeche", false, "Fluechtling" );
                    }


                    #region LoeschMarker in Aeneas wroteOnce Anfang
                    {
                        // Every TABLE item of the definition file whose line mentions
                        // loeschmarker, in any letter case, gets a LoeschMarker column of type
                        // Zeitpunkt.
                        foreach ( var item in upd.defFileItems ) {
                            if ( item.ItemTyp==Typ.TABLE && item.Line.ToLower().Contains( "loeschmarker" )) {
                                upd.NachtraeglichTabelleAendern( item.ItemName, "LoeschMarker", "Zeitpunkt", null, false, null, true );
                            }
                        }
                    }
                    #endregion LoeschMarker in Aeneas wroteOnce Ende

                    // Alle ab hier sind wroteOnce-Meldungen für die Revision 2020.8.162 von Aeneas/FluV

                    upd.CreateMissingStuff();

                    #region Bereich löschen bei Dynamikdaten wenn der Key nicht mehr vorhanden ist

                    // For each entry of DBObjekt.TypeTables whose area is not Keine, an existing
                    // table without a {table}_Delete trigger gets one, plus a one-off cleanup.
                    foreach ( var item in DBObjekt.TypeTables ) {
                        if ( item.Item4 == DynBereiche.Keine )  {
                            continue;
                        }
                        string tabelle = item.Item3;
                        var vlibDbType = (int) item.Item4;
                        //Delete Trigger setzen
                        if ( db.GibtTabelle( tabelle ) && !db.GibtTrigger( $"{tabelle}_Delete" ) ) {
                            upd.AenderungsMarkierung();
                            // After a row is deleted, the trigger removes the DynamikDaten of that
                            // row's id, limited to fields of this area. The DELETE after it
                            // removes rows that are already orphaned. Example: deleting id 42
                            // removes the DynamikDaten with HauptDaten 42 whose field belongs to
                            // this area.
                            db.Execute( $"CREATE TRIGGER {tabelle}_Delete FOR {tabelle}\n" +
                                $"AFTER DELETE\n" +
                                $"AS BEGIN\n" +
                                $"  DELETE FROM DynamikDaten \n" +
                                $"  WHERE HauptDaten=old.id\n" +
                                $"  AND DynamikFeld IN (SELECT ID FROM DynamikFelder WHERE Bereich={vlibDbType});\nEND" );
                            // einmalig löschen
                            db.Execute($"DELETE FROM DynamikDaten dd\n" +
                                $"WHERE DynamikFeld IN (SELECT ID FROM DynamikFelder WHERE Bereich={vlibDbType})\n" +
                                $"AND NOT EXISTS (SELECT * FROM {tabelle} WHERE id=dd.HauptDaten)" );
                        }
                    }

                    #endregion

                    // Lists every foreign key whose update rule is RESTRICT, reading the source
                    // and target fields from the index segments. Each key is dropped and
                    // re-created with ON UPDATE CASCADE. Rebuilt keys no longer match, so a rerun
                    // finds none.
                    using ( var rD = upd.db.OpenRecordset( "SELECT ref.RDB$CONSTRAINT_NAME AS ConstraintName, "
                        + "rc1.RDB$RELATION_NAME AS QuellTabelle, "
                        + "(SELECT RDB$FIELD_NAME FROM RDB$INDEX_SEGMENTS WHERE RDB$INDEX_NAME=rc1.RDB$INDEX_NAME) AS QuellFeld, "
                        + "rc2.RDB$RELATION_NAME AS ZielTabelle, "
                        + "(SELECT RDB$FIELD_NAME FROM RDB$INDEX_SEGMENTS WHERE RDB$INDEX_NAME=rc2.RDB$INDEX_NAME) AS ZielFeld, "
                        + "ref.RDB$DELETE_RULE AS DeleteRule "
                        + "FROM RDB$REF_CONSTRAINTS ref "
                        + "INNER JOIN RDB$RELATION_CONSTRAINTS rc1 ON ref.RDB$CONSTRAINT_NAME=rc1.RDB$CONSTRAINT_NAME "
                        + "INNER JOIN RDB$RELATION_CONSTRAINTS rc2 ON ref.RDB$CONST_NAME_UQ=rc2.RDB$CONSTRAINT_NAME "
                        + "WHERE ref.RDB$UPDATE_RULE='RESTRICT'" ) ) {
                        // AenderungsMarkierung is called once when at least one key is found.
                        if ( !rD.Eof ) {
                            upd.AenderungsMarkierung();
                        }
                        while ( !rD.Eof ) {
                            upd.db.Execute( "ALTER TABLE {S} DROP CONSTRAINT {S}", rD.GetStr( "QuellTabelle" ), rD.GetStr( "ConstraintName" ) );
                            // The DROP is followed by RenewTrans before the ADD, which reuses the
                            // same constraint name.
                            upd.RenewTrans();
                            // A RESTRICT delete rule is not repeated in the new key. Any other
                            // rule is kept; for example, CASCADE becomes ON DELETE CASCADE.
                            if ( rD.GetStr( "DeleteRule" ) == "RESTRICT" ) {
                                upd.db.Execute( "ALTER TABLE {S} ADD CONSTRAINT {S} FOREIGN KEY ({S}) REFERENCES {S}({S}) ON UPDATE CASCADE", rD.GetStr( "QuellTabelle" ), rD.GetStr( "ConstraintName" ), rD.GetStr( "QuellFeld" ), rD.GetStr( "ZielTabelle" ), rD.GetStr( "ZielFeld" ) );
                            } else {
                                upd.db.Execute( "ALTER TABLE {S} ADD CONSTRAINT {S} FOREIGN KEY ({S}) REFERENCES {S}({S}) ON UPDATE CASCADE ON DELETE {S}", rD.GetStr( "QuellTabelle" ), rD.GetStr( "ConstraintName" ), rD.GetStr( "QuellFeld" ), rD.GetStr( "ZielTabelle" ), rD.GetStr( "ZielFeld" ), rD.GetStr( "DeleteRule" ) );
                            }
                            rD.MoveNext();
                        }
                        rD.Close();
                    }
                    // Negative ids ersetzen
                    if ( upd.Aenderbar ) {
                        foreach ( var tab  in upd.db.TabellenNamen( true ) ) {
                            if ( upd.db.GibtFeld( tab, "id" ) ) {
                                using ( var rSd = upd.db.OpenRecordset( "SELECT id FROM {S} WHERE id<0", tab ) ) {
                                    while ( !rSd.Eof ) {
                                        rSd.SetField( "id", upd.db.GetId( tab ) );
                                        rSd.Update();
                                        rSd.MoveNext();
                                    }
                                    
                                }
                            }
                        }
                    }

                    {
                        // Sonderrolle
                        if ( upd.Aenderbar ) {
                            // GetDummyRaum and the Unterbringungen_Raum trigger are ensured first.
                            // The UPDATE that follows sets no new value, so its only effect comes
                            // from triggers on Unterbringungen.
                            upd.CreateProcedureIfNotExists( "GetDummyRaum" );
                            upd.CreateTriggerIfNotExists( "Unterbringungen_Raum" );
                            upd.db.Execute( "UPDATE Unterbringungen SET Raum=NULL WHERE Raum IS NULL" );
                        }

                    }

                    // Removes detail rows without a Fluechtling. Gespraeche are removed when no
                    // GespraecheFluechtlinge row links them, and checklist instances only when
                    // both Fluechtling and Unterkunft are null.
                    if ( upd.Aenderbar ) {
                        db.Execute("DELETE FROM FamilienMitglied WHERE Fluechtling IS NULL");
                        db.Execute("DELETE FROM Betreuer WHERE Fluechtling IS NULL");
                        db.Execute("DELETE FROM Pruefungen WHERE Fluechtling IS NULL");
                        db.Execute("DELETE FROM Bildung WHERE Fluechtling IS NULL");
                        db.Execute("DELETE FROM Sprachen WHERE Fluechtling IS NULL");
                        db.Execute("DELETE FROM Unterbringungen WHERE Fluechtling IS NULL");
                        db.Execute("DELETE FROM Status WHERE Fluechtling IS NULL");
                        db.Execute("DELETE FROM Titel WHERE Fluechtling IS NULL");
                        db.Execute("DELETE FROM Kostentraeger WHERE Fluechtling IS NULL");
                        db.Execute("DELETE FROM SollStellungen WHERE Fluechtling IS NULL");
                        db.Execute("DELETE FROM FluechtlingKurse WHERE Fluechtling IS NULL");
                        db.Execute("DELETE FROM Warnungen WHERE Fluechtling IS NULL");
                        db.Execute("DELETE FROM Gespraeche g WHERE NOT EXISTS (SELECT * FROM GespraecheFluechtlinge WHERE Gespraech=g.id)");
                        db.Execute("DELETE FROM Arbeit WHERE Fluechtling IS NULL");
                        db.Execute("DELETE FROM Finanzen WHERE Fluechtling IS NULL");
                        db.Execute("DELETE FROM KrankenScheine WHERE Fluechtling IS NULL");
                        db.Execute("DELETE FROM Widersprueche WHERE Fluechtling IS NULL");
                        db.Execute("DELETE FROM CheckListInstanz WHERE Fluechtling IS NULL AND Unterkunft IS NULL");
                    }
                    #endregion wroteOnce
                }       // dB.Aenderbar
            }
        }

        /// <summary>
        /// Adds the Memo column nach. If column von still exists, it copies every non-null von
        /// value into nach as a blob via PutBlob, then drops von. RenewTrans separates adding the
        /// column, the copy and the drop. recViews is passed to both schema calls. When von is
        /// gone, only the column step runs, so a repeat call copies nothing.
        /// </summary>
        private static void UpdateToMemo(DBTools.DatabaseUpdateHelper upd, string tabelle, string von, string nach, bool recViews = false ) {
            if( upd.NachtraeglichTabelleAendern( tabelle, nach, "Memo", null, false, null, recViews ) ) {
                upd.RenewTrans();
            }
            if( upd.db.GibtFeld( tabelle, von ) ) {
                using( var rSet = upd.db.OpenRecordset( "SELECT id,{S},{S} FROM {S} WHERE {S} IS NOT NULL", von, nach, tabelle, von ) ) {
                    while( !rSet.Eof ) {
                        if ( !rSet.IsNull( von) ) {
                            rSet.SetField( nach, upd.db.PutBlob( rSet.GetStr( von ), true ) );
                            rSet.Update();
                        }
                        rSet.MoveNext();
                    }
                    upd.RenewTrans();
                    upd.DropField( tabelle, recViews, von );
                    upd.RenewTrans();
                }
            }
        }

        /// <summary>
        /// Looks up the column number of display name fName in the SpaltenInfo of the area. Through
        /// AddEnv it adds that number to the area's Sichtbar and AnzahlSpalten settings, whose
        /// names are upper-cased.
        /// </summary>
        private static void SpalteSichtbar( DBTools.Datenbank db, DynBereiche dBereich, string fName ) {
            var v = new SpaltenInfo( null, dBereich );
            var nr = v.fInfo( fName ).Nummer.ToString();
            AddEnv(db, v.ev(EnvVal.Sichtbar).ToString().ToUpper(), nr);
            AddEnv( db, v.ev( EnvVal.AnzahlSpalten ).ToString().ToUpper(), nr );
        }

        /// <summary>
        /// For every UserEnvironment row named vName, and then for the TorbetroEnvironment entry,
        /// prepends nr and a comma to the stored value unless nr is already among the
        /// comma-separated items of Vor("|") of that value. Example: nr 7 with value '3,5' gives
        /// '7,3,5', while '3,7' is left as is. Null values are skipped and no rows are created.
        /// </summary>
        private static void AddEnv( DBTools.Datenbank db, string vName, string nr ) {
            using( var rSet = db.OpenRecordset( "SELECT * FROM UserEnvironment WHERE Name{=SQ}", vName) ) {
                while( !rSet.Eof ) {
                    if( !rSet.IsNull("Wert") && !rSet.GetStr( "Wert" ).Vor( "|" ).Split(',').Contains(nr) ) {
                        db.Execute( "UPDATE UserEnvironment SET Wert={SQ} WHERE Name{=SQ} AND Person{=IQ}",
                            nr + "," + rSet.GetString("Wert"),
                            vName,
                            rSet.GetInt( "Person" )
                        );
                    }
                    rSet.MoveNext();
                }
            }
            using( var rSet = db.OpenRecordset( "SELECT * FROM TorbetroEnvironment WHERE Name{=SQ}", vName ) ) {
                while( !rSet.Eof ) {
                    if ( !rSet.IsNull( "Wert" ) && !rSet.GetStr( "Wert" ).Vor( "|" ).Split( ',' ).Contains(nr) ) {
                        db.Execute( "UPDATE TorbetroEnvironment SET Wert={SQ} WHERE Name{=SQ}", nr+","+rSet.GetString("Wert"), vName );
                    }
                    rSet.MoveNext();
                }
            }
        }


        /// <summary>
        /// Gives right neu the same Wert as right alt for every person or role that holds alt, but
        /// only while no row for neu exists yet; once neu has any row, later calls do nothing. It
        /// works on PersonenRechte before the role migration and on RollenRechte after it. Example:
        /// alt held by roles 2 and 5 gives two neu rows with their values.
        /// </summary>
        private static void CopyRecht( DBTools.Datenbank db, Berechtigung neu, Berechtigung alt ) {
            // füge neu<alt>   Rechte für alle hinzu
            if ( db.GibtTabelle( "PersonenRechte" ) && db.DoSQL( 0, "SELECT COUNT(*) FROM PersonenRechte WHERE Recht={I}", (int) neu ) == 0 ) {
                db.Execute( "INSERT INTO PersonenRechte (Person,Recht,Wert) SELECT Person,{I},Wert FROM PersonenRechte WHERE Recht{=IQ}",
                    (int) neu, (int) alt );
            }

            if( db.GibtTabelle( "RollenRechte" ) && db.DoSQL( 0, "SELECT COUNT(*) FROM RollenRechte WHERE Recht={I}", (int) neu ) == 0 ) {
                db.Execute( "INSERT INTO RollenRechte (Rolle,Recht,Wert) SELECT Rolle,{I},Wert FROM RollenRechte WHERE Recht{=IQ}",
                    (int) neu, (int) alt );

            }
        }

		#endregion

		#region Programm Ende

		/// <summary>
		/// Quit handler registered by ProgrammInit. It disconnects and clears Cfg.db only when
		/// still connected, then closes and clears fms. A second call finds both null and does
		/// nothing.
		/// </summary>
		private static void ProgrammEnde() {
			if( DBTools.Cfg.db != null && DBTools.Cfg.db.isConnected() ) {
                DBTools.Cfg.db.Disconnect();
                DBTools.Cfg.db = null;
			}

            fms?.CloseAll();
            fms = null;
        }

        #endregion
    }
}
