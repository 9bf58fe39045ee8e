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
  /// Kursverwaltung </summary>
	public class KursVerwaltung : ControlBase {
    /// <summary>
    /// Course administration for carriers and teachers: list courses and participants, add people
    /// from the waiting list, warn and remove participants.
    /// </summary>
    protected HtmlGenericControl Kursverwaltung;
    protected ListBox Kurse;
    protected ListBox KursTeilnehmer;
    protected TextBox WarnText;
    protected TextBox RauswurfText;
    protected Button KursNachrücker;
    protected Button KursWarnung;
    protected Button KursRauswurf;
    protected HtmlImage flBild;
    protected Label WarnungMeldung;
    /// <summary>
    /// Kursverwaltung nur anzeigen, wenn der Benutzer Träger oder Lehrer ist.
    /// </summary>
    private void Page_Load(object sender, System.EventArgs e) {
      if(!CheckSession()) {
        return;
      }
      IPerson pers = fm.EigenePersonendaten();
      // A session without own person data hides the panel.
      if(pers == null) {
        Kursverwaltung.Visible = false;
        return;
      }
      ITraeger[] traeger=pers.GetTraeger(fm); // Träger zu dem Benutzer ermitteln.
      IKurs[] kurse=pers.GetKurse(fm, true); // Kurse zu dem Benutzer ermitteln.
      // The panel is hidden for users who have neither a carrier nor a course of their own.
      Kursverwaltung.Visible = traeger.Length != 0 || kurse.Length != 0;
    }
    /// <summary>
    /// Liste der Kurse von Trägern und Lehrern initialisieren
    /// </summary>
    public void Kurse_Init(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }

      IPerson pers = fm.EigenePersonendaten();
      Kurse.Items.Clear();
      if(pers == null) {
        return;
      }
      // A course reachable both through a carrier and directly is listed once; carrier courses
      // come first.
      List<int> alleKursIDs = new List<int>();
      foreach(ITraeger t in pers.GetTraeger(fm)) { // alle Träger
        foreach(IKurs k in t.GetKurse(fm, true)) { // alle Kurse zum Träger
          if(!alleKursIDs.Contains(k.id)) {
            Kurse.Items.Add(new ListItem(k.Kennung, k.id.ToString()));
            alleKursIDs.Add(k.id);
          }
        }
      }
      foreach(IKurs k in pers.GetKurse(fm, true)) { // alle Kurse
        if(!alleKursIDs.Contains(k.id)) {
          Kurse.Items.Add(new ListItem(k.Kennung, k.id.ToString()));
          alleKursIDs.Add(k.id);
        }
      }
    }

    /// <summary>
    /// Liste der Kursteilnehmer zu den aktuell markierten KurseListBoxControl initialisieren
    /// </summary>
    public void KursTeilnehmer_Init(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }
      KursTeilnehmer.Items.Clear();
      // Participants of all selected courses are listed together, including those who already
      // left, marked with their end date.
      foreach(ListItem item in Kurse.Items) {
        if(item.Selected) {
          IKurs kurs  = fm.GetItem<IKurs>(int.Parse(item.Value), true, false, false, true);
          foreach(IFluechtlingKurs fk in kurs.GetTeilnehmer(fm)) {
            IFluechtling flucht = fk.Fluechtling;
            if(fk.Abgebrochen) {
              // The value is the course-participation id; warning and removal load
              // IFluechtlingKurs from it.
              KursTeilnehmer.Items.Add(new ListItem(string.Format("{0} ({1}) - abgebrochen am {2}", flucht.NameVorname, flucht.KennNummer, Tools.Date2Str(fk.DatumBis)), fk.id.ToString()));
            } else {
              KursTeilnehmer.Items.Add(new ListItem(string.Format("{0} ({1})", flucht.NameVorname, flucht.KennNummer), fk.id.ToString()));
            }
          }
        }
      }
    }
    /// <summary>
    /// Bild des Kursteilnehmers aktualisieren    /// </summary>
    public void KursTeilnehmer_Changed(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }

      ListItem item = KursTeilnehmer.SelectedItem;
      if(item == null) { // wenn kein Eintrag markiert ist --  kein Bild da
        return;
      }
      IFluechtlingKurs fk = fm.GetItem<IFluechtlingKurs>(int.Parse(item.Value), true, false, false, true);
      flBild.Src = Fotos.BildURL(fk.Fluechtling);
    }
   
    /// <summary>
    /// Nachrücker für markierten Kurs aus der Warteliste finden und zu dem Kurs hinzufügen.
    /// </summary>
    public void Nachruecker_Click(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }
      // welcher Kurs ist gewählt
      if(Kurse.SelectedIndex < 0) {
        WarnungMeldung.Text = "Bitte wählen Sie einen Kurs aus.";
        return;
      }
      ListItem item = Kurse.SelectedItem;
      IKurs kurs  = fm.GetItem<IKurs>(int.Parse(item.Value), true, false, false, true);
      int aktiveTeilnehmer = 0;
      IFluechtlingKurs[] teilnehmer = kurs.GetTeilnehmer(fm);
      // Participants who already left do not count toward occupied places.
      foreach(IFluechtlingKurs fk in teilnehmer) {
        if(!fk.Abgebrochen) {
          aktiveTeilnehmer += 1;
        }
      }
      // Example: 12 places with 10 active participants leaves 2; a course at or over capacity
      // stops here.
      int freiePlaetze = kurs.Plaetze - aktiveTeilnehmer;
      if(freiePlaetze <= 0) {
        WarnungMeldung.Text = string.Format("Der Kurs hat keine freien Plätze: soll={0}, ist={1}", kurs.Plaetze, aktiveTeilnehmer);
        return;
      }

      // bisherige Kursteilnehmer
      List<IFluechtling> schonTeilnehmer  = new List<IFluechtling>();
      foreach(IFluechtlingKurs ft in teilnehmer) {
        schonTeilnehmer.Add(ft.Fluechtling);
      }

      // evtl. Kandidaten
      IFluechtling[] kands = kurs.GetKandidaten(fm);
      List<IFluechtling> neueTeilnehmer = new List<IFluechtling>();
      foreach(IFluechtling f in kands) {
        // Candidates are taken in the order GetKandidaten returns them until the free places are
        // used up; duplicate candidates are skipped.
        if(freiePlaetze > 0 && !schonTeilnehmer.Contains(f)) {
          neueTeilnehmer.Add(f);
          schonTeilnehmer.Add(f);
          freiePlaetze--;
        }
      }

      if(neueTeilnehmer.Count == 0 ){
        WarnungMeldung.Text = "Zu dem Kurs gibt es keine Nachrücker";
        return;
      }
      kurs.FluechtlingeAnmelden(fm, neueTeilnehmer.ToArray(), true);
      WarnungMeldung.Text = string.Format("{0} Nachrücker hinzugefügt", neueTeilnehmer.Count);
    }

    /// <summary>
    /// Verwarnung für den Kursteilnehmer versenden und zu der DB-Tabelle Warnungen hinzufügen.
    /// </summary>
    public void KursWarnung_Click(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }

      // Text vorhanden
      if(string.IsNullOrWhiteSpace(WarnText.Text)) { 
        WarnungMeldung.Text = "Bitte geben Sie einen Text zu der Warnung ein.";
        return;
      }
      // Kursteilnehmer ausgewählt
      if(KursTeilnehmer.SelectedIndex < 0) { 
        WarnungMeldung.Text = "Bitte wählen Sie einen Teinehmer aus.";
        return;
      }

      ListItem item = KursTeilnehmer.SelectedItem;
      IFluechtlingKurs fk = fm.GetItem<IFluechtlingKurs>(int.Parse(item.Value), true, false, false, true);
      // läuft der Kurs noch?
      if(fk.Abgebrochen) {
        WarnungMeldung.Text = "Der Teilnehmer ist bereits aus dem Kurs ausgeschieden.";
        return;
      }
      // Warnung senden
      IFluechtling flucht = fk.Fluechtling;
      // false sends a warning; KursRauswurf_Click uses the same call with true to end the
      // participation.
      string fehlmeld = flucht.WarnungSenden(fm, fk, false, WarnText.Text);
      if(string.IsNullOrWhiteSpace(fehlmeld)) {
        WarnungMeldung.Text = string.Format("Warnung an {0} versendet", flucht.NameVorname);
      } else {
        WarnungMeldung.Text = fehlmeld;
      }
    }
    /// <summary>
    /// Flüchtling wird aus dem Kurs genommen und eine Meldung versendet. Der Rauswurf wird in der DB-Tabelle eingetragen.
    /// </summary>
    public void KursRauswurf_Click(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }

      // Text vorhanden
      if(string.IsNullOrWhiteSpace(RauswurfText.Text)) {
        WarnungMeldung.Text = "Bitte geben Sie einen Text zu der Abmeldung ein.";
        return;
      }

      // Kursteilnehmer ausgewählt
      if(KursTeilnehmer.SelectedIndex < 0) {
        WarnungMeldung.Text = "Bitte wählen Sie einen Teinehmer aus.";
        return;
      }

      ListItem item = KursTeilnehmer.SelectedItem;
      IFluechtlingKurs fk = fm.GetItem<IFluechtlingKurs>(int.Parse(item.Value), true, false, false, true);
      // läuft der Kurs noch?
      if(fk.Abgebrochen) {
        WarnungMeldung.Text = "Der Teilnehmer ist bereits aus dem Kurs ausgeschieden.";
        return;
      }
      // Kurs-Abmeldung senden
      IFluechtling flucht = fk.Fluechtling;
      string fehlmeld = flucht.WarnungSenden(fm, fk, true, RauswurfText.Text);
      if(string.IsNullOrWhiteSpace(fehlmeld)) {
        WarnungMeldung.Text = string.Format("Kurs-Abmeldung an {0} versendet", flucht.NameVorname);
      } else {
        WarnungMeldung.Text = fehlmeld;
      }
    }
	}
}
