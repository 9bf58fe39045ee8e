/*
 * Declares the ImportBereich enum, the ImportProgress callback with current and total counts, and
 * IWerteListe. IWerteListe is a named list with an int Bereich that adds, removes and looks up
 * IWert entries by value or key through an IFlueMa.
 */
namespace flInterface
{
	/// <summary>
	/// Flüchtling and Unterkunft are aliases with the same values as Flüchtlinge (1) and
	/// Unterkünfte (2). A switch therefore cannot list an alias and its partner as separate cases.
	/// </summary>
	public enum ImportBereich
	{
		Flüchtlinge = 1,
		Unterkünfte = 2,
		Flüchtling = Flüchtlinge,
		Unterkunft = Unterkünfte
	}

	public delegate void ImportProgress(int cur, int total);

	public interface IWerteListe : IDBObjekt
	{
		int Bereich
		{get;set;}
		
		string Name
		{get;set;}

		IWert[] GetWerte(IFlueMa fm);
		/// <summary>
		/// Only Wert is required. Favorit, sichtbar and forceSichtbar default to false, and
		/// Schluessel defaults to null.
		/// </summary>
		IWert AddWert(IFlueMa fm, string Wert, bool Favorit = false, bool sichtbar=false, string Schluessel = null, bool forceSichtbar = false);
		void RemoveWert(IFlueMa fm, string Wert);
		void AddWerte(IFlueMa fm, params string[] werte);
		string ExpandSchluessel(IFlueMa fm, string schluessel);
		string GetSchluessel(IFlueMa fm, string Wert);
		string GetWert(IFlueMa fm, string Schlüssel);

		bool GetSichtbar(IFlueMa fm, string WertOderSchlüssel);

		void Reload(IFlueMa fm);
	}
}
