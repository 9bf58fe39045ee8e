/*
 * Declares IWert: an int WListe, a Wert and Schluessel text, and Favorit and Sichtbar flags.
 */
namespace flInterface
{
	public interface IWert : IDBObjekt
	{
		
		int WListe
		{get;set;}
		
		string Wert
		{get;set;}
		
		string Schluessel
		{get;set;}
		
		bool Favorit
		{get;set;}

		bool Sichtbar
		{ get; set; }

	}
}
