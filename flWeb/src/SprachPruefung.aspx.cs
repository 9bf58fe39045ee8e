/*
 * Records language-test results for refugees found by their Kennnummer. Page_Load works out on
 * each request whether the user may enter tests and enables the search and save buttons to match.
 * A search fills AuswahlListe, and selecting an entry shows the earlier results and the photo
 * through UebersichtAnzeigen. Saving is validated in a fixed order and can take two steps: a
 * departed refugee or an already passed level shows the TrotzdemSpeichern checkbox and stops. The
 * next save, with that checkbox visible and ticked, skips both checks and stores the result.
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
  /// <summary>
  /// Dialog Sprachpürfung </summary>
	public class SprachPruefung : ControlBase {
    /// <summary>
    /// der aktuelle Benutzer hat die Rechte, Sprachprüfungen einzutragen.
    /// </summary>
    private bool IsPruefer;
    protected TextBox KennNummer;
    protected Button KennNummerSuchen;
    protected ListBox AuswahlListe;
    protected ListBox SprachNiveau;
    protected CheckBox Warteliste;
    protected CheckBox Erfolgreich;
    protected Button PruefungSpeichern;
    protected HtmlImage flBild;
    protected Label Meldung;
    /// <summary>
    /// Its visibility marks that a warning was shown on the previous save. Search, selection change
    /// and every save hide it again, so a confirmation applies to one attempt only.
    /// </summary>
    protected CheckBox TrotzdemSpeichern;
    protected HtmlTable Uebersicht;
    /// <summary>
    /// Initialisierung der Seite: Kompetenzen auswerten
    /// </summary>
    private void Page_Load(object sender, System.EventArgs e) {
      if(!CheckSession()) {
        return;
      }
      IPerson pers = fm.EigenePersonendaten();
      // IsPruefer is set here on every request, and PruefungSpeichern_Click relies on this having
      // run before it.
      IsPruefer = pers != null && pers.HatRecht(fm, Berechtigung.SprachPruefung);
      // Disabling the buttons only affects the page; PruefungSpeichern_Click checks IsPruefer
      // again before storing anything.
      KennNummerSuchen.Enabled = IsPruefer;
      PruefungSpeichern.Enabled = IsPruefer;
    }
    /// <summary>
    /// Kontrolle mit Flüchtlingliste initialisieren
    /// </summary>
    public void KennNummerSuchen_Click(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }

      if(string.IsNullOrWhiteSpace(KennNummer.Text)) {
        Meldung.Text = "Bitte geben Sie eine Kennnummer ein";
      } else {
        IFluechtling[] fl = fm.SucheFluechtling(KennNummer.Text, false);
        AuswahlListe.Items.Clear();
        foreach(IFluechtling f in fl) {
          AuswahlListe.Items.Add(new ListItem(string.Format("{0} ({1})", f.NameVorname, f.KennNummer), f.id.ToString()));
        }               
        // An empty text on success removes any earlier message.
        Meldung.Text = fl.Length < 1 ? "Keine Eintragungen gefunden" : "";
        // A new search makes a pending confirmation for the previously selected refugee
        // meaningless.
        TrotzdemSpeichern.Visible = false;
      }
    }

    /// <summary>
    /// Liste der Sprachniveaus initialisieren
    /// </summary>
    public void SprachNiveau_Init(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }
      SprachNiveau.Items.Clear();
      // Levels are added as plain strings, so each item's text and value are the same.
      // SelectedValue is therefore stored directly as Niveau when saving.
      string[] niKurz = fm.GetWerte(2, false, true);
      foreach(string niv in niKurz) {
        SprachNiveau.Items.Add(niv);
      }
    }
    /// <summary>
    /// Anzeige der bisher eingetragenen Prüfungsergebnisse
    /// </summary>
    private void UebersichtAnzeigen() {
      // Without a selection only the photo is reset and the table stays empty. With a selection, a
      // header row is followed by one row per stored test.
      Uebersicht.Rows.Clear();
      if(AuswahlListe.SelectedIndex < 0) {
        flBild.Src = Fotos.BildURL(null);
      }else {
        IFluechtling flucht = fm.GetItem<IFluechtling>(int.Parse(AuswahlListe.SelectedValue), true, false, false, true);

        AddTabRow(Uebersicht, new string[] { "Datum", "Niveau", "Erfolgreich" });
        IPruefung[] pruef = flucht.GetPruefungen(fm);
        foreach(IPruefung p in pruef) {
          AddTabRow(Uebersicht, new string[] { Tools.ShortDate(p.Datum), p.Niveau, p.erfolgreich ? "ja" : "nein" });
        }
        flBild.Src = Fotos.BildURL(flucht);
      }
    }
    /// <summary>
    /// Prüfungsergebnisse des ausgewählten Flüchtlings aktualisieren
    /// </summary>
    public void Auswahl_changed(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }

      UebersichtAnzeigen();
      Meldung.Text = "";
      TrotzdemSpeichern.Visible = false;
    }
    /// <summary>
    /// speichert eingetragene Prüfungsergenisse in die DB-Tabelle
    /// </summary>
    public void PruefungSpeichern_Click(object sender, System.EventArgs args) {
      bool tsVisible = TrotzdemSpeichern.Visible && TrotzdemSpeichern.Checked;
      if(!CheckSession()) {
        return;
      }                               

      TrotzdemSpeichern.Visible = false;
      if(!IsPruefer) {
        Meldung.Text = "Sie sind nicht zur Eingabe von Prüfungsergebnissen berechtigt";
        UebersichtAnzeigen();       
      } else if(SprachNiveau.SelectedIndex < 0) {
        Meldung.Text = "Bitte markieren Sie das Sprachniveau";
        UebersichtAnzeigen();
      } else if(AuswahlListe.SelectedIndex < 0) {
        // No overview refresh here, since with no selection it would only reset the photo.
        Meldung.Text = "Bitte wählen Sie den Flüchtling aus der Liste";
      } else if(Warteliste.Checked && !Erfolgreich.Checked) {
        // A waiting-list entry needs a passed test, so a ticked Warteliste with an unticked
        // Erfolgreich is refused.
        Meldung.Text = "Die Eintragung auf die Warteliste kann nur nach erfolgreicher Prüfung erfolgen"; 
        UebersichtAnzeigen();
      } else {
        IFluechtling flucht = fm.GetItem<IFluechtling>(int.Parse(AuswahlListe.SelectedValue), true, false, false, true);

        // wenn kein Warnung kann abweichende Prüfung gespeichert werden
        if(!tsVisible) {
          // über Abmeldung stolpern 
          if(flucht.AbgangDatum != null && flucht.AbgangDatum <= DateTime.Today) {
            Meldung.Text = string.Format("Der Flüchtling ist seit dem {0} abgemeldet.", Tools.ShortDate(flucht.AbgangDatum));
            TrotzdemSpeichern.Visible = true;
            UebersichtAnzeigen();
            return;
          }

          // und evtl. Doppelprüfung darauf hinweisen
          IPruefung[] prLst = flucht.GetPruefungen(fm);
          // Only an earlier passed test at the same level, compared with Gleich, triggers the
          // warning. Earlier failed tests at that level do not.
          foreach(IPruefung pr in prLst) {
            if(pr.erfolgreich && pr.Niveau.Gleich(SprachNiveau.SelectedValue)) {
              TrotzdemSpeichern.Visible = true;
              Meldung.Text = string.Format("Der Flüchtling wurde bereits am {0} erfolgreich auf das Sprachniveau {1} geprüft", Tools.ShortDate(pr.Datum), pr.Niveau);
              UebersichtAnzeigen();
              return;
            }
          }
        }

        // ok - eintragen!
        IPruefung p = fm.NewItem<IPruefung>();
        // A test is stored with today's date whether it was passed or failed.
        p.Datum = DateTime.Today;
        p.erfolgreich = Erfolgreich.Checked;
        p.Niveau = SprachNiveau.SelectedValue; 
        p.Fluechtling = flucht;
        p.DatenSpeichern(fm);

        // Only a passed test changes the refugee. It overwrites SprachNiveau and can set
        // AufWarteliste to true, but never resets it to false.
        if(Erfolgreich.Checked) {
          flucht.SprachNiveau = SprachNiveau.SelectedValue;
          if(Warteliste.Checked) {
            flucht.AufWarteliste = true;
          }
          flucht.DatenSpeichern(fm);
        }
        Meldung.Text = "Prüfungsergebnis gespeichert";
        UebersichtAnzeigen();
      }
      return;
    }
	}
}
