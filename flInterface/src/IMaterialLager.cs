/*
 * Declares IMaterialLager: a name, an address split into Strasse, PLZ and Ort, and free-text
 * Anmerkungen.
 */
namespace flInterface
{
	public interface IMaterialLager : IDBObjekt
	{
		
		string Name
		{get;set;}
		
		string Strasse
		{get;set;}
		
		string PLZ
		{get;set;}
		
		string Ort
		{get;set;}
		
		string Anmerkungen
		{get;set;}

	}
}
