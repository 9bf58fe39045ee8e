/*
 * Declares one IZählerStand reading of an IUnterkunftZähler, with entry time, date, nullable
 * Stand, a read-only nullable Differenz and the Ableser name.
 */
using System;

namespace flInterface
{


	public interface IZählerStand : IDBObjekt
	{
		
		IUnterkunftZähler Zaehler
		{get;set;}
		
		DateTime? EingabeZeit
		{get;set;}
		
		DateTime? Datum
		{get;set;}
		
		double? Stand
		{get;set;}

		double? Differenz
		{
			get;
		}

		string Ableser
		{get;set;}

	}
}
