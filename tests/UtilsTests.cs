/*
 * Tests for license parsing, bit sets, date-range intersection, team-teaching SQL rewriting and
 * INI parsing. Most cases build an object from a string and compare what it reports back. The
 * license cases go through one helper that assembles the pipe-separated license text.
 */
using System;
using Utils;
using Xunit;

namespace Tests
{
	public class LicCheckTests
	{
		/// <summary>
		/// The text holds user, PLZOrt, program, license type and end date, each followed by a
		/// pipe; the program defaults to Aeneas.
		/// </summary>
		private static LicCheck Lizenz(string art, string bis, string prg = "Aeneas")
		{
			var lc = new LicCheck();
			lc.LoadString($"Anwender|12345 Ort|{prg}|{art}|{bis}|");
			return lc;
		}

		[Fact]
		public void ProbeversionIstLeereOderProbeLizenzart()
		{
			Assert.True(Lizenz("", "").IstProbeversion());
			Assert.True(Lizenz("Probeversion", "").IstProbeversion());
			Assert.False(Lizenz("Vollversion", "").IstProbeversion());
		}

		[Fact]
		public void UnbefristeteAeneasLizenzLäuftNurAlsProbeversion()
		{
			Assert.False(Lizenz("", "").Abgelaufen());
			// With Aeneas, a Vollversion marked unbegrenzt counts as expired. The same license
			// type for another program does not.
			Assert.True(Lizenz("Vollversion", "unbegrenzt").Abgelaufen());
			Assert.False(Lizenz("Vollversion", "", "AnderesProgramm").Abgelaufen());
			Assert.False(Lizenz("", "").Unbefristet());
		}

		[Fact]
		public void DatumBegrenztDieLaufzeit()
		{
			string gestern = DateTime.Today.AddDays(-1).ToString("dd.MM.yyyy");
			string inZehnTagen = DateTime.Today.AddDays(10).ToString("dd.MM.yyyy");
			Assert.True(Lizenz("Vollversion", gestern).Abgelaufen());
			Assert.False(Lizenz("Vollversion", inZehnTagen).Abgelaufen());
			// Ten days from today yields a remaining term of 10.
			Assert.Equal(10, Lizenz("Vollversion", inZehnTagen).RestLaufzeit());
		}

		[Fact]
		public void OhneGültigenSchlüsselKeineLizenz()
		{
			var lc = Lizenz("Vollversion", "unbegrenzt");
			// Neither a code shaped like a key nor a free string is accepted.
			lc.LizenzCode = "12345678-9ABCDEF0";
			Assert.False(lc.CheckKey());
			lc.LizenzCode = "kein-schlüssel-format";
			Assert.False(lc.CheckKey());
		}

		[Fact]
		public void LizenzTextBleibtBeimLesenUndSchreibenErhalten()
		{
			var lc = Lizenz("Probeversion", "31.12.2030");
			var kopie = new LicCheck();
			// Feeding GetString into a fresh object must restore type, end date and PLZOrt.
			kopie.LoadString(lc.GetString());
			Assert.Equal("Probeversion", kopie.LizenzArt);
			Assert.Equal("31.12.2030", kopie.GueltigBis);
			Assert.Equal("12345 Ort", kopie.PLZOrt);
		}
	}

	public class BitFeldTests
	{
		[Fact]
		public void FromStringMeldetUngültigeUndBereichsfremdeWerte()
		{
			var b = new BitFeld();
			Assert.True(b.FromString("3,1,2"));
			Assert.Equal("1,2,3", b.ToString());
			// The call returns false because of x and 40, yet the valid 1 is still kept.
			Assert.False(b.FromString("1,x,40", 0, 0, 31));
			Assert.Equal("1", b.ToString());
			// Only bit 1 set gives the integer 2.
			Assert.Equal(2, new BitFeld("1").ToInt());
		}

		[Fact]
		public void SetRangeSetztUndLöschtEinenBereich()
		{
			var b = new BitFeld();
			b.SetRange(1, 4, true);
			b.SetRange(2, 3, false);
			Assert.Equal("1,4", b.ToString());
			// With these arguments the output is shifted by one, so bits 1 and 4 print as 2,5.
			Assert.Equal("2,5", b.ToString(1, 10));
		}
	}

	public class DatumBereichTests
	{
		[Fact]
		public void SchnittReichtVomSpäterenAnfangZumFrüherenEnde()
		{
			var januar = new DatumBereich(new DateTime(2024, 1, 1), new DateTime(2024, 1, 31));
			var schnitt = januar.Schnitt(new DatumBereich(new DateTime(2024, 1, 10), new DateTime(2024, 2, 15)));
			Assert.Equal(new DateTime(2024, 1, 10), schnitt.Von);
			Assert.Equal(new DateTime(2024, 1, 31), schnitt.Bis);
			// A range with both ends null leaves the other range's end unchanged, whichever side
			// it is on.
			Assert.Equal(new DateTime(2024, 1, 31), januar.Schnitt(new DatumBereich(null, null)).Bis);
			Assert.Equal(new DateTime(2024, 1, 31), new DatumBereich(null, null).Schnitt(januar).Bis);
		}
	}

	public class TorbetroTests
	{
		[Fact]
		public void TeamTeachingSqlBehältTrennerWerteUndSpalten()
		{
			Assert.Equal("CONCAT (u.LehrerKuerzel, (',' || u.TT_LehrerKuerzel)) AS LehrerKuerzel", GemeinsameMethoden.Torbetro.TeamTeaching.GetLehrerKuerzelCombo("u"));
			Assert.Equal("u.TT_Lehrerkuerzel = 'ABC'", GemeinsameMethoden.Torbetro.TeamTeaching.ReplaceKuerzel("u.LehrerKuerzel = 'ABC'"));
			var union = new GemeinsameMethoden.Torbetro.TeamTeaching.UnionSQL { Select = "SELECT k.Name,k.LehrerKuerzel", FromWhere = "FROM Kurse k" };
			// The select list loses its k. alias and the query is wrapped in a subquery.
			Assert.StartsWith(" SELECT Name,LehrerKuerzel  FROM (", union.BuildSQL());
		}
	}

	public class IniFileTests
	{
		[Fact]
		public void AbschnitteWerteUndLeereWerte()
		{
			// Lines before any section go to Default, a repeated [Druck] adds to the same section,
			// and the ; line is not read as an entry.
			var ini = new IniFile(new System.IO.StringReader("frei=1\n[Druck]\nSchrift=Arial\n; Kommentar\n[Druck]\nGröße=12\n"));
			Assert.Equal("1", ini.GetEntry("Default", "frei"));
			Assert.Equal("Arial", ini.GetEntry("Druck", "Schrift"));
			Assert.Equal(12, ini.GetEntryInt("Druck", "Größe"));
			// A value of only whitespace reads back as null.
			ini.SetEntry("Druck", "Schrift", " ");
			Assert.Null(ini.GetEntry("Druck", "Schrift"));
			Assert.False(ini.RemoveEntry("Fehlt", "x"));
			// Spaces around the section name and around = are trimmed, but spaces inside names
			// stay.
			ini = new IniFile(new System.IO.StringReader("[ Farben ]\nRand Farbe = Blau\n"));
			Assert.Equal("Blau", ini.GetEntry("Farben", "Rand Farbe"));
		}
	}
}
