/*
 * Builds the list of column descriptors for one data area and loads and stores each column's
 * settings in key/value settings through fm. The settings are order, width, visibility, mandatory
 * flag, table membership, access level, data column and label. The constructor clones the area's
 * fixed table from GetSpaltenDaten and appends the area's dynamic fields. LoadConfig then lays the
 * stored settings over sDaten, preferring per-user values and falling back to global ones, and
 * SaveConfig writes them back. ev turns each generic settings key into the key of the current
 * area, so every area goes through the same load and save code. Settings are matched to columns by
 * Nummer, never by array position, and LoadConfig also fills the name maps that iName and eName
 * read.
 */
using System;
using System.Collections.Generic;

using Utils;
using DBTools;
using System.Linq;

namespace flInterface
{
  /// <summary>
  /// Holds the column set of one area for one instance. sDaten is the state that LoadConfig,
  /// SaveConfig, SetInfo and the lookups all read and change in place.
  /// </summary>
  public class SpaltenInfo
  {

    /// <summary>
    /// Help text with &lt;b&gt; markup, appended to the description of the 'Default-Label' column
    /// in the person table. Being const, it already has its value while the static tables are
    /// initialised.
    /// </summary>
    public const string SchutzLabelErklärung =
      "Die Schutz-Label dienen als Berechtigung zum"
      + " Zugriff auf vertrauliche Informationen"
      + " (Dokumente, Gesprächsnotizen).\n"
      + "Die möglichen Schutz-Label werden über den Menüpunkt '<b>Bereiche/Wertelisten</b>' definiert.\n"
      + "Die Vergabe der Berechtigungen erfolgt über '<b>Bereiche/Benutzerrollen</b>' ganz am Ende der Berechtigungen.";

    /// <summary>
    /// Column descriptors of this area: clones of the static table first, then dynamic fields.
    /// LoadConfig and SaveConfig re-sort it in place by AnzeigePosition.
    /// </summary>
    public SpaltenDaten[] sDaten;
    /// <summary>Höchste verwendete Spaltennummer</summary>
    public int MaxNum;

    /// <summary>
    /// Area whose static table, dynamic fields, settings keys and data columns this instance uses.
    /// </summary>
    public DynBereiche bereich;
    /// <summary>
    /// Read only by ev. For Krankenscheine, the values 2, 3 and 4 each select their own settings
    /// block, and any other value selects the base block.
    /// </summary>
    public int Typ;
    /// <summary>
    /// Source of dynamic fields, settings and data columns. The constructor accepts null, but
    /// LoadConfig, SaveConfig and SetInfo call it without a check, so they need it set.
    /// </summary>
    IFlueMa fm;

    /// <summary>
    /// Descriptor changed by the most recent SetInfo call; null until SetInfo runs.
    /// </summary>
    public SpaltenDaten li;

    /// <summary>
    /// Positions are handed out from 0 in insertion order: static entries in table order, then the
    /// area's dynamic fields, then, for UnterkunftPersonen, the Personen dynamic fields. Example: a
    /// table of 3 entries plus 2 dynamic fields gives positions 0 to 4. LoadConfig renumbers them
    /// from 1 later.
    /// </summary>
    public SpaltenInfo(IFlueMa fm, DynBereiche bereich, int Typ = 0)
    {
      this.fm = fm;
      this.bereich = bereich;
      this.Typ = Typ;
      List<SpaltenDaten> Sp = new List<SpaltenDaten>();
      int ap = 0;
      // Returns the shared static array of the area, or an empty array for an area without a
      // table.
      SpaltenDaten[] di = GetSpaltenDaten(bereich);
      MaxNum = 0;
      foreach (SpaltenDaten sd in di)
      {
        // Cloning keeps later changes through sDaten (positions, widths, flags, labels) out of the
        // static table, which every instance of the same area reads.
        SpaltenDaten sp = sd.Clone();
        sp.AnzeigePosition = ap++;
        // MaxNum follows only the static entries. The ids of the dynamic fields added below never
        // raise it.
        MaxNum = Math.Max(MaxNum, sd.Nummer);
        Sp.Add(sp);
      }
      // With fm null, only the static columns exist.
      if (fm != null)
      {
        foreach (IDynamikFeld df in fm.GetDynamikFelder(bereich))
        {
          // A dynamic field takes its field id as Nummer and is created with null as third
          // argument. Its Beschreibung is then copied from the field.
          SpaltenDaten sp = new SpaltenDaten(df.Name, df.id, null);
          sp.Beschreibung = df.Beschreibung;
          // ap keeps counting from the static entries, so dynamic fields come after them.
          sp.AnzeigePosition = ap++;
          Sp.Add(sp);
        }

        // In the combined UnterkunftPersonen table the person columns carry a 'p ' prefix (see
        // GetSpaltenDaten), so the Personen dynamic fields get the same prefix here.
        if (bereich == DynBereiche.UnterkunftPersonen)
        {
          foreach (IDynamikFeld df in fm.GetDynamikFelder(DynBereiche.Personen))
          {
            // Their Nummer is df.id as it is. GetSpaltenDaten shifts only the static person
            // columns.
            SpaltenDaten sp = new SpaltenDaten("p " + df.Name, df.id, null);
            sp.Beschreibung = df.Beschreibung;
            sp.AnzeigePosition = ap++;
            Sp.Add(sp);
          }
        }
      }
      // At this point the order of sDaten equals AnzeigePosition order.
      sDaten = Sp.ToArray();
    }

    /// <summary>
    /// Fixed columns of the refugee area. Each entry gives name, Nummer and help text. Array order
    /// is the default display order, while Nummer keys every stored setting. Numbers must therefore
    /// stay unique within a table and must not change, or saved widths, flags and orders attach to
    /// other columns. A new entry with an unused number is appended to a saved order by LoadConfig.
    /// </summary>
    static SpaltenDaten[] snFlüchtlinge = new SpaltenDaten[] { 
      new SpaltenDaten("Marker", 40,"Markierung des Datensatzes"),
      new SpaltenDaten("Kennnummer", 1, "Kennnummer des Flüchtlings\nDie Kennnummer sollte für jeden Flüchtling eindeutig vergeben werden"),
      new SpaltenDaten("Import-Nummer", 26, "Hier können Sie eine Weitere Kennnummer hinterlegen, z.B. aus den importierten  Alt-Daten"),
      new SpaltenDaten("Aktenzeichen", 23, "Hier können Sie ein Aktenzeichen z.B. aus dem Asylverfahren hinterlegen"),
      new SpaltenDaten("Geschlecht", 29, "Geschlecht des Flüchtlings"),
      new SpaltenDaten("Name", 2, "Personenname"),
      new SpaltenDaten("Vorname", 3, "Personenname"),
      new SpaltenDaten("Geburtsdatum", 8, "Geburtsdatum des Flüchtlings"),
      new SpaltenDaten("Alter", 31, "Alter des Flüchtlings"),
      new SpaltenDaten("UBDauer", 33, "Dauer der aktuellen Unterbringung"),
      new SpaltenDaten("Anschrift", 27, "Hier wird Bei Unterbringung und Abgang die Anschrift eingetragen.\nDie Wohnadresse ergibt sich ansonsten aus der Unterkunfts-Zuordnung des Flüchtlings."),
      new SpaltenDaten("Unterbringung", 30, "Hier wird die Adresse der aktuellen Unterbringung angezeigt\nDie Eingabe erfolgt über den Karteireiter 'Unterbringung'"),
      new SpaltenDaten("FamilienStand", 20, "Hier geben Sie den Familienstand des Flüchtlings ein"),
      new SpaltenDaten("Familie", 4, "Über diese Spalte kennzeichnen Sie die Familienzusammengehörigkeit.\nSie können hier eine Textbezeichnung oder z.B. die Kennnummer des 'Familienoberhauptes' eintragen."),
      new SpaltenDaten("AnzahlKinder", 21, "Hier können Sie hinterlegen, wie viele Kinder der Flüchtling hat"),
      new SpaltenDaten("Familie in", 22, "Hier geben Sie an, wo sich die Familie des Flüchtlings momentan befindet"),
      new SpaltenDaten("Status", 14, "Welchen Status hat der Flüchtling momentan"),
      new SpaltenDaten("Status seit", 15, "Seit wann hat der Flüchtling den angegebenen Status"),
      new SpaltenDaten("Gebühren-Status", 38, "Status-Angabe für die Berechnung von Unterbringungsgebühren"),
      new SpaltenDaten("Gebühren-Status seit", 39, "Gültigkeitsdatum der Status-Angabe für die Berechnung von Unterbringungsgebühren"),
      new SpaltenDaten("Aufenthalts-Titel", 25, "Als Ergänzung zum Status können Sie hier den Aufenthalts-Titel hinterlegen"),
      new SpaltenDaten("Aufenthalts-Titel seit", 37, "Als Ergänzung zum Status können Sie hier den Gültigkeits-Anfang des Aufenthalts-Titels hinterlegen"),
      new SpaltenDaten("Nationalität", 5, "Herkunftsland des Flüchtlings"),
      new SpaltenDaten("Ethnie", 24, "Als Ergänzung zum Herkunftsland und der Religionszugehörigkeit können Sie hier die Ethnie hinterlegen"),
      new SpaltenDaten("Religion", 6, "Religionszugehörigkeit des Flüchtlings"),
      new SpaltenDaten("Warn-Hinweis", 32, "Wichtige Hinweise zu dem Flüchtling"),
      new SpaltenDaten("Debitor-Kennung", 34, "Kennung für die Zahlungsverpflichtungen aus Gebührenbescheiden"),
      new SpaltenDaten("Sprach-Niveau", 10, "Welches Sprachniveau hat der Flüchtling momentan"),
      new SpaltenDaten("Sprachtest-Einladung", 11, "Wann wurde zuletzt zum Sprachtest eingeladen?"),
      new SpaltenDaten("Warteliste ab", 12, "Wann wurde der Flüchtling auf die Warteliste gesetzt"),
      new SpaltenDaten("Warteliste", 13, "Steht der Flüchtling momentan auf der Warteliste?"),
      new SpaltenDaten("Zugangsdatum", 28, "Datum, ab dem der Flüchtling ein Flüchtling Ihres Verwaltungsbereiches ist."),
      new SpaltenDaten("Abgangsdatum", 16, "Datum, ab dem der Flüchtling kein Flüchtling Ihres Verwaltungsbereiches mehr ist."),
      new SpaltenDaten("Abgangsgrund", 17, "Grund für den Weggang des Flüchtlings"),
      new SpaltenDaten("Kurse fortsetzen", 42, "Dürfen die Sprachkurse nach dem Weggang fortgesetzt werden?"),
      new SpaltenDaten("Krankenkarte", 18, "Wann hat der Flüchtling eine Krankenversicherungs-Karte bekommen?"),
      new SpaltenDaten("Anmerkungen", 19, "In diesem Feld können Sie Anmerkungen zu dem jeweiligen Flüchtling eintragen."),
      new SpaltenDaten("Kostenträger", 35, "Wer bezahlt die Unterbringung"),
      new SpaltenDaten("Kostenträger seit", 36, "Seit wann gilt die Kostenträger-Regelung"),
      new SpaltenDaten("E-Mail", 41, "Mailadresse des Bewohners"),
    };

    /// <summary>
    /// Accommodation columns. Here the numbers run 1 to 15 in array order.
    /// </summary>
    static SpaltenDaten[] snUnterkünfte = new SpaltenDaten[] { 
      new SpaltenDaten("Name", 1, "Name der Unterkunft\nDie Unterkunft sollte bereits anhand des Namens eindeutig erkannt werden können."),
      new SpaltenDaten("Straße", 2, "Adressangabe"),
      new SpaltenDaten("PLZ", 3, "Adressangabe"),
      new SpaltenDaten("Ort", 4, "Adressangabe"),
      new SpaltenDaten("Stadtteil", 5, "In welchem Stadtteil liegt die Unterkunft"),
      new SpaltenDaten("Art", 6, "Art der Unterkunft"),
      new SpaltenDaten("inaktiv", 7, "Nicht weiter verwendete Unterkunft"),
      new SpaltenDaten("Mietende", 8,  "Ende der Anmietung der Unterkunft"),
      new SpaltenDaten("Eignung", 9,  "Für wen ist die Unterkunft besonders geeignet"),
      new SpaltenDaten("Gemeinschafts-Fläche", 10, "Gemeinschafts-Flächen, die auf die Bewohner umgelegt werden"),
      new SpaltenDaten("privat", 11, "Private Gastfamilie"),
      new SpaltenDaten("Überlassung", 12, "Art der Überlassung"),
      new SpaltenDaten("Anbieter-Art", 13, "Art des Anbieters der Unterkunft"),
      new SpaltenDaten("Gemeindeschlüssel", 14, "Abweichender Gemeindeschlüssel der Unterkunft"),
      new SpaltenDaten("Kennung", 15, "Kennzeichen der Unterkunft"),
    };

    /// <summary>
    /// Columns of a housing unit. The occupancy columns are described as computed from the room
    /// data.
    /// </summary>
    static SpaltenDaten[] snWohneinheiten = new SpaltenDaten[] { 
      new SpaltenDaten("Name", 1, "Name (oder Nummer) der Wohneinheit"),
      new SpaltenDaten("Bemerkung", 2, "Textfeld mit weiteren Angaben"),
      new SpaltenDaten("Belegung", 3, "Anzahl der belegten Betten\nautomatische Berechnung aus den Raum-Angaben"),
      new SpaltenDaten("Frei", 4, "Anzahl der noch freien Betten\nautomatische Berechnung aus den Raum-Angaben"),
      new SpaltenDaten("Vormerkung", 5, "Anzahl der bereits vorgemerkten Betten\nautomatische Berechnung aus den Raum-Angaben"),
      new SpaltenDaten("Verfügbar", 6, "Anzahl der noch verfügbaren Betten\nautomatische Berechnung aus den Raum-Angaben"),
      new SpaltenDaten("Gemeinschafts-Fläche", 7, "Gemeinschafts-Flächen, die auf die Bewohner umgelegt werden"),
      new SpaltenDaten("Art", 8, "Unterkunfts-Art der Wohneinheit - falls von der Unterkunft abweichend"),
    };

    static SpaltenDaten[] snEtagen = new SpaltenDaten[] { 
      new SpaltenDaten("Name", 1, "Name (oder Nummer) der Etage"),
    };

    /// <summary>
    /// Room columns, numbered 1 to 16 in array order. PlanX and PlanY pass a fourth argument,
    /// false, to SpaltenDaten.
    /// </summary>
    static SpaltenDaten[] snRäume = new SpaltenDaten[] { 
      new SpaltenDaten("Wohneinheit", 1, "Wohneinheit, der der Raum zugeordnet ist"),
      new SpaltenDaten("Name", 2, "Name (oder Nummer) des Raumes"),
      new SpaltenDaten("Betten", 3, "Anzahl der regulär vorhandenen Betten"),
      new SpaltenDaten("Fläche", 4, "Fläche des Raumes"),
      new SpaltenDaten("Etage", 5, "Etagenangabe des Raumes (soweit vorhanden)"),
      new SpaltenDaten("Sperre", 6, "Bis wann kann der Raum nicht genutzt werden"),
      new SpaltenDaten("Exklusiv", 7, "Ist der Raum in ausschließlicher Nutzung (Sperre der noch freien Betten)"),
      new SpaltenDaten("Belegung", 8, "Anzahl der belegten Betten"),
      new SpaltenDaten("Frei", 9, "Anzahl der noch freien Betten"),
      new SpaltenDaten("Vormerkung", 10, "Anzahl der bereits vorgemerkten Betten"),
      new SpaltenDaten("Verfügbar", 11, "Anzahl der noch verfügbaren Betten"),
      new SpaltenDaten("Eignung", 12, "Für wen ist der Raum besonders geeignet"),
      new SpaltenDaten("Art", 13, "Unterkunfts-Art des Raumes - falls von der Unterkunft/Wohneinheit abweichend"),
      new SpaltenDaten("Zusatz-Betten", 14, "Anzahl zusätzlich aufgestellter Betten"),
      new SpaltenDaten("PlanX", 15, "Ausgabekoordinate auf dem Etagenplan", false),
      new SpaltenDaten("PlanY", 16, "Ausgabekoordinate auf dem Etagenplan", false),
    };

    /// <summary>
    /// Columns of liability cases, numbered 1 to 4.
    /// </summary>
    static SpaltenDaten[] snHaftungsFälle = new SpaltenDaten[] { 
      new SpaltenDaten("Aktenzeichen", 1, "Aktenzeichen des Vorfalls"),
      new SpaltenDaten("Datum", 2, "Datum des Vorfalls"),
      new SpaltenDaten("Titel", 3, "Beschreibung des Vorfalls"),
      new SpaltenDaten("Betrag", 4, "Kosten des Vorfalls"),
    };

    /// <summary>
    /// Raumwert has number 8 but stands before 6 and 7, so default display order and numbering
    /// differ here.
    /// </summary>
    static SpaltenDaten[] snBetriebskosten = new SpaltenDaten[] { 
      new SpaltenDaten("Art", 1, "Art der Betriebskosten"),
      new SpaltenDaten("Von", 2, "Anfang des Abrechnungszeitraumes"),
      new SpaltenDaten("Bis", 3, "Ende des Abrechnungszeitraumes"),
      new SpaltenDaten("Betrag", 4, "Summe der Position"),
      new SpaltenDaten("Monatswert", 5, "Gilt der Betrag jeweils für einen Monat?"),
      new SpaltenDaten("Raumwert", 8, "Gilt der Betrag jeweils für einen Raum?"),
      new SpaltenDaten("Wohneinheit", 6, "Eintragung für eine Wohneinheit"),
      new SpaltenDaten("Raum", 7, "Eintragung für einen Raum"),
    };

    /// <summary>
    /// Meter columns, numbered 1 to 5.
    /// </summary>
    static SpaltenDaten[] snZähler = new SpaltenDaten[] { 
      new SpaltenDaten("Wohneinheit", 1, "Wohneinheit für die gemessen wird"),
      new SpaltenDaten("Art", 2, "Art des Zählers"),
      new SpaltenDaten("Nummer", 3, "Zählernummer des Gerätes"),
      new SpaltenDaten("Versorger", 4, "Ist es ein Zähler des Versorgers?"),
      new SpaltenDaten("Hinweis", 5, "Anmerkungen zu dem Zähler"),
    };

    /// <summary>
    /// Meter reading columns, numbered 1 to 5.
    /// </summary>
    static SpaltenDaten[] snZählerStand = new SpaltenDaten[] { 
      new SpaltenDaten("Zeitpunkt", 1, "Wann wurde die Eintragung erstellt"),
      new SpaltenDaten("Datum", 2, "Ablesedatum des Zählerstandes"),
      new SpaltenDaten("Stand", 3, "Zählerwert zum Ablesedatum"),
      new SpaltenDaten("Ableser", 4, "Wer hat den Stand abgelesen?"),
      new SpaltenDaten("Differenz", 5, "Differenz zum vorangehenden Zählerstand"),
    };

    /// <summary>
    /// Payment columns. Flüchtling and Kennnummer pass false as fourth argument.
    /// </summary>
    static SpaltenDaten[] snFinanzen = new SpaltenDaten[] { 
      new SpaltenDaten("Datum", 1, "Datum der Auszahlung"),
      new SpaltenDaten("Buchung", 2, "Buchungstext"),
      new SpaltenDaten("Betrag", 3, "Auszahlungsbetrag"),
      new SpaltenDaten("Flüchtling", 4, "Name des Flüchtlings",false),
      new SpaltenDaten("Kennnummer", 5, "Kennnummer des Flüchtlings",false),
      new SpaltenDaten("Kategorie", 6, "Kategorisierung der Buchung"),
    };

    /// <summary>
    /// Sachbearbeiter is listed first but numbered 5, so it is shown first by default while keeping
    /// its stored settings under 5.
    /// </summary>
    static SpaltenDaten[] snKrankenscheine = new SpaltenDaten[] { 
      new SpaltenDaten("Sachbearbeiter", 5, "zuständiger Sachbearbeiter"),
      new SpaltenDaten("Datum", 1, "Datum des Krankenscheines"),
      new SpaltenDaten("Flüchtling", 2, "Name des Flüchtlings",false),
      new SpaltenDaten("Kennnummer", 3, "Kennnummer des Flüchtlings",false),
      new SpaltenDaten("Kategorie", 4, "Kategorisierung des Krankenscheines"),
    };

    /// <summary>
    /// Same names and numbers as snKrankenscheine. ev keeps the settings of the two areas apart by
    /// giving them different keys.
    /// </summary>
    static SpaltenDaten[] snWidersprüche = new SpaltenDaten[] { 
      new SpaltenDaten("Sachbearbeiter", 5, "zuständiger Sachbearbeiter"),
      new SpaltenDaten("Datum", 1, "Datum des Krankenscheines"),
      new SpaltenDaten("Flüchtling", 2, "Name des Flüchtlings",false),
      new SpaltenDaten("Kennnummer", 3, "Kennnummer des Flüchtlings",false),
      new SpaltenDaten("Kategorie", 4, "Kategorisierung des Krankenscheines"),
    };

    /// <summary>
    /// Address columns. Firma (11) sits between numbers 3 and 4 in display order.
    /// </summary>
    static SpaltenDaten[] snAdressen = new SpaltenDaten[] { 
      new SpaltenDaten("Kategorie",1,"Kategorie der Adresse"),
      new SpaltenDaten("Geschlecht",3, "Geschlecht der Person"),
      new SpaltenDaten("Firma",11, "Name des Unternehmens"),
      new SpaltenDaten("Name",4, "Personenname"),
      new SpaltenDaten("Vorname",5, "Personenname"),
      new SpaltenDaten("Straße",6, "Adresse"),
      new SpaltenDaten("PLZ",7, "Adresse"),
      new SpaltenDaten("Ort",8, "Adresse"),
      new SpaltenDaten("Stadtteil",9,"Adresse"),
      new SpaltenDaten("Telefon",10, "Adresse"),
    };

    static SpaltenDaten[] snArbeit = new SpaltenDaten[] { 
      new SpaltenDaten("Art",1,"Um welche Art von Arbeitsgelegenheit handelt es sich"),
      new SpaltenDaten("Von",2, "Anfang der Tätigkeit"),
      new SpaltenDaten("Bis",3, "Ende der Tätigkeit"),
      new SpaltenDaten("Beschreibung",4, "Beschreibungstext der Arbeitsgelegenheit"),
    };

    /// <summary>
    /// Columns of additional attributes. Bereich passes false as fourth argument.
    /// </summary>
    static SpaltenDaten[] snZusatzAttribute = new SpaltenDaten[] { 
      new SpaltenDaten("Platzhalter",1, "Welcher Platzhalter soll übertragen werden?"),
      new SpaltenDaten("Property",2, "In welche Dokument-Eigenschaft soll übertragen werden"),
      new SpaltenDaten("Bereich",3, "Für welchen Bereich gilt die Zuweisung",false),
      new SpaltenDaten("Dokumente", 4, "Übertragung bei 'Dokumenten'"),
      new SpaltenDaten("Ordner", 5, "Übertragung bei 'Ordnern'"),
    };

    static SpaltenDaten[] snSprachen = new SpaltenDaten[] { 
      new SpaltenDaten("Sprache",1,"Welche Sprache hat der Flüchtling erlernt"),
      new SpaltenDaten("Selbsteinschätzung",2,"Selbsteinschätzung des Flüchtlings zum erreichten Niveau"),
    };

    /// <summary>
    /// Person columns, numbered 1 to 15 with Login at 14. GetSpaltenDaten also reuses these,
    /// shifted, for UnterkunftPersonen.
    /// </summary>
    static SpaltenDaten[] snPersonen = new SpaltenDaten[] { 
      new SpaltenDaten("Geschlecht",1,"Personen-Name"),
      new SpaltenDaten("Name",2,"Personen-Name"),
      new SpaltenDaten("Vorname",3,"Personen-Name"),
      new SpaltenDaten("Login",14,"Anmeldename für die Programm-Anmeldung"),
      new SpaltenDaten("Status",4, "Hier können Sie angeben, welchen Status die Person hat.\nDie Angabe ist informativer Art."),
      new SpaltenDaten("Straße",5,"Postadresse"),
      new SpaltenDaten("PLZ",6,"Postadresse"),
      new SpaltenDaten("Ort",7,"Postadresse"),
      new SpaltenDaten("Festnetz",8,"Kontaktdaten"),
      new SpaltenDaten("Mobil",9,"Kontaktdaten"),
      new SpaltenDaten("Fax",10,"Kontaktdaten"),
      new SpaltenDaten("Mail",11,"Kontaktdaten"),
      new SpaltenDaten("Default-Label",12,"<b>Standardmäßig eingetragenes Schutz-Label</b>\n"+SpaltenInfo.SchutzLabelErklärung),
      new SpaltenDaten("Vorlage 18", 13, "Wiedervorlage zur Volljährigkeit der Flüchtlinge eintragen"),
      new SpaltenDaten("Vorlage Status", 15, "Wiedervorlage zur auslaufenden Status-Angaben"),
    };

    /// <summary>
    /// Material type columns, numbered 1 to 7.
    /// </summary>
    static SpaltenDaten[] snMaterialArt = new SpaltenDaten[] { 
      new SpaltenDaten("Name",1,"Bezeichnung der Materialart"),
      new SpaltenDaten("Bestellinfo",2, "Angaben zur (Nach-)Bestellung"),
      new SpaltenDaten("Soll-Vorrat",3, "Wie viele Exemplare sollten eingelagert sein?"),
      new SpaltenDaten("Prüf-Intervall",4,"Anzahl der Monate, nach denen eine Prüfung vorgeschrieben ist.\nFreilassen wenn es keine regelmäßigen Prüfungen geben muss."),
      new SpaltenDaten("Prüf-Art", 5, "Art der vorgeschriebenen Prüfung"),
      new SpaltenDaten("Betreuer", 6, "Wer ist für Nachbestellungen zuständig"),
      new SpaltenDaten("HinweisAm",7, "Wann wurde der letzte Nachbestellungs-Hinweis versendet?"),
    };

    static SpaltenDaten[] snMaterialLager = new SpaltenDaten[] { 
      new SpaltenDaten("Name",1,"Bezeichnung des Lagerortes"),
      new SpaltenDaten("Straße",2, "Adressdaten"),
      new SpaltenDaten("PLZ",3, "Adressdaten"),
      new SpaltenDaten("Ort",4, "Adressdaten"),
      new SpaltenDaten("Anmerkungen",5,"Raum für Anmerkugnen"),
    };

    /// <summary>
    /// Columns of material items, numbered 1 to 6.
    /// </summary>
    static SpaltenDaten[] snMaterialExemplar = new SpaltenDaten[] { 
      new SpaltenDaten("Art",1,"Material-Art des Exemplares"),
      new SpaltenDaten("Anschaffung",2,"Datum der Anschaffung"),
      new SpaltenDaten("Kennung",3,"Seriennummer oder weitere Beschreibung des Exemplares"),
      new SpaltenDaten("Prüfung",4,"Datum der letzten Prüfung"),
      new SpaltenDaten("Status",5,"Status des Exemplars"),
      new SpaltenDaten("Status seit",6,"Seit wann in diesem Status"),
    };

    /// <summary>
    /// Columns that assign material, numbered 1 to 9.
    /// </summary>
    static SpaltenDaten[] snMaterialZuordnung = new SpaltenDaten[] { 
      new SpaltenDaten("Art",1,"Material-Art"),
      new SpaltenDaten("Flüchtling",2,"Name des Flüchtlings"),
      new SpaltenDaten("Kennnummer",3,"Kennnummer des Flüchtlings"),
      new SpaltenDaten("Unterkunft",4,"Untergunft dem das Exemplar zugeordnet ist"),
      new SpaltenDaten("Raum",5,"Raum dem das Material zugeordnet ist"),
      new SpaltenDaten("Lager",6,"Lagerort des Materials"),
      new SpaltenDaten("Anfang",7, "Anfangsdatum der Zuweisung"),
      new SpaltenDaten("Ende",8, "Enddatum der Zuweisung"),
      new SpaltenDaten("Status", 9, "Status des Exemplars"),
    };

    /// <summary>
    /// Numbers 1 to 18 in an order unrelated to array order. Saved settings follow the numbers, not
    /// the listing.
    /// </summary>
    static SpaltenDaten[] snBescheidPosition = new SpaltenDaten[] { 
      new SpaltenDaten("Name",1,"Bezeichnung der Position"),
      new SpaltenDaten("Art",2, "Unterkunfts-Art für die die Position gilt"),
      new SpaltenDaten("Betrag",3, "Betrag der Position"),
      new SpaltenDaten("Betriebskosten",11, "Betrag mit der entsprechenden BK-Art aus den Betriebskosten holen"),
      new SpaltenDaten("Status",4,"Flüchtlings-Status für die die Position gilt"),
      new SpaltenDaten("Gebühren-Status", 12, "Gebühren-Status für die die Position gilt"),
      new SpaltenDaten("Kostenträger",8, "Kostenträger für den die Position gilt"),
      new SpaltenDaten("Max. Alter", 5, "Maximales Alter für das die Position gilt"),
      new SpaltenDaten("Raum Belegung", 14, "Raum-Belegung, für die diese Position gilt"),
      new SpaltenDaten("Fam. Vorstand",6,"Position nur für den Familien-Vorstand"),
      new SpaltenDaten("Fam. Pos.",10,"Nur für bestimmte Position innerhalb der Familie"),
      new SpaltenDaten("Kind Pos.",16,"Nur für bestimmtes Kind innerhalb der Familie"),
      new SpaltenDaten("Erw. Pos.",17,"Nur für bestimmten Erwachsenen innerhalb der Familie"),
      new SpaltenDaten("Fam. Größe",15,"Nur für bestimmte Größe der Familie"),
      new SpaltenDaten("Erw. Zahl",18,"Nur für bestimmte Anzahl an Erwachsenen in der Familie"),
      new SpaltenDaten("Familie", 9, "Position für Familien/Einzelpersonen/alle"),
      new SpaltenDaten("Berechnung",7,"Art der Berechnung"),
      new SpaltenDaten("Kassenzeichen", 13, "Kassenzeichen für die Sollstellung\nWerte mit @ werden als Platzhalter ausgewertet"),
    };

    /// <summary>
    /// Fee schedule columns, numbered 1 to 6.
    /// </summary>
    static SpaltenDaten[] snGebührenOrdnung = new SpaltenDaten[] { 
      new SpaltenDaten("Name",1,"Bezeichnung der Gebührenordnung"),
      new SpaltenDaten("Gültig ab",2, "Erster Tag der Gültigkeit"),
      new SpaltenDaten("Exclusiv voll",3,"Exclusiv belegte Räume voll berechnen"),
      new SpaltenDaten("Monat 30 Tage",4,"Monat mit 30 Tagen rechnen"),
      new SpaltenDaten("Gemeinfläche nach Betten",5,"Gemeinschaftsfläche nach Betten aufteilen"),
      new SpaltenDaten("Freie Räume als Gemeinfläche",6,"Freie Räume in einer Wohneinheit als Gemeinfläche anrechnen"),
    };

    /// <summary>
    /// Columns of debit entries. Bescheid-Datum has number 12 but is listed fourth.
    /// </summary>
    static SpaltenDaten[] snSollStellung = new SpaltenDaten[] { 
      new SpaltenDaten("Debitor-Kennung", 1, "Kennung des Zahlungspflichtigen"),
      new SpaltenDaten("Kostenträger", 2, "Kostenträger-Angabe"),
      new SpaltenDaten("Datum", 3, "Datum der Sollstellung"),
      new SpaltenDaten("Bescheid-Datum", 12, "Datum des zugrundeliegenden Bescheides"),
      new SpaltenDaten("Betrag", 4, "Betrag der Sollstellung"),
      new SpaltenDaten("Buchungstext", 5, "Buchungstext der Sollstellung"),
      new SpaltenDaten("Von", 6, "Anfang des Abgerechneten Intervalls"),
      new SpaltenDaten("Bis", 7, "Ende des abgerechneten Intervalls"),
      new SpaltenDaten("Übergabe", 8, "Übergabe an die Kasse"),
      new SpaltenDaten("Storniert", 9, "Wurde die Sollstellung storniert"),
      new SpaltenDaten("BetragMonat", 10, "Betrag der Sollstellung"),
      new SpaltenDaten("Fällig", 11, "Fälligkeit der Sollstellung"),
    };

    static SpaltenDaten[] snCheckListen = new SpaltenDaten[] { 
      new SpaltenDaten("Name",1,"Name der Checkliste"),
      new SpaltenDaten("Eintragungen",2, "Eintragungen der Checkliste"),
    };

    /// <summary>
    /// Unterkunft has number 7 but is listed third.
    /// </summary>
    static SpaltenDaten[] snCheckListInstanz = new SpaltenDaten[] { 
      new SpaltenDaten("Name",1,"Name der Checklist-Instanz"),
      new SpaltenDaten("Flüchtling",2,"Auf welchen Flüchtling bezieht sich die Instanz"),
      new SpaltenDaten("Unterkunft",7,"Auf welche Unterkunft bezieht sich die Instanz"),
      new SpaltenDaten("Hinweis",3, "Anmerkung zu dieser Liste"),
      new SpaltenDaten("Erstellung",4,"Wann wurde sie erstellt"),
      new SpaltenDaten("Ersteller", 5, "Von wem erstellt"),
      new SpaltenDaten("Bearbeiter",6, "Wer bearbeitet die Liste momentan"),
    };

    static SpaltenDaten[] snCheckListInstanzItem = new SpaltenDaten[] { 
      new SpaltenDaten("Lfd.Nr.",1,"Position auf der Checkliste"),
      new SpaltenDaten("Titel",2, "Titel der Eintragung"),
      new SpaltenDaten("Anmerkung",3,"Bearbeitungshinweis"),
      new SpaltenDaten("Bearbeitet am",4,"Wann wurde der Teilschritt erledigt"),
      new SpaltenDaten("Bearbeitet von", 5, "Von wem wurde der Teilschritt erledigt"),
    };

    /// <summary>
    /// Columns of accommodation assignments, numbered 1 to 5.
    /// </summary>
    static SpaltenDaten[] snUnterbringungen = new SpaltenDaten[] { 
      new SpaltenDaten("Unterkunft/Raum", 1,"Hier wird die Unterkunft des Flüchtlings angegeben.\nZur Zuweisung von Flüchtlingen an Unterkünfte benutzen Sie sinnvollerweise das Aktionsfeld"),
      new SpaltenDaten("Von", 2,"Anfang der Unterbringung"),
      new SpaltenDaten("Bis",3,"Ende der Unterbringung - bei aktueller Unterbringung leer"),
      new SpaltenDaten("Anmerkung", 4,"Anmerkung / Begründung der Unterbringung"),
      new SpaltenDaten("Bett", 5, "Fortlaufende Nummer des Schlafplatzes"),
    };

    static SpaltenDaten[] snStatus = new SpaltenDaten[] { 
      new SpaltenDaten("Status",1,"Hier wird der Status des Flüchtlings angegeben."),
      new SpaltenDaten("Von",2,"Ab wann hat der Flüchtling den Status"),
      new SpaltenDaten("Bis",3,"Bis wann hat der Flüchtling den Status"),
    };

    static SpaltenDaten[] snGebStatus = new SpaltenDaten[] { 
      new SpaltenDaten("Gebühren-Status",1,"Hier wird der Gebühren-Status des Flüchtlings angegeben."),
      new SpaltenDaten("Von",2,"Ab wann hat der Flüchtling den Status"),
      new SpaltenDaten("Bis",3,"Bis wann hat der Flüchtling den Status"),
    };

    static SpaltenDaten[] snTitel = new SpaltenDaten[] { 
      new SpaltenDaten("Titel",1,"Hier wird der Titel des Flüchtlings angegeben."),
      new SpaltenDaten("Von",2,"Ab wann hat der Flüchtling den Status"),
      new SpaltenDaten("Bis",3,"Bis wann hat der Flüchtling den Status"),
    };

    static SpaltenDaten[] snDebitorenKennungen = new SpaltenDaten[] { 
      new SpaltenDaten("Kennung",1,"Zu vergebende Kennummer"),
      new SpaltenDaten("Schluessel",2,"Schlüsselangabe für die Vergabe der Kennung"),
    };

    static SpaltenDaten[] snRollen = new SpaltenDaten[] { 
      new SpaltenDaten("Name",1,"Name der Rolle für Berechtigungen"),
      new SpaltenDaten("Beschreibung",2,"Für wen wird diese Rolle vergeben?"),
    };

    /// <summary>
    /// The last three entries pass no help text argument.
    /// </summary>
    static SpaltenDaten[] snKurse = new SpaltenDaten[] { 
      new SpaltenDaten("Bezeichnung",1,"Geben Sie hier die Kursbezeichnung ein, über die der Kurs später ausgewählt werden soll."),
      new SpaltenDaten("Dozent",15,"Wer leitet den Kurs?"),
      new SpaltenDaten("Ort",2,"An welchem Ort findet der Kurs statt"),
      new SpaltenDaten("Anfang",3,"Erster Tag des Kurses"),
      new SpaltenDaten("Ende",4,"Letzter Tag des Kurses"),
      new SpaltenDaten("Von",7,"Anfangs-Zeit des Kurses"),
      new SpaltenDaten("Bis",8,"End-Zeit des Kurses"),
      new SpaltenDaten("Plätze",9,"Anzahl der Plätze im Kurs"),
      new SpaltenDaten("Sprachniveau",5,"Welches Sprachniveau ist Voraussetzung für den Besuch des Kurses"),
      new SpaltenDaten("Zielniveau",10,"Welches Sprachniveau wird in dem Kurs angestrebt?"),
      new SpaltenDaten("Gebühr",13,"Kostenbeitrag für den Kurs"),
      new SpaltenDaten("Kursnummer",14,"Aeneas-Kennnummer des Kurses"),
      new SpaltenDaten("Wochentage",6),
      new SpaltenDaten("Material",11),
      new SpaltenDaten("Herkunftsländer",12),
    };

    /// <summary>
    /// Cost bearer history columns, with the same Von/Bis pattern as the status tables above.
    /// </summary>
    static SpaltenDaten[] snKostenträger = new SpaltenDaten[] { 
      new SpaltenDaten("Kostenträger",1,"Hier wird der Kostenträger des Flüchtlings angegeben."),
      new SpaltenDaten("Von",2,"Ab wann hat der Flüchtling den Kostenträger"),
      new SpaltenDaten("Bis",3,"Bis wann hat der Flüchtling den Kostenträger"),
    };

    static SpaltenDaten[] snBildung = new SpaltenDaten[] { 
      new SpaltenDaten("Typ",1,"Angaben zur Bildungseinrichtung"),
      new SpaltenDaten("Land",2,"Angaben zur Bildungseinrichtung"),
      new SpaltenDaten("Art",3,"Angaben zur Bildungseinrichtung"),
      new SpaltenDaten("Anfang",4,"Anfang der Ausbildung"),
      new SpaltenDaten("Ende",5,"Ende der Ausbildung"),
      new SpaltenDaten("Abschluss",6,"Erreichter Abschluss"),
      new SpaltenDaten("Zeugnis",7,"Ist ein Zeugnis vorhanden"),
    };

    /// <summary>
    /// Columns of a refugee's course attendance, numbered 1 to 6.
    /// </summary>
    static SpaltenDaten[] snFluechtlingKurse = new SpaltenDaten[] { 
      new SpaltenDaten("Kurs", 1,"Kurs, den der Flüchtling Besucht (hat)\nDie allgemeine Zuweisung erfolgt besser über die Aktion 'Sprachkurs füllen'"),
      new SpaltenDaten("Von", 2,"Anfang des Kurs-Besuches"),
      new SpaltenDaten("Bis", 3,"Ende des Kurs-Besuches"),
      new SpaltenDaten("abgebrochen",4,"Wurde der Kurs-Besuch abgebrochen?"),
      new SpaltenDaten("neuer",5,"Wird ein neuer Kurs gewünscht?"),
      new SpaltenDaten("Begründung",6,"Begründung für den Kurs-Abbruch"),
    };

    static SpaltenDaten[] snPrüfungen = new SpaltenDaten[] { 
      new SpaltenDaten("Datum",1,"Datum der Prüfung"),
      new SpaltenDaten("Niveau",2,"Geprüftes Sprachniveau"),
      new SpaltenDaten("erfolgreich",3,"War die Prüfung erfolgreich"),
    };

    /// <summary>
    /// Columns of deputy entries, numbered 1 to 5.
    /// </summary>
    static SpaltenDaten[] snVertreter = new SpaltenDaten[] { 
      new SpaltenDaten("Vertreter",1,"Name des Vertreters"),
      new SpaltenDaten("Aktiv",2,"Ist die Vertretung momentan aktiv"),
      new SpaltenDaten("Grund",3,"Begründung oder Anmerkungen zu der Eintragung"),
      new SpaltenDaten("Gespräche",4,"Anzeige von Gesprächen mit Marker 'privat'"),
      new SpaltenDaten("Wiedervorlagen",5,"Anzeige der Wiedervorlagen"),
    };

    static SpaltenDaten[] snTräger = new SpaltenDaten[] { 
      new SpaltenDaten("Name",1,"Name des Kurs-Trägers"),
      new SpaltenDaten("Straße",2,"Anschrift des Kursträgers"),
      new SpaltenDaten("PLZ",3,"Anschrift des Kursträger"),
      new SpaltenDaten("Ort",4,"Anschrift des Kursträgers"),
      new SpaltenDaten("z.Hd.",5,"Ansprechpartner beim Kurs-Träger"),
    };

    /// <summary>
    /// First part of the UnterkunftPersonen table. Its length, 3, is the amount by which the person
    /// column numbers are shifted.
    /// </summary>
    static SpaltenDaten[] snUnterkunftPersonen0 = new SpaltenDaten[] { 
      new SpaltenDaten("Person",1,"Auswahl der Person"),
      new SpaltenDaten("Funktion",2,"Auswahl der Funktion/Rolle der Person bezüglich der oben gewählten Unterkunft"),
      new SpaltenDaten("Benachrichtigungen",3,"Ist die Person allgemeiner Helfer für die Unterkunft?\nAllgemeine Helfer werden zusätzlich zu 'persönlichen' Helfer über wichtige Vorfälle informiert und haben ebenfalls Zugriff auf die entsprechenden Daten in Aeneas-WEB."),
    };
    /// <summary>
    /// Combined UnterkunftPersonen table. GetSpaltenDaten builds it on first request and returns
    /// the same array afterwards.
    /// </summary>
    static SpaltenDaten[] snUnterkunftPersonen;

    /// <summary>
    /// Maps an area to its static column table by a switch. Areas without a case get an empty
    /// array, so only their dynamic fields make up their columns. Warnungen and Dokumente are
    /// examples: ev handles them, but they have no table here.
    /// </summary>
    static SpaltenDaten[] GetSpaltenDaten(DynBereiche bereich)
    {
      switch (bereich)
      {
        case DynBereiche.Fluechtlinge:      
        return snFlüchtlinge;
        case DynBereiche.Unterkuenfte:      
        return snUnterkünfte;
        case DynBereiche.Wohneinheiten:      
        return snWohneinheiten;
        case DynBereiche.Etagen:      
        return snEtagen;
        case DynBereiche.Räume:      
        return snRäume;
        case DynBereiche.Haftungsfälle:      
        return snHaftungsFälle;
        case DynBereiche.Betriebskosten:      
        return snBetriebskosten;
        case DynBereiche.Zähler:      
        return snZähler;
        case DynBereiche.ZählerStand:      
        return snZählerStand;
        case DynBereiche.Finanzen:      
        return snFinanzen;
        case DynBereiche.Adressen:
        return snAdressen;
        case DynBereiche.Arbeit:
        return snArbeit;
        case DynBereiche.ZusatzAttribute:
        return snZusatzAttribute;
        case DynBereiche.Sprachen:
        return snSprachen;
        case DynBereiche.Personen:
        return snPersonen;
        case DynBereiche.Krankenscheine:
        return snKrankenscheine;
        case DynBereiche.Widersprüche:
        return snWidersprüche;
        case DynBereiche.MaterialArt:
        return snMaterialArt;
        case DynBereiche.MaterialLager:
        return snMaterialLager;
        case DynBereiche.MaterialExemplar:
        return snMaterialExemplar;
        case DynBereiche.MaterialZuordnung:
        return snMaterialZuordnung;
        case DynBereiche.BescheidPosition:
        return snBescheidPosition;
        case DynBereiche.GebührenOrdnung:
        return snGebührenOrdnung;
        case DynBereiche.SollStellung:
        return snSollStellung;
        case DynBereiche.CheckListen:
        return snCheckListen;
        case DynBereiche.CheckListInstanz:
        return snCheckListInstanz;
        case DynBereiche.CheckListInstanzItem:
        return snCheckListInstanzItem;
        case DynBereiche.Unterbringungen:
        return snUnterbringungen;
        case DynBereiche.Status:
        return snStatus;
        case DynBereiche.GebStatus:
        return snGebStatus;
        case DynBereiche.Titel:
        return snTitel;
        case DynBereiche.Vertreter:
        return snVertreter;
        case DynBereiche.Traeger:
        return snTräger;
        case DynBereiche.UnterkunftPersonen:
          // Lazy build: first the 3 own columns, then a clone of each person column with Nummer
          // raised by 3 and 'p ' put before name and label. Example: 'Name' (2) becomes 'p Name'
          // (5), and 'Login' (14) becomes 'p Login' (17).
          if (snUnterkunftPersonen == null)
          {
            snUnterkunftPersonen = new SpaltenDaten[snUnterkunftPersonen0.Length + snPersonen.Length];
            // Array.Copy copies the references of the three own entries. The constructor clones
            // every entry before using it.
            Array.Copy(snUnterkunftPersonen0,snUnterkunftPersonen,snUnterkunftPersonen0.Length);
            int p = snUnterkunftPersonen0.Length;
            for (int i = 0; i < snPersonen.Length; i++)
            {
              // The clone keeps the renumbering out of snPersonen, which the Personen area still
              // uses with its own numbers.
              SpaltenDaten sp = (SpaltenDaten)snPersonen[i].Clone();
              sp.Nummer = sp.Nummer + snUnterkunftPersonen0.Length;
              sp.Name = "p "+sp.Name;
              sp.Label = "p "+sp.Label;
              snUnterkunftPersonen[p++] = sp;
            }
          }
          return snUnterkunftPersonen;
        case DynBereiche.Rollen:      
        return snRollen;
        case DynBereiche.DebitorenKennungen: 
        return snDebitorenKennungen;
        case DynBereiche.Kurse: 
        return snKurse;
        case DynBereiche.KostenTraeger:
        return snKostenträger;
        case DynBereiche.Bildung:
        return snBildung;
        case DynBereiche.FluechtlingKurse:
        return snFluechtlingKurse;
        case DynBereiche.Pruefungen:
        return snPrüfungen;
        case DynBereiche.Verträge:
        return snVerträge;
      }
      // Fallback for areas without a case; a new empty array on every call.
      return new SpaltenDaten[0] { };
    }

    /// <summary>
    /// Declared after the switch that returns it. All static field initialisers have run before the
    /// constructor can call GetSpaltenDaten, so the field is set by then.
    /// </summary>
    static SpaltenDaten[] snVerträge = new SpaltenDaten[] { 
      new SpaltenDaten("Art",1,"Art des Vertrages"),
      new SpaltenDaten("Partner",11,"Verweis auf den Vertragspartner"),
      new SpaltenDaten("Kaution",2,"hinterlegte Kaution"),
      new SpaltenDaten("Kündigungsfrist",3,"Kündigungsfrist in Monaten"),
      new SpaltenDaten("Von",4,"Anfangsdatum des Vertrages"),
      new SpaltenDaten("Bis",5,"Enddatum des Vertrages"),
      new SpaltenDaten("Betrag",6,"regelmäßig zu zahlender Betrag"),
      new SpaltenDaten("Intervall",7,"Zahlungsintervall"),
      new SpaltenDaten("Fälligkeit",8,"Datum der nächsten Fälligkeit"),
      new SpaltenDaten("Nummer",9,"Vertragsnummer"),
      new SpaltenDaten("Bemerkung",10,"Anmerkungen zu dem Vertrag")
    };



    /// <summary>
    /// Returns the first column whose Name equals fName with case-sensitive string equality, or
    /// null if none matches.
    /// </summary>
    public SpaltenDaten fInfo(string fName)
    {
      foreach (var sp in sDaten)
        if (sp.Name == fName)
          return sp;
      return null;
    }

    /// <summary>
    /// Finds a column by Nummer, the key of all stored settings. pos is not the display position.
    /// LoadConfig relies on the null result to skip stored numbers that no longer have a column.
    /// </summary>
    public SpaltenDaten fInfo(int pos)
    {
      foreach (var sp in sDaten)
        if (sp.Nummer == pos)
          return sp;
      return null;
    }


    /// <summary>
    /// Turns a settings key of the refugee area (one of the SP_ keys) into the matching key of this
    /// area. n is the key's distance from SP_Reihenfolge, and the result is the area's base key
    /// plus n. Example: for Unterkuenfte, SP_Sichtbar becomes UK_Reihenfolge plus (SP_Sichtbar
    /// minus SP_Reihenfolge).
    /// </summary>
    public EnvVal ev(EnvVal fl)
    {
      int n = (int)fl - (int)EnvVal.SP_Reihenfolge;
      switch (bereich)
      {
        // The refugee area owns the SP_ keys themselves, so its key is returned unchanged.
        case DynBereiche.Fluechtlinge: return fl;
        case DynBereiche.Unterkuenfte: return (EnvVal)(n + EnvVal.UK_Reihenfolge);
        case DynBereiche.Wohneinheiten: return (EnvVal)(n + EnvVal.WE_Reihenfolge);
        case DynBereiche.Etagen: return (EnvVal)(n + EnvVal.ET_Reihenfolge);
        case DynBereiche.Räume: return (EnvVal)(n + EnvVal.RÄ_Reihenfolge);
        case DynBereiche.Haftungsfälle: return (EnvVal)(n + EnvVal.HF_Reihenfolge);
        case DynBereiche.Finanzen: return (EnvVal)(n + EnvVal.BÜ_Reihenfolge);
        case DynBereiche.Adressen: return (EnvVal)(n + EnvVal.AD_Reihenfolge);
        case DynBereiche.Arbeit: return (EnvVal)(n + EnvVal.AR_Reihenfolge);
        case DynBereiche.Sprachen: return (EnvVal)(n + EnvVal.SZ_Reihenfolge);
        case DynBereiche.Personen: return (EnvVal)(n + EnvVal.PE_Reihenfolge);

        case DynBereiche.FluechtlingKurse: return (EnvVal)(n + EnvVal.KU_Reihenfolge);
        case DynBereiche.Kurse: return (EnvVal)(n + EnvVal.KI_Reihenfolge);
        case DynBereiche.Traeger: return (EnvVal)(n + EnvVal.KI_Reihenfolge+28); // ACHTUNG!
        case DynBereiche.Unterbringungen: return (EnvVal)(n + EnvVal.KO_Reihenfolge);
        // Several areas share one base key and are spaced by multiples of 7. This file passes
        // seven SP_ keys (Reihenfolge, Breiten, Sichtbar, Tabelle, Rechte, DatenSpalten, Label).
        // Two areas on one base keep separate keys only while every n stays below their spacing.
        case DynBereiche.Bildung: return (EnvVal)(n + EnvVal.KU_Reihenfolge + 14);
        case DynBereiche.Pruefungen: return (EnvVal)(n + EnvVal.KU_Reihenfolge + 21);
        case DynBereiche.UnterkunftPersonen: return (EnvVal)(n + EnvVal.KU_Reihenfolge + 28);
        case DynBereiche.Warnungen: return (EnvVal)(n + EnvVal.KU_Reihenfolge + 35);
        case DynBereiche.VersandAuftraege: return (EnvVal)(n + EnvVal.KU_Reihenfolge + 42);
        case DynBereiche.Antraege: return (EnvVal)(n + EnvVal.KU_Reihenfolge + 49);
        case DynBereiche.AntragHistorie: return (EnvVal)(n + EnvVal.KU_Reihenfolge + 56);
        case DynBereiche.Gespraeche: return (EnvVal)(n + EnvVal.KU_Reihenfolge + 63);
        // Negative offsets place these two areas below the KU base.
        case DynBereiche.Dokumente: return (EnvVal)(n + EnvVal.KU_Reihenfolge - 14);
        case DynBereiche.Verträge: return (EnvVal)(n + EnvVal.KU_Reihenfolge - 7);

        // Krankenscheine is split further by Typ in a nested switch whose cases all return.
        case DynBereiche.Krankenscheine:
        switch (Typ)
        {
          case 2: return (EnvVal)(n + EnvVal.BC_Reihenfolge + 7);
          case 3: return (EnvVal)(n + EnvVal.BC_Reihenfolge + 14);
          case 4: return (EnvVal)(n + EnvVal.BC_Reihenfolge + 21);
          default: return (EnvVal)(n + EnvVal.BC_Reihenfolge);
        }
        case DynBereiche.Status: return (EnvVal)(n + EnvVal.ST_Reihenfolge);
        // GebStatus shares the ST base with Status, 7 further on.
        case DynBereiche.GebStatus: return (EnvVal)(n + EnvVal.ST_Reihenfolge + 7);
        case DynBereiche.MaterialArt: return (EnvVal)(n + EnvVal.BC_Reihenfolge + 35);
        case DynBereiche.MaterialLager: return (EnvVal)(n + EnvVal.BC_Reihenfolge + 42);
        case DynBereiche.MaterialExemplar: return (EnvVal)(n + EnvVal.BC_Reihenfolge + 49);
        case DynBereiche.MaterialZuordnung: return (EnvVal)(n + EnvVal.BC_Reihenfolge + 56);
        case DynBereiche.Widersprüche: return (EnvVal)(n + EnvVal.BC_Reihenfolge + 28);
        case DynBereiche.BescheidPosition: return (EnvVal)(n + EnvVal.BC_Reihenfolge + 70);
        case DynBereiche.UnterkunftProtokoll: return (EnvVal)(n + EnvVal.SUPR_Reihenfolge);
        case DynBereiche.GebührenOrdnung: return (EnvVal)(n + EnvVal.BC_Reihenfolge + 63);
        case DynBereiche.FamilienMitglieder: return (EnvVal)(n + EnvVal.CI_Reihenfolge);
        case DynBereiche.SollStellung: return (EnvVal)(n + EnvVal.CO_Reihenfolge);
        case DynBereiche.CheckListen: return (EnvVal)(n + EnvVal.CO_Reihenfolge + 7);
        case DynBereiche.CheckListInstanz: return (EnvVal)(n + EnvVal.CO_Reihenfolge + 14);
        case DynBereiche.CheckListInstanzItem: return (EnvVal)(n + EnvVal.CO_Reihenfolge + 21);
        case DynBereiche.ZusatzAttribute:      return (EnvVal)(n + EnvVal.BC_Reihenfolge + 105);
        case DynBereiche.KostenTraeger: return (EnvVal)(n + EnvVal.CI_Reihenfolge + 7);
        case DynBereiche.DebitorenKennungen: return (EnvVal)(n + EnvVal.SDBK_Reihenfolge);
        // The meter and operating cost areas share the HF base with Haftungsfälle.
        case DynBereiche.Betriebskosten: return (EnvVal)(n + EnvVal.HF_Reihenfolge + 7);
        case DynBereiche.Zähler: return (EnvVal)(n + EnvVal.HF_Reihenfolge + 14);
        case DynBereiche.ZählerStand: return (EnvVal)(n + EnvVal.HF_Reihenfolge + 21);
        case DynBereiche.Rollen: return (EnvVal)(n + EnvVal.KO_Reihenfolge + 7);
        case DynBereiche.Titel: return (EnvVal)(n + EnvVal.CI_Reihenfolge + 14);
        case DynBereiche.Vertreter: return (EnvVal)(n + EnvVal.CI_Reihenfolge + 21);
      }
      // Any area not listed reads and writes the refugee keys unchanged.
      return fl;
    }

    /// <summary>
    /// Lays stored settings over sDaten. For most settings, the per-user value is tried first when
    /// pd is given, then the global value, then in some cases a built-in default. Every value is
    /// indexed by Nummer. Call it after construction and before relying on iName or eName.
    /// </summary>
    public void LoadConfig(IPerson pd)
    {
      List<int> ind = new List<int>();
      // The order is stored as numbers joined by '|', as SaveConfig writes it.
      if (pd != null) ind.AddRange(Tools.SplitInt('|', fm.GetUserEnv(ev(EnvVal.SP_Reihenfolge))));
      // An empty user order, or no pd, falls back to the global order.
      if (ind.Count == 0) ind.AddRange(Tools.SplitInt('|', fm.GetEnv(ev(EnvVal.SP_Reihenfolge))));
      // Hinzufügen neu definierter Felder
      foreach (SpaltenDaten sp in sDaten)
      {
        // Numbers not yet stored, such as new static or dynamic columns, are appended in sDaten
        // order after the saved ones.
        if (!ind.Contains(sp.Nummer)) ind.Add(sp.Nummer);
      }
      // Positionen neu belegen
      int p = 1;
      foreach (int fp in ind)
      {
        SpaltenDaten sp = fInfo(fp);
        if (sp != null) sp.AnzeigePosition = p++;
      }
      SArray<int> breiten = new SArray<int>();
      // The user value for widths is read without a check on pd. The global value is used when the
      // user value yields no entries.
      breiten.FromString(fm.GetUserEnv(ev(EnvVal.SP_Breiten)), Tools.GetInt);
      if (breiten.Count == 0) breiten.FromString(fm.GetEnv(ev(EnvVal.SP_Breiten)), Tools.GetInt);
      foreach (SpaltenDaten sp in sDaten)
      { 
        // Width is looked up by Nummer, the index SaveConfig stores it under.
        sp.SpaltenBreite = breiten[sp.Nummer];
      }
      // Sorts by the new positions, so sDaten order becomes display order. Array.Sort is not
      // stable, so columns with equal positions can come out in any order.
      Array.Sort(sDaten, (x, y)=>x.AnzeigePosition.CompareTo(y.AnzeigePosition));

      // Sichtbarkeit
      BitFeld b = new BitFeld();
      // The stored string holds two bit fields: visibility before '|' and mandatory flags after
      // it, matching SaveConfig's v + "|" + p.
      if (pd != null) b.FromString(fm.GetUserEnv(ev(EnvVal.SP_Sichtbar)).Vor("|", true));
      if (b.GetCount() == 0) b.FromString(fm.GetEnv(ev(EnvVal.SP_Sichtbar)).Vor("|", true));
      // With nothing stored, SetRange(1, ind.Count) is applied, covering numbers 1 up to the
      // number of entries in ind.
      if (b.GetCount() == 0) b.SetRange(1, ind.Count);
      foreach (SpaltenDaten sp in sDaten)
      {
        // Each column reads the bit at its own Nummer.
        sp.SpalteSichtbar = b.GetBit(sp.Nummer);
      }

      // Pflichtfeld
      b = new BitFeld();
      // Same string as visibility, the part after '|'. Unlike visibility, mandatory flags have no
      // built-in default.
      if (pd != null) b.FromString(fm.GetUserEnv(ev(EnvVal.SP_Sichtbar)).Nach("|", true));
      if (b.GetCount() == 0) b.FromString(fm.GetEnv(ev(EnvVal.SP_Sichtbar)).Nach("|", true));
      foreach (SpaltenDaten sp in sDaten)
      {
        sp.Pflichtfeld = b.GetBit(sp.Nummer);
      }

      // In Tabelle
      b = new BitFeld();
      if (pd!=null) b.FromString(fm.GetUserEnv(ev(EnvVal.SP_Tabelle)));
      if (b.GetCount() == 0) b.FromString(fm.GetEnv(ev(EnvVal.SP_Tabelle)));
      // Default table membership covers 1 to 17 for refugees, otherwise 1 up to the entry count of
      // ind. Example: an area with 5 columns numbered 1 to 5 and nothing stored puts all five into
      // the table.
      if (b.GetCount() == 0) b.SetRange(1, bereich==DynBereiche.Fluechtlinge ? 17 : ind.Count);
      foreach (SpaltenDaten sp in sDaten)
      {
        sp.InTabelle = b.GetBit(sp.Nummer);
      }

      // Rechte
      var c = new SArray<int>();
      // Access levels are read only from the global value. SaveConfig writes them only with
      // AdminData, and only globally.
      c.FromString(fm.GetEnv(ev(EnvVal.SP_Rechte)), Tools.GetInt);
      foreach (SpaltenDaten sp in sDaten)
      {
        sp.Level = c[sp.Nummer];
      }

      // DatenSpalte
      c = new SArray<int>();
      if (pd != null) c.FromString(fm.GetUserEnv(ev(EnvVal.SP_DatenSpalten)), Tools.GetInt);
      if (c.Count == 0) c.FromString(fm.GetEnv(ev(EnvVal.SP_DatenSpalten)), Tools.GetInt);
      foreach (SpaltenDaten sp in sDaten)
      {
        // The stored value per Nummer is a data column number, resolved for this area through
        // fm.GetDatenSpalte. SaveConfig writes Spalte.Nummer back.
        sp.Spalte = fm.GetDatenSpalte(bereich,c[sp.Nummer]);
      }
      SArray<string> labels = new SArray<string>();
      // Labels are read only from the global value, with dConv.NullValue as converter.
      labels.FromString(fm.GetEnv(ev(EnvVal.SP_Label)), dConv.NullValue);
      foreach (SpaltenDaten sp in sDaten)
      {
        // A blank stored entry leaves the label the column already has.
        if (!string.IsNullOrWhiteSpace(labels[sp.Nummer])) sp.Label = labels[sp.Nummer];
      }
      // Rebuilds both name maps from scratch, so earlier labels leave no stale entries.
      i2e.Clear();
      e2i.Clear();
      foreach (SpaltenDaten sp in sDaten)
      {
        // The external name is the label, or the internal name when the label is blank or '_'. If
        // two columns share an external name, e2i keeps the later one, because indexer assignment
        // overwrites.
        var b2 = (string.IsNullOrWhiteSpace(sp.Label)||sp.Label=="_")?sp.Name:sp.Label;
        i2e[sp.Name] = b2;
        e2i[b2] = sp.Name;
      }
    }

    /// <summary>
    /// Internal column name to external name (label or name). Filled only by LoadConfig and read by
    /// eName.
    /// </summary>
    Dictionary<string, string> i2e = new Dictionary<string, string>();
    /// <summary>
    /// External name back to internal column name. Filled only by LoadConfig and read by iName.
    /// </summary>
    Dictionary<string, string> e2i = new Dictionary<string, string>();

    /// <summary>
    /// Writes the current settings of sDaten. With pd null, it writes the global values and deletes
    /// the user values through KillUserEnv. With pd given, it writes user values only. Access
    /// levels and labels are written only when AdminData is true, and always globally. Finally pd
    /// saves its own data through fm.
    /// </summary>
    public void SaveConfig(IPerson pd, bool AdminData)
    {
      // Sorts first so the saved order is the display order; LoadConfig restores the same
      // positions from it. Example: positions 1, 2, 3 on numbers 3, 1, 2 are saved as '3|1|2'.
      Array.Sort(sDaten, (x, y) => x.AnzeigePosition.CompareTo(y.AnzeigePosition));
      List<int> ind = new List<int>();
      var breiten = new SArray<int>();
      foreach (SpaltenDaten sp in sDaten)
      {
        ind.Add(sp.Nummer);
        // Width is stored under Nummer, not under position.
        breiten[sp.Nummer] = sp.SpaltenBreite;
      }
      if (pd == null)
      {
        fm.SetEnv(ev(EnvVal.SP_Reihenfolge), Tools.Join("|", ind));
        fm.SetEnv(ev(EnvVal.SP_Breiten), breiten.ToString());
        // Removes the user values so the new global ones take effect; LoadConfig would otherwise
        // prefer the user values.
        fm.KillUserEnv(ev(EnvVal.SP_Reihenfolge));
        fm.KillUserEnv(ev(EnvVal.SP_Breiten));
      }
      else
      { 
        // Benutzerspezifisch speichern
        fm.SetUserEnv(ev(EnvVal.SP_Reihenfolge), Tools.Join("|", ind));
        fm.SetUserEnv(ev(EnvVal.SP_Breiten), breiten.ToString());
      }

      // Sichtbarkeit
      var v = new BitFeld();
      var p = new BitFeld();
      foreach (SpaltenDaten sp in sDaten)
      {
        // The bit index is Nummer. v holds visibility and p the mandatory flags, joined with '|'
        // so that LoadConfig can split them.
        v.SetBit(sp.Nummer, sp.SpalteSichtbar);
        p.SetBit(sp.Nummer, sp.Pflichtfeld);
      }
      if (pd == null)
      {
        // Global visibility and mandatory flags; the user copy is dropped next.
        fm.SetEnv(ev(EnvVal.SP_Sichtbar), v + "|" + p);
        fm.KillUserEnv(ev(EnvVal.SP_Sichtbar));
      }
      else
      {
        fm.SetUserEnv(ev(EnvVal.SP_Sichtbar), v + "|" + p);
      }

      // In Tabelle
      v = new BitFeld();
      foreach (SpaltenDaten sp in sDaten)
      {
        // Table membership uses its own bit field and key, separate from visibility.
        v.SetBit(sp.Nummer, sp.InTabelle);
      }
      if (pd == null)
      {
        fm.SetEnv(ev(EnvVal.SP_Tabelle), v.ToString());
        fm.KillUserEnv(ev(EnvVal.SP_Tabelle));
      }
      else
      {
        fm.SetUserEnv(ev(EnvVal.SP_Tabelle), v.ToString());
      }

      // Rechte
      if (AdminData)
      {
        // Access levels count as admin data: they are written globally and the user value is
        // removed.
        var c = new SArray<int>();
        foreach (SpaltenDaten sp in sDaten)
        {
          c[sp.Nummer] = sp.Level;
        }
        fm.SetEnv(ev(EnvVal.SP_Rechte), c.ToString());
        fm.KillUserEnv(ev(EnvVal.SP_Rechte));
      }

      // DatenSpalte
      var cc = new SArray<int>();
      foreach (SpaltenDaten sp in sDaten)
      {
        // Columns without a data column leave their number unset in cc.
        if (sp.Spalte != null) cc[sp.Nummer] = sp.Spalte.Nummer;
      }
      if (pd == null)
      {
        // With pd null the global value replaces any user value, as for order and width.
        fm.SetEnv(ev(EnvVal.SP_DatenSpalten), cc.ToString());
        fm.KillUserEnv(ev(EnvVal.SP_DatenSpalten));
      }
      else
      {
        fm.SetUserEnv(ev(EnvVal.SP_DatenSpalten), cc.ToString());
      }

      if (AdminData)
      {
        // Labels speichern
        SArray<string> labels = new SArray<string>();
        foreach (SpaltenDaten sp in sDaten)
        {
          // Only labels that are not blank and differ from Name, as judged by Gleich, are stored.
          // For the others, LoadConfig keeps the label the descriptor already has.
          if (!string.IsNullOrWhiteSpace(sp.Label) && !sp.Name.Gleich(sp.Label))
            labels[sp.Nummer] = sp.Label;
        }
        // No KillUserEnv follows, because LoadConfig reads labels only from the global value.
        fm.SetEnv(ev(EnvVal.SP_Label), labels.ToString());
      }
      // Runs after every value is set, so pd saves the user values written above.
      if (pd != null) pd.DatenSpeichern(fm);
    }


    /// <summary>
    /// Setzt die Sichtbarkeit einer Spalte
    /// </summary>
    /// <param name="Name">Name der Spalte</param>
    /// <param name="sichtbar">Ob die Spalte sichtbar gesetzt werden soll</param>
    /// <param name="InTabelle">Soll die Spalte in der Tabelle erscheinen</param>
    /// <param name="Pos">Position der Spalte</param>
    /// <param name="Spalte">Anzuzeigender Wert</param>
    public SpaltenDaten SetInfo(string Name, bool sichtbar, bool InTabelle, int Pos, int Spalte)
    {
      // Logs the column name before the change is applied.
      Cfg.LogMsg("SetInfo({0})", Name);
      // Name must match a column Name exactly. Otherwise fInfo returns null and the next line
      // throws a NullReferenceException.
      li = fInfo(Name);
      li.SpalteSichtbar = sichtbar;
      // The mandatory flag is always cleared, whatever it was before.
      li.Pflichtfeld = false;
      li.InTabelle = InTabelle;
      // Only the position value changes. sDaten is not re-sorted until the next LoadConfig or
      // SaveConfig.
      li.AnzeigePosition = Pos;
      // Spalte is a data column number of this area, resolved through fm in the same way as in
      // LoadConfig.
      li.Spalte = fm.GetDatenSpalte(bereich, Spalte);
      return li;
    }

    /// <summary>
    /// Maps an external name (label) to the internal column name. Null or unknown names come back
    /// unchanged, as do all names before LoadConfig has filled e2i.
    /// </summary>
    public string iName(string n)
    {
      if (n != null && e2i.TryGetValue(n, out var x)) return x;
      return n;
    }

    /// <summary>
    /// Reverse of iName: maps an internal name to its external name, or returns the input when it
    /// is null or unknown.
    /// </summary>
    public string eName(string n)
    {
      if (n != null && i2e.TryGetValue(n, out var x)) return x;
      return n;
    }

  }
}
