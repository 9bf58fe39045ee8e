/*
 * Defines rights as numbered values in groups: five base roles from 1, then blocks from 10 for fl,
 * 30 and 42 for uk, 40 for pe, 50 for an, 60 and 70 for further areas, and 100 for later fl
 * rights, followed by extra names that reuse those numbers. The explicit starting values keep the
 * blocks from overlapping, so every primary name has its own number.
 */
#region using


#endregion

namespace flInterface
{
	public enum Berechtigung
	{
		/// <summary>
		/// Numbering starts at 1, so the default value 0 has no named member.
		/// </summary>
		Administrator = 1,
		Intern,
		Extern,

    	Prüfer,
		Betreuer,
		


		flLevel = 10,
		flStammdaten,
		flNeueUnterkunft,
		flBetreuer,
		flAbgang,
		flUnterbringung,
		flKurse,
		flPrüfungen,
		flBildung,
		flSprachen,
		flAnträge,
		flFoto,
		flDokumente,
		flArbeit,
		flFinanzen,
		flFamilie,
		flGespräche,
		flGesprächeÄndern,
		flKrankenscheine,
		flStatus,
		/// <summary>
		/// Jumps to 100 because 30 onward is taken by the uk block; this block then runs from 100
		/// to 107.
		/// </summary>
		flMaterial = 100,
		flDokumenteLöschen,
		flSollstellungen,
		flWidersprüche,
        flKostenTräger,
		flTitel,
        flGebStatus,
        flWarnHinweis,

		/// <summary>
		/// Follows flStatus, which ends the fl block at 29, so the uk block runs from 30 to 39.
		/// </summary>
		ukStammdaten = 30,
		ukPersonen,
		ukRäume,
		ukDokumente,
		ukWohnEinheiten,
		ukHaftung,
		ukAnträge,
		ukNotizen,
		ukNotizenÄndern,
		ukDokumenteLöschen,
        /// <summary>
        /// Set to 42 because peStammdaten and peAnträge hold 40 and 41; this block runs from 42 to
        /// 45.
        /// </summary>
        ukBetriebsKosten = 42,
		ukEtagen,
        ukZähler,
        ukVerträge,

		peStammdaten = 40,
		peAnträge,
		
		anFremde = 50,
		anOhne,

		SprachKurse = 60,
		Formulare,
		Ausdrucke,
		Listen,
		Statistiken,
		Bescheide,
		GesprächsStat,
		Träger = 70,
		Kurse,
		WerteListen,
		DatenImport,
		DatenExport,
		Adressen,
		Material,
		BescheidPos,
		CheckListen ,
		DebitorKennungen ,
		Gelöschte,
		/// <summary>
		/// Names under which the program reads the rights above (same numbers).
		/// </summary>
		Admin = Administrator,
		/// <summary>
		/// An alias equals its target, so testing either name tests the same right, and ToString on
		/// such a value may return any of its names.
		/// </summary>
		Zugang = Administrator,
		AnzeigeAdmin = Administrator,
		GewissenHafteAenderungen = Intern,
		Zusagen = Extern,
		Pruefen = Prüfer,
		BearbeitungAntraege = Prüfer,
		SprachPruefung = Prüfer,
		BuchenAenderung = Betreuer,
		SichtZugeordneteFluechtlinge = Betreuer,
		AlleGruppenAnsicht = Betreuer,
		FL_VERWALTEN = flStammdaten,
		NeueUnterkuenfte = flNeueUnterkunft,
		ANTRAEGE_BEARBEITEN = flAnträge,
		BeantragenKosten = flAnträge,
		UebergebeDokument = flDokumente,
		AnzeigeDokumente = flDokumente,
		UebergebeArbeit = flArbeit,
		AnzeigeFinanzen = flFinanzen,
		AnzeigeBuchungen = flFinanzen,
		AendereKosten = flFinanzen,
		DatenAmtKopfEdit = flKrankenscheine,
		DatenAmtAendern = flStatus,
		DokumenteLoeschen = flDokumenteLöschen,
		BelegungsBearbeitung = flSollstellungen,
		InfoGalleryFix = flWidersprüche,
		UebergebeKostenTraeger = flKostenTräger,
		AendereTitel = flTitel,
		AendereGebStatus = flGebStatus,
		AendereWarnungen = flWarnHinweis,
		KLIENT = ukPersonen,
		BelegungsLesen = ukPersonen,
		AendereUnterbringungen = ukRäume,
		AendereUnterkuenfte = ukDokumente,
		AendereFinanzen = ukWohnEinheiten,
		UnterkunftStatusEdit = ukHaftung,
		AendereAntraege = ukAnträge,
		AnzeigeBelegung = ukNotizen,
		BelegungsErgänzung = ukNotizenÄndern,
		EditFileNames = ukDokumenteLöschen,
		UnterkunftNutzenAendern = ukBetriebsKosten,
		BelegungsKopf = ukEtagen,
		ButtonPass = ukZähler,
		AendereVertraege = ukVerträge,
		Eingreiffen = peStammdaten,
		Privilegien = peAnträge,
		ANTRAEGE_ARCHIVIEREN = anFremde,
		BeantragenSichten = anOhne,
		SPRACHKURSE_ABRECHNEN = SprachKurse,
		AendereSichtKosten = Statistiken,
		AendereBuchungen = Bescheide,
		GrundlagenAendern = WerteListen,
		PassStatusEdit = DatenExport,
		AnzeigeKosten = BescheidPos,
		AnzeigeFormulare = CheckListen,
		AendereKopfDaten = DebitorKennungen,
		AdminDebug = Gelöschte,
    }
}
