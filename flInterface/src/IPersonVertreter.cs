/*
 * Declares IPersonVertreter, which pairs a Person with a Vertreter. It also holds a Grund text and
 * the bool switches Aktiv, Gespräche and Wiedervorlagen, and is comparable for sorting.
 */
using System;

namespace flInterface
{
	public interface IPersonVertreter : IDBObjekt, IComparable<IPersonVertreter>
	{
		IPerson Person
		{ get; set; }

		IPerson Vertreter
		{ get; set;}

		string Grund
		{ get; set;}

		bool Aktiv
		{ get; set; }

		bool Gespräche
		{ get; set; }

		bool Wiedervorlagen
		{ get; set; }
	}
}
