/*
 * Shows the refugees linked to the person returned by fm.EigenePersonendaten, with a photo, a
 * request list and detail tables, and lets the user file new requests. Selecting a refugee fills
 * the request list, and selecting a refugee or a request refreshes the detail tables through
 * UpdateDetails. Filing a request takes two steps: AntragBeginnen_Click stores the refugee id in
 * the session and locks both lists, then AntragSenden_Click reads that id back, saves the request
 * and unlocks the lists. AntragAbbrechen_Click unlocks the lists without saving. Most handlers
 * return at once when CheckSession fails.
 */
using System;
using System.Web.UI.WebControls;
using flInterface;
using Utils;

namespace flWeb
{
    public partial class Antraege : ControlBase
    {
        /// <summary>
        /// With a null refugee the list is only cleared.
        /// </summary>
        public void AntragsListeFüllen(IFluechtling f)
        {
            if (!CheckSession()) return;
            AntragsListe.Items.Clear();
            IAntrag[] aa = null;
            if(f != null)
                aa = ((IAntragEigentümer)f).GetAntraege(fm);
            // Each entry shows the creation time, then the title, then "b:" with the short date of
            // Bearbeitet, or "offen" when Bearbeitet is null. An unworked request titled X
            // therefore reads as its creation time followed by ": X (b:offen)". The item value is
            // the request id, which UpdateDetails parses back.
            if(aa != null)
                foreach(IAntrag a in aa)
                    AntragsListe.Items.Add(new ListItem(String.Format("{0}: {2} (b:{1})",Tools.DateTime2Str(a.Erstellt), a.Bearbeitet == null ? "offen" : Tools.ShortDate(a.Bearbeitet), a.Titel), a.id.ToString()));
        }

        /// <summary>
        /// Rebuilds the refugee table from the selected refugee and the case table from the
        /// selected request. Both are read from the list values, so the two lists must hold numeric
        /// ids.
        /// </summary>
        private void UpdateDetails()
        {
            AntragMeldung.Text = "";
            DetailsFlüchtling.Rows.Clear();
            ListItem li = Fluechtlinge.SelectedItem;
            // int.Parse throws when the posted value is not a number.
            IFluechtling f = li == null ? null : fm.GetItem<IFluechtling>(int.Parse(li.Value), true, false, false, true);
            if (f != null)
            {
                AddTabRow(DetailsFlüchtling, new string[] {"Name:", f.Name});
                AddTabRow(DetailsFlüchtling, new string[] { "Vorname:", f.Vorname });
                AddTabRow(DetailsFlüchtling, new string[] { "Geburtsdatum:", Tools.ShortDate(f.GeburtsDatum) });
                AddTabRow(DetailsFlüchtling, new string[] { "Nationalität:", f.Nationalitaet });
                AddTabRow(DetailsFlüchtling, new string[] { "Religion:", f.Religion });
            }
            li = AntragsListe.SelectedItem;
            if (li != null)
            {
                // This is the request id that AntragsListeFüllen stored as the item value.
                int idx = int.Parse(li.Value);
                // Only positive ids are looked up as cases.
                if (idx > 0)
                {
                    IAntrag a = fm.GetItem<IAntrag>(idx, true, false, false, true);
                    // The case table is cleared only inside this branch, so with no request
                    // selected the previous case details stay on screen.
                    DetailsVorgang.Rows.Clear();
                    if (a != null)
                    {
                        AddTabRow(DetailsVorgang, new string[] { "Titel:", a.Titel });
                        AddTabRow(DetailsVorgang, new string[] { "Erstellt:", Tools.DateTime2Str(a.Erstellt) });
                        AddTabRow(DetailsVorgang, new string[] { "Bearbeitet:", Tools.DateTime2Str(a.Bearbeitet) });
                        AddTabRow(DetailsVorgang, new string[] { "Anmerkungen:", a.Anmerkungen });
                        AddTabRow(DetailsVorgang, new string[] { "Antwort:", a.Antwort });
                    }
                }
            }
        }

        public void AntragsListe_Changed(object sender, EventArgs args)
        {
            UpdateDetails();
        }

        public void Fluechtlinge_Init(object sender, EventArgs args)
        {
            if (!CheckSession()) return;
            Fluechtlinge.Items.Clear();
            IPerson p = fm.EigenePersonendaten();
            if(p != null)
            {
                IFluechtling[] fl = p.GetFluechtlinge(fm);
                if(fl != null)
                {
                    // The text shows the name and ID number; the value is the refugee id that the
                    // other handlers parse.
                    foreach(IFluechtling f in fl)
                        Fluechtlinge.Items.Add(new ListItem(String.Format("{0} ({1})", f.NameVorname, f.KennNummer), f.id.ToString()));
                }
            }
        }

        public void Fluechtlinge_Changed(object sender, EventArgs args)
        {
            if (!CheckSession()) return;
            ListItem li = Fluechtlinge.SelectedItem;
            // Without a selection only the photo is reset, and the request list keeps its items.
            if(li == null)
                flBild.Src = Fotos.BildURL(null);
            else
            {
                IFluechtling f = fm.GetItem<IFluechtling>(int.Parse(li.Value), true, false, false, true);
                flBild.Src = Fotos.BildURL(f);
                AntragsListeFüllen(f);
            }
            // After the request list is refilled, so no request of the previous refugee is shown.
            UpdateDetails();
        }

        public void Arten_Init(object sender, EventArgs args)
        {
            if (!CheckSession()) return;
            AntragsArten.Items.Clear();
            // 13 selects the value list used for the request types.
            string[] sa = fm.GetWerte(13, false, true);
            // Each type is added as plain text, and AntragSenden_Click later uses that text as the
            // request title.
            foreach (string s in sa)
                AntragsArten.Items.Add(s);
        }

        /// <summary>
        /// en is true while a request is being typed: send, cancel and text are on, start and both
        /// lists are off, and the text is cleared either way.
        /// </summary>
        private void SetEnabled(bool en)
        {
            AntragSenden.Enabled = en;
            AntragAbbrechen.Enabled = en;
            AntragsText.Enabled = en;
            AntragBeginnen.Enabled = !en;
            EnableList(!en, Fluechtlinge);
            EnableList(!en, AntragsListe);
            AntragsText.Text = "";
        }

        public void AntragBeginnen_Click(object sender, EventArgs args)
        {
            if (!CheckSession()) return;
            ListItem li = Fluechtlinge.SelectedItem;
            if(li == null)
            {
                AntragMeldung.Text = "Bitte wählen Sie den Flüchtling aus der Liste aus.";
                return;
            }
            // The chosen refugee is held in the session, as the list is locked while the request
            // is being written.
            Session["AntragFluechtling"] = li.Value;
            SetEnabled(true);
        }

        public void AntragAbbrechen_Click(object sender, EventArgs args)
        {
            if (!CheckSession()) return;
            SetEnabled(false);
            AntragMeldung.Text = "Eingabe abgebrochen";
        }

        public void AntragSenden_Click(object sender, EventArgs args)
        {
            if (!CheckSession()) return;
            ListItem li = AntragsArten.SelectedItem;
            // A failed check returns before anything is saved and leaves the form in typing mode,
            // so the typed text is kept.
            if (li == null)
            {
                AntragMeldung.Text = "Bitte wählen Sie die Art des Antrages aus der Liste";
                return;
            }
            if(String.IsNullOrWhiteSpace(AntragsText.Text))
            {
                AntragMeldung.Text = "Bitte geben Sie einen Text zu dem Vorgang ein";
                return;
            }
            // Reads back the refugee stored by AntragBeginnen_Click.
            int fid = Tools.GetInt(Session["AntragFluechtling"]);
            // The refugee is loaded before the database is taken for the write.
            IFluechtling f = fm.GetItem<IFluechtling>(fid, true, false, false, true);
            // The database is taken only around creating and saving, and the finally block always
            // gives it back.
            fm.GetDB();
            try
            {
                IAntrag a = fm.NewItem<IAntrag>();
                a.Betreuer = fm.EigenePersonendaten();
                a.Titel = AntragsArten.SelectedItem.Text;
                // The creation time is the server's local time.
                a.Erstellt = DateTime.Now;
                a.Fluechtling = f;
                a.Anmerkungen = AntragsText.Text;
                a.DatenSpeichern(fm);
            }
            finally
            {
                fm.ReleaseDB();
            }
            // These steps run only after a successful save. If DatenSpeichern throws, the
            // exception passes on after ReleaseDB and the form stays in typing mode. Otherwise the
            // list is refilled so the new request appears, and SetEnabled(false) then clears the
            // text and unlocks the lists.
            AntragsListeFüllen(f);
            AntragMeldung.Text = "Vorgang abgeschickt";
            SetEnabled(false);
        }

    }
}
