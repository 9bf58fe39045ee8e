/*
 * Declares IRolle with Name and Beschreibung, int Berechtigung values and string labels. Each
 * value is read and written through an IFlueMa. CopyRechte and CopyLabel take a second IRolle, r0.
 */
using System;

namespace flInterface
{
	public interface IRolle : IDBObjekt, IComparable<IRolle>
	{

		string Name
		{get;set;}

		string Beschreibung
		{get;set;}

		void SetBerechtigung(IFlueMa fm, Berechtigung b, int wert);
		int GetRecht(IFlueMa fm, Berechtigung b);

		void CopyRechte(IFlueMa fm, IRolle r0);

		void SetLabel(IFlueMa fm, string label, bool hatLabel);
		bool HatLabel(IFlueMa fm, string label);

		void CopyLabel(IFlueMa fm, IRolle r0);
	}
}
