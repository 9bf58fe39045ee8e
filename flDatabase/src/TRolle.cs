/*
 * Holds a role with Name and Beschreibung and also manages its rights in RollenRechte and its
 * labels in RollenLabel. Both tables are read lazily into per-instance caches on the first
 * GetRecht or HatLabel call. The setters query first, so only changed values reach the database,
 * and they update the cache together with the SQL. CopyRechte and CopyLabel replace this role's
 * rows with another role's and drop the cache so the next query reloads it.
 */
using System;
using System.Collections.Generic;
using Utils;
using flInterface;
using DBTools;

namespace flDatabase {

  public class TRolle: DBObjekt, IRolle {

    public string Name { get; set; }
    public string Beschreibung { get; set; }

    public TRolle(int id): base() {
      this.id= id;
    }

    public override string GetLoadFields() {
      return "id,Name,Beschreibung";
    }

    /// <summary>
    /// Fields are read by position, in GetLoadFields order.
    /// </summary>
    public override void Load(IFlueMa fm, PreparedStatement ps) {
      SetLoadMarker(fm);
      if (ps!=null) {
        BeginRead();
        int i= 0;
        id=           ps.GetValInt(i++);
        Name=         Read<string>("Name",ps.GetValString(i++),false);
        Beschreibung= Read<string>("Beschreibung",ps.GetValString(i++),false);
      }
    }

    public override void DatenSpeichern(IFlueMa fm) {
      fm.GetDB();
      try {
        BeginUpdate(fm);
        Update("Name",          Name,false,true);
        Update("Beschreibung",  Beschreibung,false,true);
        EndUpdate();
      } finally {
        fm.ReleaseDB();
      }
    }

    /// <summary>
    /// Starts at o[1] and reads Name then Beschreibung, the order WerteLaden writes them.
    /// </summary>
    public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx) {
      idx=1;
      Name=         WertSpeichern(o[idx++],Name,ref up);
      Beschreibung= WertSpeichern(o[idx++],Beschreibung,ref up);
    }

    public override void WerteLaden(object[] row, IFlueMa fm, ref int idx) {
      row[idx++]= Name;
      row[idx++]= Beschreibung;
    }

    /// <summary>
    /// Cache from Recht to Wert for this role; null means not loaded yet. GetRecht fills it and
    /// SetBerechtigung writes into it.
    /// </summary>
    private Dictionary<Berechtigung,int>  Berechtigungen= null;

    public void SetBerechtigung(IFlueMa fm, Berechtigung b, int wert) {
      // GetRecht loads the cache if needed, so the dictionary exists before the assignment below.
      // An unchanged value causes no write.
      if (wert!=GetRecht(fm,b)) {
        Berechtigungen[b]= wert;
        fm.GetDB();
        try {
          // UPDATE OR INSERT with MATCHING keeps one row per Rolle and Recht: an existing pair is
          // updated, a new one inserted.
          PreparedStatement pw= ((TFlueMa)fm).GetPrepared("UPDATE OR INSERT INTO RollenRechte (Rolle,Recht,Wert) VALUES (?,?,?) MATCHING(Rolle,Recht)");
          pw.SetParam(0,id);
          pw.SetParam(1,(int)b);
          pw.SetParam(2,wert);
          pw.Execute();
          ((TFlueMa)fm).db.AddLog(this);
        } finally {
          fm.ReleaseDB();
        }
      }
    }

    public int GetRecht(IFlueMa fm, Berechtigung b) {
      if (Berechtigungen==null) {
        Berechtigungen= new Dictionary<Berechtigung, int>();
        fm.GetDB();
        try {
          // Groups by Recht and takes max(Wert), so if rows with 1 and 3 exist for one right, the
          // cache holds 3.
          PreparedStatement pw= ((TFlueMa)fm).GetPrepared("SELECT rr.Recht,max(rr.Wert) FROM RollenRechte rr WHERE rr.Rolle=? GROUP BY rr.Recht");
          pw.SetParam(0,id);
          pw.Execute();
          try {
            while(pw.Fetch()) {
              Berechtigungen[(Berechtigung)pw.GetValInt(0)]= pw.GetValInt(1);
            }
          } finally {
            // The cursor is closed in finally even if Fetch or a read throws.
            pw.CloseCursor();
          }
        } finally {
          fm.ReleaseDB();
        }
      }
      int w;
      // A right with no row for this role counts as 0.
      if (Berechtigungen.TryGetValue(b,out w)) return w;
      return 0;
    }

    /// <summary>
    /// Label cache for this role; null means not loaded yet.
    /// </summary>
    private Set<string> SchutzLabel= null;

    public void SetLabel(IFlueMa fm, string label, bool hatLabel) {
      // The HatLabel check skips the write when the state is already as wanted. For a non-blank
      // label it also fills SchutzLabel before the Add or Remove below.
      if (HatLabel(fm,label)!=hatLabel) {
        fm.GetDB();
        try {
          PreparedStatement pw;
          if (hatLabel) {
            pw= ((TFlueMa)fm).GetPrepared("UPDATE OR INSERT INTO RollenLabel (Rolle,Label) VALUES (?,?) MATCHING(Rolle,Label)");
            pw.SetParam(0,id);
            pw.SetParam(1,label);
            pw.Execute();
            ((TFlueMa)fm).db.AddLog(this);
            SchutzLabel.Add(label);
          } else {
            pw= ((TFlueMa)fm).GetPrepared("DELETE FROM RollenLabel WHERE Rolle=? AND Label=?");
            pw.SetParam(0,id);
            pw.SetParam(1,label);
            pw.Execute();
            ((TFlueMa)fm).db.AddLog(this);
            SchutzLabel.Remove(label);
          }
        } finally {
          fm.ReleaseDB();
        }
      }
    }

    public bool HatLabel(IFlueMa fm, string label) {
      // A blank or whitespace label counts as held by every role, without loading the cache.
      if (string.IsNullOrWhiteSpace(label)) return true;
      if (SchutzLabel==null) {
        SchutzLabel = new Set<string>();
        fm.GetDB();
        try {
          PreparedStatement pw= ((TFlueMa)fm).GetPrepared("SELECT Label FROM RollenLabel WHERE Rolle=?");
          pw.SetParam(0,id);
          SchutzLabel.Add(pw.aDoSQL_s());
        } finally {
          fm.ReleaseDB();
        }
      }
      return SchutzLabel.Contains(label);
    }

    public void CopyRechte(IFlueMa fm, IRolle r0) {
      // The delete runs before the insert, so afterwards this role has exactly r0's rights, copied
      // with this role's id.
      fm.GetDB();
      try {
        ((TFlueMa)fm).GetPrepared("DELETE FROM RollenRechte WHERE Rolle=?").Execute(id);
        ((TFlueMa)fm).GetPrepared("INSERT INTO RollenRechte (Rolle,Recht,Wert) SELECT ?,Recht,Wert FROM RollenRechte WHERE Rolle=?").Execute(id,r0.id);
        // Dropping the cache makes the next GetRecht reload from the table.
        Berechtigungen= null;
      } finally {
        fm.ReleaseDB();
      }
    }

    /// <summary>
    /// Same pattern as CopyRechte: clear this role's labels, then copy r0's under this id.
    /// </summary>
    public void CopyLabel(IFlueMa fm, IRolle r0) {
      fm.GetDB();
      try {
        ((TFlueMa)fm).GetPrepared("DELETE FROM RollenLabel WHERE Rolle=?").Execute(id);
        ((TFlueMa)fm).GetPrepared("INSERT INTO RollenLabel (Rolle,Label) SELECT ?,Label FROM RollenLabel WHERE Rolle=?").Execute(id,r0.id);
        // Dropping the cache makes the next HatLabel reload the labels.
        SchutzLabel= null;
      } finally {
        fm.ReleaseDB();
      }
    }

    /// <summary>
    /// Roles sort by Name.
    /// </summary>
    public int CompareTo(IRolle r) {
      return Tools.Compare<string>(Name,r.Name);
    }

    public override string ToString() {
      return string.Format("Rolle: {0}",Name);
    }

  }
}
