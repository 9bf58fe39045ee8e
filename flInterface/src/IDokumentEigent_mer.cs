using System;
using Utils;
using DBTools;

namespace flInterface
{
    /// <summary>
    ///     Stellt eine Basisschnittstelle für alle Elemente dar,
    /// die DokumentManagement nutzen (Familie, Unterkunft, ...)
    /// </summary>
    public interface IDokumentEigentümer : IDBObjekt
    {
        /// <summary>
        /// With familie true, documents of the whole family are included; each null filter argument
        /// leaves that criterion out of the query.
        /// </summary>
        IDokument[] GetDokumente(IFlueMa fm, bool familie=false,
            String kategorie=null, DateTime? dtVon=null,
            DateTime? dtBis=null, String ersteller=null,
            String Titel = null);

        /// <summary>
        /// Cheaper existence check than fetching the array through GetDokumente.
        /// </summary>
        bool HatDokumente(IFlueMa fm);

        /// <summary>
        /// Für die Tabellenpflege ein sprechendes Feld
        /// </summary>
        /// <value>FamilienKennung oder vergleichbar</value>
        /// <remarks>
        /// Wird von IDokument.Eigentümer verwendet
        /// </remarks>
        String RefLabel { get; }

        /// <summary>
        /// Name of the field through which documents reference this owner kind.
        /// </summary>
        String OwnerFeld { get; }
    }
}
