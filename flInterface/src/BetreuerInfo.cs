/*
 * Pairs an IPerson with a nullable end date and an info string.
 */
using System;

namespace flInterface
{
	public struct BetreuerInfo
	{
	    public IPerson Betreuer;
		public DateTime? EndDatum;
		public string Info;
	}
}
