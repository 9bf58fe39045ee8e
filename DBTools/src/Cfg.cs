/*
 * Holds the process-wide state that the database programs share: the active connection (with
 * per-thread overrides), the program variant, the current half-year, the user's rights, license
 * rows and a cached copy of the TorbetroEnvironment table. GetDBConnect and
 * InitMandantenVerwaltung choose the server and tenant from arguments, the registry and the
 * ZulässigeMandanten allow list. StelleVerbindungZurDatenbankHer then opens the connection and
 * calls InitDB, which loads TorbetroEnv and BundesLand. LoadRechte fills the dictionaries that
 * HatRecht and FeldRecht consult afterwards. Every database access goes through the db property,
 * so work started with StarteDbThread runs on that thread's own connection. Edit locks in
 * Netzwerksperren are checked and written inside transactions, and crash reports collect the host
 * log together with connection details.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;
using Utils;
using static Utils.Extensions;
using static Utils.Tools;
using static DBTools.dConv;

// Dieses Modul dient sowohl der Vorbereitung einer Einzelplatz-Umgebung
// als auch der Anbindung an Datenbank-Systeme

namespace DBTools
{
  /// <summary>
  /// Enthält statische Variable und Methoden zur Konfiguration und Verbindung zu Datenbanken
  /// </summary>

  public static class Cfg
  {

    /// <summary>
    /// Logging von DBTools.dll
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    static public extern void DB_LogEntry(string msg);
    /// <summary>
    /// Logging von DBTools.dll
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    static extern string DB_GetLog();

    /// <summary>
    /// Implemented by the hosting runtime (InternalCall) rather than in managed code; IniReadValue
    /// is the only caller shown here.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [Obsolete("IniFile verwenden")]
    static extern string ReadIni(string Section, string Key, string Default, string DateiName);

    /// <summary>
    /// Host-implemented counterpart to ReadIni; IniWriteValue forwards to it unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [Obsolete("IniFile verwenden")]
    static extern void WriteIni(string Section, string Key, string Wert, string DateiName);

    #region Variable


    /// <summary>
    /// Hauptdatenbankverbindung
    /// </summary>
    public static Datenbank dbMain = new Datenbank();

    /// <summary>
    /// aktuelle Datenbankverbindung
    /// </summary>
    public static Datenbank db
    {
      // A connection registered for the calling thread by StarteDbThread takes precedence; every
      // other thread gets dbMain. The lock is needed because worker threads add and remove their
      // entries while other threads read.
      get    
      {
        lock (dictThreadDb)
        {
          Datenbank d;
          if (dictThreadDb.TryGetValue(Thread.CurrentThread, out d))
          {
            return d;
          }
        }
        return dbMain;
      }
      // Only dbMain is replaced. A worker thread that assigns db keeps reading its own registered
      // connection afterwards.
      set
      {
        dbMain = value;
      }
    }

    /// <summary>
    /// The text always passes through string.Format, so a literal brace in msg must be doubled even
    /// when p is empty.
    /// </summary>
    public static void LogMsg(string msg, params object[] p)
    {
      DB_LogEntry(string.Format(msg, p));
    }

    public static string GetLog()
    {
      return DB_GetLog();
    }
    /// <summary>
    /// Breite für verkleinerte Fotos in der Schulverwaltung
    /// </summary>
    public const int FotoSpeicherBreite = 200;

    /// <summary>
    /// Datei mit Programmkonfiguration
    /// </summary>
    public static string[] DefFile = null;

    /// <summary>
    /// Mandantenverwaltung
    /// </summary>
    public static Mandantenverwaltung mdt;


    /// <summary>
    /// Datenbankserver
    /// </summary>
    public static string ServerName;

    /// <summary>
    /// das Mandantenkürzel
    /// </summary>
    public static string MandantKürzel;

    /// <summary>
    /// der Mandanteninhalt, wie er  in Mandanten.Name und evtl. in Mfo_mandant.Name steht ( ev. verkürzt )
    /// </summary>
    public static string MandantName;
    /// <summary>
    /// Bundsland des Mandanten
    /// </summary>
    public static string BundesLand;

    /// <summary>
    /// Verbindung zur Datenbank
    /// 
    /// </summary>
    
    public const string Torbetro_Login = "TORBETRO";
    public const string Torbetro_Passwort = "<TORBETRO_PASSWORD>";
    public const string Torbetro_Replik_Login = "REPLIK";
    public const string Torbetro_Replik_Passwort = "<REPLIK_PASSWORD>";
    public const string Torbetro_SYSDBA_Password = "<SYSDBA_PASSWORD>";

    public const string dbAppNameTorbetroSD = "TorbetroSD";
    public const string dbAppNameNoten = "TorbetroNoten";
    public const string dbAppNameVPlan = "VPlan";
    public const string dbAnwendungsNameLupo = "Lupo";
    public const string dbAnwendungsNameBuecherBoss = "BuecherBoss";
    public const string dbAnwendungsNameSprechtag = "Sprechtag";
    public const string dbAnwendungsNameSchulsozialarbeit = "Schulsozialarbeit";
    public const string dbAnwendungsNameEvolution = "Erfassung";
    public const string dbAnwendungsNameTraegerversionEvolution = "Evolution-Traegerversion";
    public const string dbAnwendungsNameKinderheim = "Kinderheim";
    public const string dbAnwendungsNameOGS = "OGS";
    public const string dbAnwendungsNameAeneas = "Aeneas";
    public const string dbAppNameDokMan = "DokMan";

    /// <summary>
    /// Compared by exact string equality against BundesLand, which InitDB reads from the
    /// "Bundesland" environment entry; IstBBS, for example, tests blRheinlandPfalz.
    /// </summary>
    public const string blNiedersachsen = "Niedersachsen";
    public const string blNordrheinWestfalen = "Nordrhein-Westfalen";
    public const string blBerlin = "Berlin";
    public const string blRheinlandPfalz = "Rheinland-Pfalz";
    public const string blBayern = "Bayern";
    public const string blBadenWuerttemberg = "Baden-Württemberg";
    public const string blHessen = "Hessen";
    public const string blSaarland = "Saarland";
    public const string blSachsen = "Sachsen";
    public const string blBrandenburg = "Brandenburg";
    public const string blMecklenburgVorpommern = "Mecklenburg-Vorpommern";
    public const string blThueringen = "Thüringen";
    public const string blSachsenAnhalt = "Sachsen-Anhalt";
    public const string blSchleswigHolstein = "Schleswig-Holstein";
    public const string blHamburg = "Hamburg";
    public const string blBremen = "Bremen";

    /// <summary>
    /// Set by LoadRechte whenever any granted boolean right starts with SCHUELER_ (except
    /// SCHUELER_NOTEN_), LEHRER_ or KLASSEN_ respectively; never set for the Schulsozialarbeit
    /// variant.
    /// </summary>
    public static bool be_Schueler;
    public static bool be_Lehrer;
    public static bool be_Klassen;
    public static string SEODir;
    public static string SEOSchuelerDir;
    public static string SEOConfigDir;
    public static string DokManToken;

    public static string DatenbankVersion;
    public static string Version;
    public static int VersionJahr;

    public const string prgTorbetro = "TORBETRO";
    public const string prgASS = "ASS";
    public const string prgKISS = "KISS";
    public const string prgZgn = "TORBETRO-Zeugnisdruck";
    public const string prgNoten = "Noteneingabe";
    public const string prgSprechtag = "TURBO-Timer";
    public const string prgOberstufe = "TORBETRO-Oberstufe";
    public const string prgGomsth = "GOMSTH-Windows";
    public const string prgInv = "Inventur und Haushalt 2004";
    public const string prgProsa = "Winprosa-Datenanbindung";
    public const string prgSibank = "SibankPLUS";
    public const string prgSibank_Light = "SibankPLUS - light";
    public const string prgFlueMa = "Aeneas Flüchtlings-Manager";
    public const string prgFluV = "FluV (Aeneas) Flüchtlings-Manager";
    public const string prgDokMan = "Dokument-Manager";
    public const string prgSEOSchild = "seo-schild";
    public const string prgLupo = "LupoX";
    public const string prgBuecherBoss = "BücherBOSS";
    public const string prgKinderheim = "Kinderheim";
    public const string prgSchulsozialarbeit = "Schulsozialarbeit";
    public const string prgEvolution = "Evolution";
    public const string prgErfassung = "Erfassung";
    public const string prgEvolutionTraegerversion = "Evolution-Traegerversion";
    public const string prgOGS = "OGS";
    public const string prgTurboVertretung = "Turbo-Vertretung";
    public const string prgSVPlan = "svPlan";
    public const string prgInternerKalender = "Interner Kalender";

    public const int AnzahlDynamikFelderSchueler = 40;
    public const int AnzahlDynamikFelderSchuelerPraktikum = 25;
    public const int AnzahlDynamikFelderLehrer = 20;
    public const int AnzahlDynamikFelderAdressen = 10;

    public const int Noteneingabe_Version = 4;

    public const string Status_Aktiv = "aktiv";
    public const string Status_Warteliste = "Warteliste";
    public const string Status_AbgegangenMitAbschluß = "abgegangen mit Abschluss";
    public const string Status_Abgegangen = "abgegangen";
    public const string Status_Schulwechsel = "Schulwechsel";
    public const string Status_Beurlaubt = "beurlaubt";
    public const string Status_BeurlaubtKurz = "beurlaubt(kurz)";
    public const string Status_Ungeklärt = "ungeklärt";
    public const string Status_Gastschüler = "Gastschüler";
    public const string Status_Bewerber = "Bewerber";
    public const string Status_Unangemeldet = "unangemeldet";
    public const string Status_Instrumentallehrer = "Instrumentallehrer";
    public const string Status_SonstigesPersonal = "Sonstiges Personal";
    public const string Status_Zeugnis_Versetzt = "versetzt";
    public const string Status_Zeugnis_NichtVersetzt = "nicht versetzt";
    public static bool skipProgrammstartFunktionen = false;
    /// <summary>
    /// When true, GetDBConnect fills a null server or tenant from the registry and writes the final
    /// choice back there.
    /// </summary>
    public static bool RegistryFuerMandantenauswahlVerwenden = true;

    public const string DruckOptionenEnv = "LG_Druck_Optionen";
    #endregion

    #region Halbjahr

    /// <summary>
    /// Builds a caption from the program variant. Two variants get a fixed prefix, the
    /// Schulsozialarbeit variant ignores both arguments, and any other variant yields
    /// "ProgrammVersion info+halbJahr" with a single space after the version.
    /// </summary>
    public static string HalbjahrInfo(string info, string halbJahr)
    {
      if (ProgrammVersion == prgTorbetro)
        return string.Format("Torbetro-Schuldaten {0}{1}", info, halbJahr);
      else if (ProgrammVersion == prgASS)
        return string.Format("ASS-Windows {0}{1}", info, halbJahr);
      else if (ProgrammVersion == prgSchulsozialarbeit)
      {
        return "AURORA-Schulsozialarbeit";
      }
      return string.Format("{0} {1}{2}", ProgrammVersion, info, halbJahr);
    }

    /// <summary>
    /// ID des Schuljahres
    /// </summary>
    public static int HalbjahrID = 0;

    /// <summary>
    /// Name des Halbjahrs
    /// </summary>
    public static string HalbjahrName = "";

    /// <summary>
    /// Reorders "S.YYYY/YYYY" names so the end year leads and the semester follows. Example:
    /// "2.2023/2024" becomes "20242" and "1.2024/2025" becomes "20251", so the first compares
    /// lower. Names shorter than 5 characters are compared unchanged.
    /// </summary>
    public static int CompareHalbjahre(string hj1, string hj2)
    {
      string h1s = hj1.Length < 5 ? hj1 : hj1.Substring(hj1.Length - 4, 4) + hj1.Substring(0, 1);
      string h2s = hj2.Length < 5 ? hj2 : hj2.Substring(hj2.Length - 4, 4) + hj2.Substring(0, 1);
      return h1s.CompareTo(h2s);
    }

    public static int bgColor = -1;

    /// <summary>
    /// Callers receive -1 for the listed variants. Otherwise HalbjahrName is compared with the
    /// environment entry "aktuelleshalbjahr": an earlier half-year reads VergHjFarbe, a later one
    /// ZukHjFarbe, and the current one AktHjFarbe. Any comparison result other than -1 or 1 falls
    /// to the current-half-year case.
    /// </summary>
    public static int HalbjahrFarbe()
    {
      if (ProgrammVersion.In(prgSchulsozialarbeit, prgErfassung, prgEvolution, prgEvolutionTraegerversion))
        return -1;
      switch (CompareHalbjahre(HalbjahrName, GetTorbetroEnv("aktuelleshalbjahr")))
      {
        case -1:
          return GetTorbetroEnvInt("VergHjFarbe", 0xff);
        case 1:
          return GetTorbetroEnvInt("ZukHjFarbe", 0xff00);
        default:
          return GetTorbetroEnvInt("AktHjFarbe", -1);
      }
    }

    /// <summary>
    /// Assumes the "S.YYYY/YYYY" layout: "1.2023/2024" gives 2023. A name shorter than 6 characters
    /// throws in Substring.
    /// </summary>
    public static int GetAnfangsJahr()
    {
      return Str2Int(HalbjahrName.Substring(2, 4));
    }

    /// <summary>
    /// Reads the year after the slash: "1.2023/2024" gives 2024; a name shorter than 11 characters
    /// throws.
    /// </summary>
    public static int GetEndJahr()
    {
      return Str2Int(HalbjahrName.Substring(7, 4));
    }

    /// <summary>
    /// Drops the semester digit and the dot: "1.2023/2024" gives "2023/2024".
    /// </summary>
    public static string GetSchuljahr()
    {
      return HalbjahrName.Substring(2);
    }

    /// <summary>
    /// An empty name returns 0 instead of failing in Substring; otherwise the first character is
    /// converted, so "2.2023/2024" gives 2.
    /// </summary>
    public static int GetSemester()
    {
      if (HalbjahrName.Leer())
        return 0;
      else
        return Str2Int(HalbjahrName.Substring(0, 1));
    }

    #endregion

    #region Rechte

    /// <summary>
    /// aktuelle Exe
    /// </summary>
    public static string EXEPath = "";

    /// <summary>
    /// aktuelle UserID
    /// </summary>
    public static int UserID = 0;

    /// <summary>
    /// aktuelle UserName
    /// </summary>
    public static string UserName = "";

    /// <summary>
    /// Anwenderrechte
    /// </summary>
    private static readonly Dictionary<string, bool> AnwenderRechte = new Dictionary<string, bool>();
    /// <summary>
    /// Feldberechtigungen als Dictionary mit Key !SCHUELER#feldname"
    /// Wert 0= kein Recht, 1=Leserecht, 2=Schreibrecht
    /// </summary>
    private static readonly Dictionary<string, int> FeldBerechtigungen = new Dictionary<string, int>();

    /// <summary>
    /// Rechte im Zusammenhang mit Schülern
    /// </summary>
    public static bool ur_Schüler_Listendruck = false;
    /// <summary>
    /// These ur_ flags are cached HatRecht results. Only LoadRechte assigns them, and for
    /// Schulsozialarbeit neither assigning branch runs, so the values from an earlier load remain.
    /// </summary>
    public static bool ur_Lehrer_Listendruck = false;
    public static bool ur_ListenÄndern = false;
    public static bool ur_AusgewählteKlassen = false;
    public static bool ur_Administrator = false;
    public static bool ur_Schueler_Noten_Lesen = false;
    public static bool ur_NotenVerwaltung = false;
    public static bool ur_Ausleihe_Aendern = false;
    public static bool ur_Kasse_Buchungen = false;
    public static bool ur_Import_Export = false;
    public static bool ur_Kopfnoten_Lesen = false;
    public static bool ur_Adressdatei = false;
    public static bool ur_Listendruck = false;
    public static bool ur_Formulare_Drucken = false;
    public static bool ur_Statistiken = false;
    public static bool ur_Gremien_lesen = false;


    /// <summary>
    /// Rebuilds every rights cache for uid. Boolean columns of the Anwender row become
    /// AnwenderRechte, then field-level rights are derived (OGS: per-user table, most others:
    /// Rechte_Felder combined with area rights), then the ur_ flags. OnDBChange calls this again
    /// after a database change.
    /// </summary>
    public static void LoadRechte(int uid)
    {
      UserID = uid;
      Recordset rs = db.OpenRecordset("SELECT * FROM Anwender WHERE id{=IQ}", uid);
      AnwenderRechte.Clear();
      FeldBerechtigungen.Clear();
      // DokManToken is read only when the column exists; otherwise it keeps its previous value.
      if (rs.GibtField("DokManToken"))
      {
        DokManToken = rs.GetStr("DokManToken");
      }
      be_Schueler = false;
      be_Lehrer = false;
      be_Klassen = false;
      // With no Anwender row, AnwenderRechte stays empty and HatRecht returns false for every name
      // without logging.
      if (rs.eof())
        UserName = "";
      else
      {
        // Only boolean columns count as rights; the column name is used as the dictionary key
        // exactly as the recordset reports it.
        for (int i = rs.ColumnCount() - 1; i >= 0; i--)
        {
          if (rs.FieldType(i) == fType.ftBoolean)
          {
            string name = rs.FieldName(i);
            // Under a Ruhelizenz, the change, add, undelete and delete rights are left out of the
            // dictionary altogether. HatRecht then logs them as unknown and returns false.
            if (!IstRuhelizenz || (!name.EndsWith("_Aendern", StringComparison.CurrentCultureIgnoreCase)
                && !name.EndsWith("_Add", StringComparison.CurrentCultureIgnoreCase)
                && !name.EndsWith("_Undelete", StringComparison.CurrentCultureIgnoreCase)
                && !name.EndsWith("_Delete", StringComparison.CurrentCultureIgnoreCase)
                ))
            {
              AnwenderRechte.Add(name, rs.GetColBool(i));
            }
            // The be_ flags are taken from the raw column value, so a right skipped above under a
            // Ruhelizenz can still set them.
            if (rs.GetColBool(i) && ProgrammVersion != prgSchulsozialarbeit)
            {
              if (name.StartsWith("SCHUELER_") && ! name.StartsWith("SCHUELER_NOTEN_"))
               be_Schueler = true;
              if (name.StartsWith("LEHRER_"))
                be_Lehrer = true;
              if (name.StartsWith("KLASSEN_"))
                be_Klassen = true;
            }
          }
        }
        UserName = rs.GetString("Name");
      }
      rs.Close();
      db.SetCtx("UserName", UserName);
      // OGS reads explicit per-user values (0, 1, 2) keyed "BEREICH#FELDNAME" in upper case. When
      // a key repeats, the first row read wins.
      if (ProgrammVersion == prgOGS)
      {
        // neues Rechtesystem
        rs = db.OpenRecordset("SELECT * FROM Anwender_Rechte_Felder where Anwender={IQ}", UserID);
        while (!rs.eof())
        {
          string key = (rs.GetString("Bereich") + "#" + rs.GetString("FeldName")).ToUpper();
          int recht;
          if (!FeldBerechtigungen.TryGetValue(key, out recht))
          {
            FeldBerechtigungen.Add(key, rs.GetInt("Recht"));
          }
          rs.MoveNext();
        }
        rs.Close();

        // The OGS right names differ from the others. Both list-printing flags and ur_Listendruck
        // all come from Listen_Lesen.
        ur_Administrator = HatRecht("Administrator");
        ur_Schüler_Listendruck = HatRecht("Listen_Lesen");
        ur_Lehrer_Listendruck = HatRecht("Listen_Lesen");
        ur_ListenÄndern = HatRecht("Listen_Aendern");
        ur_Listendruck = HatRecht("Listen_Lesen");
        ur_Formulare_Drucken = HatRecht("Formulare_Lesen");
      }
      else if (!ProgrammVersion.In(prgSchulsozialarbeit, prgEvolution))
      {
        // Each Rechte_Felder row ties a field to an area right. Example: Bereich "Schueler", Recht
        // "Adresse", FeldName "Strasse" gives key1 "SCHUELER_ADRESSE" and key "SCHUELER#STRASSE".
        // With SCHUELER_ADRESSE_AENDERN granted and NurLesen false the field gets 2; with only
        // SCHUELER_ADRESSE_LESEN it gets 1; otherwise no entry, which FeldRecht reads as 0.
        rs = db.OpenRecordset("SELECT * FROM Rechte_Felder");
        while (!rs.eof())
        {
          string key1 = (rs.GetString("Bereich") + "_" + rs.GetString("Recht")).ToUpper();
          string key = (rs.GetString("Bereich") + "#" + rs.GetString("FeldName")).ToUpper();
          int recht;
          if (!FeldBerechtigungen.TryGetValue(key, out recht))
          {
            // NurLesen and a Ruhelizenz both cap a field at read access even when the change right
            // is granted.
            if (HatRecht(key1 + "_AENDERN") && !rs.GetBool("NurLesen") && !IstRuhelizenz)
              FeldBerechtigungen.Add(key, 2);
            else if (HatRecht(key1 + "_LESEN"))
              FeldBerechtigungen.Add(key, 1);
          }
          rs.MoveNext();
        }
        rs.Close();
      }
      // Outside SSA and OGS, the ur_ flags use the classic column names; an OGS load has already
      // set its own subset above.
      if (!ProgrammVersion.In(prgSchulsozialarbeit, prgOGS))
      {
        ur_Schüler_Listendruck = HatRecht("Schueler_Listendruck");
        ur_Lehrer_Listendruck = HatRecht("Lehrer_Listendruck");
        ur_ListenÄndern = HatRecht("ListenAendern");
        ur_AusgewählteKlassen = HatRecht("AusgewaehlteKlassen");
        ur_Administrator = HatRecht("Administrator");
        ur_Schueler_Noten_Lesen = HatRecht("Schueler_Noten_Lesen");
        ur_NotenVerwaltung = HatRecht("NotenVerwaltung");
        ur_Ausleihe_Aendern = HatRecht("Ausleihe_Aendern");
        ur_Kasse_Buchungen = HatRecht("Kasse_Buchungen");
        ur_Import_Export = HatRecht("Import_Export");
        ur_Kopfnoten_Lesen = HatRecht("Kopfnoten_Lesen");
        ur_Adressdatei = HatRecht("Adressdatei");
        ur_Listendruck = HatRecht("Listendruck");
        ur_Formulare_Drucken = HatRecht("Formulare_Drucken");
        ur_Statistiken = HatRecht("Statistiken");
        ur_Gremien_lesen= HatRecht("Gremien_lesen");
      }
      // Subscribers are told about the new user only after all caches and the UserName context are
      // in place.
      dConv.OnUserChange?.Invoke();

    }

    /// <summary>
    /// The name is upper-cased before lookup and the dictionary compares case-sensitively, so only
    /// keys stored in upper case can match. With no rights loaded at all the result is false
    /// without logging; once rights are loaded, an unknown name is logged and also returns false.
    /// </summary>
    public static bool HatRecht(string Name)
    {
      bool hat = false;
      if (AnwenderRechte.Count > 0)
      {
        if (!AnwenderRechte.TryGetValue(Name.ToUpper(), out hat))
        {
          LogMsg(string.Format("Unbekanntes Recht: {0}", Name));
        }
      }
      return hat;
    }

    /// <summary>
    /// Returns true if any granted right starts with prefix and with none of the exceptions.
    /// Example: prefix "Schueler_" with exception "Schueler_Noten_" is true for SCHUELER_ADRESSE
    /// but false if only SCHUELER_NOTEN_LESEN is granted.
    /// </summary>
    public static bool RechtVorhanden(string prefix, params string[] Ausnahmen)
    {
      // The exception array is upper-cased in place, so a caller passing its own array sees it
      // changed.
      prefix = prefix.ToUpper();
      if (Ausnahmen != null)
      {
        for (int i = Ausnahmen.Length - 1; i >= 0; i--)
          Ausnahmen[i] = Ausnahmen[i].ToUpper();
      }
      foreach (string k in AnwenderRechte.Keys)
      {
        if (k.StartsWith(prefix))
        {
          bool erlaubt = true;
          if (Ausnahmen != null)
          {
            for (int i = Ausnahmen.Length - 1; i >= 0; i--)
              if (k.StartsWith(Ausnahmen[i])) erlaubt = false;
          }
          if (erlaubt && AnwenderRechte[k])
            return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Linear scan; tells OGS whether a table has any field rules at all.
    /// </summary>
    private static bool FeldBerechtigungenVorhanden(string tabelle)
    {
      foreach (string k in FeldBerechtigungen.Keys)
      {
        if (k.StartsWith(tabelle.ToUpper() + "#")) return true;
      }
      return false;
    }

    /// <summary>
    /// Returns 0 (none), 1 (read) or 2 (write). Noten and Schulsozialarbeit always get 2. OGS gets
    /// 2 for tables without rules and for unlisted fields. Other variants restrict only X_SCHUELER
    /// and X_LEHRER, where an unlisted field gets 0, and give 2 for every other table.
    /// </summary>
    public static int FeldRecht(string Tabelle, string Feld)
    {
      if (ProgrammVersion == prgNoten) return 2;
      else if (ProgrammVersion == prgSchulsozialarbeit) return 2;
      else if (ProgrammVersion == prgOGS)
      {
        if (!FeldBerechtigungenVorhanden(Tabelle)) return 2;
        int recht=0;
        if (!FeldBerechtigungen.TryGetValue(Tabelle.ToUpper() + "#" + Feld.ToUpper(), out recht))
          recht = 2;
        return recht;
      }
      else
      {
        int recht = 0;
        // Example: ("x_schueler", "Strasse") looks up "SCHUELER#STRASSE"; ("Klassen", anything)
        // returns 2.
        switch (Tabelle.ToUpper())
        {
          case "X_SCHUELER":
            if (!FeldBerechtigungen.TryGetValue("SCHUELER#" + Feld.ToUpper(), out recht))
              recht = 0;
            break;
          case "X_LEHRER":
            if (!FeldBerechtigungen.TryGetValue("LEHRER#" + Feld.ToUpper(), out recht))
              recht = 0;
            break;
          default:
            recht = 2; break;
        }
        return recht;
      }
    }

    /// <summary>
    /// True for both 1 and 2, since a write right includes reading.
    /// </summary>
    public static bool HatLeseRecht(string Tabelle, string Feld)
    {
      return FeldRecht(Tabelle, Feld) >= 1;
    }

    /// <summary>
    /// True only for the value 2 from FeldRecht.
    /// </summary>
    public static bool HatSchreibRecht(string Tabelle, string Feld)
    {
      return FeldRecht(Tabelle, Feld) >= 2;
    }

    #endregion

    #region Programme

    /// <summary>
    /// aktuelles Programm
    /// </summary>
    public static string ProgrammVersion = "???";
    public static bool IsBeta = false;
    public static bool InterneFunktionen = false;
    public static string AnwendungName = "TorbetroSD";
    public static bool IsLight = false;
    public static bool KorrespondenzEnable = false;
    public static bool BankverbindungEnable = false;
    public static bool TerminEnable = false;
    public static bool KasseEnable = false;
    public static bool SperreLeer = false;
    public static bool SperreRestore = false;
    public static bool SperreBackup = false;
    /// <summary>
    /// Allow list of (server, tenant) pairs read by InitMandantenVerwaltung; a blank tenant allows
    /// every tenant on that server.
    /// </summary>
    public static List<Tuple<string, string>> ZulässigeMandanten = new List<Tuple<string, string>>();
    /// <summary>
    /// Restricts LoadRechte: change/add/delete rights are dropped and no field gets write access.
    /// </summary>
    public static bool IstRuhelizenz = false;
    public static int MaxUserAccounts = -1;
    public static int MaxUserSessions = -1;
    public static bool HatOnlineAnmeldung = false;
    public static bool HatDokMan = false;

    public static bool IstOberstufe()
    {
      return ProgrammVersion.Gleich(prgOberstufe) || ProgrammVersion.Gleich(prgGomsth);
    }

    public static bool IstGomsth()
    {
      return ProgrammVersion.Gleich(prgGomsth);
    }

    public static bool IstSibank()
    {
      return ProgrammVersion.Gleich(prgSibank) || ProgrammVersion.Gleich(prgSibank_Light);
    }

    public static bool IstSibankLight()
    {
      return ProgrammVersion.Gleich(prgSibank_Light);
    }

    public static bool IstZeugnisdruck()
    {
      return ProgrammVersion.Gleich(prgZgn) || ProgrammVersion.Gleich(prgNoten);
    }

    public static bool IstNoten()
    {
      return ProgrammVersion == prgNoten;
    }

    public static bool IstAeneas()
    {
      return ProgrammVersion.In(prgFlueMa, prgFluV);
    }

    public static bool IstWolfsburg()
    {
      return Utils.Tools.AnwenderEintrag.ToUpper().Contains("WOLFSBURG");
    }

    public static bool IstSEOSchildSchnittstelle()
    {
      return ProgrammVersion.Gleich(prgSEOSchild);
    }

    public static bool IstBBS(bool nurBBS = false)
    {
      return IstBBS(GetTorbetroEnv("schulart"), nurBBS);
    }

    /// <summary>
    /// Only Rheinland-Pfalz is evaluated; every other Bundesland returns false. The numeric key of
    /// the school form is looked up by its name: 800 to 899 counts, and key 23 counts too unless
    /// nurBBS is set. An unknown name yields the default 0 and so false.
    /// </summary>
    public static bool IstBBS(string Schulform, bool nurBBS = false)
    {
      // The getter can return null only if dbMain was set to null.
      if (db == null)
        return false;
      else if (BundesLand == blRheinlandPfalz)
      {
        int sf = Convert.ToInt32(db.DoSQL(0, "SELECT Val(schluessel) FROM schulformen WHERE bezeichnung{=SQ}", Schulform));
        return (sf >= 800 && sf <= 899) || (!nurBBS && sf == 23);
      }
      else return false;
    }

    public static bool IstSprechtag()
    {
      return ProgrammVersion == prgSprechtag;
    }

    public static bool IstAurora()
    {
      return ProgrammVersion == prgSchulsozialarbeit;
    }

    public static bool IstEvolution()
    {
      return ProgrammVersion == prgEvolution;
    }
    public static bool IstSSAoderEvolution()
    {
      return ProgrammVersion == prgSchulsozialarbeit || ProgrammVersion == prgEvolution
             || ProgrammVersion == prgEvolutionTraegerversion;
    }
    public static bool IstOGS()
    {
      return ProgrammVersion == prgOGS;
    }

    public static bool IstVertretung()
    {
      return ProgrammVersion.In(prgSVPlan, prgTurboVertretung);
    }

    public static bool IstSvPlan()
    {
      return ProgrammVersion == prgSVPlan;
    }

    #endregion

    #region TorbetroEnv

    /// <summary>
    /// Case-insensitive in-memory copy of TorbetroEnvironment. LoadTorbetroEnv fills it and
    /// SetTorbetroEnv writes through it; the dictionary doubles as the lock object for every
    /// access.
    /// </summary>
    private static readonly Dictionary<string, string> TorbetroEnv = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gibt den Wert zum Schlüssel VarName zurück
    /// </summary>
    public static string GetTorbetroEnv(string VarName)
    {
      lock (TorbetroEnv)
      {
        string value;
        if (TorbetroEnv.TryGetValue(VarName, out value))
        {
          return value;
        }
      }
      return "";
    }

    /// <summary>
    /// Gibt den Wert zum Schlüssel VarName als BOOLEAN zurück
    /// </summary>
    public static bool GetTorbetroEnvBool(string VarName, bool def = false)
    {
      // Null, empty and whitespace-only values fall back to def, so a stored blank never reaches
      // GetBool.
      string str = GetTorbetroEnv(VarName);
      if (string.IsNullOrWhiteSpace(str))
        return def;
      else
        return Utils.Tools.GetBool(str);
    }

    /// <summary>
    /// Gibt den Wert zum Schlüssel VarName als INTEGER zurück
    /// </summary>
    public static int GetTorbetroEnvInt(string VarName, int def = 0)
    {
      string str = GetTorbetroEnv(VarName);
      if (string.IsNullOrWhiteSpace(str))
        return def;
      else
        return Str2Int(str);
    }

    /// <summary>
    /// Gibt den Wert zum Schlüssel VarName als DOUBLE zurück
    /// </summary>
    public static double GetTorbetroEnvDouble(string VarName, double def = 0)
    {
      string str = GetTorbetroEnv(VarName);
      if (string.IsNullOrWhiteSpace(str))
        return def;
      else
        return Str2Float(str);
    }

    /// <summary>
    /// Setzten Der Eigenschaft zum Schlüssel VarName auf Wert
    /// </summary>
    public static void SetTorbetroEnv(string Name, string Wert)
    {
      // Writing a value equal to the cached one returns early and never touches the database.
      if (Tools.Gleich(Wert, GetTorbetroEnv(Name)))
        return;
      lock (TorbetroEnv)
      {
        // The cache keeps the caller's spelling of Name while the table receives it upper-cased;
        // the case-insensitive comparer makes both refer to the same entry.
        TorbetroEnv[Name] = Wert;
        // The cache is updated before the write. If the transaction fails, the in-memory value and
        // the table can differ until LoadTorbetroEnv runs.
        var pSetTorbetroEnv = db.GetPrepared(
            @"UPDATE OR INSERT INTO TorbetroEnvironment (Name,Wert) VALUES (?,?) Matching(Name)");
        // The database write runs while the lock is still held, so concurrent writers reach the
        // table one at a time.
        db.InTrans(() =>
        {
          pSetTorbetroEnv.Execute(Name.ToUpper(), Wert);
        });
      }
    }
    /// <summary>
    /// Setzten Der Eigenschaft zum Schlüssel VarName auf Wert
    /// </summary>
    public static void SetTorbetroEnv(string Name, int Wert)
    {
      SetTorbetroEnv(Name, Wert.ToString());
    }
    /// <summary>
    /// Setzten Der Eigenschaft zum Schlüssel VarName auf Wert
    /// </summary>
    public static void SetTorbetroEnv(string Name, double Wert)
    {
      // Invariant culture keeps the dot as decimal separator ("1.5", not "1,5") independent of the
      // machine's locale.
      SetTorbetroEnv(Name, Wert.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Setzten Der Eigenschaft zum Schlüssel VarName auf Wert
    /// </summary>
    public static void SetTorbetroEnv(string Name, bool Wert)
    {
      // Booleans are stored as "1"/"0".
      SetTorbetroEnv(Name, Wert ? "1" : "0");
    }

    /// <summary>
    /// Typ der Benutzerumgebungsvariable
    /// </summary>
    public enum UserEnvType: int
    {
      /// <summary>
      /// The numeric value is written to the Typ column: Empty 0, String 1, Integer 2, Boolean 3,
      /// Double 4.
      /// </summary>
      Empty, String, Integer, Boolean, Double
    }

    public static void SetUserEnv(string Name, string Wert, UserEnvType typ)
    {
      SetUserEnv(Name, Wert, typ, UserID);
    }
    /// <summary>
    /// Upserts one row per (upper-cased name, user id), so writing again for the same user replaces
    /// the previous value. The value is also written to the log.
    /// </summary>
    public static void SetUserEnv(string Name, string Wert, UserEnvType typ, int aUserId)
    {
      db.InTrans(()=>
      {
        var pSetUserEnv = db.GetPrepared(
          @"UPDATE OR INSERT INTO UserEnvironment (Name,AnwenderID,Typ,Wert) VALUES (?,?,?,?) MATCHING(Name,AnwenderID)");
        pSetUserEnv.Execute(Name.ToUpper(), aUserId, (int)typ, Wert);
      });
      LogMsg("SetUserEnv({0},{1})", Name, Wert);
    }

    public static void SetUserEnv(string Name, string Wert)
    {
      SetUserEnv(Name, Wert, UserEnvType.String);
    }

    public static void SetUserEnv(string Name, int Wert)
    {
      SetUserEnv(Name, Wert.ToString(), UserEnvType.Integer);
    }

    public static void SetUserEnv(string Name, double Wert)
    {
      SetUserEnv(Name, Wert.ToString(CultureInfo.InvariantCulture), UserEnvType.Double);
    }

    public static void SetUserEnv(string Name, bool Wert)
    {
      SetUserEnv(Name, Wert ? "1" : "0", UserEnvType.Boolean);
    }

    /// <summary>
    /// Gibt den Wert zum Schlüssel VarName zurück
    /// </summary>
    private static bool GetUserEnv(string Name, out string Wert)
    {
      string wertTemp = null;
      db.InTrans(() =>
      {
        // Reads only rows of the current UserID; the SQL Trim turns a whitespace-only value into
        // an empty one, which then counts as unset.
        var pGetUserEnv = db.GetPrepared("SELECT Trim(Wert) FROM UserEnvironment WHERE Name=? AND AnwenderID=?");
        pGetUserEnv.SetParam(0, Name.ToUpper());
        pGetUserEnv.SetParam(1, UserID);
        // An empty or missing value counts as not set. The caller's default then applies, which is
        // usually the global TorbetroEnv value of the same name.
        wertTemp = pGetUserEnv.DoSQL("");
      });
      Wert = wertTemp;
      LogMsg("GetUserEnv({0})={1}", Name, Wert);
      // Returning false routes callers to their default; Wert may be null or empty in that case.
      return !string.IsNullOrEmpty(Wert);
    }

    public static string GetUserEnvString(string Name, string Default)
    {
      string wert;
      if (GetUserEnv(Name, out wert))
      {
        return wert;
      }
      return Default;
    }
    /// <summary>
    /// The per-user value overrides the global TorbetroEnv value of the same name.
    /// </summary>
    public static string GetUserEnvString(string Name)
    {
      return GetUserEnvString(Name, GetTorbetroEnv(Name));
    }
    /// <summary>
    /// Example: the global entry is "5". With no user row the result is 5 (through the overload
    /// below); with a user row "7" it is 7.
    /// </summary>
    public static int GetUserEnvInt(string Name, int Default)
    {
      string wert;
      if (GetUserEnv(Name, out wert))
      {
        return Str2Int(wert);
      }
      return Default;
    }
    public static int GetUserEnvInt(string Name)
    {
      return GetUserEnvInt(Name, GetTorbetroEnvInt(Name, 0));
    }
    public static double GetUserEnvDouble(string Name, double Default)
    {
      string wert;
      if (GetUserEnv(Name, out wert))
      {
        return Str2Float(wert);
      }
      return Default;
    }
    public static double GetUserEnvDouble(string Name)
    {
      return GetUserEnvDouble(Name, GetTorbetroEnvDouble(Name, 0));
    }
    public static bool GetUserEnvBool(string Name, bool Default)
    {
      string wert;
      if (GetUserEnv(Name, out wert))
      {
        return Tools.GetBool(wert);
      }
      return Default;
    }
    public static bool GetUserEnvBool(string Name)
    {
      return GetUserEnvBool(Name, GetTorbetroEnvBool(Name, false));
    }

    #endregion

    #region Netzwerksperre

    /// <summary>
    /// Formats Sperre with p and checks it inside a transaction. The result is the name of the user
    /// holding a matching lock, an empty result meaning free; LIKE lets the pattern contain SQL
    /// wildcards.
    /// </summary>
    public static string SperrePrüfen(string Sperre, params object[] p)
    {
      string msg = "";
      db.InTrans(() =>
      {
        msg = DoSperrePruefen(Sperre, p);
      });
      return msg;
    }

    /// <summary>
    /// Checks the entries in order and stops at the first one held by someone else. Each entry is
    /// formatted with no arguments, so it must not contain placeholders.
    /// </summary>
    public static string SperrenPrüfen(params string[] sperren)
    {
      string msg = "";
      db.InTrans(() =>
      {
        foreach (string s in sperren)
        {
          msg = DoSperrePruefen(s);
          if (!string.IsNullOrWhiteSpace(msg)) return;
        }
      });
      return msg;
    }
    /// <summary>
    /// Locks owned by the current connection never block, because of the CURRENT_CONNECTION filter;
    /// a blank or null holder is reported as "&lt;unbekannt&gt;".
    /// </summary>
    static string DoSperrePruefen(string sperre, params object[] parameters)
    {
      string s = string.Format(sperre, parameters);
      // For the Gomsth variant, the separate BEARBEITUNGSSPERREN table is checked first and
      // without any session filter; a hit is marked " (extern)".
      if (IstGomsth())
      {
        var pGetSperreGomsth = db.GetPrepared(
              @"SELECT CASE WHEN (Trim(UserName) = '' OR UserName IS NULL) THEN '<unbekannt>' ELSE UserName END FROM BEARBEITUNGSSPERREN WHERE Sperre LIKE ? ");
        pGetSperreGomsth.SetParam(0, s);
        string extSperreGomsth = pGetSperreGomsth.DoSQL();
        if (!string.IsNullOrEmpty(extSperreGomsth))
        {
          return extSperreGomsth + " (extern)";
        }
      }
      var pGetSperre = db.GetPrepared(
            @"SELECT CASE WHEN (Trim(UserName)='' OR UserName IS NULL) THEN '<unbekannt>' ELSE UserName END FROM Netzwerksperren WHERE SessionID<>CURRENT_CONNECTION AND Sperre LIKE ?");
      pGetSperre.SetParam(0, s);
      return pGetSperre.DoSQL();
    }

    /// <summary>
    /// Löscht die Bearbeitungssperre Sperre
    /// </summary>
    public static void SperreLöschen(string Sperre, params object[] p)
    {
      // Blank lock names are ignored. Only rows inserted by this connection are deleted, so
      // another session's matching lock stays.
      if (!string.IsNullOrWhiteSpace(Sperre))
      {
        db.InTrans(() =>
        {
          var pDelSperre = db.GetPrepared(
            @"DELETE FROM Netzwerksperren WHERE Sperre LIKE ? AND SessionID=CURRENT_CONNECTION");
          pDelSperre.Execute(string.Format(Sperre, p));
        });
      }
    }

    /// <summary>
    /// Setzte die Bearbeitungsperre Sperre
    /// 
    /// </summary>
    public static string SperrenSetzen(params string[] Sperren)
    {
      return SperrenSetzen(Sperren, false);
    }

    /// <summary>
    /// Setzt die Bearbeitungsperre Sperre, prüft, ob eine der Sperren in WeitereSperrenPruefen blockiert ist.
    /// Gibt, falls blockiert, den Ausdruck zurück.
    /// </summary>
    public static string SperreSetzen(string Sperre, params string[] WeitereSperrenPruefen)
    {
      var liste = new List<string>();
      liste.Add(Sperre);
      liste.AddRange(WeitereSperrenPruefen);
      return SperrenSetzen(liste.ToArray(), true);
    }

    /// <summary>
    /// All given locks are checked before anything is inserted, in the same transaction. If one is
    /// held, its holder is returned and nothing is written. Otherwise either every lock or only the
    /// first is inserted. Example: SperreSetzen("SCHUELER_12", "KLASSE_5A") checks both but inserts
    /// only "SCHUELER_12".
    /// </summary>
    static string SperrenSetzen(string[] Sperren, bool nurErsteSetzen)
    {
      string msg = "";
      if (Sperren.Length > 0)
      {
        db.InTrans(() =>
        {
          foreach (string s in Sperren)
          {
            msg = DoSperrePruefen(s);
            if (msg != "")
              return;
          }
          var pInsSperre = db.GetPrepared(
              @"INSERT INTO Netzwerksperren (SessionID,UserName,Sperre) VALUES (CURRENT_CONNECTION,?,?)");
          // SperreSetzen passes true: the additional names are only preconditions, not locks of
          // its own.
          if (nurErsteSetzen)
            pInsSperre.Execute(UserName, Sperren[0]);
          else
          {
            foreach (string s in Sperren)
            {
              pInsSperre.Execute(UserName, s);
            }
          }
        });
      }
      return msg;
    }

    // Warten bis Sperre freigegeben ist
    public static void WarteSperre(String Sperre)
    {
      // Polls once per second until the lock can be set, with no upper limit; on return this
      // connection holds the lock.
      String Msg = "";

      Msg = SperreSetzen(Sperre);

      while (!string.IsNullOrWhiteSpace(Msg))
      {
        System.Threading.Thread.Sleep(1000);
        Msg = SperreSetzen(Sperre);
      }
    }
    #endregion

    #region DB-Connect und LogIn

    public static void InitDB(Datenbank db)
    {
      // The change handler is attached only on the first call, so later reconnects do not register
      // it again.
      if (FirstOpen)
      {
        dConv.OnDBChange += new dConv.SignalDelegate(OnDBChange);
        FirstOpen = false;
      }
      // SessionID is later used by StarteDbThread to copy this session's context variables to
      // worker connections.
      SessionID = db.current_connection;
      if (db.GibtTabelle("TorbetroEnvironment", true))
      {
        LoadTorbetroEnv(db);
      }
      // Read after LoadTorbetroEnv, so it is this database's value.
      BundesLand = Cfg.GetTorbetroEnv("Bundesland");
    }

    static private bool FirstOpen = true;

    /// <summary>
    /// Reloads rights only when a user has logged in (UserID not 0).
    /// </summary>
    static private void OnDBChange()
    {
      if (UserID != 0)
        LoadRechte(UserID);
    }

    /// <summary>
    /// Die letzte Session, bei der die Datei geschrieben wurde
    /// </summary>
    public static int SessionID = 0;

    #endregion

    #region LKZ

    /// <summary>
    /// Finds or creates the LizenzDaten row for Name and fills a LicCheck from it. Transaction mode
    /// is restored in finally: with smart commit DoSmartCommit runs before and after; in plain
    /// autocommit a transaction is begun and closed with Commit(false); otherwise Commit(true) runs
    /// on both sides.
    /// </summary>
    public static LicCheck LoadLic(string Name, bool MitZeitCheck = true)
    {
      // Captured once, so the finally block closes the connection in the same mode it was opened
      // in.
      bool autoTrans =  db.IsAutoCommit() && ! db.IsSmartCommit();

      if (db.IsSmartCommit())
      {
        db.DoSmartCommit();
      }
      else
      {
        if (autoTrans)
          db.BeginTrans();
        else
          db.Commit(true);
      }

      try
      {
        var rs = db.OpenRecordset("SELECT * FROM LizenzDaten WHERE PrgName={SQ}", Name);
        // Without a row, time checking inserts one stamped with the current time; a lookup without
        // time checking returns null instead, which HatLizenz relies on.
        if (rs.eof())
        {
          if (MitZeitCheck)
          {
            rs.AddNew();
            rs.SetField("PrgName", Name);
            rs.SetField("InstallDate", DateTime.Now);
            rs.Update();
          }
          else
          {
            rs.Close();
            return null;
          }
        }
        LicCheck c = new LicCheck();
        c.AnwenderName = rs.GetStr("Name");
        c.PLZOrt = rs.GetStr("PLZOrt");
        c.GueltigBis = rs.GetStr("Ablauf");
        c.LizenzArt = rs.GetStr("LizenzArt");
        c.LizenzCode = rs.GetStr("LizenzKey");
        c.ProgrammName = Name;
        c.Installation = rs.GetDate("InstallDate");
        c.LastStartDatum = rs.GetDate("LastStart");
        // The recordset's Bookmark is kept as the id for the LastStart update after the recordset
        // is closed.
        int id = rs.Bookmark;
        rs.Close();
        // LastStart is advanced at most once per day.
        if (MitZeitCheck && c.LastStartDatum.Date < DateTime.Today)
        {
          db.InTrans(() =>
          {
            db.Execute("UPDATE LizenzDaten SET LastStart=CURRENT_DATE WHERE id={I}", id);
          });
        }
        if (DateTime.Now.Day == 1 && DateTime.Now.Month == 1 && DateTime.Now.Year == 1995)
        {
          db.Execute("UPDATE LizenzDaten SET LastStart=InstallDate");
        }
        else if (MitZeitCheck && (c.LastStartDatum > DateTime.Now.AddHours(3) || c.Installation > DateTime.Now.AddHours(3)))
        {
          // Reached when LastStart or InstallDate lies more than 3 hours in the future. Example:
          // LastStart is tomorrow 00:00. At 20:00 that is 4 hours ahead, so the process exits; at
          // 22:00 it is 2 hours ahead, so it continues.
          Console.WriteLine("Bitte Systemdatum korrigieren!");
          Environment.Exit(0);
        }
        return c;
      }
      finally
      {
        // Mirrors the opening branch chosen above, using the saved autoTrans flag.
        if (db.IsSmartCommit())
        {
          db.DoSmartCommit();
        }
        else
        {
          if (autoTrans)
            db.Commit(false);
          else
            db.Commit(true);
        }
      }
    }

    public static LicCheck[] LoadAllLic()
    {
      var l = new List<LicCheck>();
      // Rows without a key are skipped and the most recently started program comes first.
      var rs = db.OpenRecordset("SELECT * FROM LizenzDaten WHERE LizenzKey IS NOT NULL ORDER BY LastStart DESC");
      while (!rs.Eof)
      {
        LicCheck c = new LicCheck();
        c.AnwenderName = rs.GetStr("Name");
        c.PLZOrt = rs.GetStr("PLZOrt");
        c.GueltigBis = rs.GetStr("Ablauf");
        c.LizenzArt = rs.GetStr("LizenzArt");
        c.LizenzCode = rs.GetStr("LizenzKey");
        c.ProgrammName = rs.GetStr("PrgName");
        c.Installation = rs.GetDate("InstallDate");
        c.LastStartDatum = rs.GetDate("LastStart");
        if (c.CheckKey()) // korrumpiertes LK ignorieren
          l.Add(c);
        rs.MoveNext();
      }
      rs.Close();
      return l.ToArray();
    }

    public static void SaveLic(LicCheck lic)
    {
      SaveLic(lic, db);
    }

    /// <summary>
    /// The smart-commit state is taken from db even when aDatenbank is another connection. An
    /// existing row for the program is updated; otherwise one is created with InstallDate set to
    /// now. LastStart is always set to today.
    /// </summary>
    public static void SaveLic(LicCheck lic, Datenbank aDatenbank)
    {
      if (db.IsSmartCommit())
        db.DoSmartCommit();
      Recordset rs = aDatenbank.OpenRecordset("SELECT * FROM LizenzDaten WHERE PrgName{=SQ}", lic.ProgrammName);

      if (rs.eof())
      {
        rs.AddNew();
        rs.SetField("PrgName", lic.ProgrammName);
        rs.SetField("InstallDate", DateTime.Now);
      }
      rs.SetField("LastStart", DateTime.Today);
      rs.SetField("Name", lic.AnwenderName);
      rs.SetField("PLZOrt", lic.PLZOrt);
      rs.SetField("Ablauf", lic.GueltigBis);
      rs.SetField("LizenzArt", lic.LizenzArt);
      rs.SetField("LizenzKey", lic.LizenzCode);
      rs.Update();
      rs.Close();
      if (db.IsSmartCommit())
        db.DoSmartCommit();
    }

    /// <summary>
    /// Uses LoadLic without time checking, so no row is created, LastStart is unchanged and the
    /// process cannot exit. True only for an existing row whose key checks out and is not expired.
    /// </summary>
    public static bool HatLizenz(string PrgName, string ProgrammName)
    {
      LicCheck lc = LoadLic(PrgName, false);
      if (lc != null && lc.CheckKey() && !lc.Abgelaufen())
      {
        return true;
      }
      else
        return false;
    }

    public static bool HatSek2Programm()
    {
      if (IstOberstufe()) return true;
      else return HatLizenz("Gomsth", null) || HatLizenz("Oberstufe", null);
    }

    #endregion

    #region IdentSicherung

    /// <summary>
    /// False for a null, disconnected or table-less database; otherwise the current connection is
    /// registered under LicPrg.
    /// </summary>
    public static bool InitSessionCounter(Datenbank d)
    {
      if (d == null)
        return false;
      if (d.isConnected() && d.GibtTabelle("SessionCounter", true))
      {
        // When this is the only attachment, all other rows cannot belong to live sessions and are
        // cleared.
        if (d.ConCount() == 1)
          d.Execute("DELETE FROM SessionCounter");
        // Upserting on SessionID keeps at most one row per connection even if this runs
        // repeatedly.
        d.Execute("UPDATE OR INSERT INTO SessionCounter (SessionID,Programm) VALUES (CURRENT_CONNECTION,{SQ}) MATCHING (SessionID)", LicPrg);
        return true;
      }
      else
        return false;

    }

    /// <summary>
    /// Machine names shown in the CheckInstallCount message when the list is longer than the
    /// allowed count.
    /// </summary>
    public static List<string> InstallCountUser = new List<String>();
    public static StringBuilder InstallCountLog = new StringBuilder();

    /// <summary>
    /// lädt die Umgebungsvariablen der Datenbank neu
    /// </summary>
    public static void LoadTorbetroEnv(Datenbank db)
    {
      // Reloads the whole cache under the lock, so readers see either the old set or the new one.
      lock (TorbetroEnv)
      {
        TorbetroEnv.Clear();
        // Keeps, per case-insensitive name, only the row with the highest RDB$DB_KEY, matching the
        // case-insensitive cache. Example: rows "Bundesland" and "BUNDESLAND" become one.
        db.Execute("DELETE FROM TorbetroEnvironment he WHERE RDB$DB_KEY<>(SELECT MAX(RDB$DB_KEY) FROM TorbetroEnvironment WHERE Lower(Name)=Lower(he.Name))");
        int x0, y;
        // The result is a flat array of name/value pairs read two at a time below; a null value is
        // stored as an empty string.
        string[] temp = db.mDoSQL_s("SELECT Name,Wert FROM TorbetroEnvironment", out x0, out y);
        int i = 0;
        while (i < temp.Length)
        {
          string Name = temp[i++];
          string Wert = dConv.NoNull(temp[i++]);
          TorbetroEnv[Name] = Wert;
        }
      }
    }

   
    /// <summary>
    /// Returns the type of the first drive whose root path begins the given path; a UNC path
    /// matches no drive root and yields Unknown.
    /// </summary>
    public static DriveType GetDriveType(string Verzeichnis)
    {
      DriveInfo[] dis = DriveInfo.GetDrives();
      foreach (DriveInfo di in dis)
      {
        if (Verzeichnis.StartsWith(di.RootDirectory.FullName))
          return di.DriveType;
      }
      return DriveType.Unknown;
    }

    [Obsolete("IniFile verwenden")]
    public static void IniWriteValue(string section, string key, string value, string path)
    {
        WriteIni(section, key, value, path);
    }

    [Obsolete("IniFile verwenden")]
    public static string IniReadValue(string section, string key, string path)
    {
        return ReadIni(section, key, "", path);
    }

    /// <summary>
    /// Mehrere bereits richtig erstellte Mandanten aus Registry steuern
    /// </summary>
    public static bool StelleVerbindungZurDatenbankHer(string aServer, string aMandant, bool createMDT = false)
    {
      // GetDBConnect may throw ConnectException before any connection is attempted.
      GetDBConnect(aServer, aMandant, createMDT);
      Datenbank TorbetroConnect = new Datenbank();
      // The portable version connects with an empty server name and a different final argument;
      // the other connections use ServerName.
      if (PortableVersion())
      {
        TorbetroConnect.Connect("", mdt.DbName, Torbetro_Login, Torbetro_Passwort, Torbetro_Charset, mdt.DbKey, 2048);
      }
      else
      {
        TorbetroConnect.Connect(ServerName, mdt.DbName, Torbetro_Login, Torbetro_Passwort, Torbetro_Charset, mdt.DbKey, 0);
      }
      // Only on success is InitDB run and dbMain replaced; after a failure the previous connection
      // stays active.
      if (TorbetroConnect.isConnected())
      {
        InitDB(TorbetroConnect);
        db = TorbetroConnect;
        return true;
      }
      else
      {
        return false;
      }
    }

    #endregion

    #region neuer DB-Connect und LogIn


    /// <summary>
    /// The tenant manager is created once per process, together with a quit handler that
    /// disconnects it; the server connection is re-checked on every call.
    /// </summary>
    public static void GetMandantenVerwaltung(String aServer)
    {
      if (mdt == null)
      {
        mdt = Mandantenverwaltung.GetMandantenverwaltung(aServer);
        Tools.quitDelegate += new Utils.ProcDelegate(() => 
        {
          if (mdt != null)
          {
            mdt.Disconnect();
            mdt = null;
          }
        });
      }
      if (!mdt.ConnectServer(aServer))
      {
        throw new ConnectException("Verbindung zum Datenbankserver nicht möglich.");
      }
    }

    public static void InitMandantenVerwaltung(ref string aServer, ref string aMandant, bool CreateMandant = false)
    {
      // A single allow-list entry overrides whatever server and tenant were passed in.
      if (ZulässigeMandanten.Count == 1)
      {
        aServer = ZulässigeMandanten[0].Item1;
        aMandant = ZulässigeMandanten[0].Item2;
      }
      else if (ZulässigeMandanten.Count > 0)
      {
        string s = aServer;
        string m = aMandant;
        // With several entries, the server must match case-insensitively and the tenant must match
        // or be blank in the entry; an empty list allows everything.
        if (ZulässigeMandanten.Find(tuple => tuple.Item1.GleichCI(s) && (string.IsNullOrWhiteSpace(tuple.Item2)
            || tuple.Item2.GleichCI(m))) == null)
          throw new ConnectException("Der gewählte Server/Mandant steht nicht auf der Freigabeliste");
      }
      ServerName = aServer;
      InitHelper.MandantenKuerzel = aMandant;
      GetMandantenVerwaltung(aServer);
      // A blank tenant lets the manager pick its own default; failure to do so aborts.
      if (string.IsNullOrWhiteSpace(aMandant))
      {
        if (!mdt.SetMandant(null))
          throw new ConnectException("Fehlende Mandantenangabe.");
      }
      else
      {
        // An unknown tenant is created only when CreateMandant is set, then selected again; any
        // remaining failure throws.
        if (!mdt.SetMandant(aMandant))
        {
          if (CreateMandant)
          {
            mdt.CreateNewMandant(aMandant, aMandant);
            if (!mdt.SetMandant(aMandant))
            {
              throw new ConnectException(string.Format("Unbekannter Mandant: '{0}'", aMandant));
            }
          }
          else
          {
            throw new ConnectException(string.Format("Unbekannter Mandant: '{0}'", aMandant));
          }
        }
      }
      // Runs only after a tenant has been selected successfully.
      mdt.SetAnwendung(AnwendungName, ProgrammVersion);
    }

    /// <summary>
    /// Resolves server and tenant, validates and selects them, saves the choice and copies the
    /// resolved names into the static fields. Failures arrive as ConnectException.
    /// </summary>
    public static void GetDBConnect(String aServer, String aMandant, bool CreateMandant = false)
    {
      // Only null arguments are filled from the registry; an empty string is kept and means a
      // local single-seat setup.
      if (RegistryFuerMandantenauswahlVerwenden && (aServer == null || aMandant == null))
      {
        String suchServer, suchMandant;
        if (Mandantenverwaltung.LoadFromRegistry(AnwendungName, out suchServer, out suchMandant))
        {
          if (aServer == null)
          {
            aServer = suchServer;
          }
          if (aMandant == null)
          {
            aMandant = suchMandant;
          }
        }
      }
      // A local setup is refused when its data directory is on a network drive or the program runs
      // from a UNC path.
      if (string.IsNullOrEmpty(aServer) && (GetDriveType(Mandantenverwaltung.DataDir()) == DriveType.Network || ProgrammVerzeichnis.StartsWith(@"\\")))
      {
        throw new ConnectException("Einzelplatzversion auf Netzlaufwerk nicht lauffähig.");
      }
      InitMandantenVerwaltung(ref aServer, ref aMandant, CreateMandant);

      if (RegistryFuerMandantenauswahlVerwenden)
      {
        Mandantenverwaltung.SaveToRegistry(AnwendungName, aServer, mdt.MandantenKuerzel, ProgrammVerzeichnis);
      }

      // Names are taken from the manager, since it may have normalised or defaulted the tenant.
      ServerName = mdt.ServerName;
      MandantKürzel = mdt.MandantenKuerzel;
      MandantName = mdt.MandantenName;
    }

    #endregion

    #region Absturzbehandlung

    /// <summary>
    /// Counts SessionCounter rows for the licensed program and logs process, address and timestamp
    /// of each registered attachment. Only the row count decides: with MaxSessions 3, a count of 4
    /// logs the message and returns false.
    /// </summary>
    public static bool CheckSessionCount(int MaxSessions)
    {
      int sessionCount = db.DoSQL(0, "SELECT COUNT(*) FROM SessionCounter WHERE Programm{=SQ} ", Tools.LicPrg);
      string[] result;
      int w, h;
      // Joining the Firebird monitoring table lists only attachments that also have a
      // SessionCounter row.
      result = db.mDoSQL_s("SELECT a.MON$REMOTE_PROCESS,a.MON$REMOTE_ADDRESS,a.MON$TIMESTAMP FROM MON$ATTACHMENTS a INNER JOIN SessionCounter c ON c.SessionID=a.MON$ATTACHMENT_ID", out w, out h);

      StringBuilder sb = new StringBuilder();
      int i = 0;
      for (int y = 0; y < w; y++)
      {
        sb.AppendFormat("\n{0} {1} {2}", result[i], result[i + 1], result[i + 2]);
        i += h;
      }
      LogMsg("Session-Count: {0}{1}", sessionCount, sb);

      if (sessionCount > MaxSessions)
      {
        string msg = string.Format("Das Programm darf nur von maximal {0} Anwendern gleichzeitig benutzt werden!", MaxSessions);
        LogException(new Exception(msg), true, true, "");
        return false;
      }
      else
        return true;
    }

    /// <summary>
    /// A local database with no more connections than allowed passes without consulting the tenant
    /// manager.
    /// </summary>
    public static bool CheckInstallCount(int MaxInstall)
    {
      if (db != null && db.IsLocal() && db.ConCount() <= MaxInstall)
        // Einzelplatz Firebird
        return true;
      // A count of 0 or less means the count could not be determined, which is treated as an error
      // rather than as a pass.
      int icount = mdt.GetInstallCount(MaxInstall);
      if (icount <= 0)
      {
        throw new ApplicationException("Session-Counter konnte nicht gelesen werden");
      }
      if (icount > MaxInstall)
      {
        // Example: MaxInstall 1 gives "Computer", any other value "Computern". The machine list is
        // appended only when it is longer than the limit.
        String msg = string.Format("Das Programm darf nur von maximal {0} Computer{1} benutzt werden!", MaxInstall, (MaxInstall == 1 ? "" : "n"));
        if (InstallCountUser.Count > MaxInstall)
          msg = msg + "\n\nDas Programm ist auf folgenden Rechnern installiert:\n" + String.Join("\n", InstallCountUser);
        LogException(new Exception(msg), true, true, "");
        return false;
      }
      else
        if (InitSessionCounter(db))
          return CheckSessionCount(MaxInstall);
      // Reached when no session counter table exists; after a successful registration,
      // CheckSessionCount with the same limit decides the result instead.
      return true;

    }

    private static int LastEx = 0;
    private static string LastLog = null;
    /// <summary>
    /// Snapshots the host log at the time the exception is raised, keyed by its hash code, for
    /// OnFehlerBericht to pick up; returning false leaves the exception's handling otherwise
    /// unchanged.
    /// </summary>
    public static bool OnRaiseDelegate(System.Exception ex, string msg)
    {
      LastEx = ex.GetHashCode();
      LogMsg("Speichere Log, exception={0}\n{1}", LastEx, System.Environment.StackTrace);
      LastLog = GetLog();
      return false;
    }

    /// <summary>
    /// Appends environment details, the host log and selected files to sb. Each section has its own
    /// try so one failure does not cut the rest of the report short.
    /// </summary>
    public static void OnFehlerBericht(Exception ex0, StringBuilder sb)
    {
      string log;
      string msg;
      // The snapshot is used only for the same exception and is consumed, so a later, unrelated
      // report reads the current log instead.
      if (LastLog != null && LastEx == ex0.GetHashCode())
      {
        log = LastLog;
        LastEx = 0;
        LastLog = null;
        msg = string.Format("Fehlerbericht exception={0}, LastLog", ex0.GetHashCode());
      }
      else
      {
        log = GetLog();
        msg = string.Format("Fehlerbericht exception={0}, GetLog. LastEx={1}, LastLog:{2}", ex0.GetHashCode(), LastEx, LastLog == null ? 0 : LastLog.Length);
      }
      try
      {

        String Hostname, ListeIP;
        var RechnerID = Mandantenverwaltung.GetRechnerID("", null, out ListeIP, out Hostname);
        sb.AppendFormat("Home       : {0}\n", ProgrammVerzeichnis);
        sb.AppendFormat("Rechner-ID : {0}\n", RechnerID);

      }
      catch (Exception ex)
      {
        sb.AppendFormat("Fehler     : {0}", ex);
      }
      try
      {
        sb.AppendFormat("Server     : {0}, Mandant:{1}/{2}\n", ServerName, MandantKürzel, MandantName);
        Datenbank d = db;
        // Without an active connection, the tenant manager's main database, if any, supplies the
        // version details.
        if (d == null)
          d = (mdt as MandantenverwaltungMehrereMandanten)?.MainDB;
        sb.AppendFormat("Datenbank  : {0}, is25={1}, client25={2}\n", d?.GetHostVersion(), d?.IsFB25, Datenbank.SysIs25());
      }
      catch (Exception ex)
      {
        sb.AppendFormat("Fehler     : {0}", ex);
      }
      // When querying a connected database fails, the last known connection count is reported
      // instead.
      if (db != null && db.isConnected())
      {
        try
        {
          sb.AppendFormat("ConCount   : {0}\n", db.ConCount());
          sb.AppendFormat("MetaChanges: {0}\n", db.GetMetaDataChangeCount());
        }
        catch (Exception)
        {
          sb.AppendFormat("ConCount(l): {0}\n", db.LastConCount);
        }
      }
      else if (db != null)
      {
        sb.AppendFormat("ConCount(l): {0}\n", db.LastConCount);
      }


      sb.AppendLine(msg);
      try
      {
        sb.AppendLine();
        sb.AppendFormat("hedbcon.log:\n{0}", log);
      }
      catch (Exception e)
      {
        sb.AppendFormat("Fehler: {0}", e);
      }
      AppendLines(100, sb, "charmap.txt", Encoding.UTF8);
      AppendLines(100, sb, "charmap-lokal.txt", Encoding.UTF8);
      // The upload log is read from the document directory; the two charmap files use AppendLines'
      // default location.
      AppendLines(100, sb, "ftp-upload-protokoll.log", Encoding.UTF8, DokumentVerzeichnis);
    }

    #endregion

    #region Autoupdate

    /// <summary>
    /// Character set passed to every Connect call in this class.
    /// </summary>
    public static string Torbetro_Charset = "WIN1252";

    /// <summary>
    /// Test, ob jemals mit Datenbank verbunden wurde
    /// </summary>
    public static bool IstMitDatenbankVerbunden()
    {
      // Checks the current connection, so it returns false once that connection is closed.
      return db != null && db.isConnected();
    }

    /// <summary>
    /// Maps the program variant to an update channel name; unlisted variants leave typ null. The
    /// first argument to Tools.RunAutoUpdate is the negation of sichtbar.
    /// </summary>
    public static bool RunAutoUpdate(bool sichtbar = false, bool force = false)
    {
      string typ = null;
      switch (ProgrammVersion)
      {
        case prgTorbetro:
          typ = prgTorbetro + "-Schuldaten"; break;
        case prgASS:
          typ = prgASS + "-Windows"; break;
        case prgZgn:
          typ = prgZgn; break;
        case prgNoten:
          typ = "Portable-Noten"; break;
        case prgSprechtag:
          typ = "TurboTimer"; break;
        case prgOberstufe:
          typ = prgOberstufe; break;
        case prgGomsth:
          typ = prgGomsth; break;
        case prgSibank:
        case prgSibank_Light:
          typ = prgSibank; break;
        case prgLupo:
          typ = prgLupo; break;
        case prgBuecherBoss:
          typ = "BuecherBOSS15"; break;
        case prgKinderheim:
          typ = "KinderHeim"; break;
        case prgSchulsozialarbeit:
          typ = "SchulSozialarbeit"; break;
        case prgEvolution:
          typ = "EntwicklungsDoku"; break;
        case prgErfassung:
          typ = "AuroraErfassung"; break;
        case prgTurboVertretung:
          typ = "TurboVertretung14";
          break;
        case prgSVPlan:
          typ = prgSVPlan;
          break;
        case prgFlueMa:
          typ = dbAnwendungsNameAeneas;
          break;
        case prgFluV:
          typ = "FluV";
          break;
        case prgOGS:
          typ = "AuroraOGS";
          break;
        case prgSEOSchild:
          typ = "SEOSchild";
          break;
      }
      // The update version is normally VersionJahr. The fixed years set below replace it for
      // TorbetroSD, Noten and SEO-Schild.
      String version = Cfg.VersionJahr.ToString();
      if (AnwendungName == dbAppNameTorbetroSD)
        version = "2016";
      if (AnwendungName == dbAppNameNoten)
              version = "2021";
      if (ProgrammVersion == prgSEOSchild)
        version = "2021";
      return Tools.RunAutoUpdate(!sichtbar, AnwenderEintrag, typ, version, false, false, false, force);
    }

    /// <summary>
    /// Addon.dat auswerten
    /// </summary>
    public static Utils.Set<String> Addon = new Utils.Set<String>();
    public static void AddonDatAuswerten(LicCheck lc = null)
    {
      Addon.Clear();
      Utils.Set<String> kills = new Utils.Set<String>();
      BackupManager bkmo = new BackupManager();

      String filename = Path.Combine(ProgrammVerzeichnis, "addon.dat");
      // Without the file, no add-ons are set and only the license-code test below can still stop
      // the program.
      if (File.Exists(filename) && bkmo.OpenFile(filename, false))
      {
        String s = "";
        do
        {
          s = dConv.NoNull(bkmo.GetVariant());
          if (!string.IsNullOrWhiteSpace(s) && s != "@ENDE@")
          {
            String[] sa = s.Split('|');
            if (sa.Length > 1)
            {
              // Blocked codes are added to a static set shared with LicCheck; this method does not
              // clear it between calls.
              if (sa[1] == "KillCode")
                LicCheck.GesperrteCodes.Add(sa[0]);
              if (sa[0] == Utils.Tools.AnwenderEintrag)
              {
                String[] a = sa[1].Split(',');
                foreach (String v in a)
                {
                  String vTemp = v.ToUpper();
                  // Markers are compared in upper case, so "kill#xyz" and "KILL#XYZ" act the same
                  // and the name is matched against the upper-cased AnwendungName.
                  if (vTemp.StartsWith("KILL"))
                  {
                    String p;
                    // "KILL#NAME" blocks the application NAME. A plain "KILL" blocks TorbetroSD.
                    int tr = vTemp.IndexOf("#");
                    if (tr >= 0)
                    { p = vTemp.Substring(tr + 1); }
                    else
                    { p = dbAppNameTorbetroSD.ToUpper(); }
                    kills.Add(p);
                  }
                  else
                  {
                    Addon.Add(v);
                  }
                }
              }
            }
          }
        } while (s != "@ENDE@");
        bkmo.CloseFile();
      }

      if (kills.Contains(AnwendungName.ToUpper()) || (lc != null && LicCheck.GesperrteCodes.Contains(lc.LizenzCode)))
      {
        LogException(new Exception("Programminstallation fehlerhaft!"), true, true, "");
        Console.WriteLine("Programminstallation fehlerhaft!\nBitte wenden Sie sich an den Software-Service.");
        Quit(true, true);
      }


    }
    #endregion

    #region SchuelerIdent

    //Geldkonto-Identifikation wird berechnet
    static string LastIdent = "";
    static int LastCount = 0;
    /// <summary>
    /// Sibank variants get a timestamp id; all others get the next numeric SchuelerNr.
    /// </summary>
    public static string getSchuelerIdent()
    {
      if (IstSibank())
      {
        // The id has hundredth-of-second resolution: 16 digits.
        string ids = DateTime.Now.ToString("yyyyMMddHHmmssff");
        // A repeat within the same hundredth appends a growing counter, e.g. "…12" then "…121",
        // "…122"; a new timestamp resets it.
        if (ids.Gleich(LastIdent))
        {
          LastCount++;
          ids += LastCount.ToString();
        }
        else
        {
          LastIdent = ids;
          LastCount = 0;
        }
        return ids;
      }
      else
      {
        // Takes the highest numeric SchuelerNr among non-deleted, non-empty entries plus one; with
        // no such rows DoSQL's default 1 is used.
        string newSchuelerID = db.DoSQL(1, @"SELECT Max(Val(SchuelerNr))+1 FROM Schueler WHERE NULLIF(SchuelerNr,'') IS NOT NULL AND Loeschung IS NULL").ToString();
        int aSchuelerNrLaenge = Cfg.GetTorbetroEnvInt("Len_Schuelernr", 0);
        // Pads with leading zeros to Len_Schuelernr. Example: next number 42 with length 5 gives
        // "00042"; longer numbers stay unchanged.
        if (newSchuelerID.Length >= aSchuelerNrLaenge)
          return newSchuelerID;
        else
          return newSchuelerID.PadLeft(aSchuelerNrLaenge, '0');
      }
    }

    #endregion

    #region DbThread Helper

    /// <summary>
    /// startet einen Thread, stellt eine eigene Datnbankverbindung her und führt start aus
    /// greift dabei auf die Hauptdatenbank-Struktur zu 
    /// </summary>
    /// <param name="start"></param>
    public static void StarteDbThread(ThreadStart start, bool sendErrLog = true)
    {
      // Client Parameter auslesen
      bool smartCommit = db.IsSmartCommit();

      // The smart-commit setting is read on the calling thread before the worker starts. The
      // worker opens its own connection with the tenant manager's parameters.
      new Thread(new ThreadStart(() =>
      {
        Datenbank d=null;
        try
        {
          d = new Datenbank();
          if (PortableVersion())
          {
            d.Connect("", mdt.DbName, Torbetro_Login, Torbetro_Passwort, Torbetro_Charset,
                      mdt.DbKey, 2048);
          }
          else
          {
            d.Connect(mdt.ServerName, mdt.DbName, Torbetro_Login, Torbetro_Passwort, Torbetro_Charset, mdt.DbKey,
                      0);
          }
          // Copies the main session's USER_SESSION context variables (such as UserName set by
          // LoadRechte) into the new attachment, using SessionID from InitDB.
          d.aDoSQL_i(
              "SELECT RDB$SET_CONTEXT('USER_SESSION',MON$VARIABLE_NAME,MON$VARIABLE_VALUE) FROM MON$CONTEXT_VARIABLES WHERE MON$ATTACHMENT_ID={I}",
              SessionID);
          d.SetSmartCommit(smartCommit);
          // Once registered, the db property on this thread, including everything start calls,
          // resolves to the worker connection.
          lock (dictThreadDb)
          {
            dictThreadDb.Add(Thread.CurrentThread, d);
          }
          // Runs start on this thread, so any code it calls that reads db gets the worker
          // connection registered above.
          start.Invoke();
        }
        catch (Exception ex)
        {
          // Exceptions from start are logged and not rethrown, so the thread ends normally.
          LogException(ex, sendErrLog);
        }
        finally
        {
          // Unregistering and PulseAll wake WarteAufDbThreadsEnde; the connection is disposed
          // after leaving the lock. A connect failure before registration makes Remove a no-op.
          lock (dictThreadDb)
          {
            dictThreadDb.Remove(Thread.CurrentThread);
            Monitor.PulseAll(dictThreadDb);
          }
          d?.Dispose();
        }
      })).Start();
    }

    /// <summary>
    /// Blocks until no worker connection is registered. Monitor.Wait releases the lock while
    /// waiting and re-checks at least every 10 seconds even without a pulse.
    /// </summary>
    public static void WarteAufDbThreadsEnde()
    {
      // nachschauen, ob noch alle Threads fertig sind
      lock (dictThreadDb)
      {
        bool waithint = dictThreadDb.Values.Count > 0;
        while (waithint)
        {
          // Wait must run inside the lock on the same object that the worker's PulseAll uses.
          Monitor.Wait(dictThreadDb, 10000);
          waithint = dictThreadDb.Values.Count > 0;
        }
      }
    }

    /// <summary>
    /// Maps each worker thread to its connection and serves as the lock and monitor object for the
    /// db getter, StarteDbThread and WarteAufDbThreadsEnde.
    /// </summary>
    static Dictionary<Thread, Datenbank> dictThreadDb = new Dictionary<Thread, Datenbank>();

    #endregion
  }
}
