using DBTools;
using flInterface;
using Utils;
using System.Collections.Generic;
using System;

namespace flDatabase
{
    /// <summary>
    /// Ein Materiallager, Abgabestelle für Materialien
    /// </summary>
    public class TMaterialLager : DBObjekt, IMaterialLager
    {
        /// <summary>
        /// Name der Materialquelle
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Quelladresse
        /// </summary>
        public string Strasse { get; set; }
        /// <summary>
        /// Quell-PLZ
        /// </summary>
        public string PLZ { get; set; }
        /// <summary>
        /// Quell-Ort
        /// </summary>
        public string Ort { get; set; }
        /// <summary>
        /// Anmerkungen
        /// </summary>
        public string Anmerkungen { get; set; }

        /// <summary>
        /// Leerer Konstruktor
        /// </summary>
        /// <param name="id">Interne ID</param>
        public TMaterialLager(int id)
        {
            // Only the ID is set; the other values come from Load or WerteSpeichern.
            this.id = id;
        }

        /// <summary>
        /// Klartext
        /// </summary>
        public override string ToString()
        {
            return $"MaterialLager: {Name}";
        }

        #region dbo

        /// <summary>
        /// Felder, die zum Laden benötigt werden
        /// </summary>
        public override string GetLoadFields()
        {
            // The order must match the read order in Load and the index order in WerteSpeichern;
            // id comes first.
            return "id,Name,Strasse,PLZ,Ort,Anmerkungen";
        }

        /// <summary>
        /// Daten aus einem Preparedstatement mit fm.*-Felder(...) holen
        /// </summary>
        /// <param name="ps">Ergebnissatz</param>
        /// <param name="fm">FlüMa-Instanz</param>
        public override void Load(IFlueMa fm, PreparedStatement ps)
        {
            // With ps null only the load marker is set and the fields keep their values.
            SetLoadMarker(fm);

            if (ps != null)
            {   // Felder aus Laden
                int cnt = 0;
                BeginRead();
                // cnt follows the column order of GetLoadFields; both must change together.
                id = ps.GetValInt(cnt++);
                Name = Read<string>("Name", ps.GetValString(cnt++));
                Strasse = Read<string>("Strasse", ps.GetValString(cnt++));
                PLZ = Read<string>("PLZ", ps.GetValString(cnt++));
                Ort = Read<string>("Ort", ps.GetValString(cnt++));
                Anmerkungen = Read<string>("Anmerkungen", ps.GetValString(cnt++));
            }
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
                Update("Strasse", Strasse);
                Update("PLZ", PLZ);
                Update("Ort", Ort);
                Update("Anmerkungen", Anmerkungen);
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
            // up becomes true once any field differs, telling the caller to save the row again.
            up |= !Utils.Tools.Gleich(Name, hWert);
            Name = hWert;
            hWert = o[idx++].GetString();
            up |= !Utils.Tools.Gleich(Strasse, hWert);
            Strasse = hWert;
            hWert = o[idx++].GetString();
            up |= !Utils.Tools.Gleich(PLZ, hWert);
            PLZ = hWert;
            hWert = o[idx++].GetString();
            up |= !Utils.Tools.Gleich(Ort, hWert);
            Ort = hWert;
            hWert = o[idx++].GetString();
            up |= !Utils.Tools.Gleich(Anmerkungen, hWert);
            Anmerkungen = hWert;
        }

        /// <summary>
        /// Geladen Daten aus Objekt in VK-Array schreiben
        /// </summary>
        /// <param name="row">VK-Array Daten</param>
        /// <param name="idx">Zeiger in row, auf den ersten relevanten Eintrag</param>
        /// <param name="fm">FlüMA-Instanz</param>
        public override void WerteLaden(Object[] row, IFlueMa fm, ref int idx)
        {
            // The order must match the list view columns; it equals the load field order without
            // id.
            row[idx++] = Name;
            row[idx++] = Strasse;
            row[idx++] = PLZ;
            row[idx++] = Ort;
            row[idx++] = Anmerkungen;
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
            Platzhalter.Add(DruckPlatzhalter.Create(prefix + "Name", Name, DynBereiche.MaterialLager));
            Platzhalter.Add(DruckPlatzhalter.Create(prefix + "Strasse", Strasse, DynBereiche.MaterialLager));
            Platzhalter.Add(DruckPlatzhalter.Create(prefix + "PLZ", PLZ, DynBereiche.MaterialLager));
            Platzhalter.Add(DruckPlatzhalter.Create(prefix + "Ort", Ort, DynBereiche.MaterialLager));
            Platzhalter.Add(DruckPlatzhalter.Create(prefix + "Anmerkungen", Anmerkungen, DynBereiche.MaterialLager));
            // Dynamic fields are added after the fixed ones, with the same prefix.
            AddDynPlatzhalter(fm, Platzhalter, prefix, pIndex, DynBereiche.MaterialLager);
            return FinalizePlatzhalter(Platzhalter);
        }
        #endregion
    }
}
