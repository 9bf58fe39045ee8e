using System;
using Utils;
using DBTools;


namespace flInterface
{
    /// <summary>
    /// Kostenträger, Geduldetenstatus leicht angepasst
    /// </summary>
    /// <remarks>
    /// Tabelle GEBTAB
    /// Name		Typ	Länge
    /// GBID		Indexer
    /// GBREFERENZ TinyInt
    /// GBGESTATTUNG VarChar 32	Bezeichnung
	/// GBVON		SmallDateTime	seit
	/// GBBIS		SmallDateTime	bis
    /// </remarks>
    public interface IKostenTraeger : IVonBisBezeichnung
    {
        /// <summary>
        /// Validity period is inherited from IVonBisBezeichnung; shares the GEBTAB layout with
        /// IGebStatus.
        /// </summary>
        String KostenTraeger {get;set;}

    }
}
