/*
 * Static switches, false by default, that other code sets and reads.
 */
namespace Utils
{
	public static class NeuesDesign 
	{
		public static bool AllgAnpassungen;
		public static bool OgsAnpassungen;
		public static bool TpAnpassungen;
		public static bool TvVariableSelektionsfarbe;
	}
}
