/*
 * Declares IPruefung: a Fluechtling link, a nullable Datum, a Niveau text and an erfolgreich flag.
 */
using System;

namespace flInterface
{
	public interface IPruefung : IDBObjekt
	{
		
		IFluechtling Fluechtling
		{get;set;}
		
		DateTime? Datum
		{get;set;}
		
		string Niveau
		{get;set;}
		
		bool erfolgreich
		{get;set;}

	}
}
