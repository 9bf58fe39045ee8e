/*
 * Declares IZusatzAttribut: Platzhalter and Property texts, an AttributBereich, and Dokumente and
 * Ordner flags.
 */
namespace flInterface
{
	public interface IZusatzAttribut : IDBObjekt
	{
		string Platzhalter
		{get;set;}
		
		string Property
		{get;set;}

		AttributBereich Bereich
		{get;set;}

		bool Dokumente
		{get;set;}

		bool Ordner
		{get;set;}

	}
}
