/*
 * Declares IUnterkunft: address and classification texts, inaktiv and privat flags, a nullable
 * area and read-only BewohnerZahl and Anschrift. It also offers lookups of persons, rooms, units,
 * floors, stays, liability cases, meters, protocol entries, operating costs and contracts. Every
 * lookup takes an IFlueMa, and many filters are optional parameters.
 */
using System;

namespace flInterface
{
	public interface IUnterkunft : IDBObjekt, IDokumentEigentümer, IAntragEigentümer
	{
		
		string Name
		{get;set;}
		
		string Strasse
		{get;set;}
		
		string PLZ
		{get;set;}
		
		string Ort
		{get;set;}

		string StadtTeil
		{get;set;}
		
		string Eignung
		{get;set;}
		
		string Art
		{get;set;}
		
		string Ueberlassung
		{get;set;}
		
		string AnbieterArt
		{get;set;}
		
		string GemeindeSchluessel
		{get;set;}

		string Kennung
		{get;set;}
		
		DateTime? MietEnde
		{get;set;}
		
		bool inaktiv
		{get;set;}
		
		bool privat
		{get;set;}
		
		double? GemFläche
		{get;set;}

		int BewohnerZahl
		{
			get;
		}

		string Anschrift
		{
			get;
		}

		/// <summary>
		/// NurBenachrichtigungen defaults to false, so GetPersonen(fm) is a valid call.
		/// </summary>
		IUnterkunftPerson[] GetPersonen(IFlueMa fm, bool NurBenachrichtigungen = false);
		/// <summary>
		/// There are two overloads for finding one IUnterkunftPerson: one by name and Vorname
		/// strings, and one by an IPerson.
		/// </summary>
		IUnterkunftPerson FindPerson(IFlueMa fm, string name, string vorname);
		IUnterkunftPerson FindPerson(IFlueMa fm, IPerson p);

		IUnterkunftRaum[] GetRaeume(IFlueMa fm);
		/// <summary>
		/// et and we default to null, so a name-only call passes neither an IUnterkunftEtage nor an
		/// IUnterkunftWohnEinheit.
		/// </summary>
		IUnterkunftRaum FindRaum(IFlueMa fm, string Name, IUnterkunftEtage et = null, IUnterkunftWohnEinheit we = null);

		IUnterkunftWohnEinheit[] GetWohneinheiten(IFlueMa fm);
		IUnterkunftWohnEinheit FindWohnEinheit(IFlueMa fm, string Name);

		IUnterkunftEtage[] GetEtagen(IFlueMa fm);
		IUnterkunftEtage FindEtage(IFlueMa fm, string Name);

		/// <summary>
		/// The three overloads select by a bool, by a required Stichtag or by a nullable range. The
		/// range form needs dBis, so one date plus an optional bool binds to the Stichtag form,
		/// while two dates or two nulls bind to the range form.
		/// </summary>
		IUnterbringung[] GetUnterbringungen(IFlueMa fm, bool NurAktuelle, bool OhneRaum = false);
		IUnterbringung[] GetUnterbringungen(IFlueMa fm, DateTime Stichtag, bool OhneRaum = false);
		IUnterbringung[] GetUnterbringungen(IFlueMa fm, DateTime? dVon, DateTime? dBis, bool OhneRaum = false, IUnterkunftRaum raum = null);

		/// <summary>
		/// Unlike the nullable dates elsewhere here, Stichtag is a required DateTime.
		/// </summary>
		int CountUnterbringungen(IFlueMa fm, DateTime Stichtag);
		int CountBetten(IFlueMa fm);

		double FlächenSumme(IFlueMa fm);

		IFluechtling[] GetFluechtlinge(IFlueMa fm, DateTime? Stichtag = null);
		/// <summary>
		/// Takes the same optional Stichtag as GetFluechtlinge but returns an int array instead of
		/// IFluechtling objects.
		/// </summary>
		int[] GetFluechtlingeID(IFlueMa fm, DateTime? Stichtag = null);

		IUnterkunftHaftungsFall[] GetHaftungsFaelle(IFlueMa fm, DateTime? dVon = null, DateTime? dBis = null);

		IUnterkunftZähler[] GetZähler(IFlueMa fm);

		IUnterkunftProtokoll[] GetProtokoll(IFlueMa fm, string kategorie, DateTime? dtVon, DateTime? dtBis, string verfasser);
		/// <summary>
		/// Every filter after fm defaults to null, so GetBetriebskosten(fm) compiles with no
		/// filters.
		/// </summary>
		IUnterkunftBetriebskosten[] GetBetriebskosten(IFlueMa fm,
			DateTime? dVon = null, DateTime? dBis = null,
			string Art = null, IUnterkunftWohnEinheit we = null, IUnterkunftRaum ra = null);
		IUnterkunftVertrag[] GetVerträge(IFlueMa fm, DateTime? dVon = null, DateTime? dBis = null,
			string Art = null);
	}
}
