/*
 * Declares ITraeger with a name, an address and a zHd person. Its GetKurse has the same laufende
 * flag as IPerson.GetKurse.
 */
namespace flInterface
{
	public interface ITraeger : IDBObjekt
	{


		string Name
		{get;set;}

		string Strasse
		{get;set;}

		string PLZ
		{get;set;}

		string Ort
		{get;set;}

		IPerson zHd
		{get;set;}

		IKurs[] GetKurse(IFlueMa fm, bool laufende);
	}
}
