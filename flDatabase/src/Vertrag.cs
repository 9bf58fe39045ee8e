/*
 * Maps six record types between database rows, flat object-array rows and print placeholders:
 * TUnterkunftVertrag, TUnterkunftHaftungsFall, TUnterkunftBetriebskosten, TUnterkunftZähler,
 * TZählerStand and TGebührenOrdnung. In each class, Load reads columns in the order GetLoadFields
 * lists them, then resolves stored ids into objects through fm.GetItem. DatenSpeichern writes the
 * properties between BeginUpdate and EndUpdate while holding fm.GetDB. WerteLaden writes
 * properties into a row from the caller's index, and WerteSpeichern reads them back in the same
 * order from element 1, passing the up flag through every WertSpeichern call. The column order
 * inside each of these pairs must stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;

using Utils;
using DBTools;

using flInterface;

namespace flDatabase
{
  /// <summary>
  /// Ties one Unterkunft to a partner address, with contract terms, amounts and a payment interval.
  /// It also acts as an owner of documents through GetDokumente and HatDokumente.
  /// </summary>
  public class TUnterkunftVertrag : DBObjekt, IUnterkunftVertrag
  {
    #region Properties

    public IUnterkunft Unterkunft  { get; set; }
    public IAdresse Partner        { get; set; }
    public string Art              { get; set; }
    public double? Kaution         { get; set; }
    public int? KündigungsFrist    { get; set; }
    public DateTime? Von           { get; set; }
    public DateTime? Bis           { get; set; }
    public double? Betrag          { get; set; }
    public VertragIntervall Intervall    { get; set; }
    public DateTime? NächsteFälligkeit   { get; set; }
    public string Nummer           { get; set; }
    public string Bemerkung        { get; set; }

    /// <summary>
    /// Builds the label from the record id, so id 42 gives "VT_42".
    /// </summary>
    public string RefLabel { get { return string.Format("VT_{0}", id); } }
    public string OwnerFeld { get { return "Vertrag"; } }

    #endregion

    #region Konstruktor

    public TUnterkunftVertrag(int id)
    {
      this.id = id;
    }

    public override string ToString()
    {
      // The ?. operator means a contract without an Unterkunft still formats, with an empty name
      // part.
      return string.Format("Vertrag: {0} / {1} v.{2}", Unterkunft?.Name, Nummer, Tools.Date2Str(Von));
    }

    #endregion

    #region Dokumente

    public IDokument[] GetDokumente(IFlueMa fm, bool familie, string kategorie, DateTime? dtVon, DateTime? dtBis, string ersteller, string titel)
    {
      // Wraps this contract as the only owner in a one-element array and forwards the filter
      // arguments unchanged to fm.GetDokumente.
      return fm.GetDokumente(new IDokumentEigentümer[] { this }, kategorie, dtVon, dtBis, ersteller, titel);
    }
    public bool HatDokumente(IFlueMa fm)
    {
      return fm.HatDokumente(this);
    }

    #endregion

    #region Laden / Speichern

    public override string GetLoadFields()
    {
      // Load reads these columns by position, so this order must match its GetVal sequence.
      // Kuendigung comes before Kaution here and in Load, although the properties are declared the
      // other way round.
      return "id,Unterkunft,Partner,Art,Kuendigung,Kaution,Von,Bis,Betrag,Intervall,Faelligkeit,Nummer,Bemerkung";
    }
    public override void Load(IFlueMa fm, PreparedStatement ps)
    {
      SetLoadMarker(fm);

      // Both ids stay 0 when ps is null, and the lookups at the end of the method then run with id
      // 0.
      int idxUnterkunft = 0, idxPartner = 0;

      if (ps != null)
      {
        int i = 0;
        id = ps.GetValInt(i++);
        idxUnterkunft = ps.GetValInt(i++);
        idxPartner = ps.GetValInt(i++);

        Art = ps.GetValString(i++);
        KündigungsFrist = ps.GetValIntNull(i++);
        Kaution = ps.GetValDoubleNull(i++);
        Von = ps.GetValDateNull(i++);
        Bis = ps.GetValDateNull(i++);
        Betrag = ps.GetValDoubleNull(i++);
        // The integer column is cast straight to VertragIntervall. DatenSpeichern stores
        // (int)Intervall, so the database holds the enum's numeric values, not its names.
        Intervall = (VertragIntervall)ps.GetValInt(i++);
        NächsteFälligkeit = ps.GetValDateNull(i++);
        Nummer = ps.GetValString(i++);
        Bemerkung = ps.GetValString(i++);
      }
      // The references are resolved after the column reads and outside the null check, so they are
      // looked up even when no statement was given.
      Unterkunft = fm.GetItem<TUnterkunft>(idxUnterkunft, true, false, false, true);
      Partner = fm.GetItem<TAdresse>(idxPartner, true, false, false, true);
    }

    public override void DatenSpeichern(IFlueMa fm)
    {
      // GetDB is taken before the try and ReleaseDB runs in finally, so the database is released
      // even if an Update call throws. Every save and query method in this file follows this
      // pattern.
      fm.GetDB();
      try
      {
        BeginUpdate(fm);
        Update("Unterkunft", Unterkunft, false, true);
        Update("Partner", Partner, false, true);

        Update("Art", Art, false, true);
        Update("Kuendigung", KündigungsFrist, false, true);
        Update("Kaution", Kaution, false, true);
        Update("Von", Von, false, true);
        Update("Bis", Bis, false, true);
        Update("Betrag", Betrag, false, true);
        Update("Intervall", (int)Intervall, false, true);
        Update("Faelligkeit", NächsteFälligkeit, false, true);
        Update("Nummer", Nummer, false, true);
        Update("Bemerkung", Bemerkung, false, true);

        EndUpdate();
      }
      finally
      {
        fm.ReleaseDB();
      }
    }

    public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
    {
      // Element 0 is not read here. Each o[idx++] consumes one cell in WerteLaden's order, and
      // after the eleven cells idx ends at 12 for the caller.
      idx = 1;
      Art = WertSpeichern(o[idx++], Art, ref up);
      Kaution = WertSpeichern(o[idx++], Kaution, ref up);
      KündigungsFrist = WertSpeichern(o[idx++], KündigungsFrist, ref up);
      Von = WertSpeichern(o[idx++], Von, ref up);
      Bis = WertSpeichern(o[idx++], Bis, ref up);
      Betrag = WertSpeichern(o[idx++], Betrag, ref up);
      VertragIntervall vi;
      // Parses, ignoring case, the enum name that WerteLaden writes. If the text matches no
      // member, Intervall and up stay untouched, but idx still moves on because the increment sits
      // in the argument.
      if (Enum.TryParse<VertragIntervall>(o[idx++].GetString(), true, out vi))
        Intervall = WertSpeichernEN<VertragIntervall>(vi, Intervall, ref up);
      NächsteFälligkeit = WertSpeichern(o[idx++], NächsteFälligkeit, ref up);
      Nummer = WertSpeichern(o[idx++], Nummer, ref up);
      Bemerkung = WertSpeichern(o[idx++], Bemerkung, ref up);
      {
        IAdresse v;
        string art, nummer, version;
        // The last cell carries the Kennung that WerteLaden writes for Partner. KennungZerlegen
        // splits it into art, nummer and version for fm.GetAdresse. If it cannot be split, null is
        // handed to WertSpeichern as the new partner.
        if (TAdresse.KennungZerlegen(o[idx++].GetString(), out art, out nummer, out version))
          v = fm.GetAdresse(art, nummer, version);
        else
          v = null;
        Partner = WertSpeichern(v, Partner, ref up);
      }
    }
    public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
    {
      row[idx++] = Art;
      row[idx++] = Kaution;
      row[idx++] = KündigungsFrist;
      row[idx++] = Von;
      row[idx++] = Bis;
      row[idx++] = Betrag;
      // Written as the enum name so that Enum.TryParse in WerteSpeichern can read it back.
      row[idx++] = Intervall.ToString();
      row[idx++] = NächsteFälligkeit;
      row[idx++] = Nummer;
      row[idx++] = Bemerkung;
      // A missing partner produces a null cell, which KennungZerlegen then receives on the way
      // back.
      row[idx++] = Partner?.Kennung;
    }

    public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
    {
      // Each name is prefix plus field name, so prefix "V_" gives "V_Art", "V_Kaution" and so on.
      var phList = new List<DruckPlatzhalter>();

      phList.Add(DruckPlatzhalter.Create(prefix + "Art", Art));
      phList.Add(DruckPlatzhalter.Create(prefix + "Kaution", Kaution));
      phList.Add(DruckPlatzhalter.Create(prefix + "Kündigungsfrist", KündigungsFrist));
      phList.Add(DruckPlatzhalter.Create(prefix + "Von", Tools.ShortDate(Von)));
      phList.Add(DruckPlatzhalter.Create(prefix + "Bis", Tools.ShortDate(Bis)));
      phList.Add(DruckPlatzhalter.Create(prefix + "Betrag", Tools.Euro(Betrag)));
      phList.Add(DruckPlatzhalter.Create(prefix + "Intervall", Intervall.ToString()));
      phList.Add(DruckPlatzhalter.Create(prefix + "NächsteFälligkeit", Tools.ShortDate(NächsteFälligkeit)));
      phList.Add(DruckPlatzhalter.Create(prefix + "Nummer", Nummer));
      phList.Add(DruckPlatzhalter.Create(prefix + "Bemerkung", Bemerkung));

      // With no partner, a new TAdresse(0) supplies the address placeholders, so the prefix+"P_"
      // group is requested in either case. With prefix "V_" these names start with "V_P_".
      phList.AddRange((Partner as IDBObjekt ?? new TAdresse(0)).GetPlatzhalter(fm, prefix + "P_", Stichtag, pIndex, dummies));
      AddDynPlatzhalter(fm, phList, prefix, pIndex, DynBereiche.T_XA);

      return FinalizePlatzhalter(phList);
    }

    #endregion
  }

  /// <summary>
  /// A case with Aktenzeichen, date, title and amount, linked to one Unterkunft.
  /// </summary>
  public class TUnterkunftHaftungsFall : DBObjekt, IUnterkunftHaftungsFall
  {
    #region Properties

    public IUnterkunft Unterkunft { get; set; }
    public string Aktenzeichen    { get; set; }
    public DateTime? Datum        { get; set; }
    public string Titel           { get; set; }
    public double? Betrag          { get; set; }

    #endregion

    #region Konstruktor

    public TUnterkunftHaftungsFall(int id)
    {
      this.id = id;
    }

    public override string ToString()
    {
      return string.Format("HaftungsFall: {0} / {1} v.{2}", Unterkunft.Name, Aktenzeichen, Tools.Date2Str(Datum));
    }

    #endregion

    #region Laden / Speichern

    public override string GetLoadFields()
    {
      return "id,Unterkunft,AktenZeichen,Datum,Titel,Betrag";
    }

    public override void Load(IFlueMa fm, PreparedStatement ps)
    {
      SetLoadMarker(fm);

      int idxUnterkunft = 0;

      if (ps != null)
      {
        int i = 0;
        id = ps.GetValInt(i++);
        idxUnterkunft = ps.GetValInt(i++);
        Aktenzeichen = ps.GetValString(i++);
        Datum = ps.GetValDateNull(i++);
        Titel = ps.GetValString(i++);
        Betrag = ps.GetValDoubleNull(i++);
      }
      // Resolved after the reads, and also when ps is null (with id 0).
      Unterkunft = fm.GetItem<TUnterkunft>(idxUnterkunft, true, false, false, true);
    }

    public override void DatenSpeichern(IFlueMa fm)
    {
      fm.GetDB();
      try
      {
        BeginUpdate(fm);
        Update("Unterkunft", Unterkunft, false, true);

        Update("AktenZeichen", Aktenzeichen, false, true);
        Update("Datum", Datum, false, true);
        Update("Titel", Titel, false, true);
        Update("Betrag", Betrag, false, true);

        EndUpdate();
      }
      finally
      {
        fm.ReleaseDB();
      }
    }

    public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
    {
      // Reads four cells starting at element 1, so idx ends at 5. Unterkunft is not part of the
      // row and keeps its loaded value.
      idx = 1;
      Aktenzeichen = WertSpeichern(o[idx++], Aktenzeichen, ref up);
      Datum = WertSpeichern(o[idx++], Datum, ref up);
      Titel = WertSpeichern(o[idx++], Titel, ref up);
      Betrag = WertSpeichern(o[idx++], Betrag, ref up);
    }

    public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
    {
      row[idx++] = Aktenzeichen;
      row[idx++] = Datum;
      row[idx++] = Titel;
      row[idx++] = Betrag;
    }

    public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
    {
      var phList = new List<DruckPlatzhalter>();

      phList.Add(DruckPlatzhalter.Create(prefix + "Aktenzeichen", Aktenzeichen));
      phList.Add(DruckPlatzhalter.Create(prefix + "Datum", Tools.ShortDate(Datum)));
      phList.Add(DruckPlatzhalter.Create(prefix + "Titel", Titel));
      phList.Add(DruckPlatzhalter.Create(prefix + "Betrag", Tools.Euro(Betrag)));

      // Appends the Unterkunft's placeholders under prefix+"U_", using a new TUnterkunft(0) when
      // none is set.
      phList.AddRange((Unterkunft as IDBObjekt ?? new TUnterkunft(0)).GetPlatzhalter(fm, prefix + "U_", Stichtag, pIndex, dummies));
      AddDynPlatzhalter(fm, phList, prefix, pIndex, DynBereiche.T_XA);

      return FinalizePlatzhalter(phList);
    }

    #endregion
  }

  /// <summary>
  /// A cost entry with a date range and amount for an Unterkunft, optionally narrowed to a
  /// WohnEinheit and a Raum, with the flags MonatsWert and RaumWert.
  /// </summary>
  public class TUnterkunftBetriebskosten : DBObjekt, IUnterkunftBetriebskosten
  {
    #region Properties

    public IUnterkunft Unterkunft                    { get; set; }
    public IUnterkunftWohnEinheit  WohnEinheit       { get; set; }
    public IUnterkunftRaum Raum                      { get; set; }
    public string Art                                { get; set; }
    public DateTime? Von                             { get; set; }
    public DateTime? Bis                             { get; set; }
    public double? Betrag                            { get; set; }
    public bool MonatsWert                           { get; set; }
    public bool RaumWert                             { get; set; }

    #endregion

    #region Konstruktor

    public TUnterkunftBetriebskosten(int id)
    {
      this.id = id;
    }

    public override string ToString()
    {
      return string.Format("UnterkunftBetriebskosten: {0} / {1}", Unterkunft.Name, Art);
    }

    #endregion

    #region Laden / Speichern

    public override string GetLoadFields()
    {
      return "id,Unterkunft,WohnEinheit,Raum,Art,Von,Bis,Betrag,MonatsWert,RaumWert";
    }

    public override void Load(IFlueMa fm, PreparedStatement ps)
    {
      SetLoadMarker(fm);

      int idxUnterkunft = 0, idxWohnEinheit = 0, idxRaum = 0;

      if (ps != null)
      {
        // Unlike the contract, each value here goes through Read together with its column name
        // after BeginRead. The three id columns pass true as the third argument.
        BeginRead();
        int i = 0;
        id = ps.GetValInt(i++);
        idxUnterkunft = Read($"Unterkunft", ps.GetValInt(i++), true);
        idxWohnEinheit = Read($"WohnEinheit", ps.GetValInt(i++), true);
        idxRaum = Read($"Raum", ps.GetValInt(i++), true);
        Art = Read($"Art", ps.GetValString(i++));
        Von = Read($"Von", ps.GetValDateNull(i++));
        Bis = Read($"Bis", ps.GetValDateNull(i++));
        Betrag = Read($"Betrag", ps.GetValDouble(i++));
        MonatsWert = Read($"MonatsWert", ps.GetValBool(i++));
        RaumWert = Read($"RaumWert", ps.GetValBool(i++));
      }

      // The three references are looked up independently. A WohnEinheit or Raum id of 0 goes to
      // GetItem just like any other id.
      Unterkunft = fm.GetItem<TUnterkunft>(idxUnterkunft, true, false, false, true);
      WohnEinheit = fm.GetItem<TUnterkunftWohnEinheit>(idxWohnEinheit, true, false, false, true);
      Raum = fm.GetItem<TUnterkunftRaum>(idxRaum, true, false, false, true);
    }

    public override void DatenSpeichern(IFlueMa fm)
    {
      fm.GetDB();
      try
      {
        BeginUpdate(fm);
        Update("Unterkunft", Unterkunft, false, true);
        Update("WohnEinheit", WohnEinheit, false, true);
        Update("Raum", Raum, false, true);

        Update("Art", Art, false, true);
        Update("Von", Von, false, true);
        Update("Bis", Bis, false, true);
        Update("Betrag", Betrag, false, true);
        Update("MonatsWert", MonatsWert, false, true);
        Update("RaumWert", RaumWert, false, true);

        EndUpdate();
      }
      finally
      {
        fm.ReleaseDB();
      }
    }

    public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
    {
      // Reads eight cells from element 1 in WerteLaden's order, so idx ends at 9.
      idx = 1;
      Art = WertSpeichern(o[idx++], Art, ref up);
      Von = WertSpeichern(o[idx++], Von, ref up);
      Bis = WertSpeichern(o[idx++], Bis, ref up);
      Betrag = WertSpeichern(o[idx++], Betrag, ref up);
      MonatsWert = WertSpeichern(o[idx++], MonatsWert, ref up);
      // WohnEinheit and Raum arrive as names, because WerteLaden writes ?.Name. They are found
      // again through Unterkunft.FindWohnEinheit and FindRaum, so Unterkunft must already be set
      // before this method is called. NoNull is applied to each cell before the lookup.
      WohnEinheit = WertSpeichern(Unterkunft.FindWohnEinheit(fm, o[idx++].NoNull()), WohnEinheit, ref up);
      Raum = WertSpeichern(Unterkunft.FindRaum(fm, o[idx++].NoNull(), null, null), Raum, ref up);
      RaumWert = WertSpeichern(o[idx++], RaumWert, ref up);
    }

    public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
    {
      row[idx++] = Art;
      row[idx++] = Von;
      row[idx++] = Bis;
      row[idx++] = Betrag;
      row[idx++] = MonatsWert;
      row[idx++] = WohnEinheit?.Name;
      row[idx++] = Raum?.Name;
      row[idx++] = RaumWert;
    }

    #endregion
  }

  /// <summary>
  /// A meter belonging to an Unterkunft and optionally a WohnEinheit, with its type, number, a
  /// Versorger flag and a note. Its readings are TZählerStand records queried by this meter's id.
  /// </summary>
  public class TUnterkunftZähler : DBObjekt, IUnterkunftZähler
  {
    #region Properties

    public IUnterkunft Unterkunft        { get; set; }
    public IUnterkunftWohnEinheit WohnEinheit     { get; set; }
    public string Art                    { get; set; }
    public string Nummer                 { get; set; }
    public bool Versorger                { get; set; }
    public string Hinweis                { get; set; }

    #endregion

    #region Konstruktor

    public TUnterkunftZähler(int id)
    {
      this.id = id;
    }

    public override string ToString()
    {
      return string.Format("UnterkunftZähler: {0} / {1} / {2}", Unterkunft?.Name, Art, Nummer);
    }

    #endregion

    #region Laden / Speichern

    public override string GetLoadFields()
    {
      return "id,Unterkunft,WohnEinheit,Art,Nummer,Versorger,Hinweis";
    }

    public override void Load(IFlueMa fm, PreparedStatement ps)
    {
      SetLoadMarker(fm);

      int idxUnterkunft = 0, idxWohnEinheit = 0;

      if (ps != null)
      {
        BeginRead();
        int i = 0;
        id = ps.GetValInt(i++);
        idxUnterkunft = Read($"Unterkunft", ps.GetValInt(i++), true);
        idxWohnEinheit = Read($"WohnEinheit", ps.GetValInt(i++), true);
        Art = Read($"Art", ps.GetValString(i++));
        Nummer = Read($"Nummer", ps.GetValString(i++));
        Versorger = Read($"Versorger", ps.GetValBool(i++));
        Hinweis = Read($"Hinweis", ps.GetValString(i++));
      }

      Unterkunft = fm.GetItem<TUnterkunft>(idxUnterkunft, true, false, false, true);
      WohnEinheit = fm.GetItem<TUnterkunftWohnEinheit>(idxWohnEinheit, true, false, false, true);
    }

    public override void DatenSpeichern(IFlueMa fm)
    {
      fm.GetDB();
      try
      {
        BeginUpdate(fm);
        Update("Unterkunft", Unterkunft, false, true);
        Update("WohnEinheit", WohnEinheit, false, true);

        Update("Art", Art, false, true);
        Update("Nummer", Nummer, false, true);
        Update("Versorger", Versorger, false, true);
        Update("Hinweis", Hinweis, false, true);

        EndUpdate();
      }
      finally
      {
        fm.ReleaseDB();
      }
    }

    public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
    {
      idx = 1;
      // Here WohnEinheit is the first cell, matching WerteLaden below. It is looked up by name
      // through Unterkunft, which must be set.
      WohnEinheit = WertSpeichern(Unterkunft.FindWohnEinheit(fm, o[idx++].NoNull()), WohnEinheit, ref up);
      Art = WertSpeichern(o[idx++], Art, ref up);
      Nummer = WertSpeichern(o[idx++], Nummer, ref up);
      Versorger = WertSpeichern(o[idx++], Versorger, ref up);
      Hinweis = WertSpeichern(o[idx++], Hinweis, ref up);
    }

    public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
    {
      row[idx++] = WohnEinheit?.Name;
      row[idx++] = Art;
      row[idx++] = Nummer;
      row[idx++] = Versorger;
      row[idx++] = Hinweis;
    }

    public IZählerStand[] GetZählerStände(IFlueMa fm)
    {
      // The cast to TFlueMa gives access to GetAll. Any other IFlueMa implementation throws
      // InvalidCastException here, before GetDB is taken.
      var flueMa = (TFlueMa)fm;

      fm.GetDB();
      try
      {
        // Returns every reading of this meter in ascending Datum order, with EingabeZeit deciding
        // between readings on the same date.
        return flueMa.GetAll<IZählerStand>("Zaehler=?", "Datum,EingabeZeit", id);
      }
      finally
      {
        fm.ReleaseDB();
      }
    }

    public IZählerStand GetZählerStand(IFlueMa fm)
    {
      fm.GetDB();
      try
      {
        // Uses the reverse of GetZählerStände's order, so GetFirst yields the latest reading by
        // Datum, and among equal dates the one entered last.
        return ((TFlueMa)fm).GetFirst<IZählerStand>("Zaehler=?", "Datum DESC,EingabeZeit DESC", id);
      }
      finally
      {
        fm.ReleaseDB();
      }
    }

    #endregion
  }

  /// <summary>
  /// One reading of a TUnterkunftZähler. Differenz is the increase since the previous reading and
  /// is computed by the database during loading.
  /// </summary>
  public class TZählerStand : DBObjekt, IZählerStand
  {
    #region Properties

    public IUnterkunftZähler Zaehler { get; set; }
    public DateTime? EingabeZeit     { get; set; }
    public DateTime? Datum           { get; set; }
    public double? Stand            { get; set; }
    public string Ableser            { get; set; }

    /// <summary>
    /// Only Load assigns this value. DatenSpeichern does not write it, so it changes only when the
    /// record is loaded again.
    /// </summary>
    public double? Differenz         { get; private set; }

    #endregion

    #region Konstruktor

    public TZählerStand(int id)
    {
      this.id = id;
    }

    public override string ToString()
    {
      return string.Format("Zählerstand: {0}: {1} / {2}", $"{Zaehler}", Tools.ShortDate(Datum), Tools.GetString(Stand));
    }

    #endregion

    #region Laden / Speichern

    public override string GetLoadFields()
    {
      // The last field is a correlated subquery. For the loaded row t, it takes the same meter's
      // reading with the latest Datum before t.Datum and returns t.Stand minus that Stand. For
      // example, a previous reading of 1200.5 and a current one of 1350.0 give 149.5. If there is
      // no earlier date, as for a first reading, the result is NULL. Readings on the same date do
      // not count, because the comparison is strictly less than.
      return "id,Zaehler,EingabeZeit,Datum,Stand,Ableser,(SELECT FIRST 1 t.Stand-Stand FROM ZaehlerStand WHERE Zaehler=t.Zaehler AND Datum<t.Datum ORDER BY Datum DESC)";
    }

    public override void Load(IFlueMa fm, PreparedStatement ps)
    {
      SetLoadMarker(fm);

      int idxZaehler = 0;

      if (ps != null)
      {
        BeginRead();
        int i = 0;
        id = ps.GetValInt(i++);
        idxZaehler = Read($"Zaehler", ps.GetValInt(i++), true);
        EingabeZeit = Read($"EingabeZeit", ps.GetValDateNull(i++));
        Datum = Read($"Datum", ps.GetValDateNull(i++));
        Stand = Read($"Stand", ps.GetValDoubleNull(i++));
        Ableser = Read($"Ableser", ps.GetValString(i++));

        // Read directly as the last column without Read, because it comes from the subquery and
        // not from a stored column.
        Differenz = ps.GetValDoubleNull(i++);
      }

      Zaehler = fm.GetItem<TUnterkunftZähler>(idxZaehler, true, false, false, true);
    }

    public override void DatenSpeichern(IFlueMa fm)
    {
      fm.GetDB();
      try
      {
        BeginUpdate(fm);
        Update("Zaehler", Zaehler, false, true);

        // Only the stored columns are written. Differenz has no column to save into.
        Update("EingabeZeit", EingabeZeit, false, true);
        Update("Datum", Datum, false, true);
        Update("Stand", Stand, false, true);
        Update("Ableser", Ableser, false, true);

        EndUpdate();
      }
      finally
      {
        fm.ReleaseDB();
      }
    }

    public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
    {
      idx = 1;
      EingabeZeit = WertSpeichern(o[idx++], EingabeZeit, ref up);
      Datum = WertSpeichern(o[idx++], Datum, ref up);
      Stand = WertSpeichern(o[idx++], Stand, ref up);
      Ableser = WertSpeichern(o[idx++], Ableser, ref up);
      // Skips the Differenz cell that WerteLaden writes, so idx ends at 6 and lines up with the
      // row layout.
      idx++;
    }

    public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
    {
      row[idx++] = EingabeZeit;
      row[idx++] = Datum;
      row[idx++] = Stand;
      row[idx++] = Ableser;
      // Shows the derived difference after the editable values. WerteSpeichern skips over this
      // cell.
      row[idx++] = Differenz;
    }

    #endregion
  }


  #region Bescheide

  /// <summary>
  /// A named fee schedule valid from GültigAb, with four flags. It has no object references, so
  /// Load resolves nothing after reading.
  /// </summary>
  public class TGebührenOrdnung : DBObjekt, IGebührenOrdnung
  {
    #region Properties

    public string Name            { get; set; }
    public DateTime? GültigAb     { get; set; }
    public bool ExclusivVoll      { get; set; }
    public bool Monat30           { get; set; }
    public bool GF_Betten         { get; set; }
    public bool GF_Freie          { get; set; }

    #endregion

    #region Konstruktor

    public TGebührenOrdnung(int id)
    {
      this.id = id;
    }

    public override string ToString()
    {
      return string.Format("Gebührenordnung: {0} ab {1}", Name, Tools.ShortDate(GültigAb));
    }

    #endregion

    #region Laden / Speichern

    public override string GetLoadFields()
    {
      return "id,Name,GueltigAb,ExclusivVoll,Monat30,GF_Betten,GF_Freie";
    }

    public override void Load(IFlueMa fm, PreparedStatement ps)
    {
      SetLoadMarker(fm);

      if (ps != null)
      {
        BeginRead();
        int i = 0;
        id = ps.GetValInt(i++);
        Name = Read($"Name", ps.GetValString(i++));
        GültigAb = Read($"GueltigAb", ps.GetValDateNull(i++));
        ExclusivVoll = Read($"ExclusivVoll", ps.GetValBool(i++));
        Monat30 = Read($"Monat30", ps.GetValBool(i++));
        GF_Betten = Read($"GF_Betten", ps.GetValBool(i++));
        GF_Freie = Read($"GF_Freie", ps.GetValBool(i++));
      }
    }

    public override void DatenSpeichern(IFlueMa fm)
    {
      fm.GetDB();
      try
      {
        BeginUpdate(fm);
        Update("Name", Name, false, true);
        Update("GueltigAb", GültigAb, false, true);
        Update("ExclusivVoll", ExclusivVoll, false, true);
        Update("Monat30", Monat30, false, true);
        Update("GF_Betten", GF_Betten, false, true);
        Update("GF_Freie", GF_Freie, false, true);

        EndUpdate();
      }
      finally
      {
        fm.ReleaseDB();
      }
    }

    public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
    {
      idx = 1;
      Name = WertSpeichern(o[idx++], Name, ref up);
      GültigAb = WertSpeichern(o[idx++], GültigAb, ref up);
      ExclusivVoll = WertSpeichern(o[idx++], ExclusivVoll, ref up);
      Monat30 = WertSpeichern(o[idx++], Monat30, ref up);
      GF_Betten = WertSpeichern(o[idx++], GF_Betten, ref up);
      GF_Freie = WertSpeichern(o[idx++], GF_Freie, ref up);
    }

    public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
    {
      row[idx++] = Name;
      // Unlike the other date cells in this file, GültigAb goes into the row as a Tools.ShortDate
      // string, not as the raw DateTime?.
      row[idx++] = Tools.ShortDate(GültigAb);
      row[idx++] = ExclusivVoll;
      row[idx++] = Monat30;
      row[idx++] = GF_Betten;
      row[idx++] = GF_Freie;
    }

    public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
    {
      var phList = new List<DruckPlatzhalter>();

      phList.Add(DruckPlatzhalter.Create(prefix + "Name", Name));
      phList.Add(DruckPlatzhalter.Create(prefix + "GültigAb", Tools.ShortDate(GültigAb)));
      // The flags are passed to DruckPlatzhalter.Create as bool values, without turning them into
      // text first.
      phList.Add(DruckPlatzhalter.Create(prefix + "ExclusivVoll", ExclusivVoll));
      phList.Add(DruckPlatzhalter.Create(prefix + "Monat30", Monat30));
      phList.Add(DruckPlatzhalter.Create(prefix + "GF_Betten", GF_Betten));
      phList.Add(DruckPlatzhalter.Create(prefix + "GF_Freie", GF_Freie));

      AddDynPlatzhalter(fm, phList, prefix, pIndex, DynBereiche.T_XA);

      return FinalizePlatzhalter(phList);
    }

    public IBescheidPosition[] GetBescheidPositionen(IFlueMa fm)
    {
      var flueMa = (TFlueMa)fm;

      fm.GetDB();
      try
      {
        // Returns the positions belonging to this schedule, ordered by Art with null Art values
        // first, then by Name and Status.
        return flueMa.GetAll<IBescheidPosition>("GebOrdnung=?", "Art NULLS FIRST,Name,Status", id);
      }
      finally
      {
        fm.ReleaseDB();
      }
    }

    #endregion
  }

  #endregion
}
