/*
 * Declares the IKurs contract: links to an ITraeger and a Dozent, text fields, nullable date and
 * time bounds, an int WochenTage, seat count, levels and a nullable fee. Lookups that need an
 * IFlueMa, such as participants, candidates and print jobs, are methods rather than properties.
 */
using DBTools;
using System;

namespace flInterface
{
	/// <summary>
	/// Each member is a distinct power of two, so several days fit in one int: Montag | Mittwoch
	/// gives 1 | 4 = 5. The values differ from System.DayOfWeek, where Sunday is 0 and Wednesday is
	/// 3, so a plain cast between the two does not work.
	/// </summary>
	public enum WochenTag
	{
		Montag = 1,
		Dienstag = 2,
		Mittwoch = 4,
		Donnerstag = 8,
		Freitag = 16,
		Samstag = 32,
		Sonntag = 64
	}

	public interface IKurs : IDBObjekt
	{

		ITraeger Traeger
		{get;set;}
		
		
		IPerson Dozent
		{get;set;}
		
		string Bezeichnung
		{get;set;}
		
		string Kennung
		{get;}
		
		string Ortsangabe
		{get;set;}
		
		DateTime? Anfang
		{get;set;}
		
		DateTime? Ende
		{get;set;}
		
		int WochenTage
		{get;set;}

		string[] WochenTageString{get;}
		string[] WochenTageStr{get;}

		DateTime? AnfangsZeit
		{get;set;}
		
		DateTime? EndZeit
		{get;set;}
		
		int Plaetze
		{get;set;}

		string SprachNiveau{get;set;}

		string ZielNiveau { get; set;  }
		
		string Material{get;set;}

		string[] HerkunftsLaender
		{
			get; set;
		}

		double? Gebuehr
		{
			get;set;
		}


		
		IFluechtlingKurs[] GetTeilnehmer(IFlueMa fm);
		IFluechtling[] GetKandidaten(IFlueMa fm);
		void FluechtlingeAnmelden(IFlueMa fm, IFluechtling[] lst, bool BetreuerBenachrichtigen);
		IDruckJob[] GetDruckJobs(IFlueMa fm);
		bool HatTag(DayOfWeek d);
	}
}
