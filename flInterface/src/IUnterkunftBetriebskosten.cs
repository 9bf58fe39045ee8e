/*
 * Declares IUnterkunftBetriebskosten, tied to an Unterkunft and also to a WohnEinheit and a Raum.
 * It holds an Art, a nullable Von–Bis period, a nullable Betrag and the MonatsWert and RaumWert
 * flags.
 */
using System;

namespace flInterface
{
	public interface IUnterkunftBetriebskosten : IDBObjekt
	{
		IUnterkunft Unterkunft
		{get;set;}
		
		IUnterkunftWohnEinheit WohnEinheit
		{get;set;}
		IUnterkunftRaum Raum
		{get;set;}
		string Art
		{get;set;}
		DateTime? Von
		{get;set;}
		DateTime? Bis
		{get;set;}
		double? Betrag
		{get;set;}
		bool MonatsWert
		{get;set;}
		bool RaumWert
		{get;set;}
	}
}
