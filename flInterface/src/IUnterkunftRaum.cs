/*
 * Declares IUnterkunftRaum: bed counts, area, plan coordinates, its Unterkunft, Etage and
 * WohnEinheit, a nullable Sperre date and an Exklusiv flag. Belegung, Vormerkung, BettenFrei and
 * BettenVerfügbar are read-only properties with no arguments. GetBelegung, GetVormerkung, GetFrei
 * and GetVerfügbar instead take an IFlueMa and a date.
 */
using DBTools;
using System;

namespace flInterface
{
	public interface IUnterkunftRaum : IDBObjekt
	{

		string Name
		{get;set;}
		
		int? Betten
		{get;set;}
		
		int? BettenAdd
		{get;set;}

		/// <summary>
		/// This is a read-only int, while Betten and BettenAdd are separately settable nullable int
		/// values.
		/// </summary>
		int BettenGesamt
		{
			get;
		}
		
		double? Flaeche
		{get;set;}
		
		IUnterkunftEtage Etage
		{get;set;}
		
		double PlanX
		{get;set;}
		
		double PlanY
		{get;set;}
		
		IUnterkunft Unterkunft
		{get;set;}
		
		IUnterkunftWohnEinheit WohnEinheit
		{get;set;}
		
		DateTime? Sperre
		{get;set;}
		
		bool Exklusiv
		{get;set;}

		string Bezeichnung
		{
			get;
		}
		
		string Eignung
		{get;set;}
		
		string Art
		{get;set;}

		int Belegung
		{
			get;
		}

		int Vormerkung
		{
			get;
		}

		int BettenFrei
		{
			get;
		}

		int BettenVerfügbar
		{
			get;
		}

		string rName(IFlueMa fm);
		
		/// <summary>
		/// Stichtag is optional and nullable, so this method and GetBewohner can be called with
		/// only the two bool flags.
		/// </summary>
		IUnterbringung[] GetUnterbringungen(IFlueMa fm, bool OhneVergangene, bool OhneVormerkungen, DateTime? Stichtag = null);
		IFluechtling[] GetBewohner(IFlueMa fm, bool OhneVergangene, bool OhneVormerkungen, DateTime? Stichtag = null);
		/// <summary>
		/// IstGesperrt takes only a DateTime and no IFlueMa, so it can be called without one.
		/// </summary>
		bool IstGesperrt(DateTime dt);
		int GetBelegung(IFlueMa fm, DateTime dt, bool ohneEndende = false);
		int GetVormerkung(IFlueMa fm, DateTime dt);
		int GetFrei(IFlueMa fm, DateTime dt);
		int GetVerfügbar(IFlueMa fm, DateTime dt);
		int GetBettNr(IFlueMa fm, DateTime dt);
	}
}
