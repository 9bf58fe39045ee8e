/*
 * Maps a record linking Person to Vertreter, with Grund and the flags Aktiv, Gespräche and
 * Wiedervorlagen, between a database row, the persistence calls of DBObjekt and an object[] grid
 * row. Load reads columns in the order GetLoadFields lists them. WerteLaden fills a grid row that
 * WerteSpeichern reads back in the same order. DatenSpeichern writes the properties under their
 * column names.
 */
using Utils;
using flInterface;
using DBTools;

namespace flDatabase {

  public class TPersonVertreter: DBObjekt, IPersonVertreter {

    public IPerson Person { get; set; }
    public IPerson Vertreter { get; set; }
    public string Grund { get; set; }
    public bool Aktiv { get; set; }
    public bool Gespräche { get; set; }
    public bool Wiedervorlagen { get; set; }

    public TPersonVertreter(int id): base() {
      this.id= id;
    }

    public override string GetLoadFields() {
      return "id,Person,Vertreter,Grund,Aktiv,Gespraeche,WVorlagen";
    }

    /// <summary>
    /// The counter i must follow the column order of GetLoadFields. The two person ids are kept as
    /// ints and turned into TPerson through fm.GetItem only after the read. That lookup also runs
    /// with ids 0 when ps is null.
    /// </summary>
    public override void Load(IFlueMa fm, PreparedStatement ps) {
      SetLoadMarker(fm);
      int iPers= 0;
      int iVert= 0;
      if (ps!=null) {
        BeginRead();
        int i= 0;
        id=       ps.GetValInt(i++);
        iPers=    Read<int>("Person",ps.GetValInt(i++),true);
        iVert=    Read<int>("Vertreter",ps.GetValInt(i++),true);
        Grund=    Read<string>("Grund",ps.GetValString(i++),false);
        Aktiv=    Read<bool>("Aktiv",ps.GetValBool(i++),false);
        Gespräche=Read<bool>("Gespraeche",ps.GetValBool(i++),false);
        Wiedervorlagen= Read<bool>("WVorlagen",ps.GetValBool(i++),false);
      }
      Person= fm.GetItem<TPerson>(iPers,true,false,false,true);
      Vertreter= fm.GetItem<TPerson>(iVert,true,false,false,true);
    }

    /// <summary>
    /// GetDB is paired with ReleaseDB in finally, so the database is released even if an Update
    /// throws. Column names follow GetLoadFields, so Gespräche goes to Gespraeche and
    /// Wiedervorlagen to WVorlagen.
    /// </summary>
    public override void DatenSpeichern(IFlueMa fm) {
      fm.GetDB();
      try {
        BeginUpdate(fm);
        Update("Person",    Person,false,true);
        Update("Vertreter", Vertreter,false,true);
        Update("Grund",     Grund,false,true);
        Update("Aktiv",     Aktiv,false,true);
        Update("Gespraeche",Gespräche,false,true);
        Update("WVorlagen", Wiedervorlagen,false,true);
        EndUpdate();
      } finally {
        fm.ReleaseDB();
      }
    }

    /// <summary>
    /// Reads from o[1] on, leaving o[0] unread, in the order WerteLaden writes: Vertreter, Aktiv,
    /// Grund, Gespräche, Wiedervorlagen. Person is not part of the row. up is handed to every
    /// WertSpeichern call.
    /// </summary>
    public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx) {
      idx=1;
      // The grid cell holds display text, so it is passed through Tools.NoNull and resolved to a
      // person by fm.FindPerson.
      Vertreter=  WertSpeichern<IPerson>(fm.FindPerson(Tools.NoNull(o[idx++])),Vertreter,ref up);
      Aktiv=      WertSpeichern(o[idx++],Aktiv,ref up);
      Grund=      WertSpeichern(o[idx++],Grund,ref up);
      Gespräche=  WertSpeichern(o[idx++],Gespräche,ref up);
      Wiedervorlagen= WertSpeichern(o[idx++],Wiedervorlagen,ref up);
    }

    public override void WerteLaden(object[] row, IFlueMa fm, ref int idx) {
      row[idx++]= Vertreter?.NameVorname;
      row[idx++]= Aktiv;
      row[idx++]= Grund;
      row[idx++]= Gespräche;
      row[idx++]= Wiedervorlagen;
    }

    /// <summary>
    /// Orders by the Vertreter's NameVorname. The ?. hands null to Tools.Compare for a missing
    /// Vertreter on either side instead of dereferencing it.
    /// </summary>
    public int CompareTo(IPersonVertreter fb) {
      return Tools.Compare<string>(Vertreter?.NameVorname,fb.Vertreter?.NameVorname);
    }
  }
}
