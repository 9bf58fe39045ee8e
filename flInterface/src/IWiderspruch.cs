/*
 * Declares IWiderspruch for a Fluechtling, with a Sachbearbeiter person, a nullable Datum and a
 * Kategorie text.
 */
using System;

namespace flInterface
{
	public interface IWiderspruch : IDokumentEigentümer , IDBObjekt
	{
		
		IFluechtling Fluechtling
		{get;set;}

		IPerson Sachbearbeiter
		{get;set;}
		
		DateTime? Datum
		{get;set;}
		
		string Kategorie
		{get;set;}

	}
}
