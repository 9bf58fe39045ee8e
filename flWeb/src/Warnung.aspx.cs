/*
 * Handles the open warnings of the logged-in person: listing them, showing the selected warning's
 * note and the refugee's photo, and saving the answer from the talk with the participant.
 * WarnungFortsetzen_Click and WarnungBeenden_Click both check the selection and the answer text,
 * then call IWarnung.AntwortSpeichern. They differ in the flags passed, and both reload the list
 * afterwards through OffeneWarnungen_Init. List items carry the warning id as value, which every
 * handler parses back to load the warning.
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
  public class Warnungen : ControlBase {
    protected ListBox OffeneWarnungen;
    protected TextBox OWarnungAnmerkung;
    protected TextBox OWarnungAntwort;
    protected CheckBox WarnungWarteliste;
    protected Button WarnungFortsetzen;
    protected Button WarnungBeenden;
    protected Label OWarnungenMeldung;
    protected HtmlImage flBild;

    /// <summary>
    ///  offene Warnungen zum Benutzer in die ListBox eintragen.
    /// </summary>
    public void OffeneWarnungen_Init(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }

      // Clearing first keeps repeated calls, including the reloads after saving, from duplicating
      // entries.
      OffeneWarnungen.Items.Clear();
      IPerson pers = fm.EigenePersonendaten();
      if(pers != null) {
        IWarnung[] warn = pers.GetWarnungen(fm);
        if(warn != null) {
          foreach(IWarnung w in warn) {
            if(w.Rauswurf) {
              // The format puts argument {2}, the date, first, giving items such as "date: Name
              // Vorname (Kennnummer) - Teilnahme beendet" for warnings that ended the course.
              OffeneWarnungen.Items.Add(new ListItem(string.Format("{2}: {0} ({1}) - Teilnahme beendet", w.Fluechtling.NameVorname, w.Fluechtling.KennNummer, Tools.Date2Str(w.Datum)), w.id.ToString()));
            }else { 
              OffeneWarnungen.Items.Add(new ListItem(string.Format("{2}: {0} ({1})", w.Fluechtling.NameVorname, w.Fluechtling.KennNummer, Tools.Date2Str(w.Datum)), w.id.ToString()));
            }
          }
        }
      }
    }

    /// <summary>
    ///  die Ausgewählte Warnung wird im Textfeld angezeigt - falls im Textfeld etwas steht wird es ersetzt.
    /// </summary>
    public void OffeneWarnungen_Changed(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }

      ListItem item = OffeneWarnungen.SelectedItem;
      if(item == null) {
        return;
      }
      IWarnung warn = fm.GetItem<IWarnung>(int.Parse(item.Value), true, false, false, true);
      // The note replaces whatever the note field showed for the previous selection.
      OWarnungAnmerkung.Text = warn.Anmerkung;

      flBild.Src = Fotos.BildURL(warn.Fluechtling);
    }

    /// <summary>
    ///  Mit dem Text zu der Warnung wird der Kurs fortgesetzt - diese wird aus der Liste der offenen Warnungen entfernt und deren Datum eingetragen.
    /// </summary>
    public void WarnungFortsetzen_Click(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }

      if(OffeneWarnungen.SelectedIndex < 0) {
        OWarnungenMeldung.Text = "Bitte wählen Sie eine ausstehende Warnung aus der Liste";
        return;
      }

      if(string.IsNullOrWhiteSpace(OWarnungAntwort.Text)) {
        OWarnungenMeldung.Text = "Bitte geben Sie eine Antwort aus dem Gespräch mit dem Kursteilnehmer ein.";
        return;
      }

      ListItem item = OffeneWarnungen.SelectedItem;
      IWarnung warn = fm.GetItem<IWarnung>(int.Parse(item.Value), true, false, false, true);
      // A warning that already ended the course cannot lead to continuing it. WarnungBeenden_Click
      // does not make this check.
      if(warn.Rauswurf) {
        OWarnungenMeldung.Text = "Die Kursteilnahme ist bereits beendet - eine Fortsetzung ist nicht möglich";
        return;
      }

      // Passes false, false where WarnungBeenden_Click passes true and the waiting-list checkbox.
      // An empty or whitespace result counts as success.
      string meldung = warn.AntwortSpeichern(fm, OWarnungAntwort.Text, false, false);
      if(string.IsNullOrWhiteSpace(meldung)) {
        // The answer box is emptied only on success, so a failed save keeps the typed answer for
        // another try.
        OWarnungAntwort.Text = "";
        OWarnungenMeldung.Text = "Antwort gespeichert";
      } else {
        OWarnungenMeldung.Text = meldung;
      }

      // The list is reloaded after success and failure alike, so it reflects what is now stored.
      OffeneWarnungen_Init(null, null);
    }

    /// <summary>
    ///  Mit dem Text zu der Warnung wird der Kurs abgebrochen - diese wird aus der Liste der offenen Warnungen enthernt und deren Datum eingetragen.
    /// </summary>
    public void WarnungBeenden_Click(object sender, System.EventArgs args) {
      if(!CheckSession()) {
        return;
      }

      if(OffeneWarnungen.SelectedIndex <0) {
        OWarnungenMeldung.Text = "Bitte wählen Sie eine ausstehende Warnung aus der Liste";
        return;
      }

      if(string.IsNullOrWhiteSpace(OWarnungAntwort.Text)) {
        OWarnungenMeldung.Text = "Bitte geben Sie eine Antwort aus dem Gespräch mit dem Kursteilnehmer ein.";
        return;
      }

      ListItem item = OffeneWarnungen.SelectedItem;
      IWarnung warn = fm.GetItem<IWarnung>(int.Parse(item.Value), true, false, false, true);
      // The waiting-list checkbox is passed on only here, when the course is ended.
      string meldung = warn.AntwortSpeichern(fm, OWarnungAntwort.Text, true, WarnungWarteliste.Checked);
      if(string.IsNullOrWhiteSpace(meldung)) {
        OWarnungAntwort.Text = "";
        OWarnungenMeldung.Text = "Kursabbruch gespeichert";
      } else {
        OWarnungenMeldung.Text = meldung;
      }

      OffeneWarnungen_Init(null, null);
    }
  }
}
