/*
 * Declares an IProtokoll entry keyed by a DynBereiche value and a MainID. It holds a title, a
 * date, a user and a list of Aenderung items.
 */
using System;
using System.Collections.Generic;

namespace flInterface
{
	public interface IProtokoll : IDBObjekt
	{
		
		DynBereiche Bereich
		{get;set;}
		
		int MainID
		{get;set;}
		
		string MainTitel
		{get;set;}
		
		DateTime? Datum
		{get;set;}
		
		IPerson Benutzer
		{get;set;}
		
		string BenutzerName
		{get;set;}

		List<Aenderung> Aenderungen
		{get;}

		/// <summary>
		/// DoLog defaults to true, so a call with only the three strings passes true.
		/// </summary>
		void AddAenderung(string feldName, string alterWert, string neuerWert, bool DoLog = true);
	}
}
