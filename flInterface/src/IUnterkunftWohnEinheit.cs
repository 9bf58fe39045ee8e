/*
 * Declares IUnterkunftWohnEinheit inside an Unterkunft, with name, note, nullable area and Art. It
 * has four int counts and its rooms, each taken through an IFlueMa.
 */
namespace flInterface
{
	public interface IUnterkunftWohnEinheit : IDBObjekt
	{

		IUnterkunft Unterkunft
		{get;set;}
		string Name
		{get;set;}
		string Bemerkung
		{get;set;}
		double? GemFläche
		{get;set;}
		string Art
		{get;set;}
		int GetBelegung(IFlueMa fm);
		int FreieRäume(IFlueMa fm);
		int Vormerkungen(IFlueMa fm);
		int Verfuegbar(IFlueMa fm);
		IUnterkunftRaum[] GetRaeume(IFlueMa fm);

	}
}
