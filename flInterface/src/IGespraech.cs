using Utils;
using DBTools;

namespace flInterface
{
    /// <summary>
    /// Ein Gespräch mit einem Flüchtling,...
    /// </summary>
    /// <remarks>
    /// Tabelle GESPRAECHTAB
    /// Name      Typ     Länge
    /// GID	    Indexer
	/// GFLID	    SmallInt	Flüchtlingsindex
	/// GDATUM	    SmallDateTime	Datum
	/// GBETREUER	VarChar	96	beteiligte Betreuerin
	/// GBETREFF	VarChar	128	Betreff
	/// GANMERKUNG	Memo 		Vertraulicher Anmerkungsteil
	/// GWIRKUNG	Memo 		Rechtlich relevanter Bereich (kann auf Sichtbarkeit gesetzt werden)
	/// GSICHTBAR	TinyInt		sichtbar im Sammelausdruck
	/// GMITFAMILIE	TinyInt		für die Familie relevant
	/// GERSTELLER	VarChar	32	Ersteller des Eintrag
    /// 
    /// NOTES F1
    /// Dokumentenmanagement. Telefonat, Termine
    /// Gespraech wird auf der Tabelle Zusatzattribut instanziert,
    /// falls ein Dok (Dokument) keinen Fluechtling hat.
    /// GBETREUER -- ist Obsolte in f2
    /// Alle LONG's sind konvertiert zu Memo (Bug)
    /// </remarks>
    public interface IGespraech : IDokumentEigentümer, IAnmerkung, IDBLabelObject
	{
		/// <summary>
		/// A conversation can concern several refugees.
		/// </summary>
		IFluechtling[] Fluechtlinge {get;set;}

		/// <summary>
		/// Read-only text of the refugees' names.
		/// </summary>
		string FlüchtlingeNamen { get; }
	}
}
