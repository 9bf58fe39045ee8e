/*
 * Abstract base for managing the mandants (databases) of an application: GetMandantenverwaltung
 * picks the single-workstation or the server implementation, and the subclasses fill the shared
 * public fields (server, session, selected database and key, application, mandant) as they connect
 * and select. Static helpers keep the last server, mandant and directory for each application in
 * an INI file under the user's application-data folder, read back by LoadFromRegistry. They also
 * derive a machine identifier from the host name and the network hardware addresses.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Utils;

namespace DBTools {
    /// <summary>
    /// Verwaltung der Mandanten (Datenbanken) einer Anwendung: ohne Server eine Einzelplatz-Datenbank
    /// (MandantenverwaltungEinzelMandant), mit Server eine Hauptdatenbank auf dem Server
    /// (MandantenverwaltungMehrereMandanten).
    /// </summary>
    public abstract class Mandantenverwaltung {
        /// <summary>Schlüssel, mit dem die Datenbanken geöffnet werden</summary>
        public const string TORBETRO_SECRET = "<TORBETRO_SECRET>";

        public string ServerName;
        public int SessionID;
        /// <summary>
        /// DbName and DbKey name the selected mandant's database and the key that opens it; after
        /// ChangeDB, DbName2 and DbKey2 hold the pair it replaced.
        /// </summary>
        public string DbName;
        public string DbKey;
        public string DbName2;
        public string DbKey2;
        public string AppName;
        public string PrgName;
        public int AnwendungID;
        public string MandantenKuerzel;
        public string MandantenName;

        public abstract void Disconnect();
        public abstract bool ConnectServer(string aServer);
        public abstract void ConnectDB(Datenbank db, string aServer = null);
        public abstract string GetEnv(string aName);
        public abstract void SetEnv(string aName, string aWert);
        public abstract void SetServerBackup(bool enable);
        public abstract string GetStdKuerzel();
        public abstract bool CreateNewMandant(string aName, string aKuerzel, string aPrefix);
        public abstract bool CreateNewMandant(string aName, string aKuerzel);
        public abstract void DropMandant(string aKuerzel);
        public abstract bool SetMandant(string aKuerzel);
        public abstract string GetNewDBName();
        public abstract bool SaveDBDef(string aDateiname);
        public abstract string GetDBDef();
        public abstract void SetAnwendung(string aAppName, string aPrgName);
        public abstract void ChangeDB(string aDbName, string aDbKey, string[] aDefFile);
        public abstract void SaveDataDef(string[] aDefFile);
        public abstract void RevertDB();
        public abstract void SetAnwenderEintrag(string aAwdName);
        public abstract int GetInstallCount(int MaxInstall);
        public abstract string CreateDBKey();

        /// <summary>
        /// Ohne Servernamen die Einzelplatzverwaltung, sonst die Verwaltung über die Hauptdatenbank
        /// des Servers (aServer, sonst Cfg.ServerName).
        /// </summary>
        public static Mandantenverwaltung GetMandantenverwaltung(string aServer = null) {
            // Only a null aServer falls back to Cfg.ServerName. An empty or blank aServer is not
            // null, so it selects the single-workstation variant even when Cfg.ServerName is set.
            if (string.IsNullOrWhiteSpace(aServer ?? Cfg.ServerName))
                return new MandantenverwaltungEinzelMandant();
            return new MandantenverwaltungMehrereMandanten();
        }

        /// <summary>Verzeichnis der Einzelplatz-Datenbanken</summary>
        public static string DataDir() {
            return Tools.CombinePath(Tools.ProgrammVerzeichnis, "daten");
        }

        /// <summary>
        /// Die "Registry" ist hier eine INI-Datei im Konfigurationsverzeichnis des Benutzers: je
        /// Anwendung ein Abschnitt mit Server, Mandant und Programmverzeichnis.
        /// </summary>
        private static IniFile Registry(out string datei) {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Torbetro");
            datei = Path.Combine(dir, "mandanten.ini");
            return new IniFile(datei);
        }

        public static bool LoadFromRegistry(string aAppName, out string aServer, out string aMandant) {
            // GetSection is called with false here; when it returns null, both outs become empty
            // strings, never null, and the result is false.
            var s = Registry(out _).GetSection(aAppName, false);
            aServer = s?.Get("Server") ?? "";
            aMandant = s?.Get("Mandant") ?? "";
            return s != null;
        }

        public static void SaveToRegistry(string aAppName, string aServer, string aMandant, string aVerzeichnis) {
            try {
                var ini = Registry(out string datei);
                var s = ini.GetSection(aAppName);
                s.Set("Server", aServer);
                s.Set("Mandant", aMandant);
                s.Set("Verzeichnis", aVerzeichnis);
                // The folder may not exist before the first save, so it is created before SaveTo
                // writes the file.
                Directory.CreateDirectory(Path.GetDirectoryName(datei));
                ini.SaveTo(datei);
            } catch (Exception ex) {
                // Any failure is only logged; the caller gets no sign that nothing was stored.
                Cfg.LogMsg("SaveToRegistry: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Kennung dieses Rechners (Präfix und Prüfsumme aus Rechnername und Netzwerkadressen),
        /// dazu die IP-Adressen und der Rechnername.
        /// </summary>
        public static string GetRechnerID(string aPrefix, Datenbank db, out string ListeIP, out string Hostname) {
            Hostname = Dns.GetHostName();
            ListeIP = "";
            string macs = "";
            try {
                // Loopback interfaces are left out. If enumeration throws, the exception is logged
                // and macs stays empty, so the identifier then depends on the host name alone.
                var nics = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback).ToArray();
                ListeIP = string.Join(",", nics.SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address.ToString()));
                // Hardware addresses are sorted so the identifier does not change with the order
                // in which interfaces are reported; the IP list keeps that order.
                macs = string.Join(",", nics.Select(n => n.GetPhysicalAddress().ToString()).OrderBy(m => m));
            } catch (Exception ex) {
                Cfg.LogMsg("GetRechnerID: {0}", ex.Message);
            }
            // A null prefix counts as empty, and only the first 16 characters of the checksum are
            // kept: with prefix "W" the result is "W" followed by 16 characters.
            return (aPrefix ?? "") + Tools.MD5Sum(Tools.Str2Bytes(true, Hostname + "|" + macs)).Substring(0, 16);
        }
    }
}
