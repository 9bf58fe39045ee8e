/*
 * Keeps a Firebird database's structure in line with a text definition of tables, views,
 * procedures, triggers and other objects. The constructor starts a transaction, splits the
 * definition into typed items keyed by type and name, and creates any missing domains. Callers
 * then use the Create, Drop and change methods, which check the live metadata before acting and
 * commit between DDL steps. The first real change goes through HatAenderungDurchgefuehrt: it
 * demands a sole connection, removes replication triggers and fires BeforeChangeWillBeDone.
 * Dispose ends the run by creating missing objects, saving the definition, restoring ID and
 * replication triggers and committing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Utils;

namespace DBTools
{

  /// <summary>
  /// Helferklasse mit der über eine Strukturdefinition in DatabaseStructure.txt Aktualisierungen in einer Firebird-Datenbank bei Bedarf vorgenommen werden können.
  /// </summary>
  public class DatabaseUpdateHelper : IDisposable
  {
    /// <summary>
    /// One classified definition statement: Line holds the statement text after db.PatchFB5, and
    /// ItemName is the uppercase name cut out of it.
    /// </summary>
    public struct DefFileItem { public Typ ItemTyp; public string ItemName; public string Line; };
    /// <summary>
    /// UNBEKANNT must stay first with value 0, because the constructor keeps only items whose type
    /// compares greater than 0. The names also serve as SQL keywords in CREATE and DROP matching.
    /// </summary>
    public enum Typ { UNBEKANNT, TABLE, TEMP_TABLE, PROCEDURE, VIEW, FUNCTION, TRIGGER, GENERATOR, DOMAIN, INDEX, UPDATE_INSERT };
    public string ServerName, MandantKürzel;
    /// <summary>
    /// Definition lines as loaded. Dispose compares them, joined by "\n", with the stored
    /// definition to decide whether to save.
    /// </summary>
    private string[] DefFileLines;
    /// <summary>
    /// Records whether replication triggers were present and removed at the first change, so
    /// Dispose knows to rebuild them.
    /// </summary>
    bool hatReplikation = false;
    private bool hatAenderungDurchgefuehrt = false;
    static public bool IgnoreConCount; // temporär um bei AutoUpdater2 connection-Count zu ignorieren


    /// <summary>
    /// Maps NormalizeDictionaryKey(type, name) to the statement text. A key can yield several
    /// entries; DoCreateObject and GetObjectDef use only the first, and GetRevision scans them all.
    /// </summary>
    private readonly Collector<string, string> defFileContent = new Collector<string, string>();
    /// <summary>
    /// Items kept in definition order. RecreateViews walks this list backwards when dropping, and
    /// CreateMissingStuff walks it forwards when creating.
    /// </summary>
    public readonly List<DefFileItem> defFileItems = new List<DefFileItem>();
    /// <summary>
    /// Fixed once in the constructor: true only when IgnoreConCount is set or this is the
    /// database's only connection.
    /// </summary>
    public bool Aenderbar { get; private set; }
    public readonly Datenbank db;
    /// <summary>
    /// Set after the first RecreateViews, so later calls in the same run only mark a change and
    /// drop nothing.
    /// </summary>
    private bool viewsNeuErstellen = false;
    public bool DoSaveDef = true;
    public bool DoShowDialog = true;
    /// <summary>
    /// Lets Dispose call CreateMissingStuff. CheckRevision clears it when the database is newer
    /// than the definition.
    /// </summary>
    private bool DoCreateMissing = true;

    /// <summary>
    /// Read only by AendereDatentyp: when true, the new default overwrites every row; when false,
    /// it fills only NULLs.
    /// </summary>
    public bool ForceDefault { private get; set; }

    /// <summary>
    /// The setter does its work only on the false-to-true step. Setting true again does nothing
    /// more, while setting false re-arms the check for the next true.
    /// </summary>
    public bool HatAenderungDurchgefuehrt
    {
      get => hatAenderungDurchgefuehrt;
      set
      {
        if (value && !hatAenderungDurchgefuehrt)
        {
          // Structure changes need exclusive access, so the run stops here when other connections
          // existed at construction. The message lists the connected machines.
          if (!Aenderbar)
            throw new AndereVerbindungException("Es muss eine Struktur-Aktualisierung der Datenbank vorgenommen werden, bitte die anderen Client-Programme beenden." +
                                                "\nEs bestehen Verbindungen mit den folgenden Rechnern:\n " +
                                                string.Join("\n", db.ListCon()));

          // Replication triggers are dropped before the first change and rebuilt in Dispose, also
          // when Dispose fails.
          hatReplikation = db.ReplikationsTriggerVorhanden();
          if (hatReplikation)
          {
            db.ReplikationsTriggerEntfernen();
          }
          DoBeforeChangeWillBeDone();
        }
        hatAenderungDurchgefuehrt = value;
      }
    }

    /// <summary>
    /// Marks a change without any DDL of its own. This triggers the connection check, the
    /// replication trigger removal and the Before event.
    /// </summary>
    public void AenderungsMarkierung()
    {
      Cfg.LogMsg("DatabaseUpdate: Änderungsmarkierung");
      HatAenderungDurchgefuehrt = true;
    }

    /// <summary>
    /// Entfernt Views, Prozeduren und Trigger, damit sie anschließend neu erstellt werden können
    /// </summary>
    public void RecreateViews()
    {
      // Despite its name, this method only drops views, procedures and triggers. They are rebuilt
      // from the definition when CreateMissingStuff runs, normally from Dispose.
      Cfg.LogMsg("DatabaseUpdate: RecreateViews");
      HatAenderungDurchgefuehrt = true;
      if (!viewsNeuErstellen)
      {
        Cfg.LogMsg("RecreateViews - Anfang");
        try
        {
          // Walks backwards so objects defined later, which may depend on earlier ones, are
          // dropped first. Each drop swallows its own error so one failure does not stop the rest.
          for (int i = defFileItems.Count - 1; i >= 0; i--)
          {
            var defItem = defFileItems[i];
            switch (defItem.ItemTyp)
            {
              case Typ.VIEW:
                try
                {
                  if (db.GibtTabelle(defItem.ItemName, true)) db.Execute("DROP VIEW {S}", defItem.ItemName);
                }
                catch (Exception)
                {
                }
                break;
              case Typ.PROCEDURE:
                try
                {
                  if (db.GibtProcedure(defItem.ItemName)) db.Execute("DROP PROCEDURE {S}", defItem.ItemName);
                }
                catch (Exception)
                {
                }
                break;
              case Typ.TRIGGER:
                try
                {
                  if (db.GibtTrigger(defItem.ItemName)) db.Execute("DROP TRIGGER {S}", defItem.ItemName);
                }
                catch (Exception)
                {
                }
                break;
            }
          }

          // Next, drops objects the definition does not name: triggers that have debug info, user
          // procedures and views whose names contain no '$'.
          Cfg.LogMsg("RecreateViews: vergessene Elemente");
          foreach (string trigger in db.aDoSQL_s("SELECT RDB$TRIGGER_NAME FROM RDB$TRIGGERS WHERE RDB$DEBUG_INFO IS NOT NULL"))
          {
            try
            {
              db.Execute("DROP TRIGGER {S}", trigger);
            }
            catch (Exception)
            {
            }
          }
          foreach (string procedure in db.aDoSQL_s("SELECT RDB$PROCEDURE_NAME FROM RDB$PROCEDURES WHERE RDB$PROCEDURE_NAME NOT LIKE '%$%' AND RDB$SYSTEM_FLAG=0"))
          {
            try
            {
              db.Execute("DROP PROCEDURE {S}", procedure);
            }
            catch (Exception)
            {
            }
          }
          foreach (string view in db.aDoSQL_s("SELECT RDB$RELATION_NAME FROM RDB$RELATIONS r WHERE RDB$RELATION_NAME NOT LIKE '%$%' AND RDB$VIEW_SOURCE IS NOT NULL"))
          {
            try
            {
              db.Execute("DROP VIEW {S}", view);
            }
            catch (Exception)
            {
            }
          }
        }
        finally
        {
          // Runs even if a step throws, so the drops done so far are committed and later existence
          // checks see fresh metadata.
          Cfg.LogMsg("RecreateViews - RenewTrans");
          RenewTrans();
          Cfg.LogMsg("RecreateViews - ReloadMetadata");
          db.ReloadMetaData();
          Cfg.LogMsg("RecreateViews - Ende");
        }
      }
      viewsNeuErstellen = true;
    }

    /// <summary>
    /// Builds the lookup key for defFileContent as the uppercase "TYPE#NAME"; for example VIEW with
    /// "VersionView" gives "VIEW#VERSIONVIEW". Because of the uppercasing, lookups ignore case.
    /// </summary>
    private static string NormalizeDictionaryKey(Typ aTyp, string aKey)
    {
      return (Enum.GetName(typeof(Typ), aTyp) + "#" + aKey).ToUpper();
    }

    /// <summary>
    /// Captures major and minor from text such as "$Revision: 3.17 $", giving group 1 = "3" and
    /// group 2 = "17". Any spaces after the colon and before the closing '$' are allowed.
    /// </summary>
    Regex rxRevision = new Regex(@"\$Revision: *([0-9]+)\.([0-9]+) *\$");
    /// <summary>
    /// Helferklasse mit der über eine Strukturdefinition in DatabaseStructure.txt Aktualisierungen in einer Firebird-Datenbank bei Bedarf vorgenommen werden können.
    /// </summary>
    /// <param name="db">Datenbank-Instanz als Verbindung zu Firebird</param>
    public DatabaseUpdateHelper(Datenbank db, string[] DefFile, bool SQLFile = false, string serverName = null, string mandantKürzel = null, bool DoCreateMissing = true, bool forceDefault=true)
    {
      // The work order matters: the transaction starts before ConCount runs, definition lines are
      // then classified, and missing domains are created last so that later table statements can
      // use them.
      this.DoCreateMissing = DoCreateMissing;
      ForceDefault = forceDefault;
      ServerName = serverName ?? Cfg.ServerName;
      MandantKürzel = mandantKürzel ?? Cfg.MandantKürzel;
      this.db = db;
      StartTrans();
      // IgnoreConCount is static, so setting it affects every instance created afterwards.
      Aenderbar = IgnoreConCount || (db.ConCount() == 1);
      DefFileLines = Datenbank.LoadDefLines(DefFile, true, SQLFile).ToArray();
      foreach (var dline in DefFileLines)
      {
        var line = db.PatchFB5(dline);
        if (string.IsNullOrWhiteSpace(line)) continue;

        var def = new DefFileItem { ItemTyp = Typ.UNBEKANNT, ItemName = null, Line = line };
        var l2 = line.ToUpper();
        // The literal rewrites make the enum name appear in l2 as "TEMP_TABLE" or "UPDATE_INSERT".
        // The name extraction below needs this, because it searches for def.ItemTyp.ToString()
        // followed by a space.
        if (l2.StartsWith("CREATE GLOBAL TEMPORARY TABLE"))
        {
          def.ItemTyp = Typ.TEMP_TABLE;
          l2 = l2.Replace("GLOBAL TEMPORARY TABLE", "TEMP_TABLE");
        }
        else if (l2.StartsWith("UPDATE OR INSERT INTO"))
        {
          def.ItemTyp = Typ.UPDATE_INSERT;
          l2 = l2.Replace("UPDATE OR INSERT INTO", "UPDATE_INSERT");
        }
        else if (l2.StartsWith("DECLARE EXTERNAL FUNCTION "))
          def.ItemTyp = Typ.FUNCTION;
        else if (l2.StartsWith("CREATE UNIQUE INDEX "))
          def.ItemTyp = Typ.INDEX;
        else
        {
          // Checks "CREATE " plus each enum name in declaration order, and the first match wins.
          // This also covers a plain CREATE INDEX.
          foreach (Typ t in Enum.GetValues(typeof(Typ)))
          {
            var tn = Enum.GetName(typeof(Typ), t);
            if (l2.StartsWith("CREATE " + tn))
            {
              def.ItemTyp = t;
              break;
            }
          }
        }

        // Lines that match no type, such as comments or plain DML, are dropped here. They never
        // enter defFileItems or defFileContent.
        if (def.ItemTyp > 0)
        {
          // The name is taken from the uppercased line with Nach on the type word plus a space,
          // then Vor on a space, '(', tab, LF or CR.
          def.ItemName = l2.Nach(def.ItemTyp.ToString() + " ", true).Vor(" ", "(", "\t", "\n", "\r");
          defFileContent.Add(NormalizeDictionaryKey(def.ItemTyp, def.ItemName), def.Line);
          defFileItems.Add(def);
        }
      }

      CreateMissingDomain();
    }

    /// <summary>
    /// Reloads metadata first so the existence checks are current, and reloads again only if a
    /// domain was actually created.
    /// </summary>
    private void CreateMissingDomain()
    {
      bool fehlend = false;
      db.ReloadMetaData();
      foreach (var defItem in defFileItems)
        if (defItem.ItemTyp == Typ.DOMAIN)
          if (CreateObjectIfNotExists(defItem.ItemTyp, defItem.ItemName))
            fehlend = true;
      if (fehlend)
        db.ReloadMetaData();
    }

    /// <summary>
    /// Each Create…IfNotExists wrapper returns true only when the object was missing and its
    /// definition statement was executed. It throws if the definition lacks that object.
    /// </summary>
    public bool CreateTableIfNotExists(string aTableName)
    {
      return CreateObjectIfNotExists(Typ.TABLE, aTableName);
    }

    public bool CreateTriggerIfNotExists(string aTriggerName)
    {
      return CreateObjectIfNotExists(Typ.TRIGGER, aTriggerName);
    }

    public bool CreateDomainIfNotExists(string aDomainName)
    {
      return CreateObjectIfNotExists(Typ.DOMAIN, aDomainName);
    }

    public bool CreateViewIfNotExists(string aViewName)
    {
      return CreateObjectIfNotExists(Typ.VIEW, aViewName);
    }

    public bool CreateFunctionIfNotExists(string aName)
    {
      return CreateObjectIfNotExists(Typ.FUNCTION, aName);
    }

    public bool CreateIndexIfNotExists(string aName)
    {
      return CreateObjectIfNotExists(Typ.INDEX, aName);
    }

    public bool CreateProcedureIfNotExists(string aProcName)
    {
      return CreateObjectIfNotExists(Typ.PROCEDURE, aProcName);
    }

    /// <summary>
    /// The optional recViews flag first runs RecreateViews, so that dependent views, procedures and
    /// triggers are out of the way before the drop.
    /// </summary>
    public bool DropTableIfExists(string aName, bool recViews = false)
    {
      return DropObjectIfExists(Typ.TABLE, aName, recViews);
    }

    public void DropViewIfExists(string aName, bool recViews = false)
    {
      DropObjectIfExists(Typ.VIEW, aName, recViews);
    }

    public bool DropFieldIfExists(string aTable, params string[] aFields)
    {
      return DropField(aTable, false, aFields);
    }

    /// <summary>
    /// Builds one ALTER TABLE containing only the fields that exist. For example, fields A, B and
    /// C, where B is missing, give "ALTER TABLE T DROP A,DROP C". If none exist, nothing runs and
    /// the result is false.
    /// </summary>
    public bool DropField(string aTable, bool recreateViews, params string[] aFields)
    {
      StringBuilder sb = new StringBuilder();
      sb.Append("ALTER TABLE ");
      sb.Append(aTable);
      bool loesch = false;
      foreach (String feld in aFields)
        if (db.GibtFeld(aTable, feld))
        {
          sb.Append(loesch ? "," : " ");
          loesch = true;
          sb.Append("DROP ");
          sb.Append(feld);
        }
      if (loesch)
      {
        Cfg.LogMsg("DatabaseUpdate: DropFieldIfExists({0},{1})", aTable, String.Join(",", aFields));
        HatAenderungDurchgefuehrt = true;
        // RecreateViews runs before the ALTER so dependent objects are already removed when the
        // columns go.
        if (recreateViews) RecreateViews();
        db.Execute(sb.ToString());
      }

      return loesch;
    }

    public bool DropIndexIfExists(string aIndexName)
    {
      if (ObjectExists(Typ.INDEX, aIndexName))
      {
        Cfg.LogMsg("DatabaseUpdate: DropIndexIfExists({0})", aIndexName);
        HatAenderungDurchgefuehrt = true;
        db.Execute("DROP INDEX {S}", aIndexName);
        return true;
      }
      return false;
    }

    public bool DropTriggerIfExists(string aTriggerName)
    {
      if (ObjectExists(Typ.TRIGGER, aTriggerName))
      {
        Cfg.LogMsg("DatabaseUpdate: DropTriggerIfExists({0})", aTriggerName);
        HatAenderungDurchgefuehrt = true;
        db.Execute("DROP TRIGGER {S}", aTriggerName);
        return true;
      }
      return false;
    }

    public bool DropProcedureIfExists(string aProcName)
    {
      if (ObjectExists(Typ.PROCEDURE, aProcName))
      {
        Cfg.LogMsg("DatabaseUpdate: DropProcedureIfExists({0})", aProcName);
        HatAenderungDurchgefuehrt = true;
        db.Execute("DROP PROCEDURE {S}", aProcName);
        return true;
      }
      return false;
    }

    /// <summary>
    /// The type list is put straight into an SQL IN (...), so it must already be a quoted list.
    /// Every constraint whose field set equals aFields exactly is dropped.
    /// </summary>
    public bool DropUniqueConstraintWithFieldsIfExists(string aTableName, params string[] aFields)
    {
      var names = GetConstraintNamesWithFields(aTableName, "'UNIQUE','PRIMARY KEY'", aFields);
      if (names.Length > 0)
      {
        Cfg.LogMsg("DatabaseUpdateHelper: DropUniqueConstraints({0},{1})", aTableName, String.Join("", aFields));
        HatAenderungDurchgefuehrt = true;
        foreach (var name in names)
          db.Execute("ALTER TABLE {S} DROP CONSTRAINT {S}", aTableName, name);
      }
      return names.Length > 0;
    }

    public bool DropForeignWithFieldsIfExists(string aTableName, params string[] aFields)
    {
      var names = GetConstraintNamesWithFields(aTableName, "'FOREIGN KEY'", aFields);
      if (names.Length > 0)
      {
        Cfg.LogMsg("DatabaseUpdateHelper: DropForeignConstraints({0},{1})", aTableName, String.Join("", aFields));
        HatAenderungDurchgefuehrt = true;
        foreach (var name in names)
          db.Execute("ALTER TABLE {S} DROP CONSTRAINT {S}", aTableName, name);
      }
      return names.Length > 0;
    }

    /// <summary>
    /// Adds an unnamed UNIQUE constraint only if no UNIQUE or PRIMARY KEY constraint already covers
    /// exactly these fields, in any order.
    /// </summary>
    public bool CreateUniqueConstraintWithFields(string aTableName, params string[] aFields)
    {
      if (GetConstraintNameWithFields(aTableName, "'UNIQUE','PRIMARY KEY'", aFields) == null)
      {
        Cfg.LogMsg("DatabaseUpdateHelper: CreateUniqueConstraints({0},{1})", aTableName, String.Join("", aFields));
        HatAenderungDurchgefuehrt = true;
        db.Execute("ALTER TABLE {S} ADD UNIQUE ({S})", aTableName, String.Join(",", aFields));
        return true;
      }
      return false;
    }

    /// <summary>
    /// Shared by every Create…IfNotExists method and by CreateMissingStuff. The change flag is
    /// raised before DoCreateObject, so the exclusivity check runs before any DDL.
    /// </summary>
    private bool CreateObjectIfNotExists(Typ aTyp, string aObjectName)
    {
      if (ObjectExists(aTyp, aObjectName))
      {
        return false;
      }
      Cfg.LogMsg("DatabaseUpdateHelper: CreateObjectIfNotExists({0},{1})", aTyp, aObjectName);
      HatAenderungDurchgefuehrt = true;
      DoCreateObject(aTyp, aObjectName);
      return true;
    }

    /// <summary>
    /// Commits any pending work before the drop, and again after RecreateViews. After the drop it
    /// commits and reloads metadata, so later checks see the object gone. The enum name is used as
    /// the SQL keyword.
    /// </summary>
    private bool DropObjectIfExists(Typ aTyp, string aObjectName, bool recViews = false)
    {
      if (!ObjectExists(aTyp, aObjectName))
      {
        return false;
      }
      Cfg.LogMsg("DatabaseUpdateHelper: DropObjectIfExists({0},{1})", aTyp, aObjectName);
      HatAenderungDurchgefuehrt = true;
      RenewTrans();
      if (recViews)
      {
        RecreateViews();
        RenewTrans();
      }
      db.Execute("DROP {S} {S}", aTyp.ToString(), aObjectName);
      RenewTrans();
      db.ReloadMetaData();
      return true;
    }

    /// <summary>
    /// Executes the first definition entry for the key and then commits. If no definition exists,
    /// it throws.
    /// </summary>
    private void DoCreateObject(Typ aTyp, string aObjectName)
    {
      var lines = defFileContent.Get(NormalizeDictionaryKey(aTyp, aObjectName));
      if (lines.Length == 0) throw new Exception(string.Format("Definition von {0} {1} fehlt", aTyp.ToString(), aObjectName));
      db.Execute(lines[0]);
      RenewTrans();
    }

    /// <summary>
    /// Returns "" when the definition has no such object. CheckVersionView relies on this when
    /// parsing the version.
    /// </summary>
    public string GetObjectDef(Typ aTyp, string aObjectName)
    {
      var lines = defFileContent.Get(NormalizeDictionaryKey(aTyp, aObjectName));
      return lines.Length == 0 ? "" : lines[0];
    }

    public bool GetRevision(out string rev, out string sql, out int major, out int minor)
    {
      // The revision is taken from the first "UPDATE OR INSERT INTO TorbetroEnvironment" line that
      // contains "$Revision: major.minor $". That whole line is returned as sql, so it can be
      // executed to store the revision.
      foreach (var s in defFileContent.Get(NormalizeDictionaryKey(Typ.UPDATE_INSERT, "TorbetroEnvironment")))
      {
        Match m = rxRevision.Match(s);
        if (m.Success)
        {
          rev = m.Groups[0].Value;
          sql = s;
          major = m.Groups[1].Value.GetInt();
          minor = m.Groups[2].Value.GetInt();
          return true;
        }
      }
      rev = "";
      sql = "";
      major = minor = 0;
      return false;
    }

    /// <summary>
    /// Parses a stored revision string; for example "$Revision: 2.5 $" gives major 2 and minor 5.
    /// Text that does not match gives 0 and 0 with false.
    /// </summary>
    public bool SplitRevision(string rev, out int major, out int minor)
    {
      Match m = rxRevision.Match(rev);
      if (m.Success)
      {
        major = m.Groups[1].GetInt();
        minor = m.Groups[2].GetInt();
        return true;
      }
      major = minor = 0;
      return false;
    }

    /// <summary>
    /// Maps each type to its metadata check. TABLE and TEMP_TABLE share the table check. UNBEKANNT
    /// and UPDATE_INSERT reach the default branch and throw, which is why CreateMissingStuff skips
    /// UPDATE_INSERT items.
    /// </summary>
    private bool ObjectExists(Typ aTyp, string aName)
    {
      switch (aTyp)
      {
        case Typ.TABLE:
        case Typ.TEMP_TABLE:
          return db.GibtTabelle(aName, false);
        case Typ.VIEW:
          return db.IstView(aName);
        case Typ.PROCEDURE:
          return db.GibtProcedure(aName);
        case Typ.TRIGGER:
          return db.GibtTrigger(aName);
        case Typ.FUNCTION:
          return db.GibtFunction(aName);
        case Typ.INDEX:
          return db.GibtIndex(aName);
        case Typ.GENERATOR:
          return db.GibtGenerator(aName);
        case Typ.DOMAIN:
          return db.GibtDomain(aName);
        default:
          throw new ArgumentOutOfRangeException(nameof(aTyp));
      }
    }

    /// <summary>
    /// In smart-commit mode a commit is issued instead of an explicit BEGIN. RenewTrans and
    /// EndTrans follow the same split, using Commit with keep true or keep false.
    /// </summary>
    private void StartTrans()
    {
      if (db.IsSmartCommit())
      {
        db.DoSmartCommit();
      }
      else
      {
        db.BeginTrans();
      }
    }

    /// <summary>
    /// Beendet und startet eine Transaktion
    /// </summary>
    public void RenewTrans()
    {
      if (db.IsSmartCommit())
      {
        db.DoSmartCommit();
      }
      else
      {
        db.Commit(keep: true);
      }
    }

    private void EndTrans()
    {
      if (db.IsSmartCommit())
      {
        db.DoSmartCommit();
      }
      else
      {
        db.Commit(keep: false);
      }
    }

    /// <summary>
    /// NO_RULE means no ON clause is written. For comparison with the stored rule, GetRuleStr maps
    /// it to "RESTRICT".
    /// </summary>
    public enum DelUpdRule { NO_RULE, CASCADE, SET_NULL };

    public bool ChangeDeleteUpdateRule(string aTable, string aField, DelUpdRule aDeleteRule, DelUpdRule aUpdateRule)
    {
      // Names are uppercased because the system tables store unquoted identifiers in uppercase.
      // Only the first row returned is used.
      using var rs = db.OpenRecordset("SELECT ref.RDB$CONSTRAINT_NAME AS ConstraintName, rc1.RDB$RELATION_NAME AS QuellTabelle, iseg.RDB$FIELD_NAME AS QuellFeld, "
        + "rc2.RDB$RELATION_NAME AS ZielTabelle, iseg2.RDB$FIELD_NAME AS ZielFeld, "
        + "ref.RDB$DELETE_RULE AS DeleteRule, ref.RDB$UPDATE_RULE AS UPDATERULE "
        + "FROM RDB$REF_CONSTRAINTS ref "
        + "INNER JOIN RDB$RELATION_CONSTRAINTS rc1 ON ref.RDB$CONSTRAINT_NAME=rc1.RDB$CONSTRAINT_NAME "
        + "INNER JOIN RDB$RELATION_CONSTRAINTS rc2 ON ref.RDB$CONST_NAME_UQ=rc2.RDB$CONSTRAINT_NAME "
        + "INNER JOIN RDB$INDEX_SEGMENTS iseg ON iseg.RDB$INDEX_NAME=rc1.RDB$INDEX_NAME "
        + "INNER JOIN RDB$INDEX_SEGMENTS iseg2 ON iseg2.RDB$INDEX_NAME=rc2.RDB$INDEX_NAME "
        + "WHERE rc1.RDB$RELATION_NAME{=SQ} AND iseg.RDB$FIELD_NAME{=SQ}", aTable.ToUpper(), aField.ToUpper());

      // Nothing happens when there is no foreign key on this field, or when both the delete and
      // update rules already match.
      if (rs.Eof || rs.GetStr("DELETERULE").GleichCI(GetRuleStr(aDeleteRule)) && rs.GetStr("UPDATERULE").GleichCI(GetRuleStr(aUpdateRule)))
      {
        return false;
      }
      AenderungsMarkierung();
      // The constraint is dropped, the drop is committed, and it is re-added under the same name
      // and columns. For example, CASCADE with NO_RULE gives "... REFERENCES Z(F) ON DELETE
      // CASCADE".
      db.Execute("ALTER TABLE {S} DROP CONSTRAINT {S}", rs.GetStr("QuellTabelle"), rs.GetStr("ConstraintName"));
      RenewTrans();
      string str = dConv.PrintF("ALTER TABLE {S} ADD CONSTRAINT {S} FOREIGN KEY ({S}) REFERENCES {S}({S})", rs.GetStr("QuellTabelle"), rs.GetStr("ConstraintName"),
                                rs.GetStr("QuellFeld"), rs.GetStr("ZielTabelle"), rs.GetStr("ZielFeld"));
      if (aDeleteRule != DelUpdRule.NO_RULE)
      {
        str += $" ON DELETE {GetRuleStr(aDeleteRule)}";
      }
      if (aUpdateRule != DelUpdRule.NO_RULE)
      {
        str += $" ON UPDATE {GetRuleStr(aUpdateRule)}";
      }
      db.Execute(str);
      return true;
    }

    /// <summary>
    /// Set the constraint rule (delete/update) to delete/update rule, if the options diffrent, recreate table with the option
    /// </summary>
    /// <param name="aTable">tablename</param>
    /// <param name="aField">fieldname</param>
    /// <param name="options"> Options in the rule is RESTRICT, CASCADE or SET NULL</param>    
    [Obsolete]
    public bool SetDeleteRule(string aTable, string aField, string aDeleteRule)
    {
      bool rebuild = false;
      // Superseded by ChangeDeleteUpdateRule. When rebuilding, it always adds ON UPDATE CASCADE,
      // and it adds ON DELETE only for a rule other than RESTRICT.
      using (var rs = db.OpenRecordset("SELECT ref.RDB$CONSTRAINT_NAME AS ConstraintName, rc1.RDB$RELATION_NAME AS QuellTabelle, iseg.RDB$FIELD_NAME AS QuellFeld, "
                                       + "rc2.RDB$RELATION_NAME AS ZielTabelle, iseg2.RDB$FIELD_NAME AS ZielFeld, "
                                       + "ref.RDB$DELETE_RULE AS DeleteRule "
                                       + "FROM RDB$REF_CONSTRAINTS ref "
                                       + "INNER JOIN RDB$RELATION_CONSTRAINTS rc1 ON ref.RDB$CONSTRAINT_NAME=rc1.RDB$CONSTRAINT_NAME "
                                       + "INNER JOIN RDB$RELATION_CONSTRAINTS rc2 ON ref.RDB$CONST_NAME_UQ=rc2.RDB$CONSTRAINT_NAME "
                                       + "INNER JOIN RDB$INDEX_SEGMENTS iseg ON iseg.RDB$INDEX_NAME=rc1.RDB$INDEX_NAME "
                                       + "INNER JOIN RDB$INDEX_SEGMENTS iseg2 ON iseg2.RDB$INDEX_NAME=rc2.RDB$INDEX_NAME "
                                       + "WHERE rc1.RDB$RELATION_NAME{=SQ} AND iseg.RDB$FIELD_NAME{=SQ}", aTable.ToUpper(), aField.ToUpper()))
      {
        if (!rs.Eof)
        {
          if (rs.GetStr("DELETERULE").GleichCI(aDeleteRule)) return false;
          AenderungsMarkierung();
          db.Execute("ALTER TABLE {S} DROP CONSTRAINT {S}", rs.GetStr("QuellTabelle"), rs.GetStr("ConstraintName"));
          RenewTrans();
          if (aDeleteRule.GleichCI("RESTRICT"))
          {
            db.Execute("ALTER TABLE {S} ADD CONSTRAINT {S} FOREIGN KEY ({S}) REFERENCES {S}({S}) ON UPDATE CASCADE", rs.GetStr("QuellTabelle"),
                       rs.GetStr("ConstraintName"), rs.GetStr("QuellFeld"), rs.GetStr("ZielTabelle"), rs.GetStr("ZielFeld"));
          }else
          {
            db.Execute("ALTER TABLE {S} ADD CONSTRAINT {S} FOREIGN KEY ({S}) REFERENCES {S}({S}) ON UPDATE CASCADE ON DELETE {S}", rs.GetStr("QuellTabelle"),
                       rs.GetStr("ConstraintName"), rs.GetStr("QuellFeld"), rs.GetStr("ZielTabelle"), rs.GetStr("ZielFeld"), aDeleteRule);
          }
        }
      }
      return rebuild;
    }

    /// <summary>
    /// Turns a rule into its SQL wording, which is used both in ON clauses and for case-insensitive
    /// comparison with RDB$DELETE_RULE and RDB$UPDATE_RULE.
    /// </summary>
    private string GetRuleStr(DelUpdRule rule)
    {
      switch (rule)
      {
        case DelUpdRule.NO_RULE:
          return "RESTRICT";
        case DelUpdRule.CASCADE:
          return "CASCADE";
        case DelUpdRule.SET_NULL:
          return "SET NULL";
        default:
          throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Aendert diese Tabelle nachträglich
    /// </summary>
    /// <param name="aTable">Tabellenname, die syntax accessname.tablename erlauben</param>
    /// <param name="aField">Feldname</param>
    /// <param name="aNewFieldDomain">Neuer Datentyp des Feldes</param>
    /// <param name="aDefaultValue">Wert, der bei nicht-Angabe verwendet werden soll. Wird auch für ggf bestehende Einträge verwendet, dies ist wichtig bei Umbenennen des Feldes!!!</param>
    /// <param name="aNotNull">Falls nicht null, wird ein Constraint-Test verwendet um das Feld !null zu machen</param>
    /// <param name="aReferenz">Optional Fremdschlüsselbeziehung</param>
    /// <returns>eine Änderung vorgenommen wurde (ohne Views, ChangeDefault)</returns>
    public bool NachtraeglichTabelleAendern(string aTable, string aField, string aNewFieldDomain, object aDefaultValue = null, bool aNotNull = false, string aReferenz = null, bool recViews = false, bool immerAnpassen=false)
    {
      // Does nothing if the table is missing. If the field exists, its type is changed when the
      // domain differs (ignoring case) or when immerAnpassen is set; otherwise the field is added.
      bool aenderung = false;
      if (db.GibtTabelle(aTable))
      {
        if (db.GibtFeld(aTable, aField))
        {
          if (db.FieldDomain(aTable, aField).ToUpper() != aNewFieldDomain.ToUpper()| immerAnpassen)
          {
            Cfg.LogMsg("DatabaseUpdateHelper: NachträglichTabelleAendern({0},{1},{2})", aTable, aField, aNewFieldDomain);
            HatAenderungDurchgefuehrt = true;
            aenderung = true;
            if (recViews) RecreateViews();
            AendereDatentyp(aTable, aField, aNewFieldDomain, aDefaultValue, aNotNull, aReferenz);
          }
        }
        else
        {
          Cfg.LogMsg("DatabaseUpdateHelper: NachträglichTabelleAendern({0},{1},{2})", aTable, aField, aNewFieldDomain);
          HatAenderungDurchgefuehrt = true;
          aenderung = true;
          if (recViews) RecreateViews();
          FuegeFeldHinzu(aTable, aField, aNewFieldDomain, aDefaultValue, aNotNull, aReferenz);
        }
      }
      return aenderung;
    }

    /// <summary>
    /// Ändert den Datentyp dieses Feldes unter Verwendung einer temporären Spalte.
    /// Dies funktioniert auch bei Typen, die nicht direkt ineinander überführt werden können,
    /// wie z.B. CHAR(17) -> TIMESTAMP.
    /// Es MUSS KEINE aktive Transaktion bestehen.
    /// </summary>
    /// <param name="aTable">Name der Tabelle</param>
    /// <param name="aField">Name des Feldes</param>
    /// <param name="aNewFieldDomain">Definition des neuen Datentyps, z.B. "TIMESTAMP", "INTEGER", "CHAR(16)"</param>
    /// <returns>True, wenn Typ erfolgreich geändert.</returns>
    public bool ChangeFieldTypeUsingTempColumn(string aTable, string aField, string aNewFieldDomain)
    {
      // Guards come first: a missing table or field throws, and the same domain (ignoring case)
      // returns false before any change is flagged.
      if (!db.GibtTabelle(aTable, false))
      {
        throw new ArgumentException($"Tabelle '{aTable}' existiert nicht.", nameof(aTable));
      }
      if (!db.GibtFeld(aTable, aField))
      {
        throw new ArgumentException($"Feld '{aTable}.{aField}' existiert nicht.", nameof(aField));
      }
      if (db.FieldDomain(aTable, aField).ToUpper() == aNewFieldDomain.ToUpper())
      {
        return false;
      }
      HatAenderungDurchgefuehrt = true;
      AendereDatentypWithTempColumn(aTable, aField, aNewFieldDomain);
      return true;
    }

    /// <summary>
    /// Loesche dieses Feld
    /// </summary>
    /// <param name="aTable">Tabellenname</param>
    /// <param name="aField">Feldname</param>
    /// <returns>Änderung erfolgt</returns>
    public bool LoescheFeld(string aTable, string aField)
    {
      // Drops the field only if it exists, after the exclusivity check that the change flag runs.
      if (db.GibtFeld(aTable, aField))
      {
        Cfg.LogMsg("DatabaseUpdateHelper: LoescheFeld({0},{1})", aTable, aField);
        HatAenderungDurchgefuehrt = true;
        DoLoescheFeld(aTable, aField);
        return true;
      }
      return false;
    }

    /// <summary>
    /// The NOT NULL helpers act only when the current flag differs from the wanted state.
    /// </summary>
    public void AddNotNullConstraint(string aTable, string aField)
    {
      if (HasNotNullConstraint(aTable, aField))
      {
        return;
      }
      SetNotNullConstraint(aTable, aField, true);
    }

    public void RemoveNotNullConstraint(string aTable, string aField)
    {
      if (!HasNotNullConstraint(aTable, aField))
      {
        return;
      }
      SetNotNullConstraint(aTable, aField, false);
    }

    /// <summary>
    /// Benennt ein Feld um
    /// </summary>
    public bool FeldUmbenennen(string aTable, string oldFieldName, string newFieldName)
    {
      // Only the old name is checked before the rename.
      if (db.GibtFeld(aTable, oldFieldName))
      {
        Cfg.LogMsg("DatabaseUpdateHelper: FeldUmbenennen({0},{1},{2})", aTable, oldFieldName, newFieldName);
        HatAenderungDurchgefuehrt = true;
        db.Execute("ALTER TABLE {S} ALTER {S} TO {S};", aTable, oldFieldName, newFieldName);
        return true;
      }
      return false;
    }

    private bool HasNotNullConstraint(string aTable, string aField)
    {
      // Reads RDB$NULL_FLAG for the uppercased names; any value other than 0 counts as NOT NULL.
      return (db.DoSQL(0, "SELECT RDB$NULL_FLAG FROM RDB$RELATION_FIELDS WHERE RDB$FIELD_NAME = {SQ} AND RDB$RELATION_NAME = {SQ}", aField.ToUpper(), aTable.ToUpper()) != 0);
    }

    /// <summary>
    /// Returns the first matching name, or null when none matches. CreateUniqueConstraintWithFields
    /// uses that null to decide whether to create.
    /// </summary>
    public string GetConstraintNameWithFields(string aTable, string aTypeList, params string[] aFields)
    {
      var names = GetConstraintNamesWithFields(aTable, aTypeList, aFields);
      return ((names == null) || (names.Length == 0)) ? null : names[0];
    }

    public string[] GetConstraintNamesWithFields(string aTable, string aTypeList, params string[] aFields)
    {
      List<string> result = new List<string>();

      // One row per constraint: its name and its trimmed field names joined by LIST into a
      // comma-separated string.
      var names = db.mDoSQL_s("SELECT rc.RDB$CONSTRAINT_NAME AS CONSTRAINT_NAME, " +
                                 "       CAST(LIST(trim(idx_seg.RDB$FIELD_NAME)) AS VARCHAR(255)) AS FIELDS " +
                                 "FROM RDB$RELATION_CONSTRAINTS rc " +
                                 "INNER JOIN RDB$INDEX_SEGMENTS idx_seg ON idx_seg.RDB$INDEX_NAME = rc.RDB$INDEX_NAME " +
                                 "WHERE rc.RDB$CONSTRAINT_TYPE IN ({S})" +
                                 " AND rc.RDB$RELATION_NAME = {SQ} " +
                                 "GROUP BY rc.RDB$CONSTRAINT_NAME ",
        out var nRows, out var nCols, aTypeList, aTable.ToUpper());

      if (nRows > 0)
      {
        SortedSet<string> aF = new SortedSet<string>();
        foreach (var f in aFields) aF.Add(f.ToUpper());

        int i = 0;
        // The result comes back as one flat array in row order. The name is at i and the field
        // list at i+1, and i advances by nCols per row.
        while (nRows > 0)
        {
          string conName = names[i];
          string fields = names[i + 1].ToUpper();
          i += nCols;
          nRows--;

          SortedSet<string> fields2 = new SortedSet<string>();
          foreach (var f in fields.Split(',')) fields2.Add(f);

          // Compares uppercase sets, so order and case do not matter. For example, aFields
          // {"b","a"} matches FIELDS "A,B", while {"A"} does not match a constraint on A,B.
          if (aF.SetEquals(fields2))
          {
            result.Add(conName);
          }
        }
      }
      return result.ToArray();
    }

    /// <summary>
    /// Reads the delete rule (GetDel true) or update rule of the first constraint matching these
    /// fields from RDB$REF_CONSTRAINTS. Returns "" when no constraint matches.
    /// </summary>
    public string GetContraintRules(string tab, string keyTypes, bool GetDel, params string[] felder)
    {
      var erg = GetConstraintNameWithFields(tab, keyTypes, felder);
      if (erg != null)
      {
        return db.DoSQL("", "SELECT {S} FROM RDB$REF_CONSTRAINTS WHERE RDB$CONSTRAINT_NAME{=SQ}", GetDel ? "RDB$DELETE_RULE" : "RDB$UPDATE_RULE", erg);
      }
      return "";
    }

    public void SetNotNullConstraint(string aTable, string aField, bool aNotNull)
    {
      // On Firebird 2.5 the null flag is written straight into the system table. Other versions
      // use ALTER ... SET or DROP NOT NULL.
      if (db.IsFB25)
      {
        db.Execute("UPDATE RDB$RELATION_FIELDS SET RDB$NULL_FLAG = {I} WHERE RDB$FIELD_NAME = {SQ} AND RDB$RELATION_NAME = {SQ}", aNotNull ? 1 : 0, aField.ToUpper(), aTable.ToUpper());
      }
      else
      {
        db.Execute("ALTER TABLE {S} ALTER {S} {S} NOT NULL", aTable, aField, aNotNull ? "SET" : "DROP");
      }
    }

    /// <summary>
    /// Changes the type, default and reference in one ALTER TABLE, then sets NOT NULL from aNotNull
    /// each time (false removes it), then fills the default. There is a commit after each step.
    /// </summary>
    private void AendereDatentyp(string aTable, string aField, string aNewFieldDomain, object aDefaultValue, bool aNotNull, string aReferenz)
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendFormat("ALTER TABLE {0} ALTER COLUMN {1} TYPE {2}", aTable, aField, aNewFieldDomain);
      if (aDefaultValue != null)
      {
        sb.Append(dConv.PrintF(",ALTER COLUMN {S} SET DEFAULT {SQ}", aField, aDefaultValue));
      }
      else
      {
        // Fast-Default entfernen!!!
        if (db.DoSQL(0, "SELECT COUNT(*) FROM RDB$RELATION_FIELDS WHERE RDB$DEFAULT_SOURCE IS NOT NULL AND RDB$FIELD_NAME = {SQ} AND RDB$RELATION_NAME = {SQ}",
                     aField.ToUpper(), aTable.ToUpper()) > 0)
        {
          sb.AppendFormat(",ALTER COLUMN {0} DROP DEFAULT", aField);
        }
      }
      if (!string.IsNullOrWhiteSpace(aReferenz))
      {
        sb.AppendFormat(",ADD FOREIGN KEY ({0}) {1}", aField, aReferenz);
      }
      db.Execute(db.PatchFB5(sb.ToString()));
      RenewTrans();
      SetNotNullConstraint(aTable, aField, aNotNull);
      RenewTrans();
      if (aDefaultValue != null)
      {
        // String defaults are quoted before going into the UPDATE. ForceDefault decides whether
        // all rows or only NULL rows receive the value.
        if (aDefaultValue is string)
          aDefaultValue = dConv.Quote(aDefaultValue, false, "'");
        if (ForceDefault)
        {
          db.Execute("UPDATE {S} set {S}={S}", aTable, aField, aDefaultValue);
        }
        else
        {
          db.Execute("UPDATE {S} set {S}={S} WHERE {S} IS NULL", aTable, aField, aDefaultValue, aField);
        }
        RenewTrans();
      }
    }

    /// <summary>
    /// Rebuilds the column in four committed steps: add "&lt;field&gt;_temp" with the new type,
    /// copy the values over, drop the original, and rename the temporary column back. For example,
    /// DATUM becomes DATUM_temp and then DATUM again. The copy relies on the database's own
    /// conversion between the two types.
    /// </summary>
    private void AendereDatentypWithTempColumn(string aTable, string aField, string aNewFieldDomain)
    {
      string tempField = aField + "_temp";

      db.Execute("ALTER TABLE {S} ADD {S} {S}", aTable, tempField, aNewFieldDomain);
      RenewTrans();

      db.Execute("UPDATE {S} SET {S} = {S}", aTable, tempField, aField);
      RenewTrans();

      db.Execute("ALTER TABLE {S} DROP {S}", aTable, aField);
      RenewTrans();

      db.Execute("ALTER TABLE {S} ALTER {S} TO {S}", aTable, tempField, aField);
    }

    /// <summary>
    /// Adds the column with an optional DEFAULT, reference and NOT NULL in one statement. If a
    /// default is given, it is then written into every existing row.
    /// </summary>
    private void FuegeFeldHinzu(string aTable, string aField, string aNewFieldDomain, object aDefaultValue, bool aNotNull, string aReferenz)
    {
      if (aDefaultValue is string)
        aDefaultValue = dConv.Quote(aDefaultValue, false, "'");
      string defaultString = aDefaultValue != null ? dConv.PrintF("DEFAULT {S}", aDefaultValue.ToString()) : "";
      string cmd = dConv.PrintF("ALTER TABLE {S} ADD {S} {S} {S} {S} {S}", aTable, aField, aNewFieldDomain, defaultString, aReferenz, aNotNull ? "NOT NULL" : "");

      db.Execute(db.PatchFB5(cmd));
      RenewTrans();

      if (aDefaultValue != null)
      {
        db.Execute("UPDATE {S} set {S}={S}", aTable, aField, aDefaultValue);
        RenewTrans();
      }
    }

    private void DoLoescheFeld(string aTable, string aField)
    {
      db.Execute("ALTER TABLE {S} DROP {S}", aTable, aField);
    }

    /// <summary>
    /// Raised once per run, from the HatAenderungDurchgefuehrt setter, after replication triggers
    /// are removed and before the first change.
    /// </summary>
    public event DatabaseUpdateHelperDelegate BeforeChangeWillBeDone;

    /// <summary>
    /// Raised from Dispose only when changes were made: after the ID triggers are created and
    /// before the replication triggers are rebuilt.
    /// </summary>
    public event DatabaseUpdateHelperDelegate AfterChangesHasBeenDone;


    private void DoBeforeChangeWillBeDone()
    {
      if (BeforeChangeWillBeDone != null)
      {
        BeforeChangeWillBeDone();
      }
    }

    private void DoAfterChangesHasBeenDone()
    {
      if (AfterChangesHasBeenDone != null)
      {
        AfterChangesHasBeenDone();
      }
    }

    /// <summary>
    /// Creates every defined object that is missing, in definition order, committing after each.
    /// UPDATE_INSERT items are skipped because ObjectExists throws for them, and the external
    /// function TRIM is skipped as well. It sets MissingFixed so that Dispose does not repeat the
    /// work.
    /// </summary>
    public void CreateMissingStuff()
    {
      db.ReloadMetaData();

      //die ganzen Objecte entsprechend eintragen
      Cfg.LogMsg("DatabaseUpdateHelper.CreateMissingStuff - Fehlende Strukturelemente");
      foreach (var defItem in defFileItems)
      {
        if (defItem.ItemTyp != Typ.UPDATE_INSERT && (defItem.ItemTyp != Typ.FUNCTION || defItem.ItemName != "TRIM"))
        {
          if (CreateObjectIfNotExists(defItem.ItemTyp, defItem.ItemName)) RenewTrans();
        }
      }
      db.ReloadMetaData();
      MissingFixed = true;
    }

    /// <summary>
    /// True once CreateMissingStuff has run, so Dispose skips a second pass.
    /// </summary>
    bool MissingFixed = false;
    public void Dispose()
    {
      try
      {
        // This pass also recreates the views, procedures and triggers that RecreateViews dropped.
        // It is skipped when CheckRevision found a newer database.
        if (!MissingFixed && DoCreateMissing) CreateMissingStuff();

        if (Cfg.mdt != null)
        {
          if (DoSaveDef && Cfg.mdt.GetDBDef() != string.Join("\n", DefFileLines))
          {
            Cfg.LogMsg("DatabaseUpdateHelper.Dispose - Def-Daten speichern");
            Cfg.mdt.SaveDataDef(DefFileLines);
          }
        }

        // After changes, the ID triggers are rebuilt, the After event fires, and the replication
        // triggers are restored, followed by a metadata reload, statistics update and commit.
        // Without changes, only the ID trigger count is checked.
        if (HatAenderungDurchgefuehrt)
        {
          db.CreateIdTrigger();
          DoAfterChangesHasBeenDone();
          if (hatReplikation)
          {
            db.ReplikationsTrigger();
          }

          db.ReloadMetaData();
          db.UpdateStatistics();
          RenewTrans();
        }
        else
        {
          CheckIdTrigger(db);
        }
      }
      catch
      {
        // The replication triggers removed for the changes are rebuilt before the final commit,
        // also when a step above failed.
        if (hatReplikation && !db.ReplikationsTriggerVorhanden()) db.ReplikationsTrigger();
        // The original exception is rethrown after the replication triggers are restored. The
        // finally block then commits through EndTrans in either case.
        throw;
      }
      finally
      {
        EndTrans();
        Cfg.LogMsg("DatabaseUpdateHelper.Dispose - Ende: Meta-Data ChangeCount: {0}", db.GetMetaDataChangeCount());
      }
    }

    /// <summary>
    /// Compares the number of real tables with an ID column (excluding RDB$ and REP$ names and
    /// views) with the number of triggers whose trimmed name matches T_%_ID. If the two differ, all
    /// ID triggers are regenerated.
    /// </summary>
    public static void CheckIdTrigger(Datenbank db)
    {
      int tableCountWithIdTrigger = db.DoSQL(0, "SELECT count(*) FROM RDB$RELATION_FIELDS WHERE RDB$FIELD_NAME='ID' AND RDB$VIEW_CONTEXT IS NULL AND RDB$RELATION_NAME NOT LIKE 'RDB$%' AND RDB$RELATION_NAME NOT LIKE 'REP$%'");
      int archivTablesCount = db.DoSQL(0, "SELECT COUNT(*) FROM RDB$TRIGGERS WHERE Trim(RDB$TRIGGER_NAME) LIKE 'T_%_ID'");
      if (archivTablesCount != tableCountWithIdTrigger)
      {
        db.CreateIdTrigger();
      }
    }

    /// <summary>
    /// Compares the Kennung stored in VersionView with the number the Nach and Vor calls take from
    /// between SELECT and FROM in the defined view. A missing view or a lower stored number leads
    /// to RecreateViews, which also marks a change. A higher stored number throws. A missing view
    /// returns 0.
    /// </summary>
    public int CheckVersionView()
    {
      if (!db.GibtTabelle("VersionView"))
      {
        RecreateViews();
        return 0;
      }
      int dbVer = db.DoSQL(0, "SELECT Kennung FROM VersionView");
      int hows = db.DoSQL(0, "SELECT COUNT(*) FROM RDB$DATABASE");

      string sql = GetObjectDef(Typ.VIEW, "VersionView");
      int defVer = sql.Nach("SELECT", true).Vor("FROM", true).Trim().GetInt();
      Cfg.LogMsg("sql: {0}, dbVer: {1}, defVer: {2}", sql, dbVer, defVer);
      if (dbVer < defVer)
      {
        RecreateViews();
      }
      else if (dbVer > defVer)
      {
        throw new AlteProgrammversionException("Die Datenbank stammt von einer aktuelleren Programmversion.\nBitte AutoUpdate aufrufen.");
      }
      return dbVer;
    }

    /// <summary>
    /// The row is written only when the revision differs and the definition is not older, or when
    /// downgrade is allowed. An unparseable database value counts as not newer. For example,
    /// definition 3.17 against database 3.20 gives cmajor 3 equal to 3 and cminor 20 above 17, so
    /// hoeher becomes false.
    /// </summary>
    public bool CheckRevision(bool DoRaise = true, bool AllowDowngrade= false)
    {
      bool hoeher = true;
      if (GetRevision(out var rev, out var sql, out var major, out var minor))
      {
        string db_rev = db.DoSQL("", "SELECT Wert from TorbetroEnvironment WHERE Name='SQL-REVISION'");
        Cfg.LogMsg("Revision: def: {0}, db: {1}", rev, db_rev);
        if (! rev.Gleich(db_rev))
        {
          if (SplitRevision(db_rev, out var cmajor, out var cminor))
            if (cmajor > major || (cmajor == major && cminor > minor))
              hoeher = false;

          if (hoeher || AllowDowngrade)
          {
            RenewTrans();
            db.Execute(sql);
            RenewTrans();
          }
        }
      }
      // With a newer database, Dispose must neither create objects from the older definition nor
      // save it.
      if (!hoeher)
      {
        DoCreateMissing = false;
        DoSaveDef = false;
      }

      if (DoRaise && !hoeher) 
        throw new AlteProgrammversionException("Die Datenbank stammt von einer aktuelleren Programmversion.\nBitte AutoUpdate aufrufen.");
      return hoeher;
    }

    /// <summary>
    /// löscht alle nicht-temporären Tabellen, die als temporär definiert sind
    /// bzw macht dort schwache Normaltabellen wieder zu temporären Tabellen
    /// </summary>
    public void CheckTempTables()
    {
      // A table defined as a global temporary table but existing as a normal table is dropped,
      // with dependent views cleared. It is then created as a temporary table from the definition
      // when CreateMissingStuff runs.
      foreach (DefFileItem defItem in defFileItems)
      {
        if (defItem.ItemTyp == Typ.TEMP_TABLE 
          && db.GibtTabelle(defItem.ItemName)
          && !db.IsTempTable(defItem.ItemName))
        {
          Cfg.LogMsg("Tabelle wird tempörär: {0}", defItem.ItemName);
          DropTableIfExists(defItem.ItemName,recViews: true);
        }
      }
    }
  }
}
