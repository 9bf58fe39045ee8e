/*
 * Imports accommodations (Unterkunft) from a source file, together with an optional room, floor
 * and housing unit per row. The constructor builds the list of importable column names and adds
 * every existing accommodation to the inherited `gesamt` list. `SetDBO` selects the target
 * accommodation and caches its first room and first unit. `GetField` reads room and unit values
 * from that cache, while `DoSetField` writes only the accommodation's own fields. `EndImport` then
 * uses the row values collected through `GetWert`/`HatWert` to find or create the unit, then the
 * room and its floor, and finally to update and save the accommodation. `CheckImport` validates
 * the import definition before any of this runs.
 */
using flInterface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Utils;

namespace flDatabase
{
    /// <summary>
    /// Importieren von Unterkünften
    /// </summary>
    public class TImportHelperUnterkünfte : TImportHelper
    {
        /// <summary>
        /// Fixed column names. The "Raum_" and "WE_" prefixes are what `GetField`'s default branch
        /// and the `ImportDyn` calls in `EndImport` use to tell room and unit columns apart from
        /// accommodation columns. The switch cases must equal these names lowercased, e.g.
        /// "Raum_Flaeche" becomes "raum_flaeche".
        /// </summary>
        static string[] iFeldNamen = "Name,Straße,PLZ,Ort,Stadtteil,Art,Inaktiv,Mietende,Eignung,Gemeinschaftsfläche,privat,Überlassung,AnbieterArt,Gemeindeschlüssel,Kennung,Raum_Name,Raum_Betten,Raum_Flaeche,Raum_Etage,Raum_Sperre,Raum_Exclusiv,Raum_Eignung,Raum_Art,Raum_ZusatzBetten,WE_Name,WE_Bemerkung,WE_GemeinschaftsFläche,WE_Art"
                                    .Split(',');

        /// <summary>
        /// Unterkunft
        /// </summary>
        IUnterkunft uk = null;
        /// <summary>
        /// Raum
        /// </summary>
        IUnterkunftRaum ra = null;
        /// <summary>
        /// Wohneinheit
        /// </summary>
        IUnterkunftWohnEinheit we = null;

        /// <summary>
        /// Initialisieren
        /// </summary>
        /// <param name="fm">FlüMa-Instanz</param>
        public TImportHelperUnterkünfte(IFlueMa fm)
            : base(fm, iFeldNamen, DynBereiche.Unterkunft)
        {
            // Dynamic room fields are offered with the "Raum_" prefix, e.g. a room field "Zustand"
            // becomes "Raum_Zustand", so they cannot clash with the accommodation's own dynamic
            // fields.
            foreach (IDynamikFeld df in fm.GetDynamikFelder(DynBereiche.Unterkunftraum, false))
                FeldNamen.Add("Raum_" + df.Name);
            // Dynamic unit fields get the "WE_" prefix in the same way.
            foreach (IDynamikFeld df in fm.GetDynamikFelder(DynBereiche.Unterkunftwe, false))
                FeldNamen.Add("WE_" + df.Name);
            // Sorting mixes the fixed and the dynamic names into one alphabetical list.
            FeldNamen.Sort();        

            // Existing accommodations go into the inherited `gesamt` list.
            gesamt.AddRange(fm.GetUnterkuenfte());
        }

        /// <summary>
        /// Daten zuweisen
        /// </summary>
        /// <param name="ob">Ausgewählter DBO</param>
        public override void SetDBO(IDBObjekt ob)
        {
            // The base class is updated first, then the cast, which throws if `ob` is not an
            // `IUnterkunft`.
            base.SetDBO(ob);
            uk = (IUnterkunft)ob;
            var rs = uk.GetRaeume(fm);
            // Only the first room is exposed for reading. It is null when the accommodation has
            // none, so the room getters return null.
            ra = (rs == null || rs.Length == 0) ? null : rs[0];
            var wes = uk.GetWohneinheiten(fm);
            // Same rule for housing units: the first unit or null.
            we = (wes == null || wes.Length == 0) ? null : wes[0];
        }

        /// <summary>
        /// Daten einlesen
        /// </summary>
        /// <param name="ob">Ausgewählter DBO</param>
        /// <param name="name">Feldname</param>
        public override Object GetField(IDBObjekt ob, string name)
        {
            // Room and unit values come from the `ra`/`we` fields set by the last `SetDBO`, not
            // from `ob`. Call `SetDBO` with the same object first.
            IUnterkunft uk = (IUnterkunft)ob;
            // Matching is case-insensitive, e.g. "Raum_Betten" and "raum_betten" both hit the same
            // case.
            string nm = name.ToLower();
            switch (nm)
            {
                case "name":
                    return uk.Name;
                // Both spellings of the street column map to `Strasse`.
                case "strasse":
                case "straße":
                    return uk.Strasse;
                case "plz":
                    return uk.PLZ;
                case "ort":
                    return uk.Ort;
                case "stadtteil":
                    return uk.StadtTeil;
                case "art":
                    return uk.Art;
                case "inaktiv":
                    return uk.inaktiv;
                case "mietende":
                    return uk.MietEnde;
                case "eignung":
                    return uk.Eignung;
                case "gemeinschaftsfläche":
                    return uk.GemFläche;
                case "privat":
                    return uk.privat;
                case "überlassung":
                    return uk.Ueberlassung;
                case "anbieterart":
                    return uk.AnbieterArt;
                case "gemeindeschlüssel":
                    return uk.GemeindeSchluessel;
                case "kennung":
                    return uk.Kennung;
                case "raum_name":
                    return ra?.Name;
                case "raum_betten":
                    return ra?.Betten;
                case "raum_flaeche":
                    return ra?.Flaeche;
                case "raum_etage":
                    // Gives the floor's name, or null when there is no room or the room has no
                    // floor.
                    return ra?.Etage?.Name;
                case "raum_sperre":
                    return ra?.Sperre;
                case "raum_exclusiv":
                    return ra?.Exklusiv;
                case "raum_eignung":
                    return ra?.Eignung;
                case "raum_art":
                    return ra?.Art;
                case "raum_zusatzbetten":
                    return ra?.BettenAdd;
                case "we_name":
                    return we?.Name;
                case "we_bemerkung":
                    return we?.Bemerkung;
                case "we_gemeinschaftsfläche":
                    return we?.GemFläche;
                case "we_art":
                    return we?.Art;
                default:
                    // Unmatched "raum_" names go to the room's dynamic fields. They use the
                    // original-case name and `Nach("_")`, and never reach the accommodation's
                    // `dynIndex`.
                    if (nm.StartsWith("raum_"))
                        return ra?.GetDyn(fm, name.Nach("_"));
                    // Unmatched "we_" names go to the unit's dynamic fields in the same way.
                    if (nm.StartsWith("we_"))
                        return we?.GetDyn(fm, name.Nach("_"));
                    // `dynIndex` is searched with the lowercased name. Unknown names give null
                    // rather than an error.
                    if (dynIndex.TryGetValue(name.ToLower(), out IDynamikFeld idf))
                        return uk.GetDyn(fm, idf);
                    return null;
            }
        }

        /// <summary>
        /// Daten schreiben
        /// </summary>
        /// <param name="ob">Ausgewählter DBO</param>
        /// <param name="name">Feldname</param>
        public override void DoSetField(IDBObjekt ob, string name, Object Wert)
        {
            // Only accommodation fields are written here. Room and unit columns fall through to
            // the default branch and are applied in `EndImport` instead.
            IUnterkunft uk = (IUnterkunft)ob;
            string nm = name.ToLower();
            switch (nm)
            {
                case "name":
                    uk.Name = Wert.GetString();
                    break;
                case "strasse":
                case "straße":
                    uk.Strasse = Wert.GetString();
                    break;
                case "plz":
                    uk.PLZ = Wert.GetString();
                    break;
                case "ort":
                    uk.Ort = Wert.GetString();
                    break;
                case "stadtteil":
                    uk.StadtTeil = Wert.GetString();
                    break;
                case "art":
                    uk.Art = Wert.GetString();
                    break;
                case "inaktiv":
                    // Each value is converted with the `Utils` conversion that matches the
                    // property type (string, bool, nullable date or double).
                    uk.inaktiv = Wert.GetBool();
                    break;
                case "mietende":
                    uk.MietEnde = Wert.GetDateNull();
                    break;
                case "eignung":
                    uk.Eignung = Wert.GetString();
                    break;
                case "gemeinschaftsfläche":
                    uk.GemFläche = Wert.GetDoubleNull();
                    break;
                case "privat":
                    uk.privat = Wert.GetBool();
                    break;
                case "überlassung":
                    uk.Ueberlassung = Wert.GetString();
                    break;
                case "anbieterart":
                    uk.AnbieterArt = Wert.GetString();
                    break;
                case "gemeindeschlüssel":
                    uk.GemeindeSchluessel = Wert.GetString();
                    break;
                case "kennung":
                    uk.Kennung = Wert.GetString();
                    break;
                default:
                    // Names not in `dynIndex` are ignored without any error.
                    if (dynIndex.TryGetValue(name.ToLower(), out IDynamikFeld idf))
                        SetDynVal(uk, idf, Wert);
                    break;
            }
        }

        /// <summary>
        /// Import beendet, Quelle nach Importieren von Unterkunftsdetails
        /// </summary>
        public override void EndImport()
        {
            // Kept outside the `if` block so the room section below can link the room to this
            // unit.
            IUnterkunftWohnEinheit weDB = null;
            string weName = GetWert("WE_Name").GetString();
            // An empty or whitespace unit name skips unit handling completely, including
            // `WE_Bemerkung`, `WE_Art` and the unit's dynamic fields.
            if (!String.IsNullOrWhiteSpace(weName))
            {   // Wohneinheit
                // Units are matched by name within this accommodation. A new unit is saved once on
                // creation and again at the end of this block.
                weDB = uk.FindWohnEinheit(fm, weName);
                if (weDB == null)
                {   // Neu anlegen
                    weDB = fm.NewItem<IUnterkunftWohnEinheit>();
                    weDB.Name = weName;
                    weDB.Unterkunft = uk;
                    weDB.DatenSpeichern(fm);
                }
                // `HatWert` guards each assignment, so columns without a value keep the stored
                // data instead of clearing it.
                if (HatWert("WE_Bemerkung"))
                    weDB.Bemerkung = GetWert("WE_Bemerkung").GetString();
                if (HatWert("WE_GemeinschaftsFläche"))
                    weDB.GemFläche = GetWert("WE_GemeinschaftsFläche").GetDoubleNull();
                if (HatWert("WE_Art"))
                    weDB.Art = GetWert("WE_Art").GetString();
                // Applies the "WE_"-prefixed dynamic columns to the unit.
                ImportDyn(weDB, "WE_");
                weDB.DatenSpeichern(fm);
            }

            // Rooms are handled after units so that `weDB` is already known.
            string raName = GetWert("Raum_Name").GetString();
            if (!String.IsNullOrWhiteSpace(raName))
            {   // Raum
                // Rooms are matched by name within this accommodation. A missing room is created
                // and saved first, then filled and saved again.
                var raDB = uk.FindRaum(fm, raName);
                if (raDB == null)
                {   // Neu anlegen
                    raDB = fm.NewItem<IUnterkunftRaum>();
                    raDB.Name = raName;
                    raDB.Unterkunft = uk;
                    raDB.DatenSpeichern(fm);
                    uk.GetRaeume(fm);
                }

                if (HatWert("Raum_Flaeche"))
                    raDB.Flaeche = GetWert("Raum_Flaeche").GetDouble();
                if (HatWert("Raum_Betten"))
                    raDB.Betten = GetWert("Raum_Betten").GetInt();
                if (HatWert("Raum_Sperre"))
                    raDB.Sperre = GetWert("Raum_Sperre").GetDateNull();
                if (HatWert("Raum_Exclusiv"))
                    raDB.Exklusiv = GetWert("Raum_Exclusiv").GetBool();
                if (HatWert("Raum_Eignung"))
                    raDB.Eignung = GetWert("Raum_Eignung").GetString();
                if (HatWert("Raum_Art"))
                    raDB.Art = GetWert("Raum_Art").GetString();
                if (HatWert("Raum_ZusatzBetten"))
                    raDB.BettenAdd = GetWert("Raum_Zusatzbetten").GetIntNull();
                // The floor is looked up by name in the same accommodation and created when not
                // found.
                if (HatWert("Raum_Etage"))
                {   // Etage
                    string efName = GetWert("Raum_Etage").GetString();
                    var efDB = uk.FindEtage(fm, efName);
                    if (efDB == null)
                    {   // Neu anlegen
                        efDB = fm.NewItem<IUnterkunftEtage>();
                        efDB.Unterkunft = uk;
                        efDB.Name = efName;
                        efDB.DatenSpeichern(fm);
                        uk.GetEtagen(fm);
                    }
                    raDB.Etage = efDB;
                }
                // The room is linked only when this row named a unit. Otherwise any existing link
                // stays unchanged.
                if (weDB != null)
                    raDB.WohnEinheit = weDB;
                ImportDyn(raDB, "Raum_");
                raDB.DatenSpeichern(fm);
            }

            // The accommodation's own fields are written last, after the room and unit, each only
            // when its column has a value.
            if (HatWert("Name"))
                uk.Name = GetWert("Name").GetString();
            if (HatWert("Strasse"))
                uk.Strasse = GetWert("Strasse").GetString();
            // When both street spellings carry values, "Straße" is applied last and wins.
            if (HatWert("Straße"))
                uk.Strasse = GetWert("Straße").GetString();
            if (HatWert("PLZ"))
                uk.PLZ = GetWert("PLZ").GetString();
            if (HatWert("Ort"))
                uk.Ort = GetWert("Ort").GetString();
            if (HatWert("Stadtteil"))
                uk.StadtTeil = GetWert("Stadtteil").GetString();
            if (HatWert("Art"))
                uk.Art = GetWert("Art").GetString();
            if (HatWert("Inaktiv"))
                uk.inaktiv = GetWert("Inaktiv").GetBool();
            if (HatWert("Mietende"))
                uk.MietEnde = GetWert("Mietende").GetDateNull();
            if (HatWert("Eignung"))
                uk.Eignung = GetWert("Eignung").GetString();
            if (HatWert("Gemeinschaftsfläche"))
                uk.GemFläche = GetWert("Gemeinschaftsfläche").GetDoubleNull();
            if (HatWert("privat"))
                uk.privat = GetWert("privat").GetBool();
            if (HatWert("Überlassung"))
                uk.Ueberlassung = GetWert("Überlassung").GetString();
            if (HatWert("AnbieterArt"))
                uk.AnbieterArt = GetWert("AnbieterArt").GetString();
            if (HatWert("Gemeindeschlüssel"))
                uk.GemeindeSchluessel = GetWert("Gemeindeschlüssel").GetString();
            if (HatWert("Kennung"))
                uk.Kennung = GetWert("Kennung").GetString();
            // Dynamic accommodation fields are written through the inherited `dbo` as strings.
            foreach (KeyValuePair<string, IDynamikFeld> i in dynIndex)
                if (HatWert(i.Key))
                    dbo.SetDyn(fm, i.Value, GetWert(i.Key).GetString());

            // A single save stores all accommodation changes made above.
            uk.DatenSpeichern(fm);
        }

        /// <summary>
        /// Check, ob alle benötigten Felder zugewiesen sind
        /// </summary>
        /// <param name="CurImport">Import-Def</param>
        /// <param name="NullFelder">Leerfelder</param>
        public override string CheckImport(IImportDefinition CurImport, Utils.Set<string> NullFelder)
        {
            // Name muss angegeben sein
            if (!CurImport.WirdImportiert("Name"))
                return "Das Feld 'Name' muss zugewiesen werden";

            // Returns the first problem found as a message, or null when the definition is usable.
            // Checks run in this order: name, room details, unit details, matching field, file.
            if (!CurImport.WirdImportiert("Raum_Name"))
            {   // Raumfelder geben darf sonst nichts mehr angegeben sein bis auf Wohneinheit
                // Room details without a room name are rejected, because `EndImport` would have no
                // room to put them on.
                if (CurImport.WirdImportiert("Raum_Betten", "Raum_Flaeche", "Raum_Etage",
                    "Raum_Sperre", "Raum_Exclusiv", "Raum_Eignung", "Raum_Art", "Raum_ZusatzBetten"))
                    return "Ohne Raumnamen können keine Detaildaten gespeichert werden";
            }

            if (!CurImport.WirdImportiert("WE_Name"))
            {   // Wohneinheitfelder nur mit WE-Namen
                // Unit details likewise need `WE_Name`, since `EndImport` skips all unit values
                // without it.
                if (CurImport.WirdImportiert("WE_Bemerkung", "WE_GemeinschaftsFläche", "WE_Art"))
                    return "Ohne WE-Namen können keine Detaildaten gespeichert werden";
            }

            // A matching field is required in both matching modes, or whenever a marker field is
            // set.
            if (CurImport.Abgleich.In(AbgleichModus.AbgleichUndNeu, AbgleichModus.Abgleich) || !String.IsNullOrWhiteSpace(CurImport.MarkerFeld))
            {   // Abgleichfeld prüfen
                if (String.IsNullOrWhiteSpace(CurImport.AbgleichFeld))
                    return "Bitte ein Abgleichfeld angeben";
                // A negative index means no import column fills the matching field.
                int idx = CurImport.FindPrgName(CurImport.AbgleichFeld);
                if (idx < 0)
                    return "Das Abgleichfeld muss durch den Import gefüllt werden";
                // Rejected when the source column mapped to the matching field is listed among the
                // columns that have empty values.
                if (NullFelder.Contains(CurImport.ImportName(CurImport.AbgleichFeld)))
                    return "Das Abgleichfeld muss immer gefüllt sein";
            }

            // File checks come last, so definition errors are reported even before a file is
            // chosen.
            if (String.IsNullOrWhiteSpace(CurImport.DateiName))
                return "Bitte einen Dateinamen angeben";
            if (!File.Exists(CurImport.DateiName))
                return $"Die Datei '{CurImport.DateiName}' existiert nicht";
            return null;
        }

        /// <summary>
        /// Trenner beim Zusammenfügen zweier Felder
        /// </summary>
        /// <param name="name">Feldname</param>
        /// <param name="extName">Externer Name</param>
        /// <param name="wBisher">Bisheriger Wert</param>
        /// <param name="Wert">Neuer Wert</param>
        public override string DatenTrenner(string name, string extName, string wBisher, string Wert)
        {
            // Returns the separator placed before `Wert` when several source columns are merged
            // into one field. An empty new value gets no separator.
            if (String.IsNullOrWhiteSpace(Wert))
                return "";
            if (String.IsNullOrWhiteSpace(wBisher))
            {   // Ist in der Zeile noch nichts drin
                // For "anmerkungen", the first value is introduced by its external column name,
                // e.g. "Info\n". Other fields start with nothing.
                if (name == "anmerkungen")
                    return $"{extName}\n";
                else
                    return "";
            }
            // Later values get a blank-line-separated header for "anmerkungen" ("\n\nInfo\n"). All
            // other fields are joined with a single space. The comparison is case-sensitive.
            switch (name)
            {
                case "anmerkungen":
                    return $"\n\n{extName}\n";
                default:
                    return " ";
            }
        }
    }
}
