/*
 * Declares the link between an IPerson and an IUnterkunft, with a Rolle text and a Nachrichten
 * flag.
 */
namespace flInterface
{
	public interface IUnterkunftPerson : IDBObjekt
	{
		
		IPerson Person
		{get;set;}
		
		IUnterkunft Unterkunft
		{get;set;}
		
		string Rolle
		{get;set;}
		
		bool Nachrichten
		{get;set;}

	}
}
