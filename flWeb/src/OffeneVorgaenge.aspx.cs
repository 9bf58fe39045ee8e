/*
 * Lists the open procedures the signed-in person may handle and lets that person close, advance or
 * forward one. Two lists, residents and accommodations, are built from the person's own
 * procedures. Choosing an entry loads that owner's procedures into Vorgaenge, keeping only the
 * open ones that are unassigned or assigned to the person, and shows the texts of the first one.
 * The three command buttons open one shared dialog in different modes, and OnOk reads back which
 * controls are visible to decide what to do.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using flInterface;
using Utils;

namespace flWeb
{
    public partial class OffeneVorgaenge : ControlBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        public void Bewohner_Init(object sender, EventArgs args)
        {
            if(!CheckSession())
                return;
            Bewohner.Items.Clear();
            IPerson p = fm.EigenePersonendaten();
            if(p != null)
            {
                // alle Flüchtlinge in Unterkünften, Flüchtlinge und alle Unterkünfte auffinden, die bzw. deren Vorgänge von
                // diesem Betreuer bearbeitet werden kann
                IAntrag[] al = p.GetAntraege(fm, true, false, true, false);
                // A Set is used because several procedures can name the same refugee. Only entries
                // whose Fluechtling is actually an IFluechtling are collected, which also leaves
                // out null.
                Set<IFluechtling> fl = new Set<IFluechtling>();
                foreach(IAntrag a in al)
                {
                    if(a.Fluechtling is IFluechtling)
                        fl.Add((IFluechtling)a.Fluechtling);
                }
                IFluechtling[] fla = fl.asArray();
                // The array is sorted before listing, and each item carries the id as its value
                // for BewohnerWaehlen.
                Array.Sort(fla);
                foreach(IFluechtling f in fla)
                    Bewohner.Items.Add(new ListItem(f.ToString(), f.id.ToString()));
            }
        }

        public void Unterkuenfte_Init(object sender, EventArgs args)
        {
            if(!CheckSession())
                return;
            Unterkuenfte.Items.Clear();
            IPerson p = fm.EigenePersonendaten();
            if(p != null)
            {
                // alle Flüchtlinge in Unterkünften, Flüchtlinge und alle Unterkünfte auffinden, die bzw. deren Vorgänge von
                // diesem Betreuer bearbeitet werden kann
                IAntrag[] al = p.GetAntraege(fm, true, false, true, false);
                // Works the same way as Bewohner_Init but is keyed on the procedure's Unterkunft,
                // and each item shows the address.
                Set<IUnterkunft> ul = new Set<IUnterkunft>();
                foreach(IAntrag a in al)
                {
                    if(a.Unterkunft is IUnterkunft)
                        ul.Add((IUnterkunft)a.Unterkunft);
                }
                IUnterkunft[] ula = ul.asArray();
                Array.Sort(ula);
                foreach(IUnterkunft u in ula)
                    Unterkuenfte.Items.Add(new ListItem(u.Anschrift, u.id.ToString()));
            }
        }

        public void BewohnerWaehlen(object sender, EventArgs args)
        {
            if(!CheckSession())
                return;
            ListItem li = Bewohner.SelectedItem;
            if(li == null)
            {
                VorgangMeldung.Text = "Bitte wählen Sie den Bewohner aus der Liste aus.";
                return;
            }
            // The procedures come from the chosen refugee's own list and are then filtered by
            // VorgängeEintragen. Calling Vorgaenge_Waehlen right after fills the detail boxes for
            // the entry that is preselected.
            IFluechtling f = fm.GetItem<IFluechtling>(Tools.GetInt(li.Value), true, false, false, true);
            VorgangLabel.Text = f.ToString();
            VorgängeEintragen(((IAntragEigentümer)f).GetAntraege(fm));
            Vorgaenge_Waehlen(sender, args);
        }

        public void UnterkunftWaehlen(object sender, EventArgs args)
        {
            if(!CheckSession())
                return;
            ListItem li = Unterkuenfte.SelectedItem;
            if(li == null)
            {
                VorgangMeldung.Text = "Bitte wählen Sie die Unterkunft aus der Liste aus.";
                return;
            }
            IUnterkunft u = fm.GetItem<IUnterkunft>(Tools.GetInt(li.Value), true, false, false, true);
            VorgangLabel.Text = u.Anschrift;
            VorgängeEintragen(((IAntragEigentümer)u).GetAntraege(fm));
            Vorgaenge_Waehlen(sender, args);
        }

        private void VorgängeEintragen(IAntrag[] al)
        {
            Vorgaenge.Items.Clear();
            IPerson me = fm.EigenePersonendaten();
            foreach(IAntrag a in al)
            {
                // A procedure is listed only if it is not finished yet (Bearbeitet is null) and
                // has either no handler or the signed-in person as handler. Its text gives the
                // created date, the title, the carer's name and, after "wv:", the resubmission
                // date.
                if(a.Bearbeitet == null)
                    if(a.Bearbeiter == null || a.Bearbeiter == me)
                        Vorgaenge.Items.Add(new ListItem(Utils.Tools.ShortDate(a.Erstellt) + ", " + a.Titel + ", " +
                                                         a.Betreuer.NameVorname + ", wv: " + Tools.ShortDate(a.Wiedervorlage), a.id.ToString()));
            }
            // An empty list gets index -1, so there is no selection and AktVorgang then returns
            // null.
            Vorgaenge.SelectedIndex = Vorgaenge.Items.Count > 0 ? 0 : -1;
        }

        private IAntrag AktVorgang()
        {
            ListItem li = Vorgaenge.SelectedItem;
            // Returns null when nothing is selected; otherwise the procedure is reloaded by the id
            // in the item's value.
            return li == null ? null : fm.GetItem<IAntrag>(Tools.GetInt(li.Value), true, false, false, true);
        }

        protected void Vorgaenge_Waehlen(object sender, EventArgs e)
        {
            if(!CheckSession())
                return;
            IAntrag a = AktVorgang();
            // With nothing selected, all detail boxes are cleared and the owner label falls back
            // to the generic Eintrag.
            if(a == null)
            {
                AntragsText.Text = "";
                BearbeitungsVermerk.Text = "";
                Eintrag.Text = "";
                Historie.Text = "";
                OwnerLabel.Text = "Eintrag:";
            }
            else
            {
                AntragsText.Text = a.Anmerkungen;
                BearbeitungsVermerk.Text = a.Antwort;
                Eintrag.Text = a.PrintEintrag(fm);
                Historie.Text = a.PrintHistorie(fm);
                OwnerLabel.Text = GetOwnerName(a, false) + ": ";
            }
        }

        private string GetOwnerName(IAntrag a, bool mehrzahl)
        {
            // The owner is the first non-null of Fluechtling, Unterkunft and Bearbeiter, and its
            // type picks the word. For example, a procedure with no refugee but with an
            // accommodation yields Unterkunft, or Unterkünfte when mehrzahl is true. Without an
            // owner of a known type, the generic Eintrag or Einträge is returned.
            IAntragEigentümer aeigner = null;
            if(a != null)
            {
                IAntragEigentümer aeig = a.Fluechtling;
                aeig = aeig == null ? a.Unterkunft : aeig;
                aeig = aeig == null ? a.Bearbeiter : aeig;
                aeigner = aeig;
            }
            if(aeigner != null)
            {
                if(aeigner is IFluechtling)
                    return mehrzahl ? "Flüchtlinge" : "Flüchtling";
                if(aeigner is IUnterkunft)
                    return mehrzahl ? "Unterkünfte" : "Unterkunft";
                if(aeigner is IPerson)
                    return mehrzahl ? "Personen" : "Person";
            }
            return mehrzahl ? "Einträge" : "Eintrag";
        }

        /// <summary>
        /// Opens the dialog for the selected procedure after checking that the person may change
        /// it. wiedervorlage shows the calendar, preset to today, and weiterleitung shows the
        /// recipient list. The command buttons stay hidden until OnOk or OnCancel restores them.
        /// </summary>
        private void Bearbeiten(bool wiedervorlage, bool weiterleitung)
        {
            IAntrag a = AktVorgang();
            if(a == null)
            {
                VorgangMeldung.Text = "Bitte einen Vorgang auswählen";
                return;
            }
            if(!a.KannAendern(fm, fm.EigenePersonendaten()))
            {
                VorgangMeldung.Text = "Sie können den Vorgang nicht bearbeiten";
                return;
            }
            AbschließenText.Text = "";
            AbschließenKalender.SelectedDate = DateTime.Today;
            BefehlsButtons.Visible = false;
            AbschließenDialog.Visible = true;
            AbschließenKalender.Visible = wiedervorlage;
            LblAbschließenKalender.Visible = wiedervorlage;
            Weiterleitung.Visible = weiterleitung;
            LblWeiterleitung.Visible = weiterleitung;
            if(weiterleitung)
            {
                // Empfänger der Weiterleitung eintragen
                Weiterleitung.Items.Clear();
                // Weiterleitungsempfänger: alle Personen
                // Anordnung: zuerst Zuständige, dann die Nichtzuständigen
                SDict<IPerson, string> zustaendige = new SDict<IPerson, string>();
                // People linked to the procedure's accommodation are recorded with their role, and
                // the refugee's carers are recorded with the label Unterstützer.
                if(a.Unterkunft != null)
                {
                    foreach(IUnterkunftPerson up in a.Unterkunft.GetPersonen(fm))
                        if(up.Person != null)
                            zustaendige.Add(up.Person, up.Rolle);
                }
                if(a.Fluechtling != null)
                {
                    foreach(IPerson up in a.Fluechtling.GetBetreuer(fm))
                        zustaendige.Add(up, "Unterstützer");
                }
                IPerson[] pa = fm.GetPersonen(false, false, null);
                // The candidates exclude the procedure's carer and handler, and anyone who lacks
                // the right to handle procedures or has no active account.
                pa = Array.FindAll(pa,
                                   p =>
                                   p != a.Betreuer && p != a.Bearbeiter && p.DarfAntragsverfahrenBearbeiten &&
                                   p.AccountAktiv);
                // Two passes over the same filtered array list the responsible people first, with
                // their role in brackets, and then everyone else. Within each group the order from
                // GetPersonen is kept.
                foreach(IPerson p in pa)
                    if(zustaendige.Contains(p))
                        Weiterleitung.Items.Add(new ListItem(p.NameVorname + " (" + zustaendige[p] + ")",
                                                             p.id.ToString()));
                foreach(IPerson p in pa)
                    if(!zustaendige.Contains(p))
                        Weiterleitung.Items.Add(new ListItem(p.NameVorname, p.id.ToString()));
            }
        }

        protected void VorgangAbschließen(object sender, EventArgs e)
        {
            // Closing shows neither the calendar nor the recipient list, so OnOk takes the
            // Bearbeitung branch.
            Bearbeiten(false, false);
        }

        protected void VorgangBearbeiten(object sender, EventArgs e)
        {
            Bearbeiten(true, false);
        }

        protected void VorgangWeiterleiten(object sender, EventArgs e)
        {
            Bearbeiten(true, true);
        }

        protected void OnOk(object sender, EventArgs e)
        {
            // The mode is read back from the dialog. A visible calendar means an intermediate step
            // with a resubmission date: it goes to the chosen recipient when the recipient list is
            // visible, and to the signed-in person otherwise. A hidden calendar closes the
            // procedure through Bearbeitung. A false result from either call only sets a message.
            IAntrag a = AktVorgang();
            if(a == null)
                VorgangMeldung.Text = "Bitte einen Vorgang auswählen";
            else if(!a.KannAendern(fm, fm.EigenePersonendaten()))
                VorgangMeldung.Text = "Sie können den Vorgang nicht bearbeiten";
            else if(AbschließenKalender.Visible)
            {
                if(Weiterleitung.Visible)
                {
                    ListItem li = Weiterleitung.SelectedItem;
                    if(li == null)
                    {
                        VorgangMeldung.Text = "Bitte wählen Sie einen Empfänger für die Weiterleitung aus.";
                        // Returning here keeps the dialog open so that a recipient can still be
                        // picked.
                        return;
                    }
                    IPerson p = fm.GetItem<IPerson>(Tools.GetInt(li.Value), true, false, false, true);
                    if(!a.Zwischenschritt(fm, AbschließenText.Text, AbschließenKalender.SelectedDate,
                                          fm.EigenePersonendaten(), p))
                        VorgangMeldung.Text = "Benachrichtigung kann nicht versendet werden";
                }
                else if(
                    !a.Zwischenschritt(fm, AbschließenText.Text, AbschließenKalender.SelectedDate,
                                       fm.EigenePersonendaten(), fm.EigenePersonendaten()))
                    VorgangMeldung.Text = "Benachrichtigung kann nicht versendet werden";
            }
            else if(!a.Bearbeitung(fm, AbschließenText.Text, fm.EigenePersonendaten()))
                VorgangMeldung.Text = "Benachrichtigung kann nicht versendet werden";

            // Controls restaurieren
            BefehlsButtons.Visible = true;
            AbschließenDialog.Visible = false;
            // After the action only the accommodation list is rebuilt.
            Unterkuenfte_Init(sender, e);
        }

        protected void OnCancel(object sender, EventArgs e)
        {
            // Controls restaurieren
            BefehlsButtons.Visible = true;
            AbschließenDialog.Visible = false;
        }
    }
}
