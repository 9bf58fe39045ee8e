/*
 * Declares IUnterbringung, linking a Fluechtling to an Unterkunft, a Raum and a nullable bed
 * number. DatumVon and DatumBis come from IVonBis, and it adds two read-only address strings.
 */
namespace flInterface
{
	public interface IUnterbringung : IDBObjekt, IVonBis
	{
		
		IFluechtling Fluechtling
		{get;set;}
		
		IUnterkunft Unterkunft
		{get;set;}
		
		IUnterkunftRaum Raum
		{get;set;}
		
		string Anmerkung
		{get;set;}
		
		int? Bett
		{get;set;}

		string Anschrift
		{
			get;
		}

		string AnschriftMitRaum
		{
			get;
		}
	}
}
