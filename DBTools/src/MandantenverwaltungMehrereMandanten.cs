/*
 * Manages many mandants on a Firebird server through one main database that records each mandant's
 * database file and key, its applications, the machines running it and environment settings. The
 * static members prepare the server (SetupServer creates the TORBETRO login as SYSDBA) and open or
 * create the main database; an instance keeps it in MainDB. Calls are expected in this order:
 * ConnectServer or ConnectDB, then SetMandant, which loads the mandant row into the shared fields
 * and MandantID, then SetAnwendung, which resolves AnwendungID. Later methods update rows by those
 * ids. Writes through MainDB are followed by Commit(true), except the update inside ChangeDB,
 * which relies on SaveDataDef.
 */
using System;
using System.IO;
using System.Reflection;
using Utils;

namespace DBTools {
    /// <summary>
    /// Verwaltung vieler Mandanten auf einem Firebird-Server: die Hauptdatenbank des Servers
    /// (Tabellen Mandanten, Anwendungen, Prozesse, Environment und die Mail-Warteschlange) führt
    /// jeden Mandanten mit seiner eigenen Datenbank.
    /// </summary>
    public class MandantenverwaltungMehrereMandanten : Mandantenverwaltung {
        /// <summary>Verzeichnis der Datenbanken auf dem Server</summary>
        public static string DatenVerzeichnis = Environment.GetEnvironmentVariable("AeneasDatenVerzeichnis") ?? "/var/lib/firebird/3.0/data";

        /// <summary>
        /// TrimEnd('/') lets the directory be given with or without a trailing slash: "/data/" and
        /// "/data" both give "/data/aeneas_mandanten.fdb".
        /// </summary>
        public static string MainDBName => DatenVerzeichnis.TrimEnd('/') + "/aeneas_mandanten.fdb";

        /// <summary>
        /// Set by ConnectDB and cleared by Disconnect; every instance query runs on it, so instance
        /// methods need a connection first.
        /// </summary>
        public Datenbank MainDB;

        /// <summary>Eine vorbereitete Abfrage der Hauptdatenbank mit ihren Parametern</summary>
        private PreparedStatement P(string sql, params object[] werte) {
            // Values are bound by position starting at index 0, in the order given; the statement
            // is returned unexecuted for DoSQL or xDoSQL.
            var ps = MainDB.GetPrepared(sql);
            for (int i = 0; i < werte.Length; i++) ps.SetParamVar(i, werte[i]);
            return ps;
        }

        /// <summary>
        /// Zero until SetMandant finds a row; SetAnwendung registers nothing while it is zero, and
        /// the update methods address the mandant row by this id.
        /// </summary>
        private int MandantID;

        #region Server und Hauptdatenbank

        /// <summary>
        /// Richtet den Server ein: als SYSDBA (mit dem Passwort sysdba) wird der Benutzer TORBETRO
        /// angelegt und, falls newSysdba angegeben ist, das SYSDBA-Passwort geändert; dazu dient die
        /// Hauptdatenbank oder, solange es sie nicht gibt, eine vorübergehend angelegte Datenbank.
        /// Ohne SYSDBA-Passwort wird nur die Version über die Hauptdatenbank gelesen.
        /// </summary>
        public static bool SetupServer(string aServer, out string version, string sysdba, string newSysdba) {
            version = "";
            var db = new Datenbank();
            bool temporaer = false;
            try {
                // Without a SYSDBA password only the version is read, through the main database
                // with the TORBETRO login. The result is true even when OpenDB returns null;
                // version then stays empty and finally sees a null db.
                if (string.IsNullOrWhiteSpace(sysdba)) {
                    db = OpenDB(aServer);
                    if (db != null) version = db.GetHostVersion();
                    return true;
                }
                // As SYSDBA the main database is tried first. If it does not open, a setup
                // database is created only to have a connection for the user statements, and
                // temporaer marks it for removal.
                if (!db.Connect(aServer, MainDBName, "SYSDBA", sysdba, "UTF8", null)) {
                    temporaer = true;
                    db.CreateDB(aServer, DatenVerzeichnis.TrimEnd('/') + "/aeneas_setup.fdb", "SYSDBA", sysdba, "UTF8", null);
                    if (!db.isConnected()) {
                        Cfg.LogMsg("SetupServer: keine Verbindung als SYSDBA zu {0}", aServer);
                        return false;
                    }
                }
                version = db.GetHostVersion();
                // CREATE OR ALTER lets setup run again: an existing TORBETRO user is altered
                // instead of failing the statement, and gets the configured password again.
                db.Execute("CREATE OR ALTER USER " + Cfg.Torbetro_Login + " PASSWORD " + dConv.Quote(Cfg.Torbetro_Passwort));
                // The right to create databases is needed because CreateDB and CreateNewMandant
                // create database files with this login.
                db.Execute("GRANT CREATE DATABASE TO USER " + Cfg.Torbetro_Login);
                if (!string.IsNullOrWhiteSpace(newSysdba))
                    db.Execute("ALTER USER SYSDBA PASSWORD " + dConv.Quote(newSysdba));
                // Committed here, before finally runs, because finally may drop the temporary
                // database.
                db.Commit();
                return true;
            } catch (Exception ex) {
                Cfg.LogMsg("SetupServer({0}): {1}", aServer, ex.Message);
                return false;
            } finally {
                // Only the temporary setup database is dropped; when the main database was opened,
                // temporaer stays false and it survives. Disconnect runs on every path, including
                // the early returns.
                if (temporaer && db != null && db.isConnected()) db.DropDB();
                db?.Disconnect();
            }
        }

        /// <summary>Öffnet die Hauptdatenbank; null, wenn sie nicht geöffnet werden kann.</summary>
        public static Datenbank OpenDB(string aServer) {
            var db = new Datenbank();
            try {
                // Any failure, thrown or returned, gives null; ConnectServer takes null as the
                // sign to create the main database.
                if (db.Connect(aServer, MainDBName, Cfg.Torbetro_Login, Cfg.Torbetro_Passwort, "UTF8", TORBETRO_SECRET))
                    return db;
            } catch (Exception ex) {
                Cfg.LogMsg("OpenDB({0}): {1}", aServer, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Legt die Hauptdatenbank an und lädt ihre Struktur (ohne Angabe die mitgelieferte
        /// Struktur Mandanten.sql).
        /// </summary>
        public static Datenbank CreateDB(string aServer, string[] aDefFile) {
            // Without a definition, the embedded resource Mandanten.sql is read line by line.
            if (aDefFile == null) {
                using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Mandanten.sql"))
                    aDefFile = Tools.ZeilenLesen(s);
            }
            var db = new Datenbank();
            db.CreateDB(aServer, MainDBName, Cfg.Torbetro_Login, Cfg.Torbetro_Passwort, "UTF8", TORBETRO_SECRET);
            // Unlike OpenDB, a failure here throws ConnectException, which ConnectServer passes on
            // to its caller.
            if (!db.isConnected())
                throw new ConnectException("Die Hauptdatenbank kann nicht angelegt werden.");
            // The main database structure is loaded with a null version, while mandant databases
            // get Cfg.DatenbankVersion.
            db.LoadDefs(aDefFile, null);
            return db;
        }

        public override bool ConnectServer(string aServer) {
            // Opening comes first and creating only when opening fails; if creating fails too,
            // CreateDB throws instead of returning false.
            var db = OpenDB(aServer) ?? CreateDB(aServer, null);
            ConnectDB(db, aServer);
            return MainDB != null && MainDB.isConnected();
        }

        public override void ConnectDB(Datenbank db, string aServer = null) {
            MainDB = db;
            ServerName = aServer;
            // SessionID copies the connection number of db at the moment it is attached.
            SessionID = db.current_connection;
        }

        public override void Disconnect() {
            MainDB?.Disconnect();
            MainDB = null;
        }

        #endregion

        #region Einstellungen

        public override string GetEnv(string aName) {
            return P("SELECT Wert FROM Environment WHERE Name=?", aName).DoSQL("");
        }

        public override void SetEnv(string aName, string aWert) {
            // MATCHING (Name) makes this an upsert: setting a name twice overwrites its value, so
            // each name keeps one row.
            MainDB.GetPrepared("UPDATE OR INSERT INTO Environment (Name,Wert) VALUES (?,?) MATCHING (Name)").Execute(aName, aWert);
            MainDB.Commit(true);
        }

        public override void SetServerBackup(bool enable) {
            // The flag is stored as the text "1" or "0".
            SetEnv("ServerBackup", enable ? "1" : "0");
        }

        public override string GetStdKuerzel() {
            // The mandant most recently used for the application comes first, because SetMandant
            // stamps LastUse. The application is AppName, or Cfg.AnwendungName while AppName is
            // null.
            return MainDB.DoSQL("", "SELECT m.Kuerzel FROM Mandanten m INNER JOIN Anwendungen a ON a.Mandant=m.id WHERE a.Name{=SQ} ORDER BY m.LastUse DESC", AppName ?? Cfg.AnwendungName);
        }

        #endregion

        #region Mandanten

        /// <summary>
        /// Legt die Datenbank des Mandanten auf dem Server an, lädt die Struktur aus Cfg.DefFile
        /// und trägt den Mandanten mit der Anwendung Cfg.AnwendungName ein.
        /// </summary>
        public override bool CreateNewMandant(string aName, string aKuerzel, string aPrefix) {
            // Kuerzel must be unique: an existing one returns false before any file is created.
            if (P("SELECT COUNT(*) FROM Mandanten WHERE Kuerzel=?", aKuerzel).DoSQL(0) > 0)
                return false;
            // Example: prefix "t_" and Kuerzel "Muster GmbH" give ".../t_muster_gmbh.fdb" if
            // ToDateiname keeps the text, since it is lower-cased and spaces become underscores.
            string datei = DatenVerzeichnis.TrimEnd('/') + "/" + (aPrefix ?? "") + (aKuerzel.ToDateiname().ToLower().Replace(' ', '_')) + ".fdb";
            // The key comes from CreateDBKey, which in this class returns TORBETRO_SECRET, the key
            // used for the main database.
            string key = CreateDBKey();
            var db = new Datenbank();
            // Mandant databases use Cfg.Torbetro_Charset, while the main database is created with
            // UTF8.
            db.CreateDB(ServerName, datei, Cfg.Torbetro_Login, Cfg.Torbetro_Passwort, Cfg.Torbetro_Charset, key);
            if (!db.isConnected())
                return false;
            try {
                // The connection is closed in finally, so a failing LoadDefs still disconnects;
                // its exception then propagates and no Mandanten row is written.
                if (Cfg.DefFile != null)
                    db.LoadDefs(Cfg.DefFile, Cfg.DatenbankVersion);
            } finally {
                db.Disconnect();
            }
            // The row is inserted only after the database exists. Its id is then read back by
            // Kuerzel to register Cfg.AnwendungName (not AppName), and the single commit covers
            // both inserts.
            MainDB.GetPrepared("INSERT INTO Mandanten (Kuerzel,Name,DBName,DBKey,LastUse) VALUES (?,?,?,?,CURRENT_TIMESTAMP)").Execute(aKuerzel, aName, datei, key);
            int id = P("SELECT id FROM Mandanten WHERE Kuerzel=?", aKuerzel).DoSQL(0);
            MainDB.GetPrepared("INSERT INTO Anwendungen (Mandant,Name) VALUES (?,?)").Execute(id, Cfg.AnwendungName);
            MainDB.Commit(true);
            return true;
        }

        public override bool CreateNewMandant(string aName, string aKuerzel) {
            return CreateNewMandant(aName, aKuerzel, null);
        }

        public override void DropMandant(string aKuerzel) {
            // xDoSQL yields the columns of the found row; an empty array or a null id means there
            // is no such mandant, and nothing happens.
            var r = P("SELECT id,DBName,DBKey FROM Mandanten WHERE Kuerzel=?", aKuerzel).xDoSQL();
            if (r.Length == 0 || r[0] == null) return;
            var db = new Datenbank();
            // The database file is dropped only if it opens with its stored name and key; the rows
            // are deleted either way, Anwendungen before Mandanten.
            if (db.Connect(ServerName, Tools.o2s(r[1]), Cfg.Torbetro_Login, Cfg.Torbetro_Passwort, Cfg.Torbetro_Charset, Tools.o2s(r[2])))
                db.DropDB();
            MainDB.GetPrepared("DELETE FROM Anwendungen WHERE Mandant=?").Execute(r[0]);
            MainDB.GetPrepared("DELETE FROM Mandanten WHERE id=?").Execute(r[0]);
            MainDB.Commit(true);
        }

        /// <summary>
        /// Wählt den Mandanten; ohne Kürzel den zuletzt benutzten der Anwendung.
        /// </summary>
        public override bool SetMandant(string aKuerzel) {
            // A blank Kuerzel falls back to the most recently used mandant of the application; if
            // there is none, the result is false.
            if (string.IsNullOrWhiteSpace(aKuerzel))
                aKuerzel = GetStdKuerzel();
            if (string.IsNullOrWhiteSpace(aKuerzel))
                return false;
            var r = P("SELECT id,Kuerzel,Name,DBName,DBKey FROM Mandanten WHERE Kuerzel=?", aKuerzel).xDoSQL();
            if (r.Length == 0 || r[0] == null)
                return false;
            MandantID = Tools.GetInt(r[0]);
            MandantenKuerzel = Tools.o2s(r[1]);
            MandantenName = Tools.o2s(r[2]);
            DbName = Tools.o2s(r[3]);
            DbKey = Tools.o2s(r[4]);
            // Stamping LastUse makes this mandant the default that GetStdKuerzel returns next
            // time.
            MainDB.GetPrepared("UPDATE Mandanten SET LastUse=CURRENT_TIMESTAMP WHERE id=?").Execute(MandantID);
            MainDB.Commit(true);
            return true;
        }

        /// <summary>
        /// Setzt die Anwendung und trägt den gewählten Mandanten für sie ein, falls er es noch
        /// nicht ist.
        /// </summary>
        public override void SetAnwendung(string aAppName, string aPrgName) {
            AppName = aAppName;
            PrgName = aPrgName;
            // Without a selected mandant only the names are stored, and AnwendungID keeps its
            // previous value.
            if (MandantID == 0) return;
            const string sql = "SELECT id FROM Anwendungen WHERE Mandant=? AND Name=?";
            // DoSQL(0) gives 0 when no row matches; the row is then inserted and its id is read
            // back with the same query.
            AnwendungID = P(sql, MandantID, aAppName).DoSQL(0);
            if (AnwendungID == 0) {
                MainDB.GetPrepared("INSERT INTO Anwendungen (Mandant,Name) VALUES (?,?)").Execute(MandantID, aAppName);
                MainDB.Commit(true);
                AnwendungID = P(sql, MandantID, aAppName).DoSQL(0);
            }
        }

        public override string GetNewDBName() {
            // Example: AppName "Lager" gives ".../lager" followed by the 14-digit local time stamp
            // and ".fdb"; a null AppName uses "db".
            return DatenVerzeichnis.TrimEnd('/') + "/" + (AppName ?? "db").ToLower() + DateTime.Now.ToString("yyyyMMddHHmmss") + ".fdb";
        }

        public override string GetDBDef() {
            // With AnwendungID 0, meaning no application resolved, no row matches.
            return P("SELECT DefFile FROM Anwendungen WHERE id=?", AnwendungID).DoSQL("");
        }

        public override bool SaveDBDef(string aDateiname) {
            var def = GetDBDef();
            if (string.IsNullOrEmpty(def)) return false;
            // An existing file is overwritten; nothing is written when no definition is stored.
            File.WriteAllText(aDateiname, def);
            return true;
        }

        public override void SaveDataDef(string[] aDefFile) {
            // The lines are stored as one text joined with "\n".
            MainDB.GetPrepared("UPDATE Anwendungen SET DefFile=? WHERE id=?").Execute(string.Join("\n", aDefFile), AnwendungID);
            MainDB.Commit(true);
        }

        /// <summary>Stellt den Mandanten auf eine neue Datenbank um; die bisherige bleibt als Vorgänger.</summary>
        public override void ChangeDB(string aDbName, string aDbKey, string[] aDefFile) {
            // The current pair must move to DbName2/DbKey2 before the new pair overwrites it, or
            // the predecessor would be lost.
            DbName2 = DbName;
            DbKey2 = DbKey;
            DbName = aDbName;
            DbKey = aDbKey;
            // This update has no commit of its own; the Commit(true) inside SaveDataDef commits it
            // together with the definition.
            MainDB.GetPrepared("UPDATE Mandanten SET DBName=?,DBKey=?,DBName2=?,DBKey2=? WHERE id=?").Execute(DbName, DbKey, DbName2, DbKey2, MandantID);
            SaveDataDef(aDefFile);
        }

        public override void RevertDB() {
            // The predecessor is read from the stored row, not from DbName2. Because ChangeDB
            // turns the current database into the predecessor, a second RevertDB switches back
            // again.
            var r = P("SELECT DBName2,DBKey2 FROM Mandanten WHERE id=?", MandantID).xDoSQL();
            if (r.Length == 0 || string.IsNullOrWhiteSpace(Tools.o2s(r[0]))) return;
            // The empty array makes SaveDataDef store an empty definition for the application.
            ChangeDB(Tools.o2s(r[0]), Tools.o2s(r[1]), new string[0]);
        }

        public override void SetAnwenderEintrag(string aAwdName) {
            MainDB.GetPrepared("UPDATE Mandanten SET Anwender=? WHERE id=?").Execute(aAwdName, MandantID);
            MainDB.Commit(true);
        }

        /// <summary>
        /// Trägt diesen Rechner als Prozess des Programms ein und zählt die Rechner, auf denen das
        /// Programm für den Mandanten läuft (ihre Namen in Cfg.InstallCountUser).
        /// </summary>
        public override int GetInstallCount(int MaxInstall) {
            // The machine identifier has no prefix here; the host name fills the Rechner column.
            string id = GetRechnerID("", MainDB, out _, out string host);
            // Matching on mandant, program and machine identifier keeps one row per machine and
            // refreshes its LastUse.
            MainDB.GetPrepared("UPDATE OR INSERT INTO Prozesse (Mandant,Programm,RechnerID,Rechner,LastUse) VALUES (?,?,?,?,CURRENT_TIMESTAMP) MATCHING (Mandant,Programm,RechnerID)")
                .Execute(MandantID, Tools.LicPrg, id, host);
            MainDB.Commit(true);
            Cfg.InstallCountUser.Clear();
            // All recorded machines of this mandant and program are listed newest first, including
            // the one just written, and their number is returned.
            Cfg.InstallCountUser.AddRange(P("SELECT Rechner FROM Prozesse WHERE Mandant=? AND Programm=? ORDER BY LastUse DESC", MandantID, Tools.LicPrg).aDoSQL_s());
            return Cfg.InstallCountUser.Count;
        }

        public override string CreateDBKey() {
            // Every mandant database created by CreateNewMandant therefore gets this same constant
            // key.
            return TORBETRO_SECRET;
        }

        #endregion
    }
}
