/*
 * Represents a Widerspruch record linking a Fluechtling, a Sachbearbeiter person, a date and a
 * category. Load stores only the Fluechtling id in a LazyLoad and fetches the Sachbearbeiter at
 * once. WerteSpeichern and WerteLaden exchange the same row layout with a table: Datum,
 * Fluechtling name, Fluechtling number, Kategorie, Sachbearbeiter. Print placeholders and document
 * lookups are passed on to TPerson and the IFlueMa.
 */
namespace flDatabase
{
  using System;
  using System.Collections.Generic;
  using DBTools;

  using flInterface;

  using static Utils.Tools;

  public class TWiderspruch : DBObjekt, IWiderspruch
  {
    /// <summary>
    /// Keeps only the Fluechtling id until the Fluechtling property is read.
    /// </summary>
    private LazyLoad<IFluechtling> lFluechtling = new LazyLoad<IFluechtling>();

    public TWiderspruch(int id)
    {
      this.id = id;
    }

    public override string ToString()
    {
      return $"Widerspruch: {Fluechtling} / {Utils.Tools.Date2Str(Datum)} / {Kategorie}";
    }

    public IFluechtling Fluechtling { get { return lFluechtling.Objekt; } set { lFluechtling.Objekt = value; } }
    public IPerson Sachbearbeiter { get; set; }
    public DateTime? Datum { get; set; }
    public string Kategorie { get; set; }
    public int? Typ { get; set; }

    public override string GetLoadFields() => "id,Fluechtling,Datum,Kategorie,Sachbearbeiter";
    public override void Load(IFlueMa fm, PreparedStatement ps)
    {
      SetLoadMarker(fm);
      // The reset binds the lazy reference to this fm and clears any previous id before the new
      // one is read.
      lFluechtling.Reset(fm);

      var Sachbearbeiter_ID = 0;
      if (ps != null)
      {
        var i = 0;
        BeginRead();
        id = ps.GetValInt(i++);
        // Only the id is stored; the Fluechtling is fetched when the property is first read.
        lFluechtling.Id = Read(nameof(Fluechtling), ps.GetValInt(i++), true);
        Datum = Read(nameof(Datum), ps.GetValDateNull(i++));
        Kategorie = Read(nameof(Kategorie), ps.GetValString(i++));
        Sachbearbeiter_ID = Read(nameof(Sachbearbeiter), ps.GetValInt(i++), true);
      }

      // The Sachbearbeiter is loaded at once; when ps is null, id 0 is passed.
      Sachbearbeiter = fm.GetItem<TPerson>(Sachbearbeiter_ID);
    }
    public override void DatenSpeichern(IFlueMa fm)
    {
      fm.GetDB();
      try
      {
        BeginUpdate(fm);

        Update(nameof(Fluechtling), Fluechtling);
        Update(nameof(Datum), Datum);
        Update(nameof(Kategorie), Kategorie);
        Update(nameof(Sachbearbeiter), Sachbearbeiter);

        EndUpdate();
      }
      finally
      {
        fm.ReleaseDB();
      }
    }

    public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
    {
      // The read starts at slot 1, matching the layout written by WerteLaden.
      idx = 1;

      var ld = GetDateNull(o[idx++]);
      up |= !Gleich(Datum, ld);
      Datum = ld;

      // Aktuell kann das Fluechtlings Feld nicht bearbeitet werden
      idx += 2;

      // The two Fluechtling slots, name and number, are skipped by the line above, so Kategorie
      // comes from slot 4.
      var k = (string)o[idx++];
      up |= !Gleich(Kategorie, k);
      Kategorie = k;

      // The person is looked up from the displayed text, and a change is detected by object
      // identity rather than by value.
      var sb = fm.FindPerson(NoNull(o[idx++]));
      up |= !ReferenceEquals(sb, Sachbearbeiter);
      Sachbearbeiter = sb;
    }

    public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
    {
      row[idx++] = Datum;
      row[idx++] = Fluechtling?.NameVorname;
      row[idx++] = Fluechtling?.KennNummer;
      row[idx++] = Kategorie;
      row[idx++] = Sachbearbeiter?.NameVorname;
    }

    public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
    {
      var l = new List<DruckPlatzhalter>();

      l.Add(DruckPlatzhalter.Create(prefix + "Datum", ShortDate(Datum)));
      l.Add(DruckPlatzhalter.Create(prefix + "Kategorie", Kategorie));

      // Without a Sachbearbeiter, an empty TPerson still supplies the placeholders with the SB_
      // prefix, so the keys exist either way.
      l.AddRange((Sachbearbeiter ?? (IDBObjekt)new TPerson(0)).GetPlatzhalter(fm, prefix + "SB_", Stichtag, pIndex, dummies));

      AddDynPlatzhalter(fm, l, prefix, pIndex, default(DynBereiche));
      return FinalizePlatzhalter(l);
    }

    /// <summary>
    /// Example: id 42 gives "WID_42".
    /// </summary>
    public string RefLabel => $"WID_{id}";
    public string OwnerFeld => "Widerspruch";

    public IDokument[] GetDokumente(IFlueMa fm, bool familie, string kategorie, DateTime? dtVon, DateTime? dtBis, string ersteller, string titel)
    {
      // Passes this record as the only owner.
      return fm.GetDokumente(new IDokumentEigentümer[] { this }, kategorie, dtVon, dtBis, ersteller, titel);
    }

    public bool HatDokumente(IFlueMa fm)
    {
      return fm.HatDokumente(this);
    }
  }
}
