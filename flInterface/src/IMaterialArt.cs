/*
 * Declares IMaterialArt: a name, order info, nullable target stock and check interval, a check
 * kind, a Betreuer person and a HinweisAm date.
 */
using System;

namespace flInterface
{
	public interface IMaterialArt : IDBObjekt
	{
		
		string Name
		{get;set;}
		
		string BestellInfo
		{get;set;}
		
		int? SollVorrat
		{get;set;}
		
		int? PrüfIntervall
		{get;set;}
		
		string PrüfArt
		{get;set;}
		
		IPerson Betreuer
		{get;set;}
		
		DateTime? HinweisAm
		{get;set;}

	}
}
