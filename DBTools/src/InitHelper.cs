/*
 * Identifies the running application from the executables in the working directory, then prepares
 * a multi-tenant management server and chooses a tenant abbreviation. ServerInitialisieren
 * optionally sets up the server, which fills ServerVersion. It then opens or creates the main
 * database, rejects databases missing required tables, and seeds a Default tenant when none exist.
 * MandantenAuswahl builds on it and stores its choice in MandantenKuerzel, disconnecting
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;

namespace DBTools;

public static class InitHelper {
    public static string NewSysDBAPassword = "";
    public static string SysDBAPassword = "";
    public static string ServerVersion = "";

    /// <summary>
    /// The first matching executable decides the program, so when several are present the earlier
    /// checks win; with no match the result is "TorbetroSD".
    /// </summary>
    public static string AppNameErmitteln() {
        // Each candidate name gets this suffix appended, so matching follows whatever extension
        // that call returns.
        var ext = Utils.Tools.Exe();
        Utils.Set<string> Files = new();

        // Only the current directory is scanned, not subdirectories, and names are lowercased so
        // matching ignores case on disk.
        foreach (var f in Directory.EnumerateFiles(".")) Files.Add(Path.GetFileName(f).ToLower());

        if (Files.Contains($"torbetro{ext}")) return "TorbetroSD";
        else if (Files.Contains($"ass{ext}")) return "TorbetroSD";
        else if (Files.Contains($"sibwin{ext}")) return "TorbetroSD";
        else if (Files.Contains($"siblight{ext}")) return "TorbetroSD";
        else if (Files.Contains($"herob{ext}")) return "TorbetroSD";
        else if (Files.Contains($"gomsth{ext}")) return "TorbetroSD";
        else if (Files.Contains($"zeugnis{ext}")) return "TorbetroSD";
        else if (Files.Contains($"vplan{ext}")) return "VPlan";
        else if (Files.Contains($"svplan{ext}")) return "VPlan";
        else if (Files.Contains($"bboss{ext}")) return "BuecherBoss";
        else if (Files.Contains($"buecherboss{ext}")) return "BuecherBoss";
        else if (Files.Contains($"lupox{ext}")) return "Lupo";
        else if (Files.Contains($"noten{ext}")) return "TorbetroNoten";
        else if (Files.Contains($"externenoteneingabe{ext}")) return "TorbetroNoten";
        else if (Files.Contains($"sprechtag{ext}")) return "Sprechtag";
        else if (Files.Contains($"kinderheime{ext}")) return "Kinderheim";
        else if (Files.Contains($"schulsozialarbeit{ext}")) return "Schulsozialarbeit";
        else if (Files.Contains($"entwicklungsdokumentation{ext}")) return "Schulsozialarbeit";
        else if (Files.ContainsOne($"erfassung{ext}", $"evolution{ext}", $"entwicklungsdokumentation{ext}")) return "Schulsozialarbeit";
        else if (Files.Contains($"auroraogs{ext}")) return "OGS";
        else if (Files.Contains($"aeneas{ext}")) return "Aeneas";
        else if (Files.Contains($"fluv{ext}")) return "Aeneas";
        else return "TorbetroSD";
    }

    public static MandantenverwaltungMehrereMandanten? ServerInitialisieren() {
        // Setup runs only when a server name is configured; a failed setup returns null so callers
        // never touch the database.
        if (!string.IsNullOrWhiteSpace(Cfg.ServerName)) {
            if (!MandantenverwaltungMehrereMandanten.SetupServer(Cfg.ServerName, out ServerVersion, SysDBAPassword, NewSysDBAPassword))
                return null; // Avoid use of DB
        }

        var db = MandantenverwaltungMehrereMandanten.OpenDB(Cfg.ServerName);
        if (db != null) {
            // An existing database lacking any of the three tables is refused with an exception
            // rather than being recreated.
            if (!db.GibtTabelle("Mandanten", true) || !db.GibtTabelle("Anwendungen", true) || !db.GibtTabelle("Prozesse", true)) {
                // Avoid use of this server
                throw new IOException("Der Server kann nicht verwendet werden");
            }
        }
        // A missing or disconnected database is replaced by a freshly created one before
        // connecting.
        if (db == null || !db.isConnected()) {
            db = MandantenverwaltungMehrereMandanten.CreateDB(Cfg.ServerName, null);
        }
        var MandantAdmin = new MandantenverwaltungMehrereMandanten();
        MandantAdmin.ConnectDB(db, Cfg.ServerName);
        // An empty Mandanten table gets one Default tenant, so the selection step finds at least
        // one row.
        if (MandantAdmin.MainDB.DoSQL(0, "SELECT COUNT(*) FROM Mandanten") == 0) {
            MandantAdmin.CreateNewMandant("Default", "Default");
        }
        return MandantAdmin;
    }

    public static string MandantenKuerzel = "";

    public static void MandantenAuswahl() {
        // A null result returns early and leaves MandantenKuerzel unchanged.
        var MandantAdmin = ServerInitialisieren();
        if (MandantAdmin == null) return;
        try {
            if (!string.IsNullOrWhiteSpace(MandantenKuerzel)) {
                // A preset abbreviation is kept only if SetMandant accepts it; otherwise selection
                // falls through to the queries.
                if (MandantAdmin.SetMandant(MandantenKuerzel)) {
                    return;
                }
            }

            string[] Mandanten = MandantAdmin.MainDB.aDoSQL_s("SELECT m.Kuerzel FROM Mandanten m INNER JOIN Anwendungen a ON m.id=a.Mandant WHERE a.Name{=SQ} ORDER BY Kuerzel", Cfg.AnwendungName);
            // No tenant linked to Cfg.AnwendungName falls back to all tenants.
            if (Mandanten == null || Mandanten.Length == 0) {
                Mandanten = MandantAdmin.MainDB.aDoSQL_s("SELECT Kuerzel FROM Mandanten ORDER BY Kuerzel");
            }

            // Only an unambiguous result is chosen: with one tenant it is stored, while two or
            // more leave the abbreviation empty.
            if (Mandanten != null && Mandanten.Length == 1) {
                MandantenKuerzel = Mandanten[0];
                return;
            }

            MandantenKuerzel = "";
            return;
        }
        finally {
            // Runs on every exit path, including the early returns and any exception from the
            // queries.
            MandantAdmin.Disconnect();
        }
    }
}
