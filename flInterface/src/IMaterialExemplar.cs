/*
 * Declares one IMaterialExemplar tied to an IMaterialArt. It has settable dates and a Kennung,
 * plus read-only Status, StatusDatum and PrüfungFällig values.
 */
using System;

namespace flInterface
{
	public interface IMaterialExemplar : IDBObjekt
	{
		
		IMaterialArt Art
		{get;set;}
		
		DateTime? Anschaffung
		{get;set;}
		
		string Kennung
		{get;set;}
		
		DateTime? Pruefung
		{get;set;}

		
		string Status
		{get;}
		DateTime? StatusDatum
		{get;}
		bool PrüfungFällig
		{get;}
		bool SetKennung(IFlueMa fm);
	}
}
