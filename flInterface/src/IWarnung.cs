/*
 * Declares IWarnung for a Fluechtling and an IFluechtlingKurs, with Rauswurf and Erledigt flags
 * and answer text. Datum and AntwortDatum are non-nullable DateTime, unlike Datum in IPruefung, so
 * they can never be null. AntwortSpeichern returns a string.
 */
using System;

namespace flInterface
{
	public interface IWarnung : IDBObjekt
	{
		
		IFluechtling Fluechtling
		{get;set;}
		
		IFluechtlingKurs Kurs
		{get;set;}
		
		DateTime Datum
		{get;set;}
		
		bool Rauswurf
		{get;set;}
		
		bool Erledigt
		{get;set;}
		
		string Anmerkung
		{get;set;}
		
		string Antwort
		{get;set;}
		
		DateTime AntwortDatum
		{get;set;}

		string AntwortSpeichern(IFlueMa fm, string Antwort, bool abbrechen, bool WarteListe);
	}
}
