/*
 * Holds a date range whose ends are optional, where a null end leaves that side open. Enthält
 * tests a date against both ends through Tools.DatumCompare, and Schnitt builds the overlap of two
 * ranges.
 */
using System;

namespace Utils
{
	public class DatumBereich
	{
		public DateTime? Von;

		public DateTime? Bis;

		public DatumBereich(DateTime? von, DateTime? bis)
		{
			Von = von;
			Bis = bis;
		}

		public bool Enthält(DateTime dt)
		{
			// A date that compares equal to an end counts as inside.
			if (Von.HasValue && Tools.DatumCompare(Von, dt) > 0)
			{
				return false;
			}
			if (Bis.HasValue && Tools.DatumCompare(Bis, dt) < 0)
			{
				return false;
			}
			return true;
		}

		public DatumBereich Schnitt(DatumBereich b2)
		{
			DateTime? von = ((Tools.DatumCompare(Von, b2.Von) > 0) ? Von : b2.Von);
			// If b2.Bis is null, this range's Bis is kept. If only this Bis is null, b2.Bis is
			// taken. Otherwise the earlier of the two is used. When the ranges do not overlap, the
			// result can start after it ends.
			DateTime? bis = ((!b2.Bis.HasValue || Bis.HasValue && Tools.DatumCompare(Bis, b2.Bis) < 0) ? Bis : b2.Bis);
			return new DatumBereich(von, bis);
		}
	}
}
