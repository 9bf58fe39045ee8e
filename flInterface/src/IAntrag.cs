using System;

namespace flInterface
{
    /// <summary>
    /// Request tied to a refugee, a lodging, a caretaker, a handler and an optional conversation,
    /// with support for attached documents.
    /// </summary>
    public interface IAntrag : IDBObjekt, IDokumentEigentümer
    {
        string Titel { get; set; }
        string Anmerkungen { get; set; }
        string Antwort { get; set; }

        IFluechtling Fluechtling { get; set; }
        IUnterkunft Unterkunft { get; set; }
        IPerson Betreuer { get; set; }
        IPerson Bearbeiter { get; set; }
        IGespraech Gespraech { get; set; }

        /// <summary>
        /// All three dates are nullable, so an unset date is null rather than a default DateTime.
        /// </summary>
        DateTime? Erstellt { get; set; }
        DateTime? Bearbeitet { get; set; }
        DateTime? Wiedervorlage { get; set; }

        bool Archiviert { get; set; }
        bool Privat { get; set; }
        bool InBearbeitung { get; set; }

        /// <summary>
        /// Braucht aktuellen Sessionzustand wg Logik
        /// </summary>
        bool KannAendern(IFlueMa fm, IPerson p);

        /// <summary>
        /// Holt die Historie des aktuellen Antrags
        /// </summary>
        IAntragHistorie[] GetHistorie(IFlueMa fm);

        /// <summary>
        /// Setzen der Antwort, Status wird auf erledigt gesetzt
        /// </summary>
        bool Bearbeitung(IFlueMa fm, string Antwort, IPerson p);

        /// <summary>
        /// Markiert den Antrag in Bearbeitung und informiert über den Status
        /// </summary>
        bool Zwischenschritt(IFlueMa fm, string hinweis, DateTime? wiedervorlage, IPerson bearbeitungDurch, IPerson weiterAn);

        bool NachrichtSenden(IFlueMa fm, IPerson empfaenger, string template);

        string PrintHistorie(IFlueMa fm);

        string PrintEintrag(IFlueMa fm);

        string GetOwnerName();
    }
}
