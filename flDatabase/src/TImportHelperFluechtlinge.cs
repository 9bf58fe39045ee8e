/*
 * Maps refugee records to named import columns and back, and at the end of each imported row
 * writes the person, up to two housing placements and a caretaker. The constructor builds the
 * column list from a fixed set plus prefixed dynamic-field names. SetDBO binds one refugee and
 * caches its first two placements and first caretaker, which GetField reads to return column
 * values. DoSetField writes a single named value. EndImport reads the whole row through GetWert
 * and HatWert, finds or creates Unterkunft, floor, living unit, room and person objects, saves the
 * refugee, then adds placements and trims overlapping date ranges. CheckImport validates an import
 * definition first, and DatenTrenner supplies separators when several columns feed one field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utils;
using DBTools;

using flInterface;

namespace flDatabase
{
    /// <summary>
    /// Import helper for refugee records. Most of its state belongs to the bound record, so SetDBO
    /// must run before GetField, DoSetField or EndImport read fl, ub1, ub2 or bt.
    /// </summary>
    public class TImportHelperFlüchtlinge : flDatabase.TImportHelper
    {
        /// <summary>
        /// Fixed column names handed to the base constructor; the constructor then appends the
        /// dynamic-field names and sorts FeldNamen. Names containing 2 address the second
        /// placement. KrankenKarte is applied only in EndImport and has no case in GetField or
        /// DoSetField.
        /// </summary>
        private static String[] iFeldNamen = { "Anrede", "Geschlecht", "Name", "Vorname",
                "NameVorname", "Familie", "FamilienStand", "AnzahlKinder", "FamilieIn", "Nationalität", "Ethnie",
                "Religion", "GeburtsDatum", "KennNummer", "DebitorKennung",
                "Unterkunft_Name", "Unterkunft_Raum", "Unterkunft_Betten", "Unterkunft_Flaeche",
                "Unterkunft_Etage", "Unterkunft_Seit", "Unterkunft_Bis", "Unterkunft_Straße", "Unterkunft_PLZ",
                "Unterkunft_Ort", "Unterkunft_Stadtteil",
                "Unterkunft2_Name", "Unterkunft2_Raum", "Unterkunft2_Etage", "Unterkunft2_Betten", "Unterkunft2_Flaeche",
                "Unterkunft2_Seit", "Unterkunft2_Bis", "Unterkunft2_Straße", "Unterkunft2_PLZ",
                "Unterkunft2_Ort", "Unterkunft2_Stadtteil",
                "WE_Name", "WE_Bemerkung", "WE_GemeinschaftsFläche", "WE_Art",
                "WE2_Name", "WE2_Bemerkung", "WE2_GemeinschaftsFläche", "WE2_Art",
                 "SprachNiveau", "AufWarteliste", "WarteListeAb", "Status", "StatusSeit",
                 "Gebühren_Status",
                 "KostenTraeger", "KostenTraegerSeit", "AufenthaltsTitel", "AufenthaltsTitelSeit",
                 "WarnHinweis", "Aktenzeichen", "ImportNummer", "Anschrift", "Anschrift2", "Anschrift3",
                 "Anschrift4", "Anschrift5", "Zugangsdatum", "Abgangsdatum", "Abgangsgrund", "KurseFortsetzen",
                 "SprachTestEinladung", "Anmerkungen","KrankenKarte","Betreuer_NameVorname" };

        /// <summary>
        /// Record bound by SetDBO, held as the concrete TFluechtling; EndImport reads and writes it
        /// directly.
        /// </summary>
        private TFluechtling fl;
        /// <summary>
        /// First and second placement of the bound record as cached by SetDBO, each null when fewer
        /// exist; prefixed Unterkunft, Raum and WE columns resolve through them.
        /// </summary>
        private IUnterbringung ub1,ub2;
        /// <summary>
        /// First caretaker of the bound record, or null; only GetField reads it.
        /// </summary>
        private IPerson bt;

        /// <summary>
        /// Registers Person as this helper's dynamic area. Each dynamic field of Unterkunft, Raum
        /// and WohnEinheit is offered twice, once per placement: a field named Typ yields both
        /// Unterkunft_Typ and Unterkunft2_Typ. GetField and DoSetField route these prefixes back to
        /// the matching object.
        /// </summary>
        public TImportHelperFlüchtlinge(IFlueMa fm)
            : base(fm, TImportHelperFlüchtlinge.iFeldNamen, DynBereiche.Person)
        {
            foreach (var d in fm.GetDynamikFelder(DynBereiche.Unterkunft, false))
            {
                FeldNamen.Add("Unterkunft_" + d.Name);
                FeldNamen.Add("Unterkunft2_" + d.Name);
            }
            foreach (var d in fm.GetDynamikFelder(DynBereiche.Raum, false))
            {
                FeldNamen.Add("Raum_" + d.Name);
                FeldNamen.Add("Raum2_" + d.Name);
            }
            foreach (var d in fm.GetDynamikFelder(DynBereiche.WohnEinheit, false))
            {
                FeldNamen.Add("WE_" + d.Name);
                FeldNamen.Add("WE2_" + d.Name);
            }

            // Sorted after all additions, so fixed and dynamic names form one alphabetical list.
            FeldNamen.Sort();
            // gesamt is filled once here with every refugee from GetFluechtlinge(null); records
            // created later by EndImport are not added to it.
            gesamt.AddRange(fm.GetFluechtlinge(null));
        }

        /// <summary>
        /// Binds ob, which must be a TFluechtling or the cast throws. It refreshes the cached
        /// placements and caretaker so that they never belong to a previously bound record.
        /// </summary>
        public override void SetDBO(IDBObjekt ob)
        {
            base.SetDBO(ob);
            fl = (TFluechtling)ob;

            // Only the first two entries are used, matching the two column groups Unterkunft_ and
            // Unterkunft2_. A third placement is not exported.
            var a = fl.GetUnterbringung(fm, null, null, true);
            // Reset first, so a record with no placement or with one placement does not keep
            // values from the previous record.
            ub1 = null; ub2 = null;
            if (a != null)
            {
                if (a.Length >= 1)
                    ub1 = a[0];
                if (a.Length >= 2)
                    ub2 = a[1];
            }

            // A null array and an empty array both mean no caretaker.
            IPerson[] b = fl.GetBetreuer(fm);
            if (b == null || b.Length == 0)
                bt = null;
            else
                bt = b[0];
        }

        public override System.Object GetWert(String name)
        {
            // Without an imported combined column, "Name, Vorname" is built from the separate
            // columns. The comma format is what EndImport splits again.
            if (name.GleichCI("NameVorname") && string.IsNullOrWhiteSpace(base.GetWert(name).GetString()))
                return String.Format("{0}, {1}", base.GetWert("Name"), base.GetWert("Vorname"));
            return base.GetWert(name);
        }

        /// <summary>
        /// NameVorname counts as present when either separate column has a value. This matches
        /// GetWert, which builds the combined text in that case, so a row mapping only Name and
        /// Vorname still reports a NameVorname value.
        /// </summary>
        public override bool HatWert(string Name)
        {
            if (Name.GleichCI("NameVorname"))
                return base.HatWert("Name") || base.HatWert("Vorname");
            return base.HatWert(Name);
        }

        /// <summary>
        /// Returns one column value for ob, matched case-insensitively through ToLower. Fixed
        /// fields come from ob itself. Unterkunft, Raum, WE and Betreuer values come from ub1, ub2
        /// and bt cached by SetDBO, so ob should be the record last passed to SetDBO. A missing
        /// placement, room or unit gives null through the ?. chains.
        /// </summary>
        public override System.Object GetField(IDBObjekt ob, String name)
        {
            IFluechtling fl = (IFluechtling)ob;
            String sname = name.ToLower();

            flInterface.IDynamikFeld DynFeld;

            switch (sname)
            {
                case "name":
                    return fl.Name;
                case "vorname":
                    return fl.Vorname;
                case "namevorname":
                    return fl.NameVorname;
                case "familie":
                    return fl.Familie;
                case "anrede":
                    // Anrede is not stored separately: it is derived from Geschlecht, and
                    // DoSetField writes both columns into Geschlecht.
                    return fl.Geschlecht.GetAnrede(false);
                case "geschlecht":
                    return fl.Geschlecht;
                // Both spellings map to the same property, as they do in DoSetField and EndImport.
                case "nationalität":
                    return fl.Nationalitaet;
                case "nationalitaet":
                    return fl.Nationalitaet;
                case "religion":
                    return fl.Religion;
                case "geburtsdatum":
                    return fl.GeburtsDatum;
                case "kennnummer":
                    return fl.KennNummer;
                case "sprachniveau":
                    return fl.SprachNiveau;
                case "aufwarteliste":
                    return fl.AufWarteliste;
                case "wartelisteab":
                    return fl.WarteListeAb;
                case "status":
                    return fl.Status;
                case "gebühren_status":
                    return fl.GebStatus;
                case "statusseit":
                    return fl.StatusSeit;
                case "kostentraeger":
                    return fl.KostenTraeger;
                case "kostentraegerseit":
                    return fl.KostenTraegerSeit;
                case "unterkunft_name":
                    return ub1?.Unterkunft?.Name;
                case "unterkunft_raum":
                    return ub1?.Raum?.Name;
                case "unterkunft_betten":
                    return ub1?.Raum?.Betten;
                case "unterkunft_flaeche":
                    return ub1?.Raum?.Flaeche;
                case "unterkunft_etage":
                    return ub1?.Raum?.Etage?.Name;
                case "unterkunft_seit":
                    return ub1?.DatumVon;
                case "unterkunft_bis":
                    return ub1?.DatumBis;
                // The ss and ß spellings are both accepted; FeldNamen lists the ß form.
                case "unterkunft_strasse":
                        return ub1?.Unterkunft?.Strasse;
                case "unterkunft_straße":
                    return ub1?.Unterkunft?.Strasse;
                case "unterkunft_plz":
                    return ub1?.Unterkunft?.PLZ;
                case "unterkunft_ort":
                    return ub1?.Unterkunft?.Ort;
                case "unterkunft_stadtteil":
                    return ub1?.Unterkunft?.StadtTeil;


                case "unterkunft2_name":
                    return ub2?.Unterkunft?.Name;
                case "unterkunft2_raum":
                    return ub2?.Raum?.Name;
                case "unterkunft2_betten":
                    return ub2?.Raum?.Betten;
                case "unterkunft2_flaeche":
                    return ub2?.Raum?.Flaeche;
                case "unterkunft2_etage":
                    return ub2?.Raum?.Etage?.Name;
                case "unterkunft2_seit":
                    return ub2?.DatumVon;
                case "unterkunft2_bis":
                    return ub2?.DatumBis;
                case "unterkunft2_strasse":
                    return ub2?.Unterkunft?.Strasse;
                case "unterkunft2_straße":
                    return ub2?.Unterkunft?.Strasse;
                case "unterkunft2_plz":
                    return ub2?.Unterkunft?.PLZ;
                case "unterkunft2_ort":
                    return ub2?.Unterkunft?.Ort;
                case "unterkunft2_stadtteil":
                    return ub2?.Unterkunft?.StadtTeil;
                case "betreuer_namevorname":
                    return bt?.NameVorname;
                case "familienstand":
                    return fl.FamilienStand;
                case "anzahlkinder":
                    return fl.AnzahlKinder;
                case "familiein":
                    return fl.FamilieIn;
                case "ethnie":
                    return fl.Ethnie;
                case "aktenzeichen":
                    return fl.Aktenzeichen;
                case "aufenthaltstitel":
                    return fl.AufenthaltsTitel;
                case "aufenthaltstitelseit":
                    return fl.AufenthaltsTitelSeit;
                case "warnhinweis":
                    return fl.WarnHinweis;
                case "importnummer":
                    return fl.ImportNummer;
                case "anschrift":
                    return fl.Anschrift;
                case "zugangsdatum":
                    return fl.ZugangDatum;
                case "abgangsdatum":
                    return fl.AbgangDatum;
                case "abgangsgrund":
                    return fl.AbgangGrund;
                case "kursefortsetzen":
                    return fl.KurseFortsetzen;
                case "sprachtesteinladung":
                    return fl.SprachTestEinladung;
                case "anmerkungen":
                    return fl.Anmerkungen;
                case "debitorkennung":
                    return fl.DebitorKennung;
                default:
                    // Dynamic fields are resolved by prefix, and the prefixes cannot overlap:
                    // unterkunft2_ has a 2 where unterkunft_ has its underscore, and the same
                    // holds for raum2_ and we2_. The name passed to GetDyn is the part Nach takes
                    // from after the underscore. Raum_ and WE_ read the first placement's room and
                    // its WohnEinheit. Names with no prefix fall back to the refugee's own dynamic
                    // fields, looked up in dynIndex by their lower-case form.
                    if (sname.StartsWith("unterkunft_"))
                        return ub1?.Unterkunft?.GetDyn(fm, name.Nach("_", true));
                    else if (sname.StartsWith("unterkunft2_"))
                        return ub2?.Unterkunft?.GetDyn(fm, name.Nach("_", true));
                    else if (sname.StartsWith("raum_"))
                        return ub1?.Raum?.GetDyn(fm, name.Nach("_", true));
                    else if (sname.StartsWith("raum2_"))
                        return ub2?.Raum?.GetDyn(fm, name.Nach("_", true));
                    else if (sname.StartsWith("we_"))
                        return ub1?.Raum?.WohnEinheit?.GetDyn(fm, name.Nach("_", true));
                    else if (sname.StartsWith("we2_"))
                        return ub2?.Raum?.WohnEinheit?.GetDyn(fm, name.Nach("_", true));
                    else if (dynIndex.TryGetValue(name.ToLower(), out DynFeld))
                        return ((IFluechtling)fl).GetDyn(fm, DynFeld);
                    // Reached when no fixed, prefixed or dynamic field matches.
                    return null;
            }
        }

        /// <summary>
        /// Writes one named value into ob, converting it with GetString, GetDate or GetBool
        /// according to the field. Unlike EndImport, list-type values are stored as given without
        /// LookUp. Only the dynamic-field branches touch the cached placements.
        /// </summary>
        public override void DoSetField(IDBObjekt ob, String name, System.Object Wert)
        {
            IFluechtling fl = (IFluechtling)ob;
            String sname = name.ToLower();

            flInterface.IDynamikFeld DynFeld;

            switch (sname)
            {
                case "name":
                    fl.Name = Wert.GetString();
                    break;
                case "vorname":
                    fl.Vorname = Wert.GetString();
                    break;
                case "familie":
                    // Familie is set through SetFamilie with fm rather than through a property.
                    fl.SetFamilie(fm, Wert.GetString());
                    break;
                // Anrede and Geschlecht share one property, so whichever is set last wins.
                case "anrede":
                case "geschlecht":
                    fl.Geschlecht = Wert.GetString();
                    break;
                case "nationalität":
                case "nationalitaet":
                    fl.Nationalitaet = Wert.GetString();
                    break;
                case "religion":
                    fl.Religion = Wert.GetString();
                    break;
                case "geburtsdatum":
                    fl.GeburtsDatum = Wert.GetDate();
                    break;
                case "kennnummer":
                    fl.KennNummer = Wert.GetString();
                    break;
                case "sprachniveau":
                    fl.SprachNiveau = Wert.GetString();
                    break;
                case "aufwarteliste":
                    fl.AufWarteliste = Wert.GetBool();
                    break;
                case "wartelisteab":
                    fl.WarteListeAb = Wert.GetDate();
                    break;
                case "status":
                    fl.Status = Wert.GetString();
                    break;
                case "gebühren_status":
                    fl.GebStatus = Wert.GetString();
                    break;
                case "statusseit":
                    fl.StatusSeit = Wert.GetDate();
                    break;
                case "kostentraeger":
                    fl.KostenTraeger = Wert.GetString();
                    break;
                case "kostentraegerseit":
                    fl.KostenTraegerSeit = Wert.GetDate();
                    break;
                case "familienstand":
                    fl.FamilienStand = Wert.GetString();
                    break;
                case "familiein":
                    fl.FamilieIn = Wert.GetString();
                    break;
                case "ethnie":
                    fl.Ethnie = Wert.GetString();
                    break;
                case "aktenzeichen":
                    fl.Aktenzeichen = Wert.GetString();
                    break;
                case "aufenthaltstitel":
                    fl.AufenthaltsTitel = Wert.GetString();
                    break;
                case "aufenthaltstitelseit":
                    fl.AufenthaltsTitelSeit = Wert.GetDate();
                    break;
                case "warnhinweis":
                    fl.WarnHinweis = Wert.GetString();
                    break;
                case "importnummer":
                    fl.ImportNummer = Wert.GetString();
                    break;
                case "anschrift":
                    fl.Anschrift = Wert.GetString();
                    break;
                case "zugangsdatum":
                    fl.ZugangDatum = Wert.GetDate();
                    break;
                case "abgangsdatum":
                    fl.AbgangDatum = Wert.GetDate();
                    break;
                case "abgangsgrund":
                    fl.AbgangGrund = Wert.GetString();
                    break;
                case "kursefortsetzen":
                    fl.KurseFortsetzen = Wert.GetBool();
                    break;
                case "sprachtesteinladung":
                    fl.SprachTestEinladung = Wert.GetDate();
                    break;
                case "anmerkungen":
                    fl.Anmerkungen = Wert.GetString();
                    break;
                case "debitorkennung":
                    fl.DebitorKennung = Wert.GetString();
                    break;
                default:
                    // Each prefixed name is resolved against the dynamic-field definitions of the
                    // matching area, then written to the object of the cached first or second
                    // placement. When that placement, room or unit is missing, SetDynVal receives
                    // null as its target.
                    if (sname.StartsWith("unterkunft_"))
                    {
                        IDynamikFeld feld = fm.GetDynamikFeld(DynBereiche.Unterkunft, name.Nach("_", true));
                        SetDynVal(ub1?.Unterkunft,feld, Wert);
                    }
                    else if (sname.StartsWith("unterkunft2_"))
                    {
                        IDynamikFeld feld = fm.GetDynamikFeld(DynBereiche.Unterkunft, name.Nach("_", true));
                        SetDynVal(ub2?.Unterkunft, feld, Wert);
                    }
                    else if (sname.StartsWith("raum_"))
                    {
                        IDynamikFeld feld = fm.GetDynamikFeld(DynBereiche.Raum, name.Nach("_", true));
                        SetDynVal(ub1?.Raum, feld, Wert);
                    }
                    else if (sname.StartsWith("raum2_"))
                    {
                        IDynamikFeld feld = fm.GetDynamikFeld(DynBereiche.Raum, name.Nach("_", true));
                        SetDynVal(ub2?.Raum, feld, Wert);
                    }
                    else if (sname.StartsWith("we_"))
                    {
                        IDynamikFeld feld = fm.GetDynamikFeld(DynBereiche.WohnEinheit, name.Nach("_", true));
                        SetDynVal(ub1?.Raum?.WohnEinheit, feld, Wert);
                    }
                    else if (sname.StartsWith("we2_"))
                    {
                        IDynamikFeld feld = fm.GetDynamikFeld(DynBereiche.WohnEinheit, name.Nach("_", true));
                        SetDynVal(ub2?.Raum?.WohnEinheit, feld, Wert);
                    }
                    else if (dynIndex.TryGetValue(name.ToLower(), out DynFeld))
                    {
                        SetDynVal(fl, DynFeld, Wert);
                    }
                    break;
            }
        }

        /// <summary>
        /// Creates a placement of the bound refugee in u, finding or creating the floor, living
        /// unit and room on the way, and returns it in ub. ub stays null when u is null, or when
        /// the refugee already has a placement with the same Unterkunft and room, so re-importing a
        /// row adds nothing. EndImport uses that null to skip date trimming and room updates.
        /// </summary>
        void UnterbringungSpeichern(IUnterkunft u, out IUnterbringung ub, String Raum, String Etage,
            DateTime? Seit, DateTime? Bis, int? Betten, double? Flaeche,
            String WE_Name,String WE_Bemerkung,double? WE_GemFläche,String WE_Art)
        {
            ub = null;
                
            if(u!=null)
            {
                // fl.AbgangDatum here already holds the value EndImport applied from the current
                // row.
                if (fl.AbgangDatum != null && Bis==null)    // Wenn im Import noch kein Bis steht, aber ein Abgangsdatum des Flüchtlings
                    Bis = fl.AbgangDatum;
                    
                IUnterkunftRaum r = null;
                // Floor, unit and room are handled only when a room name is given. Without one,
                // the placement refers to the Unterkunft alone and r stays null.
                if (!String.IsNullOrWhiteSpace(Raum))
                {
                    // FindEtage runs even for a blank Etage. A new floor is created only when a
                    // name is given, so e may remain null.
                    IUnterkunftEtage e = u.FindEtage(fm, Etage);
                    if (e == null && !String.IsNullOrWhiteSpace(Etage))
                    {
                        e = fm.NewItem<IUnterkunftEtage>();
                        e.Unterkunft = u;
                        e.Name = Etage;
                        e.DatenSpeichern(fm);
                        u.GetEtagen(fm);
                    }

                    // Art, Bemerkung and GemFläche are applied only to a new unit; an existing
                    // unit found by name keeps its stored values.
                    IUnterkunftWohnEinheit w = u.FindWohnEinheit(fm, WE_Name);
                    if (w == null && !String.IsNullOrWhiteSpace(WE_Name))
                    {
                        w = fm.NewItem<IUnterkunftWohnEinheit>();
                        w.Unterkunft = u;
                        w.Name = WE_Name;
                        w.Art = WE_Art;
                        w.Bemerkung = WE_Bemerkung;
                        w.GemFläche = WE_GemFläche;
                        w.DatenSpeichern(fm);
                        u.GetWohneinheiten(fm);
                    }


                    // The room is matched by name together with floor and unit, either of which
                    // may be null. Betten and Flaeche from the row are applied only to a newly
                    // created room.
                    r = u.FindRaum(fm, Raum, e,w);
                    if (r == null)
                    {
                        r = fm.NewItem<IUnterkunftRaum>();
                        r.Unterkunft = u;
                        r.Name = Raum;
                        r.Betten = Betten;
                        r.Flaeche = Flaeche;
                        r.Etage = e;
                        r.WohnEinheit = w;
                        r.DatenSpeichern(fm);
                        u.GetRaeume(fm);
                    }
                }

                // Scans all placements (last argument false) for one with the same Unterkunft and
                // room. == on these interfaces compares references, and with r null it matches a
                // placement in u that has no room. Example: importing a row with Unterkunft A and
                // room 3 a second time finds the first placement and creates no new one.
                bool hatAlle = false;
                foreach (var ubz in fl.GetUnterbringung(fm, null, null, false))
                {
                    hatAlle |= ubz.Unterkunft == u && ubz.Raum == r;
                }

                if(!hatAlle)
                {
                    // Seit and Bis are assigned only when present; otherwise the new placement
                    // keeps what NewItem gave it.
                    ub = fm.NewItem<IUnterbringung>();
                    ub.Unterkunft = u;
                    ub.Fluechtling = fl;
                    if (r != null)
                        ub.Raum = r;
                    if (Seit != null)
                        ub.DatumVon = Seit;
                    if (Bis != null)
                        ub.DatumBis = Bis;
                    ub.DatenSpeichern(fm);
                }
            }

        }

        /// <summary>
        /// Applies the current row to the bound record in a fixed order. Both Unterkünfte and the
        /// caretaker come first, then the refugee's own and dynamic fields, then a save. The
        /// placements come last because they read fl.AbgangDatum set above. Most columns are
        /// guarded by HatWert, so columns without a value leave stored values untouched.
        /// </summary>
        public override void EndImport()
        {
            #region Unterkunft 1 vorbereiten

            // u stays null when the row names no Unterkunft, and UnterbringungSpeichern then does
            // nothing for the first placement.
            IUnterkunft u = null;
            String s = GetWert("Unterkunft_Name").GetString();
            if (!String.IsNullOrWhiteSpace(s))
            {
                // An Unterkunft is matched by name only. A new one takes every given address
                // column from the row; an existing one receives only address fields that are still
                // blank, so an import never overwrites a stored address.
                u = fm.FindUnterkunft(s);

                if (u == null)
                {
                    u = fm.NewItem<IUnterkunft>();
                    u.Name = GetWert("Unterkunft_Name").GetString();

                    if (HatWert("Unterkunft_Straße"))
                        u.Strasse = GetWert("Unterkunft_Straße").GetString();
                    if (HatWert("Unterkunft_PLZ"))
                        u.PLZ = GetWert("Unterkunft_PLZ").GetString();
                    if (HatWert("Unterkunft_Ort"))
                        u.Ort = GetWert("Unterkunft_Ort").GetString();
                    if (HatWert("Unterkunft_Stadtteil"))
                        u.StadtTeil = GetWert("Unterkunft_Stadtteil").GetString();

                    ImportDyn(u, "Unterkunft_");

                    u.DatenSpeichern(fm);
                    fm.GetUnterkuenfte(true, true, false, false, null, null, null, null, null, null);
                }
                else
                {
                    if (HatWert("Unterkunft_Straße") && String.IsNullOrWhiteSpace(u.Strasse))
                        u.Strasse = GetWert("Unterkunft_Straße").GetString();
                    if (HatWert("Unterkunft_PLZ") && String.IsNullOrWhiteSpace(u.PLZ))
                        u.PLZ = GetWert("Unterkunft_PLZ").GetString();
                    if (HatWert("Unterkunft_Ort") && String.IsNullOrWhiteSpace(u.Ort))
                        u.Ort = GetWert("Unterkunft_Ort").GetString();
                    if (HatWert("Unterkunft_Stadtteil") && String.IsNullOrWhiteSpace(u.StadtTeil))
                        u.StadtTeil = GetWert("Unterkunft_Stadtteil").GetString();

                    // Dynamic Unterkunft_ columns are imported for an existing Unterkunft as well,
                    // and the object is saved unconditionally.
                    ImportDyn(u, "Unterkunft_");

                    u.DatenSpeichern(fm);
                }
            }
            #endregion
            #region Unterkunft 2 vorbereiten
            // Same steps as for the first Unterkunft, using the Unterkunft2_ columns.
            IUnterkunft u2 = null;
            s = GetWert("Unterkunft2_Name").GetString();
            if (!String.IsNullOrWhiteSpace(s))
            {
                u2 = fm.FindUnterkunft(s);

                if (u2 == null)
                {
                    u2 = fm.NewItem<IUnterkunft>();
                    u2.Name = GetWert("Unterkunft2_Name").GetString();

                    u2.Name = GetWert("Unterkunft2_Name").GetString();

                    if (HatWert("Unterkunft2_Straße"))
                        u2.Strasse = GetWert("Unterkunft2_Straße").GetString();
                    if (HatWert("Unterkunft2_PLZ"))
                        u2.PLZ = GetWert("Unterkunft2_PLZ").GetString();
                    if (HatWert("Unterkunft2_Ort"))
                        u2.Ort = GetWert("Unterkunft2_Ort").GetString();
                    if (HatWert("Unterkunft2_Stadtteil"))
                        u2.StadtTeil = GetWert("Unterkunft2_Stadtteil").GetString();

                    ImportDyn(u2, "Unterkunft2_");

                    u2.DatenSpeichern(fm);
                    fm.GetUnterkuenfte(true, true, false, false, null, null, null, null, null, null);
                }
                else
                {
                    if (HatWert("Unterkunft2_Straße") && String.IsNullOrWhiteSpace(u2.Strasse))
                        u2.Strasse = GetWert("Unterkunft2_Straße").GetString();
                    if (HatWert("Unterkunft2_PLZ") && String.IsNullOrWhiteSpace(u2.PLZ))
                        u2.PLZ = GetWert("Unterkunft2_PLZ").GetString();
                    if (HatWert("Unterkunft2_Ort") && String.IsNullOrWhiteSpace(u2.Ort))
                        u2.Ort = GetWert("Unterkunft2_Ort").GetString();
                    if (HatWert("Unterkunft2_Stadtteil") && String.IsNullOrWhiteSpace(u2.StadtTeil))
                        u2.StadtTeil = GetWert("Unterkunft2_Stadtteil").GetString();

                    ImportDyn(u2, "Unterkunft2_");

                    u2.DatenSpeichern(fm);
                }
            }
            #endregion

            #region Betreuer
            // A local bt, separate from the cached field. The caretaker is matched by the full
            // text of Betreuer_NameVorname through FindPerson.
            IPerson bt = null;
            s = GetWert("Betreuer_NameVorname").GetString();
            if (!String.IsNullOrWhiteSpace(s))
            {
                bt = fm.FindPerson(s);
                if (bt == null)
                {
                    bt = fm.NewItem<IPerson>();
                    // A new person is split at the first comma only. "Doe, Jane" gives Name Doe
                    // and Vorname Jane, "Doe, Jane, Ann" gives Vorname "Jane, Ann", and text
                    // without a comma becomes the Name unchanged.
                    String[] sa = s.Split(new char[] { ',' }, 2);
                    if (sa.Length >= 2)
                    {
                        bt.Name = sa[0].Trim();
                        bt.Vorname = sa[1].Trim();
                    }
                    else
                        bt.Name = s;

                    bt.DatenSpeichern(fm);

                    // The role Betreuer is created on demand with AlleGruppenAnsicht set to 1.
                    // Only newly created persons receive it; a person found by name keeps their
                    // existing roles.
                    IRolle r = fm.GetRolle("Betreuer");
                    if (r == null)
                    {
                        r = fm.NewItem<IRolle>();
                        r.Name = "Betreuer";
                        r.DatenSpeichern(fm);

                        r.SetBerechtigung(fm, Berechtigung.AlleGruppenAnsicht, 1);
                    }
                    bt.SetRolle(fm, r, true);

                }
                // Whether found or new, the person is linked to the refugee every time the row
                // names a caretaker.
                fl.AddBetreuer(fm, bt, null);
            }
            #endregion

            #region Basisdaten
            // GetWert builds the combined text from the separate columns when no combined column
            // is given. Text with a comma is split at the comma. Otherwise the last space
            // separates Vorname from Name: "Jane Ann Doe" has its last space at index 8, giving
            // Vorname "Jane Ann" and Name "Doe". A single word becomes the Name.
            String vn = GetWert("NameVorname").GetString();

            if (!String.IsNullOrWhiteSpace(vn))
            {
                if (vn.Contains(","))
                {
                    fl.Name = vn.Vor(",", true).Trim();
                    fl.Vorname = vn.Nach(",", true).Trim();
                }
                else if (vn.Contains(" "))
                {
                    vn = vn.Trim();
                    int i = vn.LastIndexOf(' ');
                    fl.Vorname = vn.Prefix(i).Trim();
                    fl.Name = vn.Substring(i + 1).Trim();
                }
                else
                    fl.Name = vn;
            }

            // Separate Name and Vorname columns are applied after the split, so they override it.
            if (HatWert("Name"))
                fl.Name = GetWert("Name").GetString();
            if (HatWert("Vorname"))
                fl.Vorname = GetWert("Vorname").GetString();
            if (HatWert("Familie"))
                fl.SetFamilie(fm, GetWert("Familie").GetString());
            // Geschlecht is applied after Anrede and wins when both columns have values.
            if (HatWert("Anrede"))
                fl.Geschlecht = GetWert("Anrede").GetString();
            if (HatWert("Geschlecht"))
                fl.Geschlecht = GetWert("Geschlecht").GetString();

            if (HatWert("Nationalitaet"))      // Umgehung eines alten Fehlers
                fl.Nationalitaet = LookUp(1, GetWert("Nationalitaet").GetString());
            // The Nationalität spelling is applied after the other one and wins when both have
            // values.
            if (HatWert("Nationalität"))
                fl.Nationalitaet = LookUp(1, GetWert("Nationalität").GetString());
            if (HatWert("GeburtsDatum"))
                fl.GeburtsDatum = GetWert("GeburtsDatum").GetDateNull();
            if (HatWert("KennNummer"))
                fl.KennNummer = GetWert("KennNummer").GetString();
            // List-type columns such as SprachNiveau, Religion, Status and KostenTraeger pass
            // through LookUp with a list number before being stored. Free-text columns are stored
            // as read.
            if (HatWert("SprachNiveau"))
                fl.SprachNiveau = LookUp(2, GetWert("SprachNiveau").GetString());
            if (HatWert("AufWarteliste"))
                fl.AufWarteliste = GetWert("AufWarteliste").GetBool();
            if (HatWert("WarteListeAb"))
                fl.WarteListeAb = GetWert("WarteListeAb").GetDateNull();
            if (HatWert("Religion"))
                fl.Religion = LookUp(12, GetWert("Religion").GetString());
            if (HatWert("Status"))
                fl.Status = LookUp(11, GetWert("Status").GetString());
            if (HatWert("Gebühren_Status"))
                fl.GebStatus = LookUp(34, GetWert("Gebühren_Status").GetString());
            if (HatWert("StatusSeit"))
                fl.StatusSeit = GetWert("StatusSeit").GetDateNull();
            if (HatWert("KostenTraeger"))
                fl.KostenTraeger = LookUp(30, GetWert("KostenTraeger").GetString());
            if (HatWert("KostenTraegerSeit"))
                fl.KostenTraegerSeit = GetWert("KostenTraegerSeit").GetDateNull();
            // KrankenKarte is stored as a date.
            if (HatWert("KrankenKarte"))
                fl.KrankenKarte = GetWert("KrankenKarte").GetDateNull();
            if (HatWert("FamilienStand"))
                fl.FamilienStand = LookUp(14, GetWert("FamilienStand").GetString());
            if (HatWert("AnzahlKinder"))
                fl.AnzahlKinder = GetWert("AnzahlKinder").GetIntNull();
            if (HatWert("FamilieIn"))
                //FamilieIn (Land)
                fl.FamilieIn = LookUp(15, GetWert("FamilieIn").GetString());
            if (HatWert("Ethnie"))
                fl.Ethnie = LookUp(16, GetWert("Ethnie").GetString());
            if (HatWert("Aktenzeichen"))
                fl.Aktenzeichen = GetWert("Aktenzeichen").GetString();
            if (HatWert("AufenthaltsTitel"))
                fl.AufenthaltsTitel = LookUp(17, GetWert("AufenthaltsTitel").GetString());
            if (HatWert("AufenthaltsTitelSeit"))
                fl.AufenthaltsTitelSeit = GetWert("AufenthaltsTitelSeit").GetDateNull();
            if (HatWert("WarnHinweis"))
                fl.WarnHinweis = GetWert("WarnHinweis").GetString();
            if (HatWert("ImportNummer"))
                fl.ImportNummer = GetWert("ImportNummer").GetString();
            if (HatWert("Anschrift"))
                fl.Anschrift = GetWert("Anschrift").GetString();
            if (HatWert("ZugangsDatum"))
                fl.ZugangDatum = GetWert("ZugangsDatum").GetDateNull();
            if (HatWert("AbgangsDatum"))
                fl.AbgangDatum = GetWert("AbgangsDatum").GetDateNull();
            if (HatWert("KurseFortsetzen"))
                fl.KurseFortsetzen = GetWert("KurseFortsetzen").GetBool();
            if (HatWert("Anmerkungen"))
                fl.Anmerkungen = GetWert("Anmerkungen").GetString();
            if (HatWert("AbgangsGrund"))
                fl.AbgangGrund = LookUp(7, GetWert("AbgangsGrund").GetString());
            if (HatWert("SprachTestEinladung"))
                fl.SprachTestEinladung = GetWert("SprachTestEinladung").GetDateNull();
            if (HatWert("DebitorKennung"))
                fl.DebitorKennung = GetWert("DebitorKennung").GetString();
            #endregion

            #region DynamikFelder
            // Each refugee dynamic field in dynIndex that has a value in the row is written as
            // text through dbo.
            foreach (var kv in dynIndex)
                if (HatWert(kv.Key))
                    dbo.SetDyn(fm, kv.Value, GetWert(kv.Key).GetString());
            #endregion

            // A number is generated only when neither the row nor the stored record supplied one,
            // and this happens before the save.
            if (String.IsNullOrWhiteSpace(fl.KennNummer))
                fl.SetKennNummer(fm);
            // The refugee is saved before any placement is created; UnterbringungSpeichern links
            // each new placement to fl.
            fl.DatenSpeichern(fm);


            #region Unterbringung u1

            // Locals, separate from the cached fields. Each stays null unless
            // UnterbringungSpeichern created a new placement.
            IUnterbringung ub1 = null, ub2 = null;

            UnterbringungSpeichern(u, out ub1, GetWert("Unterkunft_Raum").GetString(),
                GetWert("Unterkunft_Etage").GetString(),GetWert("Unterkunft_Seit").GetDateNull(),
                GetWert("Unterkunft_Bis").GetDateNull(),GetWert("Unterkunft_Betten").GetIntNull(),
                GetWert("Unterkunft_Flaeche").GetDoubleNull(),GetWert("WE_Name").GetString(),
                GetWert("WE_Bemerkung").GetString(),GetWert("WE_GemeinschaftsFläche").GetDoubleNull(),
                GetWert("WE_Art").GetString());
            #endregion

            #region Unterbringung u2
            UnterbringungSpeichern(u2, out ub2, GetWert("Unterkunft2_Raum").GetString(),
               GetWert("Unterkunft2_Etage").GetString(), GetWert("Unterkunft2_Seit").GetDateNull(),
               GetWert("Unterkunft2_Bis").GetDateNull(), GetWert("Unterkunft2_Betten").GetIntNull(),
               GetWert("Unterkunft2_Flaeche").GetDoubleNull(), GetWert("WE2_Name").GetString(),
               GetWert("WE2_Bemerkung").GetString(), GetWert("WE2_GemeinschaftsFläche").GetDoubleNull(),
               GetWert("WE2_Art").GetString());
            #endregion

            //Timeslot bereinigen
            if (ub1 != null && ub2 != null)
            {
                // When both placements are new, the one starting earlier is ended at the other's
                // start. Example: if ub1 starts at T1 and ub2 at a later T2, ub1.DatumBis becomes
                // T2. With equal starts, ub2 ends where it begins. This replaces any Bis taken
                // from the row or from AbgangDatum.
                if (ub1.DatumVon != null && ub2.DatumVon != null)
                {
                    if (ub1.DatumVon < ub2.DatumVon)
                    {
                        ub1.DatumBis = ub2.DatumVon;
                        ub1.DatenSpeichern(fm);
                    }
                    else
                    {
                        ub2.DatumBis = ub1.DatumVon;
                        ub2.DatenSpeichern(fm);
                    }
                }
                else if (ub1.DatumVon != null)
                {
                    // When only one start date is known, the other placement is ended at that
                    // date. When neither has a start date, both stay unchanged.
                    ub2.DatumBis = ub1.DatumVon;
                    ub2.DatenSpeichern(fm);
                }
                else if (ub2.DatumVon != null)
                {
                    ub1.DatumBis = ub2.DatumVon;
                    ub1.DatenSpeichern(fm);
                }
            }

            // Dyn-Raum
            if (ub1?.Raum != null)
            {
                // Room and living-unit dynamic columns are applied only to rooms reached through a
                // newly created placement. When the placement already existed, the row's Raum_ and
                // WE_ columns are not written here.
                ImportDyn(ub1.Raum, "Raum_");
                ub1.Raum.DatenSpeichern(fm);
            }
            if (ub2?.Raum != null)
            {
                ImportDyn(ub2.Raum, "Raum2_");
                ub2.Raum.DatenSpeichern(fm);
            }
            if (ub1?.Raum?.WohnEinheit != null)
            {
                ImportDyn(ub1.Raum.WohnEinheit, "WE_");
                ub1.Raum.WohnEinheit.DatenSpeichern(fm);
            }
            if (ub2?.Raum?.WohnEinheit != null)
            {
                ImportDyn(ub2.Raum.WohnEinheit, "WE2_");
                ub2.Raum.WohnEinheit.DatenSpeichern(fm);
            }
        }

        /// <summary>
        /// Checks an import definition before any row is processed. It returns the first problem as
        /// a German message, or null when the import may start. The checks run in this order: name
        /// mapping, placement details without an Unterkunft name, match-field rules, then the file.
        /// </summary>
        public override String CheckImport(IImportDefinition CurImport, Set<String> NullFelder)
        {
            if (!(CurImport.WirdImportiert("Name") || CurImport.WirdImportiert("NameVorname")))
                return "Das Feld 'Name' muss zugewiesen werden";

            // Placement detail columns cannot be stored without the Unterkunft name, because
            // EndImport creates a placement only when Unterkunft_Name has a value.
            if (!CurImport.WirdImportiert("Unterkunft_Name")
                && CurImport.WirdImportiert("Unterkunft_Raum", "Unterkunft_Betten",
                "Unterkunft_Flaeche", "Unterkunft_Seit",
                "Unterkunft_Straße", "Unterkunft_PLZ",
                "Unterkunft_Ort", "Unterkunft_Stadtteil"))
                return "Ohne Unterkunftsnamen können keine Detaildaten gespeichert werden";

            if (!CurImport.WirdImportiert("Unterkunft2_Name")
                && CurImport.WirdImportiert("Unterkunft2_Raum", "Unterkunft2_Betten",
                "Unterkunft2_Flaeche", "Unterkunft2_Seit",
                "Unterkunft2_Straße", "Unterkunft2_PLZ",
                "Unterkunft2_Ort", "Unterkunft2_Stadtteil"))
                return "Ohne Unterkunftsnamen2 können keine Detaildaten gespeichert werden";


            // A match field is required when records are matched by name or by field value, or
            // when a marker field is set.
            if ((CurImport.Abgleich.In(AbgleichModus.NameVorname, AbgleichModus.WertFeldvergleich))
                || !String.IsNullOrWhiteSpace(CurImport.MarkerFeld))
            {
                if (String.IsNullOrWhiteSpace(CurImport.AbgleichFeld))
                    return "Bitte ein Abgleichfeld angeben";
                else if (CurImport.AbgleichFeld.GleichCI("NameVorname"))
                {
                    // Matching on NameVorname needs both separate columns mapped and filled.
                    // NullFelder is checked with the import-side names that ImportName returns.
                    if (!(CurImport.WirdImportiert("Name") && CurImport.WirdImportiert("Vorname")))
                        return "Für den Abgleich müssen 'Name' und 'Vorname' durch den Import gefüllt werden";
                    if (NullFelder.Contains(CurImport.ImportName("Name")) || NullFelder.Contains(CurImport.ImportName("Vorname")))
                        return "Die Datenfelder 'Name' und 'Vorname' müssen in allen Datensätzen gefüllt sein";
                }
                else
                {
                    // For any other match field, the column must be mapped (FindPrgName returns a
                    // negative value when it is not) and must not appear in NullFelder.
                    int i = CurImport.FindPrgName(CurImport.AbgleichFeld);
                    if (i < 0)
                        return "Das Abgleichfeld muss durch den Import gefüllt werden";
                    if (NullFelder.Contains(CurImport.ImportName(CurImport.AbgleichFeld)))
                        return "Das Abgleichfeld muss immer gefüllt sein";
                }
            }

            if (String.IsNullOrWhiteSpace(CurImport.DateiName))
                return "Bitte einen Dateinamen angeben";

            // The file checks come last, so errors in the definition are reported even when the
            // file is missing.
            if (!System.IO.File.Exists(CurImport.DateiName))
                return String.Format("Die Datei '{0}' existiert nicht", CurImport.DateiName);

            return null;
        }

        /// <summary>
        /// Returns the separator for a value Wert from source column extName when several columns
        /// feed the field name, and an empty value gets none. For anmerkungen (compared
        /// case-sensitively) each value is headed by its column name: the first as "Info\n", later
        /// ones as "\n\nInfo\n", so the blocks are divided by a blank line. Other fields get
        /// nothing before their first value and a single space before each later one.
        /// </summary>
        public override string DatenTrenner(string name, string extName, string wBisher, string Wert)
        {
            if (String.IsNullOrWhiteSpace(Wert))
                return "";

            if (String.IsNullOrWhiteSpace(wBisher))
            {
                if (name == "anmerkungen")
                    return String.Format("{0}\n", extName);
                else
                    return "";
            }

            if (name == "anmerkungen")
                return String.Format("\n\n{0}\n", extName);
            else
                return " ";
        }
    }


}
