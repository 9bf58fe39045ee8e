using System;
using System.IO;
using System.Text.RegularExpressions;
using DBTools;
using flDatabase;
using Utils;

namespace Start;

/// <summary>
/// Konsolenstart: mit "-s SERVER -m MANDANT -create" werden der Server (Benutzer TORBETRO,
/// Hauptdatenbank) und der Mandant eingerichtet; ohne -create wird ein vorhandener Mandant geöffnet
/// und gemeldet, ob eine Aktualisierung ansteht. Ausgegeben werden Mandant und Anwendereintrag.
/// </summary>
public static class Programm {

    public static int Main(string[] args) {
        // Der Datenbankzugang muss geladen sein, bevor eine Methode mit Cfg übersetzt wird.
        HEDBCon.Load();
        return Starten(new KommandozeilenParameterParser(args));
    }

    static int Starten(KommandozeilenParameterParser parser) {
        if (parser.IstSchalterGesetzt("create")) {
            DoInit.BaseInit(parser);
            Cfg.ServerName = parser.GetParameterValue("s");
            InitHelper.SysDBAPassword = SysdbaPasswort();
            if (InitHelper.ServerInitialisieren() == null) {
                Console.Error.WriteLine("Der Server {0} kann nicht eingerichtet werden.", Cfg.ServerName);
                return 1;
            }
        }
        TFlueMaService fms;
        bool update;
        try {
            fms = DoInit.ProgrammInit(parser, out update, out _);
        } catch (ConnectException e) {
            Console.Error.WriteLine(e.Message);
            return 2;
        }
        if (fms == null) {
            Console.WriteLine(update ? "Die Datenbank muss aktualisiert werden." : "Der Mandant kann nicht geöffnet werden.");
            return 2;
        }
        Console.WriteLine("Mandant: {0} ({1})", Cfg.MandantKürzel, Cfg.MandantName);
        Console.WriteLine("Anwender: {0}", fms.AnwenderEintrag);
        Console.WriteLine("Die Datenbank ist aktuell.");
        Tools.Quit(false);
        return 0;
    }

    /// <summary>Das SYSDBA-Passwort, das Debian bei der Installation des Servers ablegt</summary>
    public static string SysdbaPasswort() {
        const string datei = "/etc/firebird/3.0/SYSDBA.password";
        if (!File.Exists(datei)) return "";
        return Regex.Match(File.ReadAllText(datei), "ISC_PASSWORD=\"?([^\"\\n]*)").Groups[1].Value;
    }
}
