/*
 * Declares the VertragIntervall enum and IUnterkunftVertrag, a contract record for an Unterkunft
 * with an IAdresse Partner. It has nullable notice period, deposit, period, amount and next due
 * date.
 */
using System;

namespace flInterface
{
	/// <summary>
	/// undefiniert = 0 equals default(VertragIntervall), so an Intervall that was never assigned
	/// reads as undefiniert.
	/// </summary>
	public enum VertragIntervall
	{

		undefiniert=0,
		monatlich = 1,
		quartalsweise = 2,
		halbjährlich = 3,
		jährlich = 4
	}

	public interface IUnterkunftVertrag : IDBObjekt, IDokumentEigentümer
	{
		IUnterkunft Unterkunft
		{ get; set; }
		
		IAdresse Partner
		{ get; set; }
		
		string Art
		{ get; set; }
		
		int? KündigungsFrist
		{ get; set; }
		
		double? Kaution
		{ get; set; }
		
		DateTime? Von
		{ get; set; }
		
		DateTime? Bis
		{ get; set; }
		
		double? Betrag
		{ get; set; }
		
		VertragIntervall Intervall
		{ get; set; }
		
		DateTime? NächsteFälligkeit
		{ get; set; }
		
		string Nummer
		{ get; set; }
		
		string Bemerkung
		{ get; set; }
	}
}
