#region using


#endregion

namespace flInterface
{
	/// <summary>
	/// Enumeration für die Optionen beim Export für die ausgehende Debitor-Kennung
	/// </summary>
	public enum DebitorOption
	{
		/// <summary>
		/// Implicit values from 0: Vorrat 0, Fortlaufend 1, KennNummer 2, Keine 3. Reordering
		/// changes these numbers.
		/// </summary>
		Vorrat,		// Verwendung einer bestimmten Anzahl von Kennungen von einem Server
		Fortlaufend,	// Verwendung aller verfügbaren Kennungen, von einem bestimmten Server beginnend
		KennNummer,	// Verwendung von Kennung und Nummer aus den Formulareinstellungen
		Keine,		// Verwendung keiner Kennung
	}
}
