using DBTools;
using flInterface;
using System;
using System.Collections.Generic;
using Utils;

namespace flDatabase
{
    /// <summary>
    /// Eine Materialart mit Bestellinfo
    /// </summary>
    public class TMaterialArt : DBObjekt, IMaterialArt
    {
        /// <summary>
        /// Name der Materialart
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Bestellinfo
        /// </summary>
        public string BestellInfo { get; set; }
        /// <summary>
        /// Sollzahl vorrätig Stück
        /// </summary>
        public int? SollVorrat { get; set; }
        /// <summary>
        /// Prüfintervall Tage (nach Herausgabe)
        /// </summary>
        public int? PrüfIntervall { get; set; }
        /// <summary>
        /// Prüfart
        /// </summary>
        public string PrüfArt { get; set; }
        /// <summary>
        /// Materialbetreuer
        /// </summary>
        public IPerson Betreuer { get; set; }
        /// <summary>
        /// Letzte Prüfung am
        /// </summary>
        public DateTime? HinweisAm { get; set; }

        /// <summary>
        /// Leerer Konstruktor
        /// </summary>
        /// <param name="id">Interne ID</param>
        public TMaterialArt(int id)
        {
            // Only the ID is set; the other values come from Load or WerteSpeichern.
            this.id = id;
        }

        /// <summary>
        /// Klartext
        /// </summary>
        public override string ToString()
        {
            return $"MaterialArt: {Name}";
        }

        #region dbo

        /// <summary>
        /// Felder, die zum Laden benötigt werden
        /// </summary>
        public override string GetLoadFields()
        {
            // The order must match the read order in Load and the index order in WerteSpeichern;
            // id comes first.
            return "id,Name,BestellInfo,SollVorrat,PruefIntervall,PruefArt,Betreuer,HinweisAm";
        }

        /// <summary>
        /// Daten aus einem Preparedstatement mit fm.*-Felder(...) holen
        /// </summary>
        /// <param name="ps">Ergebnissatz</param>
        /// <param name="fm">FlüMa-Instanz</param>
        public override void Load(IFlueMa fm, PreparedStatement ps)
        {
            // The Betreuer ID stays 0 when ps is null, so the person lookup below always runs.
            SetLoadMarker(fm);
            int pIdb = 0;

            if (ps != null)
            {   // Felder aus Laden
                int cnt = 0;
                BeginRead();
                // cnt follows the column order of GetLoadFields; adding or moving a field means
                // changing both.
                id = ps.GetValInt(cnt++);
                Name = Read<string>("Name", ps.GetValString(cnt++));
                BestellInfo = Read<string>("BestellInfo", ps.GetValString(cnt++));
                SollVorrat = Read<int?>("SollVorrat", ps.GetValIntNull(cnt++));
                PrüfIntervall = Read<int?>("PruefIntervall", ps.GetValIntNull(cnt++));
                PrüfArt = Read<string>("PruefArt", ps.GetValString(cnt++));
                // The person is read as an ID and resolved after the block, also when ps is null.
                pIdb = Read<int>("Betreuer", ps.GetValInt(cnt++), true);
                HinweisAm = Read<DateTime?>("HinweisAm", ps.GetValDateNull(cnt++));
            }
            // Verweise auf andere Objekte
            Betreuer = fm.GetItem<IPerson>(pIdb, true, false, false, true);
        }

        /// <summary>
        /// Aktuelle Daten in Datenbank speichern
        /// </summary>
        public override void DatenSpeichern(IFlueMa fm)
        {
            // The DB handle is always released in finally, even if an update throws.
            fm.GetDB();
            try
            {
                BeginUpdate(fm);
                Update("Name", Name);
                Update("BestellInfo", BestellInfo);
                Update("SollVorrat", SollVorrat);
                Update("PruefIntervall", PrüfIntervall);
                Update("PruefArt", PrüfArt);
                // The person object is passed; its conversion for storage happens in Update.
                Update("Betreuer", Betreuer);
                Update("HinweisAm", HinweisAm);
                EndUpdate();
            }
            finally
            {
                fm.ReleaseDB();
            }
        }

        /// <summary>
        /// Geladene daten in Objekt speichern
        /// </summary>
        /// <param name="o">Array Feldinhalte (je nach LoadFelder, aber mindestens: fm.*)</param>
        /// <param name="fm">FlüMA-Instanz</param>
        /// <param name="up">Wird true, wenn die Daten bei Laden verändert wurden (also in der DB neu geschrieben werden müssen)</param>
        /// <param name="idx">Zeiger in o, auf den ersten relevanten Eintrag</param>
        public override void WerteSpeichern(Object[] o, IFlueMa fm, ref bool up, out int idx)
        {   // interne id kann nicht geändert werden
            // Index 0 holds the id, which is never overwritten, so reading starts at 1.
            idx = 1;
            string hWert = o[idx++].GetString();
            // up becomes true once any field differs, telling the caller the row must be written
            // back.
            up |= !Utils.Tools.Gleich(Name, hWert);
            Name = hWert;
            hWert = o[idx++].GetString();
            up |= !Utils.Tools.Gleich(BestellInfo, hWert);
            BestellInfo = hWert;
            int? vWert = o[idx++].GetIntNull();
            up |= !Utils.Tools.Gleich(SollVorrat, vWert);
            SollVorrat = vWert;
            vWert = o[idx++].GetIntNull();
            up |= !Utils.Tools.Gleich(PrüfIntervall, vWert);
            PrüfIntervall = vWert;
            hWert = o[idx++].GetString();
            up |= !Utils.Tools.Gleich(PrüfArt, hWert);
            PrüfArt = hWert;
            // The person comes by name lookup, not by ID; NoNull keeps the lookup from getting
            // null.
            var bWert = fm.FindPerson(o[idx++].NoNull());
            // People are compared by reference.
            up |= bWert != Betreuer;
            Betreuer = bWert;
            DateTime? dhwert = o[idx++].GetDateNull();
            up |= !Utils.Tools.Gleich(HinweisAm, dhwert);
            HinweisAm = dhwert;
        }

        /// <summary>
        /// Geladen Daten aus Objekt in VK-Array schreiben
        /// </summary>
        /// <param name="row">VK-Array Daten</param>
        /// <param name="idx">Zeiger in row, auf den ersten relevanten Eintrag</param>
        /// <param name="fm">FlüMA-Instanz</param>
        public override void WerteLaden(Object[] row, IFlueMa fm, ref int idx)
        {
            // The order must match the column order the list view expects; it equals the load
            // field order without id.
            row[idx++] = Name;
            row[idx++] = BestellInfo;
            row[idx++] = SollVorrat;
            row[idx++] = PrüfIntervall;
            row[idx++] = PrüfArt;
            // Shows the person's name; no person gives null.
            row[idx++] = Betreuer?.NameVorname;
            row[idx++] = HinweisAm;
        }

        /// <summary>
        /// Platzhalter generieren
        /// </summary>
        /// <param name="prefix">Prefix für Platzhaltername sowie interne Benennung (Dictionary-Key), bei mehreren Verwendungen der selben Klasse zu vermeiden</param>
        /// <param name="Stichtag">Stichtag für die Daten</param>
        /// <param name="pIndex">Liste der im Dokument verwendeten Platzhalter für gezieltes Befüllen</param>
        /// <param name="fm">FlüMa-Instanz</param>
        /// <param name="dummies">Wenn true, werden Dummywerte für die Dokumenterstellung generiert</param>
        /// <returns>Generierte Platzhalter</returns>
        public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
        {
            var Platzhalter = new List<DruckPlatzhalter>();
            Platzhalter.Add(DruckPlatzhalter.Create(prefix + "Name", Name, DynBereiche.MaterialArt));
            Platzhalter.Add(DruckPlatzhalter.Create(prefix + "BestellInfo", BestellInfo, DynBereiche.MaterialArt));
            Platzhalter.Add(DruckPlatzhalter.Create(prefix + "SollVorrat", SollVorrat, DynBereiche.MaterialArt));
            Platzhalter.Add(DruckPlatzhalter.Create(prefix + "PrüfIntervall", PrüfIntervall, DynBereiche.MaterialArt));
            Platzhalter.Add(DruckPlatzhalter.Create(prefix + "PrüfArt", PrüfArt, DynBereiche.MaterialArt));
            // A blank person with ID 0 stands in when none is set, so the B_ placeholders always
            // exist.
            Platzhalter.AddRange((Betreuer ?? new TPerson(0)).GetPlatzhalter(fm, prefix + "B_", Stichtag, pIndex, dummies));
            Platzhalter.Add(DruckPlatzhalter.Create(prefix + "HinweisAm", HinweisAm, DynBereiche.MaterialArt));
            // Dynamic fields are added after the fixed ones, with the same prefix.
            AddDynPlatzhalter(fm, Platzhalter, prefix, pIndex, DynBereiche.MaterialArt);
            return FinalizePlatzhalter(Platzhalter);
        }
        #endregion
    }
}
