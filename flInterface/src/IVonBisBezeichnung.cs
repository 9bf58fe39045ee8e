/*
 * Combines IVonBis and IDBObjekt with a Bezeichnung text and a Fluechtling link. IStatus and
 * ITitel build on it.
 */
namespace flInterface
{
	public interface IVonBisBezeichnung : IVonBis , IDBObjekt
	{

		string Bezeichnung
		{ get; set; }

		IFluechtling Fluechtling
		{ get; set;}


	}
}
