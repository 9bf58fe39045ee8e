/*
 * Declares IMaterialZuordnung, which links an IMaterialExemplar to IFluechtling, IUnterkunft,
 * IUnterkunftRaum and IMaterialLager references, each settable on its own. It also holds nullable
 * Anfang and Ende dates and a text Status.
 */
using System;

namespace flInterface
{
	public interface IMaterialZuordnung : IDBObjekt
	{
		
		IMaterialExemplar Exemplar
		{get;set;}
		
		IFluechtling Fluechtling
		{get;set;}
		
		IUnterkunft Unterkunft
		{get;set;}
		
		IUnterkunftRaum Raum
		{get;set;}
		
		IMaterialLager Lager
		{get;set;}
		
		DateTime? Anfang
		{get;set;}
		
		DateTime? Ende
		{get;set;}
		
		string Status
		{get;set;}

	}
}
