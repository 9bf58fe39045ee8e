/*
 * Declares ISprache, which links a Fluechtling to one Sprache and a SelbstEinschaetzung text.
 */
namespace flInterface
{
	public interface ISprache : IDBObjekt
	{
		
		IFluechtling Fluechtling
		{get;set;}
		
		string Sprache
		{get;set;}
		
		string SelbstEinschaetzung
		{get;set;}

	}
}
