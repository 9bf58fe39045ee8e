#region using


#endregion

namespace flInterface
{
	/// <summary>
	/// Zero is Keiner, so an unset or default-initialised value means no reconciliation mode.
	/// </summary>
	public enum AbgleichModus
	{
		Keiner = 0,
		Überschreiben,
		Beibehalten,
		/// <summary>vorhandene Datensätze ändern, keine neuen anlegen</summary>
		Abgleich,
		/// <summary>vorhandene Datensätze ändern, fehlende neu anlegen</summary>
		AbgleichUndNeu,
		/// <summary>Abgleich über Name und Vorname, fehlende neu anlegen</summary>
		NameVorname,
		/// <summary>Abgleich über den Wert des Abgleichfeldes, fehlende neu anlegen</summary>
		WertFeldvergleich,
	}
}
