/*
 * Declares IUnterkunftHaftungsFall for one Unterkunft, with Aktenzeichen, nullable Datum, Titel
 * and nullable Betrag.
 */
using System;

namespace flInterface
{
	public interface IUnterkunftHaftungsFall : IDBObjekt
	{
		IUnterkunft Unterkunft
		{get;set;}
		
		string Aktenzeichen
		{get;set;}
		
		DateTime? Datum
		{get;set;}
		
		string Titel
		{get;set;}
		
		double? Betrag
		{get;set;}
	}
}
