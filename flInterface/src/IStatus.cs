/*
 * Declares IStatus with a Status text. It takes its date range, Bezeichnung and Fluechtling from
 * IVonBisBezeichnung.
 */
namespace flInterface
{
	public interface IStatus : IDBObjekt, IVonBisBezeichnung
	{

		string Status
		{get;set;}
	}
}
