/*
 * Declares ITitel with a Titel text. It takes its date range, Bezeichnung and Fluechtling from
 * IVonBisBezeichnung.
 */
namespace flInterface
{
	public interface ITitel : IDBObjekt , IVonBisBezeichnung
	{
		
		string Titel
		{get;set;}

	}
}
