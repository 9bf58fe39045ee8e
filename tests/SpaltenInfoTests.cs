/*
 * Checks that every DynBereiche area gets its own block of column-setting EnvVal keys. For
 * Krankenscheine, each of the types 0, 2, 3 and 4 must also get its own block. The helper maps the
 * seven SP keys in SpSchlüssel through SpaltenInfo.ev for one area and type. The test then asserts
 * that the resulting keys are in range, consecutive, and never shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using flInterface;
using Xunit;

namespace Tests
{
	public class SpaltenInfoTests
	{
		private static readonly EnvVal[] SpSchlüssel = { EnvVal.SP_Sichtbar, EnvVal.SP_Breiten, EnvVal.SP_Tabelle, EnvVal.SP_Reihenfolge, EnvVal.SP_Rechte, EnvVal.SP_DatenSpalten, EnvVal.SP_Label };

		private static EnvVal[] Schlüssel(DynBereiche b, int typ)
		{
			// No constructor runs, so only bereich and Typ are set before ev is called.
			var si = (SpaltenInfo)FormatterServices.GetUninitializedObject(typeof(SpaltenInfo));
			si.bereich = b;
			si.Typ = typ;
			return SpSchlüssel.Select(si.ev).ToArray();
		}

		[Fact]
		public void JederBereichHatEigeneSpalteneinstellungen()
		{
			var belegt = new Dictionary<EnvVal, string>();
			// Distinct drops repeated values that enum aliases would yield.
			var bereiche = Enum.GetValues(typeof(DynBereiche)).Cast<DynBereiche>().Distinct()
				.Where(b => b != DynBereiche.Keiner);
			foreach (var b in bereiche)
				foreach (int typ in b == DynBereiche.Krankenscheine ? new[] { 0, 2, 3, 4 } : new[] { 0 })
				{
					var k = Schlüssel(b, typ);
					for (int i = 0; i < k.Length; i++)
					{
						Assert.True(k[i] > EnvVal.SP_Vor_Dummy && k[i] < EnvVal.SP_Nach_Dummy || k[i] >= EnvVal.SUPR_Sichtbar && k[i] <= EnvVal.SDBK_Label, $"{b}/{typ}: {k[i]}");
						// Keys must follow SpSchlüssel order without gaps: the fourth key, for
						// SP_Reihenfolge, must sit at the first key plus 3.
						Assert.Equal(i, (int)k[i] - (int)Schlüssel(b, typ)[0]);
						// belegt remembers which area and type claimed each key, so an overlap
						// fails naming both owners.
						Assert.False(belegt.TryGetValue(k[i], out string anderer), $"{b}/{typ} und {anderer} teilen {k[i]}");
						belegt[k[i]] = $"{b}/{typ}";
					}
				}
		}
	}
}
