using System;
using Utils;
using DBTools;

namespace flInterface
{
    /// <summary>
    /// Dokumentenmanagement. Dokument zu Familie,Unterkunft,...
    /// </summary>
    /// <remarks>
    /// 
    /// Tabelle: ZUSATZTAB
    /// CDKEY      VarChar 25
    /// CDKATEGORIE VarChar 48
	/// CDTITEL	VarChar 128
	/// CDDATUM	SmallDateTime
	/// CDERSTELLER	VarChat 96
	/// CDNAME	VarChat 96
	/// CDDATEN	Image
    /// U_DBLABEL  VarChar 16 (SYSPARRAREAEND)
    /// NOTES      VarChar 15   -- Grössenbegrenzung in der Tabelle
    /// </remarks>
    public interface IDokument : IDBLabelObject
	{
		/// <summary>
		/// A document can reference several owner kinds; any of these references may be unset when
		/// the document belongs elsewhere.
		/// </summary>
		IFluechtling 		Fluechtling {get;set;}
		IUnterkunft 		Unterkunft {get;set;}
		IKrankenschein	Krankenschein {get;set;}
		IGespraech		    Gespräch {get;set;}
		IArbeit 		    Arbeit {get;set;}
		IAntrag 		    Antrag {get;set;}
		IWiderspruch 	Widerspruch {get;set;}
		IFluechtlingKurs	FKurs {get;set;}
		IUnterkunftVertrag	Vertrag {get;set;}
		
		/// <summary>
		/// Guid identifies the document row; the table column CDKEY allows 25 characters.
		/// </summary>
		String Guid {get;set;}			    // S
		String Kategorie {get;set;}	    // S
		String Titel {get;set;}			    // S
		/// <summary>
		/// Stored as SmallDateTime, so seconds are lost and the range is narrower than DateTime.
		/// </summary>
		DateTime Datum {get;set;}		    // SD
		String Ersteller {get;set;}		  // S
		IPerson	ErstellerRef {get;set;} //1
		String DateiName {get;set;}		  // S
		/// <summary>
		/// Write-only: the bytes are read back through LoadDaten with a database connection rather
		/// than through a getter.
		/// </summary>
		Byte[] Daten {set;}		          // SB
		/// <summary>
		/// Reads the stored content via the given IFlueMa connection.
		/// </summary>
		byte[] LoadDaten(IFlueMa mf);

        /// <summary>
        /// Verweis herstellen
        /// </summary>
        /// <param name="o">Objekt (Klasse)</param>
        void AddOwner(IFlueMa fm, IDokumentEigentümer o);
		/// <summary>
		/// Number of owners this document is currently assigned to.
		/// </summary>
		int CountOwner();
        /// <summary>
        /// Abfrage ob dieses Dokument einem Eigentümer zugeordnet wurde
        /// </summary>
        /// <param name="o">Eigentümer</param>
        /// <returns>Zugeordnet?</returns>
        bool HatOwner(IDokumentEigentümer o);
    }
}
