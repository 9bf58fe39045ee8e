/*
 * Five classes load, save and print records that belong to one refugee: family membership,
 * accommodation, fee status, status and residence title. Each one derives from DBObjekt and
 * follows the same cycle. GetLoadFields lists the columns in exactly the order that Load reads
 * them by position. Load resets the lazy references and stores only referenced ids. DatenSpeichern
 * holds the database between GetDB and ReleaseDB while it writes every column between BeginUpdate
 * and EndUpdate. GetPlatzhalter builds print placeholders under a prefix, and all classes except
 * TFamilienMitglied move values between a row array and the object through WerteSpeichern and
 * WerteLaden.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using DBTools;
using flInterface;
using Utils;

namespace flDatabase
{
    /// <summary>
    /// Eine Familienmitgliedschaft
    /// </summary>
    public class TFamilienMitglied : DBObjekt, IFamilienMitglied
    {

        /// <summary>
        /// Reading or writing the refugee goes through lFluechtling.Objekt. Load stores only the id
        /// in that reference, and how the object is then fetched is decided inside LazyLoad.
        /// </summary>
        public IFluechtling Fluechtling
        {
            get { return lFluechtling.Objekt; }
            set { lFluechtling.Objekt = value; }
        }
        public string Familie { get; set; }
        public bool Oberhaupt { get; set; }
        public DateTime? DatumVon { get; set; }
        public DateTime? DatumBis { get; set; }
        public FamilienRolle Rolle { get; set; }
        /// <summary>
        /// Holds the refugee reference. Load sets its Id, and DatenSpeichern passes the reference
        /// itself to Update.
        /// </summary>
        private LazyLoad<IFluechtling> lFluechtling = new LazyLoad<IFluechtling>();

        /// <summary>
        /// Erzeugt eine leere Instanz
        /// </summary>
        public TFamilienMitglied(int id)
        {
            // Only the id is set here, so every other property keeps its default until Load runs
            // or a setter is called.
            this.id = id;
        }

        public override string ToString()
        {
            // Formatting Fluechtling goes through the lazy reference. A closing "OB" is appended
            // only when Oberhaupt is true.
            return string.Format("FamilienMitglied: {0}/{1}: {2}-{3} -> {4}", Fluechtling, Familie, Utils.Tools.Date2Str(DatumVon), Utils.Tools.Date2Str(DatumBis), Oberhaupt ? "OB" : "");
        }

        /// <summary>
        ///  Holt eine Liste von Feldnamen, die für das Laden einer Instanz benötigt werden
        /// </summary>
        /// <returns>Den Feldnamen-String für die SQL-Abfrage</returns>
        public override string GetLoadFields()
        {
            // The position of each name here is the index Load reads it from: id 0, Fluechtling 1,
            // Familie 2, Oberhaupt 3, Rolle 4, ZuordnungAnfang 5, ZuordnungEnde 6. If you reorder
            // this list, you must reorder Load too.
            return "id" + ",Fluechtling" + ",Familie" + ",Oberhaupt" + ",Rolle" + ",ZuordnungAnfang" + ",ZuordnungEnde";
        }

        /// <summary>
        /// Lädte die Werte für dieses Objekt aus der Datenbank und speichert die Werte im Objekt
        /// </summary>
        /// <param name="fm">Datenbankverbindung</param>
        /// <param name="ps">Eine aufbereitete SQL-Datenbankabfrage</param>
        public override void Load(IFlueMa fm, PreparedStatement ps)
        {
            // The load marker and the reference reset run before the null check. A null ps
            // therefore still clears the refugee reference but reads no field.
            SetLoadMarker(fm);
            lFluechtling.Reset(fm);
            if (ps != null)
            {
                // The counter i advances once per read, so each read must stay in the same
                // sequence as GetLoadFields.
                int i = 0;
                BeginRead();
                id = ps.GetValInt(i++);
                // The column name given to Read matches the name used in GetLoadFields and in
                // DatenSpeichern's Update call.
                lFluechtling.Id = Read<int>("Fluechtling", ps.GetValInt(i++), true);
                Familie = Read<string>("Familie", ps.GetValStr(i++));
                Oberhaupt = Read<bool>("Oberhaupt", ps.GetValBool(i++));
                // Rolle is stored as an integer and cast to the enum here. DatenSpeichern writes
                // (int)Rolle back.
                Rolle = (FamilienRolle)Read<int>("Rolle", ps.GetValInt(i++));
                // The properties DatumVon and DatumBis map to the columns ZuordnungAnfang and
                // ZuordnungEnde. Both can be null.
                DatumVon = Read<DateTime?>("ZuordnungAnfang", ps.GetValDateNull(i++));
                DatumBis = Read<DateTime?>("ZuordnungEnde", ps.GetValDateNull(i++));
            }
        }

        /// <summary>
        /// Speichert die den Inhalt der geladenen Objektinstanz in die Datenbank
        /// </summary>
        /// <param name="fm">Aktuelle Datenbankverbindung</param>
        /// <remarks>Eine allfällige AbortException wird an den Aufrufer weitergeleitet</remarks>
        public override void DatenSpeichern(IFlueMa fm)
        {
            // GetDB sits before the try block, and ReleaseDB runs in finally. The database is
            // released even when an update throws, for example an AbortException passed on to the
            // caller.
            fm.GetDB();
            try
            {
                // Every Update call must sit between BeginUpdate and EndUpdate. The column names
                // are the same ones Load reads.
                BeginUpdate(fm);
                // The lazy reference itself is handed over, not the refugee object.
                Update("Fluechtling", lFluechtling);
                Update("Familie", Familie);
                Update("Oberhaupt", Oberhaupt);
                Update("Rolle", (int)Rolle);
                Update("ZuordnungAnfang", DatumVon);
                Update("ZuordnungEnde", DatumBis);
                EndUpdate();
            }
            finally
            {
                fm.ReleaseDB();
            }
        }

        /// <summary>
        /// Each placeholder name is the prefix plus the field name, so prefix "FM_" gives
        /// "FM_Familie". Dates are formatted through Tools.ShortDate.
        /// </summary>
        public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
        {
            List<DruckPlatzhalter> pl = new List<DruckPlatzhalter>();
            pl.Add(DruckPlatzhalter.Create(prefix + "Familie", Familie));
            pl.Add(DruckPlatzhalter.Create(prefix + "Oberhaupt", Oberhaupt));
            pl.Add(DruckPlatzhalter.Create(prefix + "Rolle", Rolle));
            pl.Add(DruckPlatzhalter.Create(prefix + "ZuordnungAnfang", Tools.ShortDate(DatumVon)));
            pl.Add(DruckPlatzhalter.Create(prefix + "ZuordnungEnde", Tools.ShortDate(DatumBis)));
            // Dynamic placeholders are appended after the fixed ones, and FinalizePlatzhalter
            // turns the list into the returned array.
            AddDynPlatzhalter(fm, pl, prefix, pIndex);
            return FinalizePlatzhalter(pl);
        }
    }

    /// <summary>
    /// Eine Unterbringung im Datenbank-Objekt
    /// </summary>
    public class TUnterbringung : DBObjekt, IUnterbringung
    {

        /// <summary>
        /// Backed by lUnterkunft. WerteSpeichern sets it together with Raum.
        /// </summary>
        public IFluechtling Fluechtling
        {
            get { return lFluechtling.Objekt; }
            set { lFluechtling.Objekt = value; }
        }
        public IUnterkunft Unterkunft
        {
            get { return lUnterkunft.Objekt; }
            set { lUnterkunft.Objekt = value; }
        }
        public DateTime? DatumVon { get; set; }
        public DateTime? DatumBis { get; set; }
        public string Anmerkung { get; set; }
        public int? Bett { get; set; }
        /// <summary>
        /// Backed by lRaum. When WerteSpeichern selects a room, it also sets Unterkunft from that
        /// room.
        /// </summary>
        public IUnterkunftRaum Raum
        {
            get { return lRaum.Objekt; }
            set { lRaum.Objekt = value; }
        }
        /// <summary>
        /// Returns "" when there is no Unterkunft or its Anschrift is null.
        /// </summary>
        public string Anschrift
        {
            get { return Unterkunft?.Anschrift ?? ""; }
        }
        /// <summary>
        /// Without a room, this falls back to Unterkunft.Anschrift. With a room, it builds the text
        /// from the parts chosen by two environment flags. Both flags default to false, which gives
        /// the fullest form.
        /// </summary>
        public string AnschriftMitRaum
        {
            get
            {
                if (Unterkunft == null)
                    return "";
                string s;
                if (Raum != null)
                {
                    // Both flags are read through flm on every property access, not cached.
                    bool ohneStrasse = flm.GetEnvBool(EnvVal.UnterbringungOhneStrasse, false);
                    bool ohneRaum = flm.GetEnvBool(EnvVal.UnterbringungOhneRaum, false);
                    // A non-blank housing unit name gets " / " appended, so "Haus A" becomes "Haus
                    // A / " in front of the room name. A null name adds nothing when concatenated.
                    string wohnEinheit = Raum.WohnEinheit?.Name;
                    if (!string.IsNullOrWhiteSpace(wohnEinheit))
                        wohnEinheit += " / ";
                    // If ohneRaum is set, the room and unit are left out entirely. ohneStrasse
                    // then decides whether the street appears between the name and the postcode.
                    if (ohneRaum)
                    {
                        if (ohneStrasse)
                        {
                            s = Unterkunft.Name + " - " + Unterkunft.PLZ + " " + Unterkunft.Ort;
                            // If Name, PLZ and Ort are all empty or null, the concatenation leaves
                            // only the separators, "" + " - " + "" + " " + "" = " -  ". This case
                            // is turned into "".
                            if (s == " -  ")
                                s = "";
                        }
                        else
                        {
                            // The same rule as above with the street included: all parts empty
                            // gives " -  -  ", which becomes "".
                            s = Unterkunft.Name + " - " + Unterkunft.Strasse + " - " + Unterkunft.PLZ + " " + Unterkunft.Ort;
                            if (s == " -  -  ")
                                s = "";
                        }
                    }
                    else if (ohneStrasse)
                    {
                        // The room name comes from Raum.rName(flm), with the unit text in front of
                        // it. If every part is empty, the separators alone form " -  -  ".
                        s = Unterkunft.Name + " - " + wohnEinheit + Raum.rName(flm) + " - " + Unterkunft.PLZ + " " + Unterkunft.Ort;
                        if (s == " -  -  ")
                            s = "";
                    }
                    else
                    {
                        // This is the full form: name, unit and room, street, then postcode and
                        // town. When all parts are empty, it leaves " -  -  -  ", which is mapped
                        // to "".
                        s = Unterkunft.Name + " - " + wohnEinheit + Raum.rName(flm) + " - " + Unterkunft.Strasse + " - " + Unterkunft.PLZ + " " + Unterkunft.Ort;
                        if (s == " -  -  -  ")
                            s = "";
                    }
                }
                else
                    s = Unterkunft.Anschrift;
                return s;
            }
        }
        /// <summary>
        /// Load sets the Id of these three references, and the property setters assign their
        /// objects.
        /// </summary>
        private LazyLoad<IFluechtling> lFluechtling = new LazyLoad<IFluechtling>();
        private LazyLoad<IUnterkunft> lUnterkunft = new LazyLoad<IUnterkunft>();
        private LazyLoad<IUnterkunftRaum> lRaum = new LazyLoad<IUnterkunftRaum>();

        /// <summary>
        /// Erzeugt eine leere Instanz
        /// </summary>
        public TUnterbringung(int id)
        {
            this.id = id;
        }

        public override string ToString()
        {
            return string.Format("Unterbringung: {0}: {1}-{2} -> {3}/{4}", Fluechtling, Tools.Date2Str(DatumVon), Tools.Date2Str(DatumBis), Unterkunft, Raum);
        }

        /// <summary>
        ///  Holt eine Liste von Feldnamen, die für das Laden einer Instanz benötigt werden
        /// </summary>
        /// <returns>Den Feldnamen-String für die SQL-Abfrage</returns>
        public override string GetLoadFields()
        {
            // The read positions are id 0, Fluechtling 1, Unterkunft 2, DatumVon 3, DatumBis 4,
            // Raum 5, AnmerkungText 6, Bett 7. Raum comes after the dates here, and Load follows
            // this order.
            return "id" + ",Fluechtling" + ",Unterkunft" + ",DatumVon" + ",DatumBis" + ",Raum" + ",AnmerkungText" + ",Bett";
        }

        /// <summary>
        /// Lädte die Werte für dieses Objekt aus der Datenbank und speichert die Werte im Objekt
        /// </summary>
        /// <param name="fm">Datenbankverbindung</param>
        /// <param name="ps">Eine aufbereitete SQL-Datenbankabfrage</param>
        public override void Load(IFlueMa fm, PreparedStatement ps)
        {
            // The three lazy references are reset before the null check, so a null ps leaves them
            // cleared and reads nothing.
            SetLoadMarker(fm);
            lFluechtling.Reset(fm);
            lUnterkunft.Reset(fm);
            lRaum.Reset(fm);
            if (ps != null)
            {
                int i = 0;
                BeginRead();
                id = ps.GetValInt(i++);
                lFluechtling.Id = Read<int>("Fluechtling", ps.GetValInt(i++), true);
                lUnterkunft.Id = Read<int>("Unterkunft", ps.GetValInt(i++), true);
                DatumVon = Read<DateTime?>("DatumVon", ps.GetValDateNull(i++));
                DatumBis = Read<DateTime?>("DatumBis", ps.GetValDateNull(i++));
                lRaum.Id = Read<int>("Raum", ps.GetValInt(i++), true);
                // The value in AnmerkungText is read as a string and passed through fm.GetBLOB.
                // The returned text becomes Anmerkung.
                Anmerkung = Read<string>("AnmerkungText", fm.GetBLOB(ps.GetValString(i++), true));
                // Bett is read as an int through Read<int> and stored in the nullable property.
                Bett = Read<int>("Bett", ps.GetValInt(i++), true);
            }
        }

        /// <summary>
        /// Speichert die den Inhalt der geladenen Objektinstanz in die Datenbank.
        /// Offene frühere Unterbringungen desselben Flüchtlings werden mit dem Anfangsdatum abgeschlossen.
        /// </summary>
        /// <param name="fm">Aktuelle Datenbankverbindung</param>
        /// <remarks>Eine allfällige AbortException wird an den Aufrufer weitergeleitet</remarks>
        public override void DatenSpeichern(IFlueMa fm)
        {
            // GetDB is held for the whole method, which includes the nested saves of other
            // accommodations below. ReleaseDB in finally frees it even when one of those saves
            // throws.
            fm.GetDB();
            try
            {
                BeginUpdate(fm);
                Update("Fluechtling", lFluechtling);
                Update("Unterkunft", lUnterkunft);
                Update("DatumVon", DatumVon);
                Update("DatumBis", DatumBis);
                Update("Raum", lRaum);
                // Only this column's Update gets the extra true argument, matching the GetBLOB
                // path used when loading.
                Update("AnmerkungText", Anmerkung, true);
                Update("Bett", Bett);
                // The other records are closed only when EndUpdate returns true.
                if (EndUpdate())
                {
                    // Without a start date or a refugee id, nothing is closed.
                    if (DatumVon.HasValue && lFluechtling.Id != 0)
                    {
                        // Fetches the refugee's accommodation records through the lazy reference,
                        // with the arguments null, null and false.
                        IUnterbringung[] ubList = lFluechtling.Objekt.GetUnterbringung(fm, null, null, false);
                        foreach (IUnterbringung ub in ubList)
                        {
                            // A record is closed when it is not this one, has no end date, has a
                            // start date, and its start compares below this start
                            // (Tools.DatumCompare < 0). Example: an open record starting on day 10
                            // and this record starting on day 20 gives the older one DatumBis =
                            // day 20. An open record that starts on day 25 stays open.
                            if (ub.id != id && !ub.DatumBis.HasValue && ub.DatumVon.HasValue && Tools.DatumCompare(ub.DatumVon, DatumVon) < 0)
                            {
                                ub.DatumBis = DatumVon;
                                // Each closed record is saved at once through its own
                                // DatenSpeichern, inside this method's GetDB bracket.
                                ub.DatenSpeichern(fm);
                            }
                        }
                    }
                }
            }
            finally
            {
                fm.ReleaseDB();
            }
        }

        /// <summary>
        /// Room placeholders fall back to "" when there is no room. RaumEtage can also be null when
        /// the room has no floor.
        /// </summary>
        public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
        {
            List<DruckPlatzhalter> pl = new List<DruckPlatzhalter>();
            pl.Add(DruckPlatzhalter.Create(prefix + "RaumName", Raum == null ? "" : Raum.rName(fm)));
            pl.Add(DruckPlatzhalter.Create(prefix + "RaumEtage", Raum == null ? "" : Raum.Etage?.Name));
            // The combined text is "" without a room and the room name alone without a floor. With
            // both it is "floor / room", for example "2. OG / 12".
            string etageName = "";
            if (Raum != null)
            {
                if (Raum.Etage == null)
                    etageName = Raum.rName(fm);
                else
                    etageName = string.Format("{0} / {1}", Raum.Etage.Name, Raum.rName(fm));
            }
            pl.Add(DruckPlatzhalter.Create(prefix + "RaumEtageName", etageName));
            pl.Add(DruckPlatzhalter.Create(prefix + "DatumVon", Tools.ShortDate(DatumVon)));
            pl.Add(DruckPlatzhalter.Create(prefix + "DatumBis", Tools.ShortDate(DatumBis)));
            pl.Add(DruckPlatzhalter.Create(prefix + "Anmerkung", Anmerkung));
            // Bett, which can be null, is turned into text through Tools.GetString.
            pl.Add(DruckPlatzhalter.Create(prefix + "Bett", Tools.GetString(Bett)));
            // When Unterkunft or Raum is null, a new instance with id 0 is used in its place, so
            // the same placeholder names are still produced. The cast to IDBObjekt gives both
            // operands of ?? a common type. Accommodation placeholders share the prefix, while
            // room placeholders get "R_" added, so "U_" becomes "U_R_".
            pl.AddRange(((IDBObjekt)Unterkunft ?? new TUnterkunft(0)).GetPlatzhalter(fm, prefix, Stichtag, pIndex, dummies));
            pl.AddRange(((IDBObjekt)Raum ?? new TUnterkunftRaum(0)).GetPlatzhalter(fm, prefix + "R_", Stichtag, pIndex, dummies));
            AddDynPlatzhalter(fm, pl, prefix, pIndex);
            return FinalizePlatzhalter(pl);
        }

        /// <summary>
        /// Reading starts at o[1], so o[0] is not used here. o[1] is a key looked up in the
        /// idxUnterbringung map of fm, which requires fm to be a TFlueMa for the cast to work.
        /// After o[1] through o[5] have been read, idx comes out as 6.
        /// </summary>
        public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
        {
            idx = 1;
            IDBObjekt obj;
            if (((TFlueMa)fm).idxUnterbringung.TryGetValue(Tools.NoNull(o[idx++]), out obj))
            {
                // The key names a whole accommodation. The room is cleared, and up is set if the
                // accommodation changed or a room had been selected.
                IUnterkunft uk = obj as IUnterkunft;
                if (uk != null)
                {
                    up |= uk != Unterkunft || Raum != null;
                    Unterkunft = uk;
                    Raum = null;
                }
                else
                {
                    // The key names a room. Only a change of room sets up, because Unterkunft is
                    // then taken from that room.
                    IUnterkunftRaum raum = obj as IUnterkunftRaum;
                    if (raum != null)
                    {
                        up |= raum != Raum;
                        Raum = raum;
                        Unterkunft = Raum.Unterkunft;
                    }
                }
            }
            else
            {
                // The key is unknown, so both references are cleared. up is set only if one of
                // them was set before. A found object that is neither type changes nothing.
                up |= Raum != null || Unterkunft != null;
                Raum = null;
                Unterkunft = null;
            }
            // The remaining columns o[2] to o[5] follow in the same order WerteLaden writes them:
            // start date, end date, note, bed. Each call receives the current value and the up
            // flag by reference.
            DatumVon = WertSpeichern(o[idx++], DatumVon, ref up);
            DatumBis = WertSpeichern(o[idx++], DatumBis, ref up);
            Anmerkung = WertSpeichern(o[idx++], Anmerkung, ref up);
            Bett = WertSpeichern(o[idx++], Bett, ref up);
        }

        public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
        {
            // Writes five cells starting at idx and leaves idx just past them. The first cell is
            // the display text from fm.UnterbringungText for the current accommodation and room.
            row[idx++] = fm.UnterbringungText(Unterkunft, Raum);
            row[idx++] = DatumVon;
            row[idx++] = DatumBis;
            row[idx++] = Anmerkung;
            row[idx++] = Bett;
        }
    }

    /// <summary>
    /// Ein Gebühenstatus im Datenbank-Objekt
    /// </summary>
    public class TGebStatus : DBObjekt, IGebStatus
    {

        public IFluechtling Fluechtling
        {
            get { return lFluechtling.Objekt; }
            set { lFluechtling.Objekt = value; }
        }
        /// <summary>
        /// This value is also exposed as Bezeichnung.
        /// </summary>
        public string GebStatus { get; set; }
        public DateTime? DatumVon { get; set; }
        public DateTime? DatumBis { get; set; }
        public string Bezeichnung
        {
            get { return GebStatus; }
            set { GebStatus = value; }
        }
        /// <summary>
        /// Load sets its Id, and DatenSpeichern passes the reference to Update.
        /// </summary>
        private LazyLoad<IFluechtling> lFluechtling = new LazyLoad<IFluechtling>();

        /// <summary>
        /// Erzeugt eine leere Instanz
        /// </summary>
        public TGebStatus(int id)
        {
            this.id = id;
        }

        public override string ToString()
        {
            return string.Format("GebStatus {0}: {1} von {2} bis {3}", Fluechtling, GebStatus, Tools.Date2Str(DatumVon), Tools.Date2Str(DatumBis));
        }

        /// <summary>
        ///  Holt eine Liste von Feldnamen, die für das Laden einer Instanz benötigt werden
        /// </summary>
        /// <returns>Den Feldnamen-String für die SQL-Abfrage</returns>
        public override string GetLoadFields()
        {
            // The read positions are id 0, Fluechtling 1, GebStatus 2, DatumVon 3, DatumBis 4.
            return "id" + ",Fluechtling" + ",GebStatus" + ",DatumVon" + ",DatumBis";
        }

        /// <summary>
        /// Lädte die Werte für dieses Objekt aus der Datenbank und speichert die Werte im Objekt
        /// </summary>
        /// <param name="fm">Datenbankverbindung</param>
        /// <param name="ps">Eine aufbereitete SQL-Datenbankabfrage</param>
        public override void Load(IFlueMa fm, PreparedStatement ps)
        {
            // The refugee reference is reset even when ps is null.
            SetLoadMarker(fm);
            lFluechtling.Reset(fm);
            if (ps != null)
            {
                int i = 0;
                BeginRead();
                id = ps.GetValInt(i++);
                lFluechtling.Id = Read<int>("Fluechtling", ps.GetValInt(i++), true);
                GebStatus = Read<string>("GebStatus", ps.GetValString(i++));
                DatumVon = Read<DateTime?>("DatumVon", ps.GetValDateNull(i++));
                DatumBis = Read<DateTime?>("DatumBis", ps.GetValDateNull(i++));
            }
        }

        /// <summary>
        /// Speichert die den Inhalt der geladenen Objektinstanz in die Datenbank
        /// </summary>
        /// <param name="fm">Aktuelle Datenbankverbindung</param>
        /// <remarks>Eine allfällige AbortException wird an den Aufrufer weitergeleitet</remarks>
        public override void DatenSpeichern(IFlueMa fm)
        {
            fm.GetDB();
            try
            {
                BeginUpdate(fm);
                Update("Fluechtling", lFluechtling);
                Update("GebStatus", GebStatus);
                Update("DatumVon", DatumVon);
                Update("DatumBis", DatumBis);
                EndUpdate();
                // The log entry is written after EndUpdate. {1} receives the id and {0} receives
                // the ToString text, which goes through the lazy refugee reference.
                DBTools.Cfg.LogMsg("Speichere Status: id={1}, {0}", ToString(), id);
            }
            finally
            {
                fm.ReleaseDB();
            }
        }

        /// <summary>
        /// There are three fixed placeholders, the fee status and the two dates, followed by the
        /// dynamic ones.
        /// </summary>
        public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
        {
            List<DruckPlatzhalter> pl = new List<DruckPlatzhalter>();
            pl.Add(DruckPlatzhalter.Create(prefix + "GebStatus", GebStatus));
            pl.Add(DruckPlatzhalter.Create(prefix + "DatumVon", Tools.ShortDate(DatumVon)));
            pl.Add(DruckPlatzhalter.Create(prefix + "DatumBis", Tools.ShortDate(DatumBis)));
            AddDynPlatzhalter(fm, pl, prefix, pIndex);
            return FinalizePlatzhalter(pl);
        }

        /// <summary>
        /// Reads o[1] to o[3] as fee status, start date and end date. idx comes out as 4.
        /// </summary>
        public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
        {
            idx = 1;
            GebStatus = WertSpeichern(o[idx++], GebStatus, ref up);
            DatumVon = WertSpeichern(o[idx++], DatumVon, ref up);
            DatumBis = WertSpeichern(o[idx++], DatumBis, ref up);
        }

        /// <summary>
        /// Writes the same three values in the same order, advancing idx by 3.
        /// </summary>
        public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
        {
            row[idx++] = GebStatus;
            row[idx++] = DatumVon;
            row[idx++] = DatumBis;
        }
        /// <summary>
        /// A blank or whitespace GebStatus returns true together with a message. Any other value
        /// returns the result and message of base.PlausiCheck.
        /// </summary>
        public override bool PlausiCheck(IFlueMa fm, out string msg)
        {
            if (string.IsNullOrWhiteSpace(GebStatus))
            {
                msg = "Die Angabe des Gebührenstatus fehlt";
                return true;
            }
            else
                return base.PlausiCheck(fm, out msg);
        }
    }

    /// <summary>
    /// Ein Status im Datenbank-Objekt
    /// </summary>
    public class TStatus : DBObjekt, IStatus
    {

        public IFluechtling Fluechtling
        {
            get { return lFluechtling.Objekt; }
            set { lFluechtling.Objekt = value; }
        }
        /// <summary>
        /// This value is also exposed as Bezeichnung.
        /// </summary>
        public string Status { get; set; }
        public DateTime? DatumVon { get; set; }
        public DateTime? DatumBis { get; set; }
        public string Bezeichnung
        {
            get { return Status; }
            set { Status = value; }
        }
        private LazyLoad<IFluechtling> lFluechtling = new LazyLoad<IFluechtling>();

        /// <summary>
        /// Erzeugt eine leere Instanz
        /// </summary>
        public TStatus(int id)
        {
            this.id = id;
        }

        public override string ToString()
        {
            return string.Format("Status {0}: {1} von {2} bis {3}", Fluechtling, Status, Tools.Date2Str(DatumVon), Tools.Date2Str(DatumBis));
        }

        /// <summary>
        ///  Holt eine Liste von Feldnamen, die für das Laden einer Instanz benötigt werden
        /// </summary>
        /// <returns>Den Feldnamen-String für die SQL-Abfrage</returns>
        public override string GetLoadFields()
        {
            // The read positions are id 0, Fluechtling 1, Status 2, DatumVon 3, DatumBis 4.
            return "id" + ",Fluechtling" + ",Status" + ",DatumVon" + ",DatumBis";
        }

        /// <summary>
        /// Lädte die Werte für dieses Objekt aus der Datenbank und speichert die Werte im Objekt
        /// </summary>
        /// <param name="fm">Datenbankverbindung</param>
        /// <param name="ps">Eine aufbereitete SQL-Datenbankabfrage</param>
        public override void Load(IFlueMa fm, PreparedStatement ps)
        {
            // The refugee reference is reset before the null check on ps.
            SetLoadMarker(fm);
            lFluechtling.Reset(fm);
            if (ps != null)
            {
                int i = 0;
                BeginRead();
                id = ps.GetValInt(i++);
                lFluechtling.Id = Read<int>("Fluechtling", ps.GetValInt(i++), true);
                Status = Read<string>("Status", ps.GetValString(i++));
                DatumVon = Read<DateTime?>("DatumVon", ps.GetValDateNull(i++));
                DatumBis = Read<DateTime?>("DatumBis", ps.GetValDateNull(i++));
            }
        }

        /// <summary>
        /// Speichert die den Inhalt der geladenen Objektinstanz in die Datenbank
        /// </summary>
        /// <param name="fm">Aktuelle Datenbankverbindung</param>
        /// <remarks>Eine allfällige AbortException wird an den Aufrufer weitergeleitet</remarks>
        public override void DatenSpeichern(IFlueMa fm)
        {
            // GetDB is outside the try block, and ReleaseDB in finally also runs when an update
            // throws.
            fm.GetDB();
            try
            {
                BeginUpdate(fm);
                Update("Fluechtling", lFluechtling);
                Update("Status", Status);
                Update("DatumVon", DatumVon);
                Update("DatumBis", DatumBis);
                EndUpdate();
                // {1} is the id and {0} is the ToString text. The entry is written only after
                // EndUpdate returns.
                DBTools.Cfg.LogMsg("Speichere Status: id={1}, {0}", ToString(), id);
            }
            finally
            {
                fm.ReleaseDB();
            }
        }

        public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
        {
            List<DruckPlatzhalter> pl = new List<DruckPlatzhalter>();
            pl.Add(DruckPlatzhalter.Create(prefix + "Status", Status));
            pl.Add(DruckPlatzhalter.Create(prefix + "DatumVon", Tools.ShortDate(DatumVon)));
            pl.Add(DruckPlatzhalter.Create(prefix + "DatumBis", Tools.ShortDate(DatumBis)));
            AddDynPlatzhalter(fm, pl, prefix, pIndex);
            return FinalizePlatzhalter(pl);
        }

        /// <summary>
        /// Reads o[1] to o[3] and leaves idx at 4. This order is the one WerteLaden writes.
        /// </summary>
        public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
        {
            idx = 1;
            Status = WertSpeichern(o[idx++], Status, ref up);
            DatumVon = WertSpeichern(o[idx++], DatumVon, ref up);
            DatumBis = WertSpeichern(o[idx++], DatumBis, ref up);
        }

        /// <summary>
        /// Writes status, start date and end date at idx and advances idx by 3.
        /// </summary>
        public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
        {
            row[idx++] = Status;
            row[idx++] = DatumVon;
            row[idx++] = DatumBis;
        }
        /// <summary>
        /// A blank Status returns true with a message. Otherwise the base check decides.
        /// </summary>
        public override bool PlausiCheck(IFlueMa fm, out string msg)
        {
            if (string.IsNullOrWhiteSpace(Status))
            {
                msg = "Die Stautsangabe fehlt";
                return true;
            }
            else
                return base.PlausiCheck(fm, out msg);
        }
    }

    /// <summary>
    /// Ein Aufenthaltstitel im Datenbank-Objekt
    /// </summary>
    public class TTitel : DBObjekt, ITitel
    {

        public IFluechtling Fluechtling
        {
            get { return lFluechtling.Objekt; }
            set { lFluechtling.Objekt = value; }
        }
        /// <summary>
        /// This value is also exposed as Bezeichnung.
        /// </summary>
        public string Titel { get; set; }
        public DateTime? DatumVon { get; set; }
        public DateTime? DatumBis { get; set; }
        public string Bezeichnung
        {
            get { return Titel; }
            set { Titel = value; }
        }
        private LazyLoad<IFluechtling> lFluechtling = new LazyLoad<IFluechtling>();

        /// <summary>
        /// Erzeugt eine leere Instanz
        /// </summary>
        public TTitel(int id)
        {
            this.id = id;
        }

        public override string ToString()
        {
            return string.Format("Titel {0}: {1} von {2} bis {3}", Fluechtling, Titel, Tools.Date2Str(DatumVon), Tools.Date2Str(DatumBis));
        }

        /// <summary>
        ///  Holt eine Liste von Feldnamen, die für das Laden einer Instanz benötigt werden
        /// </summary>
        /// <returns>Den Feldnamen-String für die SQL-Abfrage</returns>
        public override string GetLoadFields()
        {
            // The read positions are id 0, Fluechtling 1, Titel 2, DatumVon 3, DatumBis 4.
            return "id" + ",Fluechtling" + ",Titel" + ",DatumVon" + ",DatumBis";
        }

        /// <summary>
        /// Lädte die Werte für dieses Objekt aus der Datenbank und speichert die Werte im Objekt
        /// </summary>
        /// <param name="fm">Datenbankverbindung</param>
        /// <param name="ps">Eine aufbereitete SQL-Datenbankabfrage</param>
        public override void Load(IFlueMa fm, PreparedStatement ps)
        {
            // The refugee reference is reset even when no statement is passed.
            SetLoadMarker(fm);
            lFluechtling.Reset(fm);
            if (ps != null)
            {
                int i = 0;
                BeginRead();
                id = ps.GetValInt(i++);
                lFluechtling.Id = Read<int>("Fluechtling", ps.GetValInt(i++), true);
                Titel = Read<string>("Titel", ps.GetValString(i++));
                DatumVon = Read<DateTime?>("DatumVon", ps.GetValDateNull(i++));
                DatumBis = Read<DateTime?>("DatumBis", ps.GetValDateNull(i++));
            }
        }

        /// <summary>
        /// Speichert die den Inhalt der geladenen Objektinstanz in die Datenbank
        /// </summary>
        /// <param name="fm">Aktuelle Datenbankverbindung</param>
        /// <remarks>Eine allfällige AbortException wird an den Aufrufer weitergeleitet</remarks>
        public override void DatenSpeichern(IFlueMa fm)
        {
            // The database stays held from GetDB until ReleaseDB in finally, across all Update
            // calls and the log entry.
            fm.GetDB();
            try
            {
                BeginUpdate(fm);
                Update("Fluechtling", lFluechtling);
                Update("Titel", Titel);
                Update("DatumVon", DatumVon);
                Update("DatumBis", DatumBis);
                EndUpdate();
                // This uses the same log text and argument order as the other two status-like
                // classes, with {1} as the id.
                DBTools.Cfg.LogMsg("Speichere Status: id={1}, {0}", ToString(), id);
            }
            finally
            {
                fm.ReleaseDB();
            }
        }

        public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
        {
            List<DruckPlatzhalter> pl = new List<DruckPlatzhalter>();
            pl.Add(DruckPlatzhalter.Create(prefix + "Titel", Titel));
            pl.Add(DruckPlatzhalter.Create(prefix + "DatumVon", Tools.ShortDate(DatumVon)));
            pl.Add(DruckPlatzhalter.Create(prefix + "DatumBis", Tools.ShortDate(DatumBis)));
            AddDynPlatzhalter(fm, pl, prefix, pIndex);
            return FinalizePlatzhalter(pl);
        }

        /// <summary>
        /// Reads o[1] to o[3] as title, start date and end date, and returns idx as 4.
        /// </summary>
        public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
        {
            idx = 1;
            Titel = WertSpeichern(o[idx++], Titel, ref up);
            DatumVon = WertSpeichern(o[idx++], DatumVon, ref up);
            DatumBis = WertSpeichern(o[idx++], DatumBis, ref up);
        }

        /// <summary>
        /// Writes the three values in the order WerteSpeichern reads them.
        /// </summary>
        public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
        {
            row[idx++] = Titel;
            row[idx++] = DatumVon;
            row[idx++] = DatumBis;
        }
        /// <summary>
        /// A blank Titel returns true with a message. Any other value passes the decision to
        /// base.PlausiCheck.
        /// </summary>
        public override bool PlausiCheck(IFlueMa fm, out string msg)
        {
            if (string.IsNullOrWhiteSpace(Titel))
            {
                msg = "Die Angabe des Aufenthaltstitels fehlt";
                return true;
            }
            else
                return base.PlausiCheck(fm, out msg);
        }
    }
}
