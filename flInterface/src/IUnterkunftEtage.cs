/*
 * Declares IUnterkunftEtage. Its image bytes are read and written through an IFlueMa, but
 * HatBildDaten takes no arguments.
 */
namespace flInterface
{
	public interface IUnterkunftEtage : IDBObjekt
	{
		IUnterkunft Unterkunft
		{get;set;}
		
		string Name
		{get;set;}
		
		byte[] GetBildDaten(IFlueMa fm);
		void SetBildDaten(IFlueMa fm,byte[] bd);
		bool HatBildDaten();

		IUnterkunftRaum[] GetRäume(IFlueMa fm);
	}
}
