/*
 * Declares IUnterkunftZähler, tied to an Unterkunft and a WohnEinheit, with Art, Nummer, a
 * Versorger flag and a Hinweis. Its IZählerStand readings come back either as an array or as a
 * single value.
 */
namespace flInterface
{
	public interface IUnterkunftZähler : IDBObjekt
	{

		IUnterkunft Unterkunft
		{get;set;}
		
		IUnterkunftWohnEinheit WohnEinheit
		{get;set;}
		
		string Art
		{get;set;}
		
		string Nummer
		{get;set;}
		
		bool Versorger
		{get;set;}
		
		string Hinweis
		{get;set;}

		IZählerStand[] GetZählerStände(IFlueMa fm);

		IZählerStand GetZählerStand(IFlueMa fm);

	}
}
