using System;
using Utils;
using DBTools;

namespace flInterface
{
    /// <summary>
    /// Geduldetenstatus
    /// </summary>
    /// <remarks>
    /// Tabelle GEBTAB
    /// Name		Typ	Länge
    /// GBID		Indexer
    /// GBREFERENZ Int
    /// GBGESTATTUNG VarChar 32	Bezeichnung
	/// GBVON		SmallDateTime	seit
	/// GBBIS		SmallDateTime	bis
    /// </remarks>
    public interface IGebStatus : IVonBisBezeichnung
    {

        /// <summary>
        /// Entry with a validity period inherited from IVonBisBezeichnung; the GBGESTATTUNG column
        /// allows 32 characters.
        /// </summary>
        String GebStatus {get;set;}

    }
}
