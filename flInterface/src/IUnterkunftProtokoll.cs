/*
 * Declares IUnterkunftProtokoll, which adds only an Unterkunft reference to IAnmerkung and
 * IDBLabelObject.
 */
namespace flInterface
{
	public interface IUnterkunftProtokoll : IAnmerkung, IDBLabelObject
	{
		IUnterkunft Unterkunft
		{ get; set; }
	}
}
