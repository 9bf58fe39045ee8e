/*
 * Lists the refugees linked to the logged-in person and shows the selected one's personal data,
 * course or waiting-list status, accommodation and photo. Fluechtlinge_Init fills the list box
 * with one item per refugee, whose value is the numeric id as text. Fluechtlinge_Changed parses
 * that value back, loads the record through fm.GetItem and rebuilds the Details table row by row
 * with AddTabRow. Both handlers do nothing when CheckSession fails.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using flDatabase;
using flInterface;
using Utils;

namespace flWeb {
	public class FluechtlingInfo : ControlBase {
    protected ListBox Fluechtlinge;
    protected HtmlImage flBild;
    protected HtmlTable Details;

    /// <summary>
    /// Kontrolle mit Flüchtlingliste initialisieren.
    /// </summary>
		public void Fluechtlinge_Init(object sender, System.EventArgs args) {
			if(!CheckSession()) {
				return;
			}

			// Clearing first keeps a repeated Init from adding the same refugees twice; without
			// own person data the list simply stays empty.
			Fluechtlinge.Items.Clear();
			IPerson pers = fm.EigenePersonendaten();
			if(pers != null) {
        IFluechtling[] fl = pers.GetFluechtlinge(fm);
				if(fl != null) {
					foreach(IFluechtling f in fl) {
            // The value holds only the id, so Fluechtlinge_Changed must reload the refugee instead
            // of reading it from the item text.
            Fluechtlinge.Items.Add(new ListItem(string.Format("{0} ({1})", f.NameVorname, f.KennNummer), f.id.ToString()));
          }
				}
			}
		}

    /// <summary>
    /// in und Kontrolle und bildanzeige wird aktualisiert.
    /// </summary>
    public void Fluechtlinge_Changed(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }

      ListItem item = Fluechtlinge.SelectedItem;
      if(item == null) {
        return;
      }

      // The id comes from the value written in Fluechtlinge_Init, so int.Parse only sees ids this
      // control produced.
      IFluechtling flucht  = fm.GetItem<IFluechtling>(int.Parse(item.Value), true, false, false, true);
      // Rows are cleared before the null check, so an id that no longer resolves leaves an empty
      // table instead of the previous refugee's data.
      Details.Rows.Clear();
      if(flucht != null) {
        AddTabRow(Details, new string[] { "Name:", flucht.Name });
        AddTabRow(Details, new string[] { "Vorname:", flucht.Vorname });
        AddTabRow(Details, new string[] { "Kennnummer:", flucht.KennNummer });
        AddTabRow(Details, new string[] { "Geburtsdatum:", Tools.ShortDate(flucht.GeburtsDatum) });
        AddTabRow(Details, new string[] { "Nationalität:", flucht.Nationalitaet });
        AddTabRow(Details, new string[] { "Religion:", flucht.Religion });
        AddTabRow(Details, new string[] { "SprachNiveau:", flucht.SprachNiveau });

        IFluechtlingKurs kurs = flucht.AktKurs(fm, false);
        // The null-conditional covers both the case with no current enrolment and an enrolment
        // without a course. Otherwise AufWarteliste decides between "no course wanted" and the
        // waiting-list line.
        if(kurs?.Kurs != null) {
          AddTabRow(Details, new string[] { "Deutschkurs:"   , kurs.Kurs.Bezeichnung });
          AddTabRow(Details, new string[] { "Ort:"           , kurs.Kurs.Ortsangabe });
          AddTabRow(Details, new string[] { "Material:"      , kurs.Kurs.Material });
          AddTabRow(Details, new string[] { "Datum:"         , Tools.ShortDate(kurs.Kurs.Anfang) + " - " + Tools.ShortDate(kurs.Kurs.Ende) });
          AddTabRow(Details, new string[] { "Zeit:"          , Tools.ShortTime(kurs.Kurs.AnfangsZeit) + " - " + Tools.ShortTime(kurs.Kurs.EndZeit) });
          AddTabRow(Details, new string[] { "Wochentage:"    , string.Join(",", kurs.Kurs.WochenTageStr) });
          AddTabRow(Details, new string[] { "Zielniveau:"    , kurs.Kurs.ZielNiveau });
        } else if(!Tools.GetBool(flucht.AufWarteliste)) {
          AddTabRow(Details, new string[] { "Warteliste:"    , "kein Kurs gewünscht" });
        } else {
          // The position comes from fm.WarteListeVor, which is given the waiting-list start date
          // and the refugee's current language level.
          AddTabRow(Details, new string[] { "Warteliste:"    , string.Format("seit {0}, Position {1}", Tools.ShortDate(flucht.WarteListeAb), fm.WarteListeVor(Tools.GetDate(flucht.WarteListeAb), flucht.SprachNiveau)) });
        }

        IUnterbringung unterbr = flucht.AktUnterbringung;
        if(unterbr != null) {
          // A missing Unterkunft shows "??" as the name and an empty address, so the remaining
          // rows still render.
          AddTabRow(Details, new string[] { "Unterkunft:"    , unterbr.Unterkunft == null ? "??" : unterbr.Unterkunft.Name });
          AddTabRow(Details, new string[] { "Adresse:"       , unterbr.Unterkunft == null ? "" : unterbr.Unterkunft.Strasse + ", " + unterbr.Unterkunft.PLZ + " " + unterbr.Unterkunft.Ort });
          AddTabRow(Details, new string[] { "Raum:"          , unterbr.Raum == null ? "" : unterbr.Raum.rName(fm) });
          AddTabRow(Details, new string[] { "Zeitraum:"      , Tools.ShortDate(unterbr.DatumVon) + " - " + Tools.ShortDate(unterbr.DatumBis) });
        }
      }
      // This also runs when flucht is null, so Fotos.BildURL is then called with null, as
      // UebersichtAnzeigen in the language-test page does for no selection.
      flBild.Src = Fotos.BildURL(flucht);
    }
	}
}
