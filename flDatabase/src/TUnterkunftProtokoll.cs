using flInterface;
using System;
using DruckSystem;
using Utils;

namespace flDatabase
{
    /// <summary>
    /// Repräsentiert einen Eintrag im Hausarbeitsprotokoll
    /// </summary>
    public class TUnterkunftProtokoll : DBObjekt, IUnterkunftProtokoll
    {
        /// <summary>
        /// Die Unterkunft, mit der diese Arbeit verknüpft ist.
        /// </summary>
        public IUnterkunft Unterkunft
        {
            get;set;
        }

        /// <summary>
        /// Der kurze, einzeilige Titel 
        /// </summary>
        public string Titel
        {
            get;set;
        }

        /// <summary>
        /// Eine einzeilige Kategoriebezeichnung.
        /// </summary>
        public string Kategorie
        {
            get;set;
        }

        /// <summary>
        /// Freitextanmerkungen.
        /// </summary>
        public string Anmerkungen
        {
            get;set;
        }

        /// <summary>
        /// Der Zeitpunkt, wann das Protokoll erstellt wurde
        /// </summary>
        public DateTime? Erstellt
        {
            get;set;
        }

        /// <summary>
        /// Verfasser, kann die Person sein, die sich gerade einloggt.
        /// </summary>
        public IPerson Verfasser
        {
            get;set;
        }

        /// <summary>
        /// VerfasserName, falls einmal eine Person gelöscht wird.
        /// </summary>
        public string VerfasserName
        {
            get; set;
        }

        /// <summary>
        /// Falls auf true, ist dieses Element privat.
        /// </summary>
        public bool Privat
        {
            get; set;
        }

        /// <summary>
        /// Das Label dieses Eintrags.
        /// </summary>
        public string Label
        {
            get; set;
        }

        /// <summary>
        /// Konstruktor für aktiviertes Element.
        /// </summary>
        /// <param name="id"></param>
        public TUnterkunftProtokoll(int id)
        {
            this.id = id;
        }

        /// <summary>
        /// Standard-String Wiedergabe
        /// </summary>
        /// <returns>ein String</returns>
        public override string ToString()
        {
            return String.Format("UProtokoll: {0} / {1}", Unterkunft, Tools.Date2Str(Erstellt));
        }

        /// <summary>
        /// Liefert die Feldnamen für die Datenbankabfrage.
        /// </summary>
        /// <returns></returns>
        public override string GetLoadFields()
        {
            // This column order fixes the ofs sequence in Load. The notes column is
            // AnmerkungenText, which holds a value passed through GetBLOB.
            return "id,Unterkunft,Titel,Kategorie,AnmerkungenText,Erstellt,Verfasser,VerfasserName,privat,Label";
        }

        /// <summary>
        /// Lädt die Properties aus dem Abfrageergebnis.
        /// </summary>
        /// <param name="fm">Der aufrufende FluMaster</param>
        /// <param name="ps">Ergebnis der Datenbankabfrage</param>
        public override void Load(IFlueMa fm, DBTools.PreparedStatement ps)
        {
            int ofs;
            SetLoadMarker(fm);
            // umz and vrf stay 0 when ps is null, so Unterkunft and Verfasser are then looked up
            // with id 0.
            int umz = 0;
            int vrf = 0;
            if (ps != null)
            {
                ofs = 0;
                BeginRead();
                id = ps.GetValInt(ofs++);
                // Only the ids are read here. The shelter and author objects are resolved after
                // all columns are read.
                umz = Read("Unterkunft", ps.GetValInt(ofs++), true);
                Titel = Read("Titel", ps.GetValString(ofs++));
                Kategorie = Read("Kategorie", ps.GetValString(ofs++));
                // The column value goes through fm.GetBLOB before being stored as Anmerkungen. The
                // matching Update passes true as well.
                Anmerkungen = Read("AnmerkungenText", fm.GetBLOB(ps.GetValString(ofs++), true));
                Erstellt = Read("Erstellt", ps.GetValDate(ofs++));
                vrf = Read("Verfasser", ps.GetValInt(ofs++), true);
                VerfasserName = Read("VerfasserName", ps.GetValString(ofs++));
                // The column is named privat in GetLoadFields but read and written as Privat here.
                Privat = Read("Privat", ps.GetValBool(ofs++));
                Label = Read("Label", ps.GetValString(ofs++));
            }
            // These run even when ps is null, so both references are reset to the id 0 lookup.
            Unterkunft = fm.GetItem<TUnterkunft>(umz);
            Verfasser = fm.GetItem<TPerson>(vrf);
        }

        /// <summary>
        /// Aktualisiert is Datenbank.
        /// </summary>
        /// <param name="fm">Der aufrufende FluMaster</param>
        public override void DatenSpeichern(IFlueMa fm)
        {
            fm.GetDB();
            try
            {
                // Stores the author's name while the person is still linked, so the entry keeps a
                // readable author if the person is later deleted. A name that is already filled in
                // is never overwritten.
                if (string.IsNullOrWhiteSpace(VerfasserName) && Verfasser != null)
                    VerfasserName = Verfasser.NameVorname;
                BeginUpdate(fm);
                Update("Unterkunft", Unterkunft);
                Update("Titel", Titel);
                Update("Kategorie", Kategorie);
                Update("Erstellt", Erstellt);
                // The third argument true pairs with the true passed to GetBLOB in Load for the
                // same column.
                Update("AnmerkungenText", Anmerkungen, true);
                Update("Verfasser", Verfasser);
                Update("Privat", Privat);
                Update("VerfasserName", VerfasserName);
                Update("Label", Label);
                EndUpdate();
            }
            finally
            {
                fm.ReleaseDB();
            }
        }
    }
}
