/*
 * Maps small database records onto DBObjekt subclasses: value lists and their entries, debtor
 * identifiers, dynamic fields and data columns. Each Load reads its columns in the order that its
 * GetLoadFields lists them. Each DatenSpeichern writes its fields between BeginUpdate and
 * EndUpdate while holding the database through GetDB and ReleaseDB. TWerteListe caches the TWert
 * rows whose Bereich equals its own, keeps that cache sorted with favourites first, and answers
 * lookups between values and keys from it. LazyLoad<T> keeps only a record id and fetches the
 * object through its IFlueMa on first access.
 */
namespace flDatabase
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using DBTools;

  using flInterface;

  using static Utils.Tools;

  /// <summary>
  /// A named value list whose Bereich number links it to its TWert entries, which store that number
  /// in their WListe property.
  /// </summary>
  public class TWerteListe : DBObjekt, IWerteListe
  {
    public int Bereich { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Cache of the entries, null until LoadWL fills it; Reload sets it back to null to force a
    /// fresh query.
    /// </summary>
    private List<IWert> wList;

    /// <summary>
    /// Creates an unsaved list with id 0; if wl is 0, a Bereich number is assigned when the list is
    /// saved.
    /// </summary>
    public TWerteListe(string Name, int wl)
    {
      id = 0;
      this.Bereich = wl;
      this.Name = Name;
    }

    /// <summary>
    /// Sets the id without touching the database.
    /// </summary>
    public TWerteListe(int id)
      : base()
    {
      this.id = id;
      DoLog = false;
    }

    public override string ToString()
    {
      return string.Format("WerteListe: Bereich={0}, Name={1}",
        Bereich, Name);
    }

    /// <summary>
    /// Constructs the list and loads it straight away, so fm must already be usable.
    /// </summary>
    public TWerteListe(IFlueMa fm, int id)
      : this(id)
    {
      Load(fm);
    }

    /// <summary>
    /// The cast to TFlueMa throws InvalidCastException for any other IFlueMa implementation, before
    /// the base removal runs.
    /// </summary>
    public override void Remove(IFlueMa fm, bool HardDelete = false)
    {
      ((TFlueMa)fm).RemoveWL(this);
      base.Remove(fm, HardDelete);
    }

    /// <summary>
    /// The column order here must match the reads in Load, which index them as id=0, Name=1,
    /// Bereich=2.
    /// </summary>
    public override string GetLoadFields() => "id,Name,Bereich";
    public override void Load(IFlueMa fm, PreparedStatement ps)
    {
      SetLoadMarker(fm);
      if (ps != null)
      {
        BeginRead();
        var i = 0;
        id = ps.GetValInt(i++);
        Name = Read(nameof(Name), ps.GetValString(i++));
        Bereich = Read(nameof(Bereich), ps.GetValInt(i++));
      }

      // This also runs when ps is null, so loading a list without a Bereich writes to the
      // database.
      if (this.Bereich == 0)
      {
        // Stat ist der Bereich 0 -> Die 0 ist also nun gesetzt
        PreparedStatement strPs = (fm as TFlueMa).GetPrepared("SELECT max(Bereich) FROM WerteListenBereiche");
        // Worked example: if max(Bereich) is 57, the new number is Math.Max(100, 58) = 100; if it
        // is 140, the new number is 141, so this code never assigns a number below 100.
        this.Bereich = Math.Max(100, strPs.DoSQL(0) + 1);
        this.DatenSpeichern(fm);
      }

    }
    public override void DatenSpeichern(IFlueMa fm)
    {
      // The finally block releases the database even when the update throws.
      fm.GetDB();
      try
      {
        // This repeats the numbering from Load, so a new list saved directly still gets a Bereich
        // before its row is written.
        if (this.Bereich == 0)
        {
          // Stat ist der Bereich 0 -> Die 0 ist also nun gesetzt
          PreparedStatement strPs = (fm as TFlueMa).GetPrepared("SELECT max(Bereich) FROM WerteListenBereiche");
          this.Bereich = Math.Max(100, strPs.DoSQL(0) + 1);
        }

        BeginUpdate(fm);

        Update(nameof(Name), Name);
        Update(nameof(Bereich), Bereich);

        EndUpdate();
      }
      finally
      {
        fm.ReleaseDB();
      }
    }

    /// <summary>
    /// Queries only once while the cache exists, fetching the entries whose Bereich column equals
    /// this list's Bereich; later calls reuse the cached list.
    /// </summary>
    private void LoadWL(IFlueMa fm)
    {
      if (wList == null)
      {
        wList = new List<IWert>();
        wList.AddRange((fm as TFlueMa).GetAll<IWert>("Bereich=?", "Favorit,Wert", Bereich));
      }
    }

    /// <summary>
    /// Use this after entries were changed outside this object, so the next lookup sees the
    /// database state.
    /// </summary>
    public void Reload(IFlueMa fm)
    {
      wList = null;
      LoadWL(fm);
    }

    /// <summary>
    /// Returns a copy, so callers cannot change the cache.
    /// </summary>
    public IWert[] GetWerte(IFlueMa fm)
    {
      LoadWL(fm);
      return wList.ToArray();
    }

    public void RemoveWert(IFlueMa fm, string Wert)
    {
      LoadWL(fm);
      // Iterates over a snapshot because removing from wList while enumerating it would throw;
      // every entry whose Wert matches exactly is removed, not just the first.
      foreach (var w in wList.ToArray())
        if (w.Wert == Wert)
        {
          w.Remove(fm);
          wList.Remove(w);
        }
    }

    public IWert AddWert(IFlueMa fm, string Wert, bool Favorit, bool Sichtbar, string Schluessel = null, bool forceSichtbar = false)
    {
      LoadWL(fm);

      // An existing entry with an equal Wert is reused: Favorit can only be switched on, Sichtbar
      // changes only under forceSichtbar, and the key is replaced only by a non-blank one. The
      // Sichtbar argument is ignored for existing entries.
      foreach (var w in wList)
        if (w.Wert == Wert)
        {
          w.Favorit |= Favorit;
          if (forceSichtbar)
            w.Sichtbar = true;
          if (!string.IsNullOrWhiteSpace(Schluessel))
            w.Schluessel = Schluessel;
          w.DatenSpeichern(fm);
          return w;
        }

      // A new entry is tied to this list by setting its WListe to this list's Bereich.
      var n = fm.NewItem<TWert>();
      n.WListe = Bereich;
      n.Wert = Wert;
      n.Favorit = Favorit;
      n.Sichtbar = Sichtbar || forceSichtbar;
      n.Schluessel = Schluessel;
      n.DatenSpeichern(fm);

      wList.Add(n);
      // The negated CompareTo puts true before false. Example: {false,"b"}, {true,"z"},
      // {false,"a"} sorts to z, a, b, with the non-favourites ordered by Compare on Wert.
      wList.Sort((x, y) =>
      {
        if (x.Favorit != y.Favorit)
          return -(x.Favorit.CompareTo(y.Favorit));
        return Compare(x.Wert, y.Wert);
      });

      return n;
    }

    /// <summary>
    /// Each value is added as a visible non-favourite without a key; values that already exist keep
    /// their flags.
    /// </summary>
    public void AddWerte(IFlueMa fm, params string[] werte)
    {
      foreach (var w in werte)
        AddWert(fm, w, false, true);
    }

    /// <summary>
    /// Returns the Wert of the first cached entry whose key matches under Gleich; a blank key
    /// returns null without loading the cache.
    /// </summary>
    public string ExpandSchluessel(IFlueMa fm, string schluessel)
    {
      if (!string.IsNullOrWhiteSpace(schluessel))
      {
        LoadWL(fm);
        foreach (var w in wList)
          if (Gleich(w.Schluessel, (string)schluessel))
            return w.Wert;
      }

      return null;
    }

    /// <summary>
    /// The reverse lookup: the key of the first entry whose Wert matches, or null.
    /// </summary>
    public string GetSchluessel(IFlueMa fm, string wert)
    {
      if (!string.IsNullOrWhiteSpace(wert))
      {
        LoadWL(fm);
        foreach (var w in wList)
          if (Gleich(w.Wert, (string)wert))
            return w.Schluessel;
      }

      return null;
    }

    public string GetWert(IFlueMa fm, string schlüssel)
    {
      if (!string.IsNullOrWhiteSpace(schlüssel))
      {
        LoadWL(fm);
        foreach (var w in wList)
          if (Gleich(w.Schluessel, schlüssel))
            return w.Wert;
      }

      return null;
    }

    /// <summary>
    /// Matches either the Wert or the key, so the first hit in sorted order decides; returns false
    /// for blank input or when nothing matches.
    /// </summary>
    public bool GetSichtbar(IFlueMa fm, string WertOderSchlüssel)
    {
      if (!string.IsNullOrWhiteSpace(WertOderSchlüssel))
      {
        LoadWL(fm);
        foreach (var w in wList)
          if (Gleich(w.Wert, WertOderSchlüssel) || Gleich(w.Schluessel, WertOderSchlüssel))
            return w.Sichtbar;
      }

      return false;
    }
  }

  /// <summary>
  /// One entry of a value list; its WListe property is stored in the column named Bereich.
  /// </summary>
  public class TWert : DBObjekt, IWert
  {
    public int WListe { get; set; }
    public string Wert { get; set; }
    public string Schluessel { get; set; }
    public bool Favorit { get; set; }
    public bool Sichtbar { get; set; }

    public TWert(int id)
    {
      this.id = id;
    }

    public override string ToString()
    {
      return string.Format("Wert: WListe={0}, Wert={1}, Schluessel={2}, Favorit={3}",
        WListe, Wert, Schluessel, Favorit);
    }

    public override string GetLoadFields() => "id,Wert,Favorit,Sichtbar,Bereich,Schluessel";
    public override void Load(IFlueMa fm, PreparedStatement ps)
    {
      SetLoadMarker(fm);
      if (ps != null)
      {
        BeginRead();
        var i = 0;
        id = ps.GetValInt(i++);
        Wert = Read(nameof(Wert), ps.GetValString(i++));
        Favorit = Read(nameof(Favorit), ps.GetValBool(i++));
        Sichtbar = Read(nameof(Sichtbar), ps.GetValBool(i++));
        // The fifth field in GetLoadFields, Bereich, is read into WListe.
        WListe = Read("Bereich", ps.GetValInt(i++));
        Schluessel = Read(nameof(Schluessel), ps.GetValString(i++));
      }
    }
    public override void DatenSpeichern(IFlueMa fm)
    {
      fm.GetDB();
      try
      {
        BeginUpdate(fm);

        Update(nameof(Wert), Wert);
        Update(nameof(Favorit), Favorit);
        Update(nameof(Sichtbar), Sichtbar);
        Update("Bereich", WListe);
        Update(nameof(Schluessel), Schluessel);

        EndUpdate();
      }
      finally
      {
        fm.ReleaseDB();
      }
    }
  }

  /// <summary>
  /// A debtor identifier paired with a key.
  /// </summary>
  public class TDebitorenKennung : DBObjekt, IDebitorenKennung
  {
    public string Kennung { get; set; }
    public string Schluessel { get; set; }

    public TDebitorenKennung(int id)
    {
      DoLog = false;
      this.id = id;
    }

    public override string ToString()
    {
      return string.Format("Wert: DebitorKennung={0}, Schluessel={1}", Kennung, Schluessel);
    }

    public override string GetLoadFields() => "id,Kennung,Schluessel";
    public override void Load(IFlueMa fm, PreparedStatement ps)
    {
      SetLoadMarker(fm);
      if (ps != null)
      {
        BeginRead();
        var i = 0;
        id = ps.GetValInt(i++);
        Kennung = Read(nameof(Kennung), ps.GetValString(i++));
        Schluessel = Read(nameof(Schluessel), ps.GetValString(i++));
      }
    }
    public override void DatenSpeichern(IFlueMa fm)
    {
      fm.GetDB();
      try
      {
        BeginUpdate(fm);

        Update(nameof(Kennung), Kennung);
        Update(nameof(Schluessel), Schluessel);

        EndUpdate();
      }
      finally
      {
        fm.ReleaseDB();
      }
    }


    /// <summary>
    /// Slot 0 of the row is skipped; Kennung is taken from o[1] and Schluessel from o[2], leaving
    /// idx at 3.
    /// </summary>
    public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
    {
      idx = 1;
      Kennung = WertSpeichern(o[idx++], Kennung, ref up);
      Schluessel = WertSpeichern(o[idx++], Schluessel, ref up);
    }
    /// <summary>
    /// Writes the same two fields in the same order, starting at the caller's idx.
    /// </summary>
    public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
    {
      row[idx++] = Kennung;
      row[idx++] = Schluessel;
    }
  }

  /// <summary>
  /// Describes a dynamic field within a DynBereiche area.
  /// </summary>
  public class TDynamikFeld : DBObjekt, IDynamikFeld
  {
    public string Name { get; set; }
    public string Beschreibung { get; set; }
    public int Werte { get; set; }
    public DynBereiche Bereich { get; set; }

    public TDynamikFeld(int id)
    {
      this.id = id;
      DoLog = false;
    }

    public override string GetLoadFields() => "id,Name,Werte,Beschreibung,Bereich";
    public override void Load(IFlueMa fm, PreparedStatement ps)
    {
      SetLoadMarker(fm);
      if (ps != null)
      {
        BeginRead();
        var i = 0;
        id = ps.GetValInt(i++);
        Name = Read(nameof(Name), ps.GetValString(i++));
        Werte = Read(nameof(Werte), ps.GetValInt(i++));
        Beschreibung = Read(nameof(Beschreibung), ps.GetValString(i++));
        // The stored int is cast to the enum without checking, so an undefined number passes
        // through unchanged.
        Bereich = (DynBereiche)Read(nameof(Bereich), ps.GetValInt(i++));
      }
    }
    public override void DatenSpeichern(IFlueMa fm)
    {
      fm.GetDB();
      try
      {
        BeginUpdate(fm);

        Update(nameof(Name), Name);
        Update(nameof(Werte), Werte);
        Update(nameof(Beschreibung), Beschreibung);
        Update(nameof(Bereich), (int)Bereich);

        EndUpdate();
      }
      finally
      {
        fm.ReleaseDB();
      }
    }

    /// <summary>
    /// Counts the DynamikDaten rows whose DynamikFeld column equals this field's id, holding the
    /// database for the query.
    /// </summary>
    public int DataCount(IFlueMa fm)
    {
      fm.GetDB();
      try
      {
        PreparedStatement ps = (fm as TFlueMa).GetPrepared("SELECT COUNT(*) FROM DynamikDaten WHERE DynamikFeld=?");

        ps.SetParam(0, this.id);
        return ps.DoSQL(0);
      }
      finally
      {
        fm.ReleaseDB();
      }
    }

    public override string ToString()
    {
      return $"Dyxnamikfeld {Bereich}/{Name}";
    }
  }

  /// <summary>
  /// A data column with its number, column position, tab label and title, within a DynBereiche
  /// area.
  /// </summary>
  public class TDatenSpalte : DBObjekt, IDatenSpalte
  {
    public int Nummer { get; set; }
    public int Spalte { get; set; }
    public string Reiter { get; set; }
    public string Titel { get; set; }
    public DynBereiche Bereich { get; set; }

    public TDatenSpalte(int id)
    {
      this.id = id;
      DoLog = false;
    }

    public override string GetLoadFields() => "id,Nummer,Spalte,Reiter,Titel,Bereich";
    public override void Load(IFlueMa fm, PreparedStatement ps)
    {
      SetLoadMarker(fm);
      if (ps != null)
      {
        BeginRead();
        var i = 0;
        id = ps.GetValInt(i++);
        Nummer = Read(nameof(Nummer), ps.GetValInt(i++));
        Spalte = Read(nameof(Spalte), ps.GetValInt(i++));
        Reiter = Read(nameof(Reiter), ps.GetValString(i++));
        Titel = Read(nameof(Titel), ps.GetValString(i++));
        Bereich = (DynBereiche)Read(nameof(Bereich), ps.GetValInt(i++));
      }
    }
    public override void DatenSpeichern(IFlueMa fm)
    {
      fm.GetDB();
      try
      {
        BeginUpdate(fm);

        Update(nameof(Nummer), Nummer);
        Update(nameof(Spalte), Spalte);
        Update(nameof(Reiter), Reiter);
        Update(nameof(Titel), Titel);
        Update(nameof(Bereich), (int)Bereich);

        EndUpdate();
      }
      finally
      {
        fm.ReleaseDB();
      }
    }

    public override string ToString()
    {
      return $"DatenSpalte {Nummer}. {Reiter}/{Titel}";
    }
  }

  /// <summary>
  /// A reference that is loaded on first use; DBObjekt.Update unpacks it.
  /// </summary>
  public interface ILazyLoad
  {
    Type Type { get; }
    IDBObjekt Obj { get; }
    bool Loaded { get; }
  }

  /// <summary>
  /// Holds a record id and fetches the object through Fm only when Objekt is first read.
  /// </summary>
  public class LazyLoad<T> : ILazyLoad where T : IDBObjekt
  {
    public Type Type => typeof(T);
    public IDBObjekt Obj { get => Objekt; }
    public bool Loaded { get; private set; }

    private IFlueMa Fm { get; set; }
    /// <summary>
    /// Sets the source used for loading; assigning through Id also clears the cached object and
    /// Loaded.
    /// </summary>
    public void Reset(IFlueMa fm)
    {
      Fm = fm;
      Id = 0;
    }

    private T ob;
    private int id;
    /// <summary>
    /// Any new id discards the cached object, so the next read of Objekt fetches the matching
    /// record.
    /// </summary>
    public int Id { get => id; set { id = value; Loaded = false; ob = default(T); } }
    public T Objekt
    {
      get
      {
        // Id 0 means no reference, and no query is made.
        if (id == 0)
          return default(T);

        // Without Fm, Loaded stays false and the current ob is returned, which is default unless
        // the setter stored an object.
        if ((!Loaded) && (Fm != null))
        {
          ob = Fm.GetItem<T>(id);
          Loaded = true;
        }

        return ob;
      }
      set
      {
        // Assigning null to an empty reference does nothing. Otherwise the object is stored and
        // marked loaded, and the id is taken from it, so assigning null clears the id to 0.
        if ((value != null) || (ob != null) || (id != 0))
        {
          Loaded = true;
          ob = value;
          id = ob == null ? 0 : ob.id;
        }
      }
    }
  }

}
