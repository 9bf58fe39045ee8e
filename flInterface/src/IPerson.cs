/*
 * Declares IPerson, the type other contracts here use for Dozent, Betreuer, Vertreter,
 * Sachbearbeiter, Benutzer and zHd. It holds name, contact and login fields and two read-only
 * account flags. Its lookups of accommodations, courses, requests, talks, representatives, roles,
 * rights and labels each take an IFlueMa. IComparable<IPerson> lets arrays of persons be sorted
 * directly.
 */
using DBTools;
using System;

namespace flInterface
{
	public interface IPerson : IDBObjekt, IAntragEigentümer, IComparable<IPerson>, IDokumentEigentümer
	{

		string Name
		{get;set;}

		string Vorname
		{get;set;}

		string NameVorname
		{
			get;
		}

		string Geschlecht
		{get;set;}

		string Status
		{get;set;}

		string Strasse
		{get;set;}

		string PLZ
		{get;set;}

		string Ort
		{get;set;}
		
		string Festnetz
		{get;set;}

		string Mobil
		{get;set;}

		string Fax
		{get;set;}

		string eMail
		{get;set;}
		
		string Login
		{get;set;}

		bool Note18
		{get;set;}

		bool NoteStatus
		{get;set;}

		string Label
		{get;set;}

		string DokManToken
		{get;set;}

		DateTime? FirstLogin
		{get;set;}
		
		DateTime? LastLogin
		{get;set;}

		/// <summary>Die Person hat ein Login.</summary>
		bool AccountAktiv { get; }
		/// <summary>Die Person darf Anträge (Vorgänge) bearbeiten.</summary>
		bool DarfAntragsverfahrenBearbeiten { get; }
		IUnterkunftPerson[] GetUnterkuenfte(IFlueMa fm);
		IFluechtling[] GetFluechtlinge(IFlueMa fm);
		ITraeger[] GetTraeger(IFlueMa fm);
		IKurs[] GetKurse(IFlueMa fm, bool laufende);
		IDruckJob[] GetDruckJobs(IFlueMa fm);
		IWarnung[] GetWarnungen(IFlueMa fm);
		/// <summary>
		/// Both bounds are nullable DateTime, so a caller may leave either one unset.
		/// </summary>
		IProtokoll[] GetProtokoll(IFlueMa fm, DateTime? Von, DateTime? bis);

		void ChangePasswort(IFlueMa fm, string Passwort);

		void SetRolle(IFlueMa fm, IRolle r, bool hatRolle);

		IRolle[] GetRollen(IFlueMa fm);

		/// <summary>
		/// The two leading flags must always be passed, and the trailing two default to false. Any
		/// further optional flag has to go at the end, or existing calls stop compiling.
		/// </summary>
		IAntrag[] GetAntraege(IFlueMa fm, bool Bearbeiter, bool Betreuer, bool NurOffene = false, bool WiedervorlageOffen = false);

		IGespraech[] GetGespraeche(IFlueMa fm, DateTime? dVon, DateTime? dBis);

		IPersonVertreter[] GetVertreter(IFlueMa fm);

		IPersonVertreter[] GetVertretungen(IFlueMa fm);

		bool HatGesprächeZugriff(IFlueMa fm, IPerson p);

		/// <summary>
		/// GetRecht returns an int value for one Berechtigung. HatRecht takes any number of them
		/// through params, so HatRecht(fm) with no further arguments also compiles.
		/// </summary>
		int GetRecht(IFlueMa fm, Berechtigung b);
		bool HatRecht(IFlueMa fm, params Berechtigung[] bl);

		bool HatLabel(IFlueMa fm, string label);

		string[] GetLabel(IFlueMa fm);

	}
}
