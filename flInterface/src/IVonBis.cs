/*
 * Declares a pair of nullable DatumVon and DatumBis values, so either end of the range can be left
 * unset.
 */
using System;

namespace flInterface
{
	public interface IVonBis
	{
		DateTime? DatumVon { get; set;  }
		DateTime? DatumBis { get; set;  }
	}
}
