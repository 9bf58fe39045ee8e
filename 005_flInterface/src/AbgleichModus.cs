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
	}
}
