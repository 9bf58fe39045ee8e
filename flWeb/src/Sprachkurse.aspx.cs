/*
 * Shows the current language courses of the refugees linked to the logged-in person, a
 * room-ordered overview table and a way to end a course. LaufendeSprachkurse_Init builds the list,
 * one item per enrolment with the enrolment id as value, and the Uebersicht table.
 * Sprachkurs_changed loads the selected enrolment by that id to fill Details and the photo.
 * SprachkursBeenden_Click ends the enrolment through KursAbbrechen and then calls
 * LaufendeSprachkurse_Init again so the list and table match the stored data.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using flDatabase;
using flInterface;
using Utils;

namespace flWeb {
  /// <summary>
  /// Dialog: laufende Sprachkurse </summary>
	public class Sprachkurse : ControlBase {
    protected ListBox LaufendeSprachkurse;
    protected TextBox SprachkursBeendenText;
    protected CheckBox SprachKursBeendenWarteliste;
    protected Button SprachkursBeenden;
    protected HtmlTable Details;
    protected HtmlImage flBild;
    protected Label SprachkurseMeldung;
    protected HtmlTable Uebersicht;

    /// <summary>
    /// Flüchtlingsliste und Raumübersichtstabelle aktualisieren.
    /// </summary>
    public void LaufendeSprachkurse_Init(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }

      LaufendeSprachkurse.Items.Clear();
      // Pairs the room name with the enrolment so the table can be sorted by room after all
      // refugees have been collected.
      List<Tuple<string, IFluechtlingKurs>> kurseMitRaum = new List<Tuple<string, IFluechtlingKurs>>();
      IPerson pers = fm.EigenePersonendaten();
      if(pers != null) {
        IFluechtling[] fl = pers.GetFluechtlinge(fm);
        if(fl != null) {
          foreach(IFluechtling f in fl) {
            // Every enrolment returned here becomes a list item, even if the refugee has no
            // current accommodation.
            IFluechtlingKurs[] fk = f.GetKurse(fm, true);
            if(fk != null) {
              foreach(IFluechtlingKurs k in fk) {
                LaufendeSprachkurse.Items.Add(new ListItem(string.Format("{0} ({1}): {2}-{3} {4}",
                  f.NameVorname, f.KennNummer, Tools.Date2Str(k.Kurs.Anfang), Tools.Date2Str(k.Kurs.Ende), k.Kurs.Bezeichnung), k.id.ToString()));

                // Only enrolments whose refugee has a current accommodation get a table row, so
                // the table can have fewer rows than the list. A missing room is stored as an
                // empty string.
                IUnterbringung unterbr = k.Fluechtling.AktUnterbringung;
                if(unterbr != null) {
                  kurseMitRaum.Add(new Tuple<string, IFluechtlingKurs>(unterbr.Raum == null ? "" : unterbr.Raum.rName(fm), k));
                }
              }
            }
          }
        }
      }
      // string.CompareTo compares culture-aware as text, not as numbers. For example, "", "R10"
      // and "R2" sort in that order, with the empty room first.
      kurseMitRaum.Sort((Tuple<string, IFluechtlingKurs> x, Tuple<string, IFluechtlingKurs> y)=> x.Item1.CompareTo(y.Item1));

      Uebersicht.Rows.Clear();
      // The header is added as an ordinary first row after clearing, so it stays on top of the
      // sorted rows.
      AddTabRow(Uebersicht, new string[] { "Raum", "Name", "Wochentage", "Zeit", "Ort", "Kursbezeichnung" });
      foreach(Tuple<string, IFluechtlingKurs> k in kurseMitRaum) {
        IFluechtlingKurs fk = k.Item2;
        IKurs kurs = fk.Kurs;
        AddTabRow(Uebersicht, new string[] { k.Item1, fk.Fluechtling.NameVorname, String.Join(",", kurs.WochenTageStr), Tools.ShortTime(kurs.AnfangsZeit) + "-" + Tools.ShortTime(kurs.EndZeit), kurs.Ortsangabe, kurs.Bezeichnung });
      }
    }

    /// <summary>
    /// Flüchtlingskurs wird abgebrochen.
    /// </summary>
    public void SprachkursBeenden_Click(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }

      if(LaufendeSprachkurse.SelectedIndex < 0) {
        SprachkurseMeldung.Text = "Bitte wählen Sie eine ausstehende Warnung aus der Liste";
        return;
      }
      if(string.IsNullOrWhiteSpace(SprachkursBeendenText.Text)) {
        SprachkurseMeldung.Text = "Bitte geben Sie eine Antwort aus dem Gespräch mit dem Kursteilnehmer ein.";
        return;
      }
      ListItem item = LaufendeSprachkurse.SelectedItem;
      // The list value is an enrolment id, so the enrolment is loaded with
      // GetItem<IFluechtlingKurs>.
      IFluechtlingKurs kurs = fm.GetItem<IFluechtlingKurs>(int.Parse(item.Value), true, false, false, true);

      // KursAbbrechen returns an error text, and an empty or whitespace result counts as success.
      // Only on success is the reason box cleared, so on failure the user can retry without
      // retyping.
      string meldung = kurs.KursAbbrechen(fm, SprachkursBeendenText.Text, SprachKursBeendenWarteliste.Checked);
      if(string.IsNullOrWhiteSpace(meldung)) {
        SprachkursBeendenText.Text = "";
        SprachkurseMeldung.Text = "Kursabbruch gespeichert";
      } else {
        SprachkurseMeldung.Text = meldung;
      }
      // The refresh runs after success and failure alike. Init ignores sender and args, so null is
      // passed.
      LaufendeSprachkurse_Init(null, null);
    }
    /// <summary>
    /// Flüchtlingsdetails (Kursdaten) und Bild werden aktualisiert.
    /// </summary>
    public void Sprachkurs_changed(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }

      // Clearing before the selection check empties the details when nothing is selected.
      Details.Rows.Clear();
      if(LaufendeSprachkurse.SelectedIndex < 0) {
        return;
      }
      ListItem item = LaufendeSprachkurse.SelectedItem;
      IFluechtlingKurs kurs  = fm.GetItem<IFluechtlingKurs>(int.Parse(item.Value), true, false, false, true);
      AddTabRow(Details, new string[] { "Kursname:"      , kurs.Kurs.Bezeichnung });
      AddTabRow(Details, new string[] { "Zielniveau:"    , kurs.Kurs.ZielNiveau });
      AddTabRow(Details, new string[] { "Ort:"           , kurs.Kurs.Ortsangabe });
      AddTabRow(Details, new string[] { "Material:"      , kurs.Kurs.Material });
      AddTabRow(Details, new string[] { "Datum:"         , string.Format("{0} - {1}", Tools.ShortDate(kurs.Kurs.Anfang), Tools.ShortDate(kurs.Kurs.Ende)) });
      AddTabRow(Details, new string[] { "Wochentage:"    , string.Join(",", kurs.Kurs.WochenTageStr) });
      AddTabRow(Details, new string[] { "Zeit:"          , string.Format("{0} - {1}", Tools.ShortTime(kurs.Kurs.AnfangsZeit),Tools.ShortTime(kurs.Kurs.EndZeit)) });


      // The photo follows the refugee of the selected enrolment.
      flBild.Src = Fotos.BildURL(kurs.Fluechtling);
    }
	}
}
