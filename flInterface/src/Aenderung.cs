/*
 * Holds one change: a field name with its old and new value, all as strings.
 */
namespace flInterface
{
	public struct Aenderung
	{
	    public string FeldName;
		public string AlterWert;
		public string NeuerWert;
	}
}
