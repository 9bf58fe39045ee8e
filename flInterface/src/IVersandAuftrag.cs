/*
 * Declares IVersandAuftrag: a Formular and a Person, a nullable weekday and hour, a DatumPattern,
 * recipient, subject and cover text, and a LastSend time. It also holds nullable bool options, an
 * image height and a file type, and has MatchDate(DateTime), which returns a bool.
 */
using System;

namespace flInterface
{
	public interface IVersandAuftrag : IDBObjekt
	{


		string Titel
		{get;set;}
		
		IFormular Formular
		{get;set;}
		
		IPerson Person
		{get;set;}
		
		/// <summary>
		/// This is typed int?, not the WochenTag enum from IKurs.cs, so any enum value must be cast
		/// explicitly.
		/// </summary>
		int? WochenTag
		{get;set;}
		
		int? Stunde
		{get;set;}
		
		string DatumPattern
		{get;set;}
		
		string Empfaenger
		{get;set;}
		
		string Betreff
		{get;set;}
		
		string Anschreiben
		{get;set;}
		
		DateTime? LastSend
		{get;set;}
		
		string Opts
		{get;set;}
		
		bool? StaatenZählung
		{get;set;}
		
		bool? RaumSortierung
		{get;set;}
		
		bool? LeereRäume
		{get;set;}
		
		bool? FreieBetten
		{get;set;}
		
		bool? PersonenListe
		{get;set;}
		
		double BildHoehe
		{get;set;}
		
		string FileType
		{get;set;}

		bool MatchDate(DateTime dt);
	}
}
