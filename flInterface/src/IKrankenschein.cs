using System;
using Utils;
using DBTools;

namespace flInterface
{
    /// <summary>
    /// Krankenschein
    /// </summary>
    /// <remarks>
    /// Tabelle KRANKENSCHEINTAB
    /// KSID                Indexer
    /// KSFLID              SmallInt    Flüchtlings Index
	/// KSDATUM             SmallDateTime   Ausstellungsdatum
	/// KSBETREUER          VarChar     128     Ausstellende
	/// KSKATEGORIE         VarChar     48      Kategorie
	/// KSTYP               TinyInt     0-normal, 1-Verlängerung, 2-N.Kategorie, 3-Fallpauschale
    /// </remarks>
    public interface IKrankenschein : IDokumentEigentümer
    {
        /// <summary>
        /// A sick certificate belongs to one refugee.
        /// </summary>
        IFluechtling Fluechtling { get; set; }

        /// <summary>
        /// Issuing person.
        /// </summary>
        IPerson Sachbearbeiter { get; set; }

        /// <summary>
        /// Issue date; null when it is not known.
        /// </summary>
        DateTime? Datum { get; set; }
        
        /// <summary>
        /// KSKATEGORIE allows 48 characters.
        /// </summary>
        String Kategorie { get; set; }
        
        /// <summary>
        /// KSTYP: 0 normal, 1 extension, 2 new category, 3 flat rate; null means unset.
        /// </summary>
        Int32? Typ { get; set;}
    }
}
