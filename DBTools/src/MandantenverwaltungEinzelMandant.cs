/*
 * Manages a single local database per application instead of a server with several tenants: the
 * server, session and tenant operations do nothing or report success, and all real state sits in
 * an INI file in the program's data folder. SetAnwendung must run first; it reads the
 * application's section, picks or invents the database file name, and can convert an older .fdb
 * database to the newer format. ChangeDB, SaveDataDef and RevertDB then shift between a current
 * and a previous database/definition pair, and each change is written back through SchreibeINI.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Ionic.Zip;
using Utils;

namespace DBTools {
    /// <summary>
    /// Keeps a current pair (DbName, DbKey, DefName) and a previous pair (DbName2, DbKey2,
    /// DefName2); RevertDB swaps the two pairs.
    /// </summary>
    public class MandantenverwaltungEinzelMandant : Mandantenverwaltung {

        /// <summary>
        /// Extension given to the definition file that SaveDataDef writes next to the database
        /// file.
        /// </summary>
        const string DEF_EXTENSION = "def";

        // Name der INI-Datei für kundenspezifische Anpassungen
        // Diese INI-Datei muss im Datenverzeichnis liegen
        private const string INI_FILE = "einzelMandant.ini";

        /// <summary>
        /// Keys in the application's INI section; only file names are stored under them, and
        /// FixPath adds the folder back when reading.
        /// </summary>
        private const string DBNAME = "DBNAME";
        private const string DEFNAME = "DEFNAME";
        private const string DBNAME2 = "DBNAME2";
        private const string DEFNAME2 = "DEFNAME2";

        private string DefName { get; set; }
        private string DefName2 { get; set; }

        /// <summary>
        /// Data folder holding the INI file, the numbered database files, the definition files and
        /// the conversion ZIP backups.
        /// </summary>
        private string FILE_PATH = Path.Combine(Tools.ProgrammVerzeichnis, "daten");

        # region Verbindungsverwaltung
        public override void Disconnect() { }

        public override bool ConnectServer(string aServer) {
            return true;
        }

        /// <summary>
        /// No connection is opened here; only the server name and session ID are reset.
        /// </summary>
        public override void ConnectDB(Datenbank db, string aServer = null
        ) {
            ServerName = "";
            SessionID = 0;
        }
        # endregion

        /// <summary>
        /// Throws on every call, so callers must not use environment values with this class.
        /// </summary>
        public override string GetEnv(string aName) {
            throw new NotImplementedException();
        }

        public override void SetEnv(string aName, string aWert) {
            throw new NotImplementedException();
        }

        public override void SetServerBackup(bool enable) { }

        public override string GetStdKuerzel() {
            return "";
        }

        # region Mandantenhandling
        /// <summary>
        /// Creates nothing and reports success, as there is only one database.
        /// </summary>
        public override bool CreateNewMandant(string aName, string aKuerzel, string aPrefix) {
            return true;
        }

        public override bool CreateNewMandant(string aName, string aKuerzel) {
            return CreateNewMandant(aName, aKuerzel, null);
        }

        public override void DropMandant(String aKuerzel) { }

        public override bool SetMandant(string aKuerzel) {
            return true;
        }

        #endregion

        /// <summary>
        /// Setzt evtl nötigen Pfad für Datei
        /// </summary>
        /// <param name="aFileName">Dateiname aus IniFile</param>
        /// <returns>Dateiname mit Pfad </returns>
        private string FixPath(string aFileName) {

            // Empty or whitespace gives "", so later File.Exists checks fail. Any folder in the
            // INI value is dropped: "C:\x\App3.fdb5" becomes ProgrammVerzeichnis\Daten\App3.fdb5.
            if (string.IsNullOrWhiteSpace(aFileName)) return "";
            return Tools.CombinePath(Tools.ProgrammVerzeichnis, "Daten", Path.GetFileName(aFileName));
        }

        public override string GetNewDBName() {

            // Matches file names (without extension) made of AppName followed only by digits,
            // ignoring case.
            var anz = new Regex($"^{AppName}(\\d+)$", RegexOptions.IgnoreCase);
            var countdb = 0;

            foreach (var item in Directory.GetFiles(FILE_PATH)) {
                var m = anz.Match(Path.GetFileNameWithoutExtension(item));
                if (m.Success) {
                    // Extensions are ignored, so for App1.fdb, App7.fdb5 and App.ini the highest
                    // number is 7 and the result is App8.fdb5 (App8.fdb when SysIs25 is true).
                    countdb = Math.Max(countdb,Tools.Str2Int(m.Groups[1].Value));
                }
            }
            // Throws OverflowException instead of wrapping if the highest number found is
            // int.MaxValue.
            countdb = checked(countdb + 1);

            // Only a path is returned; no file is created.
            var newName = Path.ChangeExtension(AppName + countdb.ToString(),Datenbank.SysIs25() ? "fdb" : "fdb5");
            return Path.Combine(FILE_PATH, newName);
        }

        /// <summary>
        /// File.Copy does not overwrite, so an existing target file, a missing DefName or any other
        /// error gives false.
        /// </summary>
        public override bool SaveDBDef(string aDateiname) {
            try {

                if (!File.Exists(DefName)) {
                    throw new FileNotFoundException("Def Datei nicht vorhanden.");
                }

                File.Copy(DefName, aDateiname);
                return true;
            } catch (Exception) {
                return false;
            }

        }


        /// <summary>
        /// Returns null when DefName is empty or the file is gone.
        /// </summary>
        public override string GetDBDef() {

            if (File.Exists(DefName)) {
                return File.ReadAllText(DefName);
            }

            return null;
        }

        /// <summary>
        /// The section is looked up under AppName, then PrgName, and finally fetched with the true
        /// flag under AppName, the same call SchreibeINI uses.
        /// </summary>
        public override void SetAnwendung(string aAppName, string aPrgName) {

            PrgName = aPrgName;
            AppName = aAppName;

            var env = new Utils.IniFile(Path.Combine(FILE_PATH, INI_FILE));
            var p = env.GetSection(AppName);

            if (p == null) p = env.GetSection(PrgName);

            if (p == null) p = env.GetSection(AppName, true);

            DbName = FixPath(p.Get(DBNAME));

            // With no DBNAME entry, a new numbered name from GetNewDBName is used.
            if (string.IsNullOrEmpty(DbName)) {
                DbName = GetNewDBName();
            }
            DefName = FixPath(p.Get(DEFNAME));

            DbKey = TORBETRO_SECRET;

            //gibts im fdb5 Verzeichnis eine fdb (fb2.5) Datenbank, dann werden alle Files gesichert und die Db mit hedump konvertiert.
            if (!Datenbank.SysIs25() &&
                Directory.Exists(Path.Combine(Tools.ProgrammVerzeichnis, "fb25")) &&
                File.Exists(DbName) &&
                Path.GetExtension(DbName).ToLower() == ".fdb") {

                try {
                    // Before converting, every .fdb, .def and .ini file in the data folder is
                    // packed into a time-stamped FDB_ ZIP.
                    using (ZipOutputStream zipStream = new ZipOutputStream(Path.Combine(FILE_PATH, "FDB_" + DateTime.Now.ToString("yyyyMMddHHmmssff") + ".zip"))) {

                        var fileList = new List<string>();
                        fileList.AddRange(Directory.GetFiles(FILE_PATH, "*.fdb"));
                        fileList.AddRange(Directory.GetFiles(FILE_PATH, "*.def"));
                        fileList.AddRange(Directory.GetFiles(FILE_PATH, "*.ini"));

                        foreach (var item in fileList) {
                            var fileentry = zipStream.PutNextEntry(Path.GetFileName(item));
                            // Keeps each file's original creation, access and write times in the
                            // archive.
                            fileentry.SetEntryTimes(File.GetCreationTime(item), File.GetLastAccessTime(item), File.GetLastWriteTime(item));
                            var buf = File.ReadAllBytes(item);
                            zipStream.Write(buf, 0, buf.Length);
                        }

                        zipStream.Close();

                        var tmpName = Tools.ShortenPath(Tools.GetTempName("dmp"));
                        // Runs the dump tool from the fb25 folder with the old database, a
                        // temporary dump file and the charset, and blocks until it exits.
                        Tools.StartTool("HEDump.exe", Tools.ShortenPath(DbName) + " " + tmpName + " " + Cfg.Torbetro_Charset, false, Path.Combine(Tools.ProgrammVerzeichnis, "fb25"), true).WaitForExit();

                        // If no dump file was produced, nothing is converted and DbName keeps its
                        // .fdb name.
                        if (File.Exists(tmpName)) {
                            //erstellen DB-Verbindung aufbauen und Daten kopieren
                            var db = new Datenbank();

                            // The new database gets the same name with the fdb5 extension.
                            // Definitions are applied before the dump is read in and again
                            // afterwards with different flags.
                            db.CreateDB("", Path.ChangeExtension(DbName, "fdb5"), "TORBETRO", Cfg.Torbetro_Passwort, Cfg.Torbetro_Charset, TORBETRO_SECRET);
                            db.LoadDefs(File.ReadAllLines(DefName), null, true);

                            var m = new BackupManager();
                            m.OpenFile(tmpName, false);
                            m.GetBackupDatabase(db);
                            m.CloseFile();

                            db.LoadDefs(File.ReadAllLines(DefName), null, false, true);

                            File.Delete(tmpName);
                            // The old .fdb is deleted only after the data has been copied. DefName
                            // keeps its file.
                            File.Delete(DbName);

                            DbName = Path.ChangeExtension(DbName, "fdb5");
                            // Stores the new fdb5 name so the next start skips the conversion.
                            SchreibeINI();

                            db.Disconnect();
                        }
                    }



                } finally {

                }

            }


            // The previous pair is read only after any conversion, so a conversion never touches
            // it.
            DbName2 = FixPath(p.Get(DBNAME2));
            DefName2 = FixPath(p.Get(DEFNAME2));
            DbKey2 = TORBETRO_SECRET;

            AnwendungID = 0;
        }


        /// <summary>
        /// The previous pair is replaced by the primary entries currently in the INI, the given
        /// name and key become current, and SaveDataDef writes the definition and the INI. Only
        /// then are the old previous files deleted, so the INI never points at deleted files.
        /// </summary>
        public override void ChangeDB(string aDbName, string aDbKey, string[] aDefFile) {

            var oldDb = DbName2;
            var oldDef = DefName2;

            Cfg.LogMsg("ChangeDB({0},{1})", aDbName, PrgName);

            var env = new Utils.IniFile(Path.Combine(FILE_PATH, INI_FILE));
            var p = env.GetSection(AppName, true);

            DbName2 = FixPath(p.Get(DBNAME));
            DefName2 = FixPath(p.Get(DEFNAME));
            DbKey2 = TORBETRO_SECRET;

            DbName = aDbName;
            DbKey = aDbKey;

            SaveDataDef(aDefFile);
            VorgaengerDateiLoeschen(oldDb);
            VorgaengerDateiLoeschen(oldDef);
        }

        /// <summary>
        /// Empty names and files that no longer exist are skipped silently.
        /// </summary>
        private void VorgaengerDateiLoeschen(String aDatei) {
            if (!string.IsNullOrWhiteSpace(aDatei) && File.Exists(aDatei)) {
                File.Delete(aDatei);
            }
        }

        public override void SaveDataDef(string[] aDefFile) {
            // For Daten\App8.fdb5 this gives Daten\App8.def.
            string newDef = Path.ChangeExtension(DbName, DEF_EXTENSION);

            //existiert die Def noch, z.B. wenn davor ein RevertDb ausgeführt wurde, dann löschen und neu anlegen
            if (File.Exists(newDef)) File.Delete(newDef);
            File.WriteAllLines(newDef, aDefFile);
            DefName = newDef;

            // Persists the new DefName together with both database names.
            SchreibeINI();
        }

        public override void RevertDB() {

            // Without a previous database nothing changes. Two calls in a row restore the first
            // state.
            if (string.IsNullOrWhiteSpace(DbName2)) {
                return; //ist nicht gesetzt
            }

            //Tauschen
            var tmp = DbName;
            var tmpKey = DbKey;
            var tmpDef = DefName;

            DbName = DbName2;
            DbKey = DbKey2;
            DefName = DefName2;

            DbName2 = tmp;
            DbKey2 = tmpKey;
            DefName2 = tmpDef;

            SchreibeINI();
        }

        public override void SetAnwenderEintrag(string aAwdName) { }

        /// <summary>
        /// Always 1, whatever maximum is given.
        /// </summary>
        public override int GetInstallCount(int MaxInstall) {
            return 1;
        }

        public override String CreateDBKey() {
            return TORBETRO_SECRET;
        }

        private void SchreibeINI() {
            Utils.IniFile env = new IniFile(Path.Combine(FILE_PATH, INI_FILE));
            Cfg.LogMsg("SchreibeIni: PrgName: {0}, DBName: {1}, DBName2: {2}", PrgName, DbName, DbName2);

            var section = env.GetSection(AppName, true);
            // Only file names are written, so moving the program folder keeps the INI valid.
            section.Set(DBNAME, Path.GetFileName(DbName));
            section.Set(DEFNAME, Path.GetFileName(DefName));
            section.Set(DBNAME2, Path.GetFileName(DbName2));
            section.Set(DEFNAME2, Path.GetFileName(DefName2));

            env.Save();
        }
    }
}
