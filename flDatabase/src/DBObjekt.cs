/*
 * Base class for the program's stored records. It maps each record class to its interface, table
 * name and extra-field area, loads a row by id, and deletes a record either softly through a
 * LoeschMarker column or for good, and can undo a soft delete. Values of configurable extra fields
 * live as rows in DynamikDaten; they are read lazily per record and written back together with the
 * record. A subclass saves by calling BeginUpdate, then Update for each column, then EndUpdate.
 * Update compares each value with the snapshot that Read took at load time, adds only changed
 * columns to one upsert, and feeds a change protocol entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace flDatabase
{
    using flInterface;
    using DBTools;
    using Utils;
    using System.Runtime.CompilerServices;
    using System.Timers;

    #region Interface-Objekte

    /// <summary>
    /// Subclasses implement Load from a fetched row, GetLoadFields and DatenSpeichern. Every
    /// concrete subclass must have a row in TypeTables, because the constructor looks up its area
    /// there and throws otherwise.
    /// </summary>
    public abstract class DBObjekt : IEquatable<DBObjekt>, IDBObjekt
    {
        /// <summary>
        /// Each row gives the implementation type, its interface, the table name and the
        /// extra-field area. All lookups below scan this array in order and take the first match.
        /// Several rows share DynBereiche.Keiner, so a lookup by Keiner yields the TWert row.
        /// </summary>
        public static Tuple<Type, Type, string, DynBereiche>[] TypeTables = new Tuple<Type, Type, string, DynBereiche>[]  //alte Typen werden abgelehnt
        {
            Tuple.Create(typeof(TFluechtling), typeof(IFluechtling), "Fluechtlinge",DynBereiche.Fluechtlinge),
            Tuple.Create(typeof(TFluechtlingKurs), typeof(IFluechtlingKurs), "FluechtlingKurse",DynBereiche.FluechtlingKurse),
            Tuple.Create(typeof(TKurs), typeof(IKurs), "Kurse",DynBereiche.Kurse),
            Tuple.Create(typeof(TTraeger), typeof(ITraeger), "Traeger",DynBereiche.Traeger),
            Tuple.Create(typeof(TRolle), typeof(IRolle), "Rollen",DynBereiche.Rollen),
            Tuple.Create(typeof(TUnterbringung), typeof(IUnterbringung), "Unterbringungen",DynBereiche.Unterbringungen),
            Tuple.Create(typeof(TStatus), typeof(IStatus), "Status",DynBereiche.Status),
            Tuple.Create(typeof(TGebStatus), typeof(IGebStatus), "GebStatus",DynBereiche.GebStatus),
            Tuple.Create(typeof(TTitel), typeof(ITitel), "Titel",DynBereiche.Titel),
            Tuple.Create(typeof(TKostenTraeger), typeof(IKostenTraeger), "KostenTraeger",DynBereiche.KostenTraeger),
            Tuple.Create(typeof(TSprache), typeof(ISprache), "Sprachen",DynBereiche.Sprachen),
            Tuple.Create(typeof(TBildung), typeof(IBildung), "Bildung",DynBereiche.Bildung),
            Tuple.Create(typeof(TPruefung), typeof(IPruefung), "Pruefungen",DynBereiche.Pruefungen),
            Tuple.Create(typeof(TUnterkunftPerson), typeof(IUnterkunftPerson), "UnterkunftPersonen",DynBereiche.UnterkunftPersonen),
            Tuple.Create(typeof(TUnterkunftBetriebskosten), typeof(IUnterkunftBetriebskosten), "UnterkunftBetriebskosten",DynBereiche.Betriebskosten),
            Tuple.Create(typeof(TUnterkunftZähler), typeof(IUnterkunftZähler), "UnterkunftZaehler",DynBereiche.Zähler),
            Tuple.Create(typeof(TZählerStand), typeof(IZählerStand), "ZaehlerStand",DynBereiche.ZählerStand),
            Tuple.Create(typeof(TUnterkunft), typeof(IUnterkunft), "Unterkuenfte",DynBereiche.Unterkuenfte),
            Tuple.Create(typeof(TPerson), typeof(IPerson), "Personen",DynBereiche.Personen),
            Tuple.Create(typeof(TWert), typeof(IWert), "WerteListen",DynBereiche.Keiner),
            Tuple.Create(typeof(TDebitorenKennung), typeof(IDebitorenKennung), "DebitorenKennungen",DynBereiche.DebitorenKennungen),
            Tuple.Create(typeof(TWarnung), typeof(IWarnung), "Warnungen",DynBereiche.Warnungen),
            Tuple.Create(typeof(TDruckJob), typeof(IDruckJob), "DruckJobs",DynBereiche.Keiner),
            Tuple.Create(typeof(TFormular), typeof(IFormular), "Formulare",DynBereiche.Keiner),
            Tuple.Create(typeof(TVersandAuftrag), typeof(IVersandAuftrag), "VersandAuftraege",DynBereiche.VersandAuftraege),
            Tuple.Create(typeof(TUnterkunftRaum), typeof(IUnterkunftRaum), "UnterkunftRaeume",DynBereiche.Räume),
            Tuple.Create(typeof(TUnterkunftProtokoll), typeof(IUnterkunftProtokoll), "UnterkunftProtokoll",DynBereiche.UnterkunftProtokoll),
            Tuple.Create(typeof(TUnterkunftWohnEinheit), typeof(IUnterkunftWohnEinheit), "UnterkunftWohneinheiten",DynBereiche.Wohneinheiten),
            Tuple.Create(typeof(TUnterkunftEtage), typeof(IUnterkunftEtage), "UnterkunftEtagen",DynBereiche.Etagen),
            Tuple.Create(typeof(TAntrag), typeof(IAntrag), "Antraege",DynBereiche.Antraege),
            Tuple.Create(typeof(TAntragHistorie), typeof(IAntragHistorie), "AntragHistorie",DynBereiche.AntragHistorie),
            Tuple.Create(typeof(TZusatzAttribut), typeof(IZusatzAttribut), "ZusatzAttribute",DynBereiche.ZusatzAttribute),
            Tuple.Create(typeof(TGespraech), typeof(IGespraech), "Gespraeche",DynBereiche.Gespraeche),
            Tuple.Create(typeof(TDokument), typeof(IDokument), "Dokumente",DynBereiche.Dokumente),
            Tuple.Create(typeof(TWerteListe), typeof(IWerteListe), "WerteListenBereiche",DynBereiche.Keiner),
            Tuple.Create(typeof(TDynamikFeld), typeof(IDynamikFeld), "DynamikFelder",DynBereiche.Keiner),
            Tuple.Create(typeof(TArbeit), typeof(IArbeit), "Arbeit",DynBereiche.Arbeit),
            Tuple.Create(typeof(TDatenSpalte), typeof(IDatenSpalte), "DatenSpalten",DynBereiche.Keiner),
            Tuple.Create(typeof(TProtokoll), typeof(IProtokoll), "Protokoll",DynBereiche.Keiner),
            Tuple.Create(typeof(TUnterkunftHaftungsFall), typeof(IUnterkunftHaftungsFall), "UnterkunftHaftungsFaelle",DynBereiche.Haftungsfälle),
            Tuple.Create(typeof(TFinanz), typeof(IFinanz), "Finanzen",DynBereiche.Finanzen),
            Tuple.Create(typeof(TAdresse), typeof(IAdresse), "Adressen",DynBereiche.Adressen),
            Tuple.Create(typeof(TImportDefinition), typeof(IImportDefinition), "ImportDefinitionen",DynBereiche.Keiner),
            Tuple.Create(typeof(TKrankenschein), typeof(IKrankenschein), "KrankenScheine",DynBereiche.Krankenscheine),
            Tuple.Create(typeof(TWiderspruch), typeof(IWiderspruch), "Widersprueche",DynBereiche.Widersprüche),
            Tuple.Create(typeof(TPersonVertreter), typeof(IPersonVertreter), "UserVertreter",DynBereiche.Vertreter),
            Tuple.Create(typeof(TMaterialArt), typeof(IMaterialArt), "MaterialArten",DynBereiche.MaterialArt),
            Tuple.Create(typeof(TMaterialLager), typeof(IMaterialLager), "MaterialLager",DynBereiche.MaterialLager),
            Tuple.Create(typeof(TMaterialExemplar), typeof(IMaterialExemplar), "MaterialExemplar",DynBereiche.MaterialExemplar),
            Tuple.Create(typeof(TMaterialZuordnung), typeof(IMaterialZuordnung), "MaterialZuordnung",DynBereiche.MaterialZuordnung),
            Tuple.Create(typeof(TBescheidPosition), typeof(IBescheidPosition), "BescheidPositionen",DynBereiche.BescheidPosition), 
            Tuple.Create(typeof(TGebührenOrdnung), typeof(IGebührenOrdnung), "GebuehrenOrdnungen",DynBereiche.GebührenOrdnung),
            Tuple.Create(typeof(TFamilienMitglied), typeof(IFamilienMitglied), "FamilienMitglied",DynBereiche.FamilienMitglieder),
            Tuple.Create(typeof(TSollStellung), typeof(ISollStellung), "SollStellungen",DynBereiche.SollStellung),
            Tuple.Create(typeof(TCheckListe), typeof(ICheckListe), "Checkliste",DynBereiche.CheckListen),
            Tuple.Create(typeof(TCheckListInstanz), typeof(ICheckListInstanz), "CheckListInstanz",DynBereiche.CheckListInstanz),
            Tuple.Create(typeof(TCheckListInstanzItem), typeof(ICheckListInstanzItem), "CheckListInstanzItem",DynBereiche.CheckListInstanzItem),
            Tuple.Create(typeof(TUnterkunftVertrag), typeof(IUnterkunftVertrag), "UnterkunftVertrag",DynBereiche.Verträge)
        };

        /// <summary>
        /// Cache of column lists. Each result is stored under both the interface type and the
        /// implementation type, so a later call with either type returns at once.
        /// </summary>
        private static readonly Dictionary<Type, string> lsIdx = new Dictionary<Type, string>();

        /// <summary>
        /// Builds the column list by creating a throwaway instance of the implementation type and
        /// asking it. Its constructor is called with the single argument 0. When the type keeps a
        /// deletion marker, LoeschMarker is appended as the last column, and Load reads it from
        /// there.
        /// </summary>
        public static string GetLoadFields(IFlueMa fm, Type t)
        {
            if (lsIdx.TryGetValue(t, out string r)) return r;
            t = GetIntType(t);
            var ti = GetInstType(t);
            DBObjekt oo = (DBObjekt)Activator.CreateInstance(ti, 0);
            r = oo.GetLoadFields();
            if (fm.HatLoeschMarkierung(t)) r += ",LoeschMarker";
            lsIdx[t]  = r;
            lsIdx[ti] = r;
            return r;
        }

        /// <summary>
        /// Accepts either the implementation or the interface type and returns the implementation
        /// type. Any type not in TypeTables throws.
        /// </summary>
        public static Type GetInstType(Type t)
        {
            foreach (var td in TypeTables)
            {
                if (td.Item1 == t || td.Item2 == t) return td.Item1;
            }
            throw new Exception(string.Format("Typ-Fehler: {0}", t.FullName));
        }

        /// <summary>
        /// Same lookup as GetInstType, but returns the interface type.
        /// </summary>
        public static Type GetIntType(Type t)
        {
            foreach (var td in TypeTables)
            {
                if (td.Item1 == t || td.Item2 == t) return td.Item2;
            }
            throw new Exception(string.Format("Typ-Fehler: {0}", t.FullName));
        }

        public DynBereiche GetDynbereich()
        {
            return GetDynBereich(this.GetType());
        }

        /// <summary>
        /// When a subclass sets this to false, Remove, Undelete, DynSave, Update and AddProt write
        /// no protocol entries.
        /// </summary>
        protected bool DoLog = true;

        public static DynBereiche GetDynBereich(Type t)
        {
            foreach (var td in TypeTables)
            {
                if (td.Item1 == t || td.Item2 == t) return td.Item4;
            }
            throw new Exception(string.Format("Typ-Fehler: {0}", t.FullName));
        }

        public static Type GetInterface(DynBereiche b)
        {
            foreach (var td in TypeTables)
            {
                if (td.Item4 == b) return td.Item2;
            }
            throw new Exception(string.Format("DynBereich-Fehler: {0}", b));
        }

        /// <summary>
        /// Returns the first implementation type registered for the area. For example, Keiner gives
        /// TWert.
        /// </summary>
        public static Type GetType(DynBereiche b)
        {
            foreach (var td in TypeTables)
            {
                if (td.Item4 == b) return td.Item1;
            }
            throw new Exception(string.Format("DynBereich-Fehler: {0}", b));
        }

        /// <summary>
        /// LastLoad, ReloadID and flm are recorded by SetLoadMarker on every load. CheckReload
        /// compares them later.
        /// </summary>
        private DateTime LastLoad;
        private int ReloadID;
        protected TFlueMa flm;
        private bool DynLoaded;
        /// <summary>
        /// DynIdx holds the current extra-field values by field id. DynAlt holds the values as read
        /// from the database, for the protocol. DynChanged lists the field ids that DynSave must
        /// write.
        /// </summary>
        private Dictionary<int, string> DynIdx;
        private Dictionary<int, string> DynAlt;
        private Set<int> DynChanged;

        protected DBObjekt()
        {
            // Uses the runtime type, so the area belongs to the concrete subclass.
            dBereich = GetDynBereich(this.GetType());
            DynIdx = new Dictionary<int, string>();
            DynAlt = new Dictionary<int, string>();
            DynChanged = new Set<int>();
        }

        public override bool Equals(object obj)
        {
            DBObjekt o = obj as DBObjekt;
            // Two objects are equal only if both id and concrete type match. A person and a course
            // with the same id are therefore different.
            return o != null && id == o.id && GetType() == o.GetType();
        }

        public override int GetHashCode()
        {
            // Hashes by id alone. Records of different types with equal ids share a bucket, and
            // Equals then tells them apart.
            return id.GetHashCode();
        }

        public abstract void Load(IFlueMa fm, PreparedStatement ps);
        public abstract void DatenSpeichern(IFlueMa fm);
        public abstract string GetLoadFields();

        /// <summary>
        /// Takes the values of a table row (column 0 is the object itself) into the fields; a
        /// type without editable columns takes none.
        /// </summary>
        public virtual void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
        {
            idx = 1;
        }

        /// <summary>
        /// Writes the fields into a table row from position idx on; a type without editable
        /// columns writes none.
        /// </summary>
        public virtual void WerteLaden(object[] o, IFlueMa fm, ref int idx)
        {
        }

        /// <summary>
        /// Each WertSpeichern overload converts a table cell to the field's type and returns it. It
        /// raises up whenever the value differs from the current field value, so a caller can chain
        /// many calls and learn whether anything changed.
        /// </summary>
        public static string WertSpeichern(object o, string Feldwert, ref bool up)
        {
            string r = o.GetString();
            up |= !Tools.Gleich(Feldwert, r);
            return r;
        }

        /// <summary>
        /// Treats the cell as a '|'-joined list, and a blank cell means null. If the cell "a|b"
        /// matches the field ["a","b"], the existing array is returned and up is left as it was.
        /// Otherwise the cell is split anew.
        /// </summary>
        public static string[] WertSpeichern(object o, string[] Feldwert, ref bool up)
        {
            string r = o.GetString();
            if (String.IsNullOrWhiteSpace(r))
            {
                up |= Feldwert != null;
                return null;
            }
            if (Feldwert == null)
            {
                up = true;
                return r.Split('|');
            }
            if (!Tools.Gleich(r, String.Join("|", Feldwert)))
            {
                up = true;
                return r.Split('|');
            }
            return Feldwert;
        }

        public static double? WertSpeichern(object o, double? Feldwert, ref bool up)
        {
            double? r = o.GetDoubleNull();
            up |= !Tools.Gleich(Feldwert, r);
            return r;
        }

        public static double WertSpeichern(object o, double Feldwert, ref bool up)
        {
            double r = o.GetDouble();
            up |= !Tools.Gleich(Feldwert, r);
            return r;
        }

        public static int? WertSpeichern(object o, int? Feldwert, ref bool up)
        {
            int? r = o.GetIntNull();
            up |= !Tools.Gleich(Feldwert, r);
            return r;
        }

        public static int WertSpeichern(object o, int Feldwert, ref bool up)
        {
            int r = o.GetInt();
            up |= !Tools.Gleich(Feldwert, r);
            return r;
        }

        public static DateTime? WertSpeichern(object o, DateTime? Feldwert, ref bool up)
        {
            DateTime? r = o.GetDateNull();
            up |= !Tools.Gleich(Feldwert, r);
            return r;
        }

        public static bool WertSpeichern(object o, bool Feldwert, ref bool up)
        {
            bool r = o.GetBool();
            up |= Feldwert != r;
            return r;
        }

        /// <summary>
        /// For record references the cell already holds the object, so it is only cast. Equality is
        /// decided by EqualsOB.
        /// </summary>
        public static T WertSpeichern<T>(object o, T Feldwert, ref bool up) where T: IDBObjekt
        {
            T r = (T)o;
            up |= !Feldwert.EqualsOB(r);
            return r;
        }

        /// <summary>
        /// Unlike the other overloads, this takes the enum value directly rather than a cell to
        /// convert.
        /// </summary>
        public static T WertSpeichernEN<T>(T v, T Feldwert, ref bool up) where T : Enum
        {
            up |= !Feldwert.Equals(v);
            return v;
        }

        public void CheckReload(IFlueMa fm)
        {
            // Reloads only when no update is in progress (sql is null), the last load is over 30
            // seconds old, and the manager's ReloadID has moved past the one seen at that load.
            if (sql == null && LastLoad.AddSeconds(30) < DateTime.Now && ReloadID < ((TFlueMa)fm).ReloadID)
            {
                Load(fm, false);
            }
        }

        public virtual void Load(IFlueMa fm, bool isNew = false)
        {
            // Runs before the id check, so even an unsaved object has its load time set and its
            // extra fields marked for lazy reload.
            SetLoadMarker(fm);
            if (id == 0) return;

            fm.GetDB();
            try
            {
                // A new object has no row yet. Calling the subclass Load with a null statement
                // lets it set its defaults.
                if (isNew)
                {
                    Load(fm, null);
                    return;
                }

                Type t = GetType();
                string Fields = GetLoadFields(fm, t);
                // The trailing true and the arguments fill the {0} column list and the {1} table
                // name into the statement text.
                var ps = ((TFlueMa)fm).GetPrepared("SELECT {0} FROM {1} t WHERE id=?", true, Fields, GetTabName(t));
                ps.Execute(id);
                try
                {
                    bool r = ps.Fetch();
                    // If no row matches the id, the subclass Load receives null just as for a new
                    // object.
                    Load(fm, r ? ps : null);
                    // The marker is the last column because GetLoadFields appended it. For
                    // example, "id,Name,LoeschMarker" puts it at index 2, which is ColCount() - 1.
                    if (r && fm.HatLoeschMarkierung(t)) LoeschMarkierung = ps.GetValDateNull(ps.ColCount() - 1);
                }
                finally
                {
                    ps.CloseCursor();
                }
            }
            finally
            {
                fm.ReleaseDB();
            }
        }

        public virtual void Remove(IFlueMa fm, bool HardDelete = false)
        {
            fm.GetDB();
            try
            {
                if (id != 0)
                {
                    // The protocol entry is written and closed before the row changes.
                    if (DoLog && InitProt(fm))
                    {
                        prot.AddAenderung("<Datensatz>", "", "<gelöscht>", true);
                        CloseProt(fm);
                    }
                    string tabName = this.GetTabName();
                    TFlueMa lfm = (TFlueMa)fm;
                    // Types without a LoeschMarker column can only be deleted for good, whatever
                    // the caller asked for.
                    HardDelete |= !fm.HatLoeschMarkierung(GetType());
                    var ps = HardDelete
                        ? lfm.GetPrepared(string.Format("DELETE FROM {0} WHERE id=?", tabName))
                        : lfm.GetPrepared(string.Format("UPDATE {0} SET LoeschMarker=CURRENT_TIMESTAMP WHERE id=?", tabName));
                    ps.Execute(id);
                    // The column gets the database server's CURRENT_TIMESTAMP, while the object
                    // gets the local clock.
                    LoeschMarkierung = DateTime.Now;
                    // The cached copy is dropped, so the next fetch by (type, id) reads the
                    // changed row.
                    lfm.pool.oCache.Remove(new Tuple<Type, int>(GetType(), id));
                    lfm.db.AddLog(this);
                }
            }
            finally
            {
                fm.ReleaseDB();
            }
        }

        /// <summary>
        /// Clears the deletion marker in the table only when the type has one. The in-memory marker
        /// is cleared in any case, and the cached copy is dropped as in Remove.
        /// </summary>
        public void Undelete(IFlueMa fm)
        {
            fm.GetDB();
            try
            {
                if (id != 0)
                {
                    if (DoLog && InitProt(fm))
                    {
                        prot.AddAenderung("<Datensatz>", "", "<Löschung aufgehoben>", true);
                        CloseProt(fm);
                    }
                    string tabName = this.GetTabName();
                    TFlueMa lfm = (TFlueMa)fm;
                    if (fm.HatLoeschMarkierung(GetType()))
                    {
                        var ps = lfm.GetPrepared(string.Format("UPDATE {0} SET LoeschMarker=NULL WHERE id=?", tabName));
                        ps.Execute(id);
                    }
                    LoeschMarkierung = null;
                    lfm.pool.oCache.Remove(new Tuple<Type, int>(GetType(), id));
                    lfm.db.AddLog(this);
                }
            }
            finally
            {
                fm.ReleaseDB();
            }
        }

        /// <summary>
        /// The return value is inverted: true means a check failed and msg names the field.
        /// Checking stops at the first bad field. Empty values always pass, as do fields of any
        /// type not listed here.
        /// </summary>
        public virtual bool PlausiCheck(IFlueMa fm, out string msg)
        {
            var DynFelder = fm.GetDynamikFelder(dBereich);
            foreach (var dyn in DynFelder)
            {
                switch (dyn.Werte)
                {
                    case (int)Dyn_Werte.dw_mail:
                        var v = GetDyn(fm, dyn);
                        if (string.IsNullOrWhiteSpace(v) || v.IsEMail()) continue;
                        msg = "Unzulässige Mailadresse im Feld " + dyn.Name;
                        return true;
                    case (int)Dyn_Werte.dw_date:
                        var v2 = GetDyn(fm, dyn);
                        if (string.IsNullOrWhiteSpace(v2) || v2.DatumParsen(out DateTime v3)) continue;
                        msg = "Unzulässige Datumsangabe im Feld " + dyn.Name;
                        return true;
                    case (int)Dyn_Werte.dw_num:
                    case (int)Dyn_Werte.dw_betrag:
                    case (int)Dyn_Werte.dw_double:
                        var v4 = GetDyn(fm, dyn);
                        // IsNumeric gets true for amount and double fields and false for plain
                        // number fields.
                        if (string.IsNullOrWhiteSpace(v4) || v4.IsNumeric(!(dyn.Werte == (int)Dyn_Werte.dw_num))) continue;
                        msg = "Unzulässige Zahlenangabe im Feld " + dyn.Name;
                        return true;
                    default:
                        continue;
                }
            }
            msg = "";
            return false;
        }

        //für alle Objekte identisch
        public string GetTabName()
        {
            return GetTabName(GetType());
        }

        /// <summary>
        /// Accepts either the implementation or the interface type. Any unregistered type throws.
        /// </summary>
        public static string GetTabName(Type t)
        {
            foreach (var td in TypeTables)
            {
                if (td.Item1 == t || td.Item2 == t) return td.Item3;
            }
            throw new Exception(string.Format("Typ-Fehler: {0}", t.FullName));
        }

        /// <summary>
        /// Creates a copy under a new id and saves it at once. The copy gets its own extra-field
        /// state and field snapshot; the extra-field rows are copied in SQL, restricted to
        /// fields of the target area. Area Egal skips the copy.
        /// </summary>
        public T CloneNew<T>(IFlueMa fm) where T: IDBObjekt
        {
            TFlueMa lfm = (TFlueMa)fm;
            lfm.GetDB();
            try
            {
                // Clone gives the copy its own extra-field state; reference fields such as cIdx
                // stay shared. The field snapshot is replaced too, so every field is written.
                T r = Clone<T>();
                // The copy receives its new id before DatenSpeichern. BeginUpdate sees a non-zero
                // id and so draws no further id; the row is inserted through the upsert.
                DBObjekt o = r as DBObjekt;
                o.OldData = new SDict<string, object>();
                o.id = lfm.GetNewID(GetTabName(typeof(T)));
                o.DatenSpeichern(lfm);
                var bereich = GetDynBereich(typeof(T));
                if (bereich != DynBereiche.Egal)
                {
                    // The copy's DynChanged is empty, so its DynSave writes nothing. Instead this
                    // statement copies the original's extra-field rows from the old id to the new
                    // one.
                    var ps = lfm.db.GetPrepared("INSERT INTO DynamikDaten (HauptDaten,DynamikFeld,Wert) SELECT ?,DynamikFeld,Wert FROM DynamikDaten WHERE HauptDaten=? AND DynamikFeld IN (SELECT ID FROM DynamikFelder WHERE Bereich=?)",true);
                    ps.Execute(o.id, id, (int)bereich);
                }
                return r;
            }
            finally
            {
                lfm.ReleaseDB();
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow. Only the extra-field collections are replaced, so edits to
        /// the copy's extra fields leave the original alone. DynLoaded is set false so the copy
        /// rereads its values by its own id. OldData is not replaced here.
        /// </summary>
        public T Clone<T>() where T : IDBObjekt
        {
            T r = (T)this.MemberwiseClone();
            DBObjekt o = r as DBObjekt;
            o.DynIdx = new Dictionary<int, string>();
            o.DynAlt = new Dictionary<int, string>();
            o.DynChanged = new Set<int>();
            o.DynLoaded = false;
            return r;
        }

        public int id
        {
            get;
            protected set;
        }

        public DateTime? LoeschMarkierung
        {
            get;
            set;
        }

        public void SetLoadMarker(IFlueMa fm)
        {
            LastLoad = DateTime.Now;
            // Keeps the manager for later use and records its ReloadID. CheckReload treats a
            // higher ReloadID at the manager as a sign that this object may be stale.
            flm = (TFlueMa)fm;
            ReloadID = flm.ReloadID;
            // Forces the extra fields to be read again on their next access.
            DynLoaded = false;
        }

        public DynBereiche dBereich
        {
            get;
            protected set;
        }

        /// <summary>
        /// This overload compares ids only, unlike Equals(object), which also compares the type.
        /// </summary>
        public bool Equals(DBObjekt o)
        {
            return o != null && id == o.id;
        }

        /// <summary>
        /// Returns the value as last read from the database, or "" if there was none. DynSave uses
        /// it for the protocol.
        /// </summary>
        private string GetAlt(IFlueMa fm, int DynId)
        {
            if (!DynLoaded) LoadDyn(fm);
            if (!DynAlt.TryGetValue(DynId, out string ret)) return "";
            return ret;
        }

        /// <summary>
        /// Loads the extra fields on first access. A field with no stored row reads as "".
        /// </summary>
        public string GetDyn(IFlueMa fm, int DynId)
        {
            if (!DynLoaded) LoadDyn(fm);
            if (!DynIdx.TryGetValue(DynId, out string ret)) return "";
            return ret;
        }

        public string GetDyn(IFlueMa fm, string DynName)
        {
            return GetDyn(fm, fm.GetDynamikFeld(dBereich, DynName));
        }

        /// <summary>
        /// A null field, for example a name that resolves to no field, yields "".
        /// </summary>
        public string GetDyn(IFlueMa fm, IDynamikFeld Dyn)
        {
            if (Dyn != null) return GetDyn(fm, Dyn.id);
            return "";
        }

        public bool SetDyn(IFlueMa fm, IDynamikFeld Dyn, string Wert)
        {
            // Loading first ensures the comparison below runs against stored values, not against
            // an empty index.
            if (!DynLoaded) LoadDyn(fm);
            // Blank input is normalized to "", which DynSave treats as a request to delete the
            // row.
            if (String.IsNullOrWhiteSpace(Wert)) Wert = "";
            // An empty auto-increment field gets one above the largest stored value of that field
            // across all records. For example, a maximum of 41 gives "42".
            if (Dyn.Werte == (int)Dyn_Werte.dw_AutoInc && string.IsNullOrWhiteSpace(Wert))
            {
                Cfg.LogMsg("AutoIncrement: {0} id={1}", Dyn.Name, Dyn.id);
                var ps = ((TFlueMa)fm).GetPrepared("SELECT max(val(Wert)) FROM DynamikDaten WHERE DynamikFeld=?");
                ps.SetParam(0, Dyn.id);
                Wert = (ps.DoSQL() + 1).ToString();
            }
            // Only a real change is recorded in DynChanged. The return value tells the caller
            // whether anything changed.
            if (Wert != GetDyn(fm, Dyn.id))
            {
                DynIdx[Dyn.id] = Wert;
                DynChanged.Add(Dyn.id);
                return true;
            }
            return false;
        }

        public bool SetDyn(IFlueMa fm, string DynName, string Wert)
        {
            return SetDyn(fm, fm.GetDynamikFeld(dBereich, DynName), Wert);
        }

        /// <summary>
        /// Reads all extra-field rows of this record into both DynIdx and DynAlt and discards
        /// pending changes. An unsaved record (id 0) ends up with empty indexes but still counts as
        /// loaded.
        /// </summary>
        private void LoadDyn(IFlueMa fm)
        {
            DynIdx.Clear();
            DynAlt.Clear();
            DynChanged.Clear();
            if (id != 0)
            {
                fm.GetDB();
                try
                {
                    var ps = ((TFlueMa)fm).GetPrepared("SELECT DynamikFeld,Wert FROM DynamikDaten WHERE HauptDaten=?");
                    ps.SetParam(0, id);
                    ps.Execute();
                    try
                    {
                        while (ps.Fetch())
                        {
                            int d = ps.GetValInt(0);
                            string v = ps.GetValStr(1);
                            DynIdx[d] = v;
                            DynAlt[d] = v;
                        }
                    }
                    finally
                    {
                        ps.CloseCursor();
                    }
                }
                finally
                {
                    fm.ReleaseDB();
                }
            }
            DynLoaded = true;
        }

        /// <summary>
        /// Writes every changed extra field. An empty value deletes the row; any other value is
        /// stored by upsert on (HauptDaten, DynamikFeld). Each statement is prepared at most once
        /// per call. If a protocol is active, the old and new value are logged when they differ.
        /// </summary>
        protected void DynSave(IFlueMa fm)
        {
            if (DynChanged.Count > 0)
            {
                PreparedStatement psu = null, psd = null;
                foreach (int i in DynChanged)
                {
                    string v = GetDyn(fm, i);
                    if (DoLog)
                    {
                        string a = GetAlt(fm, i);
                        if (!Tools.Gleich(a, v) && InitProt(fm))
                        {
                            prot.AddAenderung(fm.GetDynamikFeld(dBereich, i).Name, a, v, true);
                        }
                    }
                    if (v == "")
                    {
                        if (psd == null) psd = ((TFlueMa)fm).GetPrepared("DELETE FROM DynamikDaten WHERE HauptDaten=? AND DynamikFeld=?");
                        psd.SetParam(0, id);
                        psd.SetParam(1, i);
                        psd.Execute();
                    }
                    else
                    {
                        if (psu == null) psu = ((TFlueMa)fm).GetPrepared("UPDATE OR INSERT INTO DynamikDaten (HauptDaten,DynamikFeld,Wert) VALUES (?,?,?) MATCHING (HauptDaten,DynamikFeld)");
                        psu.SetParam(0, id);
                        psu.SetParam(1, i);
                        psu.SetParam(2, v);
                        psu.Execute();
                    }
                }
                DynChanged.Clear();
            }
        }

        /// <summary>
        /// The base class has no placeholders. Subclasses return their own.
        /// </summary>
        public virtual DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
        {
            return new DruckPlatzhalter[0];
        }

        /// <summary>
        /// Makes placeholder names unique by counting earlier uses. For example, three entries
        /// named "A" become "A", "A - 1" and "A - 2".
        /// </summary>
        protected DruckPlatzhalter[] FinalizePlatzhalter(List<DruckPlatzhalter> lst)
        {
            var t = new Counter<string>();
            var Ergebnis = lst.ToArray();
            for (int i = 0; i < Ergebnis.Length; i++)
            {
                int j = t.Get(Ergebnis[i].Name);
                t.Add(Ergebnis[i].Name, 1);
                if (j > 0)
                {
                    Ergebnis[i].Name = $"{Ergebnis[i].Name} - {j}";
                }
            }
            return Ergebnis;
        }

        /// <summary>
        /// Holds the current related object per implementation type. It is created only on the
        /// first SetCur.
        /// </summary>
        Dictionary<Type, IDBObjekt> cIdx = null;

        public void SetCur(IDBObjekt ob)
        {
            if (cIdx == null) cIdx = new Dictionary<Type, IDBObjekt>();
            // The key is normalized to the implementation type, so GetCur finds the object whether
            // it is asked with the interface or the class.
            cIdx[GetInstType(ob.GetType())] = ob;
        }

        public IDBObjekt GetCur(Type t)
        {
            if (cIdx == null) return null;
            t = GetInstType(t);
            if (cIdx.TryGetValue(t, out IDBObjekt r)) return r;
            return null;
        }

        /// <summary>
        /// Adds one placeholder per extra field of this record's own area. The bereich argument is
        /// only passed on to each placeholder. If pIndex is given, fields whose prefixed name it
        /// does not contain are skipped.
        /// </summary>
        public void AddDynPlatzhalter(IFlueMa fm, List<DruckPlatzhalter> pList, string prefix, PlatzhalterIndex pIndex, DynBereiche bereich = DynBereiche.Egal)
        {
            foreach (var d in fm.GetDynamikFelder(dBereich))
            {
                if (pIndex != null && !pIndex.HatPrefix(prefix + d.Name)) continue;
                string v = GetDyn(fm, d.id);
                // Amount and double fields are parsed with default 0 and then formatted for
                // display.
                if (d.Werte == (int)Dyn_Werte.dw_betrag) v = Tools.Euro(Tools.GetDouble(v, 0));
                if (d.Werte == (int)Dyn_Werte.dw_double) v = Tools.ShowDouble(Tools.GetDouble(v, 0));
                pList.Add(DruckPlatzhalter.Create(prefix + d.Name, v, bereich, d.id));
            }
        }

        /// <summary>
        /// Snapshot of column values by name, filled by Read while loading. Update compares against
        /// it and writes the new value back after each change.
        /// </summary>
        private SDict<string, object> OldData = new SDict<string, object>();
        /// <summary>
        /// Call before a subclass reads its columns, so no entry from an earlier load is left
        /// behind.
        /// </summary>
        protected void BeginRead() { OldData.Clear(); }
        /// <returns>Liefert data zurück</returns>
        protected T Read<T>(string Name, T data, bool isId = false)
        {
            if (isId && (data.GetInt() == 0))
            {
                OldData[Name] = null; //der Fremdschlüssel zeigt auf keinen gespeicherten Umzug, der heißt, er ist im DB NULL
            }
            else
            {
                OldData[Name] = data;
            }
            return data;
        }

        /// <summary>
        /// The manager of the current update. It is set by BeginUpdate and cleared by EndUpdate.
        /// </summary>
        TFlueMa fmUpdate;

        /// <summary>
        /// The protocol entry collecting changes for the current operation. It is created on demand
        /// by InitProt and saved or dropped by CloseProt.
        /// </summary>
        protected TProtokoll prot;

        /// <summary>
        /// Zeitpunkt setzen und FlüMa-Zeug initialisieren.
        /// Wenn noch kein Protokoll da ist, dann legen wir eines an
        /// </summary>
        protected bool BeginUpdate(IFlueMa f)
        {
            // Returns true when the record was new and received its id here. Calls must run in the
            // order BeginUpdate, then Update for each column, then EndUpdate.
            bool r = false;
            fmUpdate = (TFlueMa)f;
            if (id == 0)
            {   //Neues Objekt
                r = true;
                id = fmUpdate.GetNewID(GetTabName(GetType()));
                if (prot != null) Cfg.LogMsg("Neue ID: {0}/{1}", GetType().Name, id);
            }
            fmUpdate.db.AddLog(this);
            sql = new StringBuilder();
            sql2 = new StringBuilder();
            // The id is always the first column and parameter, so the statement inserts the row if
            // it is missing and updates it otherwise.
            updateParams = new List<object>() { id };
            sql.AppendFormat("UPDATE OR INSERT INTO {0} (id ", GetTabName(GetType()));
            sql2.Append("?");
            // Any protocol left from before is discarded without saving. The first logged change
            // of this update creates a new one.
            prot = null;
            return r;
        }

        /// <summary>
        /// Liefert true, wenn Protokoll existiert
        /// </summary>
        protected bool InitProt(IFlueMa f)
        {
            // Nothing is created while protocolling is switched off. Otherwise at most one
            // protocol exists per operation, and later changes are added to it.
            if (prot == null && f.ÄnderungenProtokollieren)
            {
                IPerson pers = f.EigenePersonendaten();
                prot = f.NewItem<TProtokoll>();
                prot.Datum = DateTime.Now;
                prot.Bereich = dBereich;
                prot.MainID = id;
                // The title is cut to 255 characters with Prefix.
                prot.MainTitel = ToString().Prefix(255);
                if (pers == null)
                {
                    prot.BenutzerName = "<System>";
                    prot.Benutzer = null;
                }
                else
                {
                    prot.BenutzerName = pers.NameVorname;
                    prot.Benutzer = pers;
                }
            }
            return prot != null;
        }

        protected void CloseProt(IFlueMa f)
        {
            // An empty protocol is dropped instead of saved.
            if (prot != null && prot.Aenderungen.Count > 0) prot.DatenSpeichern(f);
            prot = null;
        }

        /// <summary>
        /// StringBuilder, in dem das SQL-Update-Statement steht
        /// </summary>
        private StringBuilder sql = null;

        /// <summary>
        /// Holds the list of ? placeholders that matches the column list in sql, one per column.
        /// </summary>
        private StringBuilder sql2 = null;

        /// <summary>
        /// Parameter für das Update-Statement
        /// </summary>
        private List<object> updateParams = null;

        /// <summary>
        /// Gezieltes Update eines Feldes.
        /// Da Strings parametrisiert werden, entfällt gockelfree() sowie hier die Anführungsstriche.
        /// </summary>
        /// <param name="fName">Feldname</param>
        /// <param name="fWert">Feldinhalt</param>
        /// <param name="BLOB">Feldinhalt in BLOB speichern (Ganze Dateien)</param>
        protected void Update(string fName, object fWert, bool BLOB = false, bool Protokoll = true)
        {
            //Logging
            object oWert = OldData[fName];
            // For a record reference, OldData holds only the stored id. It is turned back into an
            // object so the protocol can show both sides alike.
            IDBObjekt idb = fWert as IDBObjekt;
            if (idb != null)
            {   //Wert umsetzen zwecks Loggen
                //Hier lade ich nur eine Referenz
                oWert = fmUpdate.GetItem(idb.GetType(), oWert.GetInt(), false, false);
            }
            else if (fWert is ILazyLoad lazy)
            {   //Lazy-Load-Objekt ggf. auspacken
                if (lazy.Loaded)
                {
                    //Hier lade ich das volle Objekt
                    oWert = fmUpdate.GetItem(lazy.Type, oWert.GetInt(), false, false);
                    fWert = idb = lazy.Obj;
                }
                else
                {   //Objekt ist garnicht geladen
                    // Setting both sides to the same string makes the comparison below return at
                    // once, so a field that was never loaded is neither logged nor written.
                    oWert = fWert = "x";    //Damit das Protokoll nutzlos wird
                }
            }
            if (oWert.EqualsOB(fWert)) return;

            if (DoLog && Protokoll && fmUpdate.ÄnderungenProtokollieren)
            {
                if (InitProt(fmUpdate))
                {
                    prot.AddAenderung(fName, oWert.o2s(), fWert.o2s(), true);
                }
            }
            if (idb != null)
            {   //Wert normieren
                // References are stored as the foreign id, and an id of 0 or less becomes NULL.
                // This matches what Read recorded for empty references.
                if (idb.id <= 0)
                {   //Nullreferenz
                    fWert = null;
                }
                else
                {
                    fWert = idb.id;
                }
            }

            // Updating the snapshot means a second Update of the same field within one update
            // compares against this new value.
            OldData[fName] = fWert;
            Cfg.LogMsg("Update {0} -> {1}", fName, (fWert is byte[] b1) ? $"bytes[{b1.Length}]" : fWert);

            sql.AppendFormat(",{0}", fName);
            sql2.Append(",?");
            // BLOB values are stored through PutBlob first, and its result is bound as the
            // parameter. Non-byte values are stored as their string form.
            if (BLOB && (fWert != null))
            {
                if (fWert is byte[] b2)
                {
                    updateParams.Add(fmUpdate.db.PutBlob(b2, true));
                }
                else
                {
                    updateParams.Add(fmUpdate.db.PutBlob($"{fWert}", true));
                }
            }
            else
            {
                updateParams.Add(fWert);
            }
        }

        /// <summary>
        /// Adds a protocol line without adding a column, for changes that Update does not write.
        /// </summary>
        protected void AddProt(string fName, string oWert, string fWert)
        {
            if (DoLog && fmUpdate.ÄnderungenProtokollieren)
            {
                if (InitProt(fmUpdate))
                {
                    prot.AddAenderung(fName, oWert.o2s(), fWert.o2s(), true);
                }
            }
        }

        /// <summary>
        /// Eigentliches Update
        /// </summary>
        protected bool EndUpdate()
        {
            bool r = false;
            // Only the id parameter means no column changed, so no SQL runs. Extra fields are
            // still saved below.
            if (updateParams.Count > 1)
            {
                sql.AppendFormat(") VALUES ({0}) MATCHING(id)", sql2.ToString());
                var prep = fmUpdate.GetPrepared(sql.ToString());
                prep.Execute(updateParams.ToArray());
                r = true;
            }
            // Extra fields are saved before the protocol is closed, so their changes go into the
            // same protocol entry as the column changes.
            DynSave(fmUpdate);
            if (prot != null) Cfg.LogMsg("End Update({0}/{1})", GetType().Name, id);
            CloseProt(fmUpdate);

            // Resetting sql marks the update as finished, which allows CheckReload to reload
            // again.
            sql = sql2 = null;
            updateParams = null;
            fmUpdate = null;
            return r;
        }
    }
    #endregion Interface-Objekte
}
