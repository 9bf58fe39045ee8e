/*
 * Declares ISollStellung: a Fluechtling link, debtor and cost-bearer texts, several nullable
 * dates, nullable Betrag and BetragMonat amounts and a Storniert flag. Storno(fm) is its only
 * method.
 */
using System;

namespace flInterface
{
	public interface ISollStellung : IDBObjekt
	{
		
		IFluechtling Fluechtling
		{get;set;}
		
		string DebitorKennung
		{get;set;}

		string KostenTraeger
		{get;set;}
		
		DateTime? Datum
		{get;set;}
		
		DateTime? BescheidDatum
		{get;set;}
		
		double? Betrag
		{get;set;}
		
		double? BetragMonat
		{get;set;}
		
		string BuchungsText
		{get;set;}
		
		DateTime? Von
		{get;set;}
		
		DateTime? Bis
		{get;set;}
		
		DateTime? Faellig
		{get;set;}
		
		string Uebergabe
		{get;set;}
		
		bool Storniert
		{get;set;}
		
		string pList
		{get;set;}
		
		/// <summary>
		/// Refers to another ISollStellung of the same type, so entries can chain to one another.
		/// </summary>
		ISollStellung StornoVon
		{get;set;}

		void Storno(IFlueMa fm);
	}
}
