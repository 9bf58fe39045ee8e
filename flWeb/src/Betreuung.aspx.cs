/*
 * Lets the signed-in person take over care of refugees who currently have no carer.
 * Unbetreute_Init fills the list from the person's own accommodations, Unbetreute_Changed shows
 * the photo of the chosen entry, and BetreuungUebernehmen_Click makes the person carer for every
 * selected entry and then rebuilds the list, so entries that were taken over drop out. Each
 * handler first calls CheckSession, which sets fm.
 */
using System;
using System.Web.UI.WebControls;
using flInterface;
using Utils;

namespace flWeb
{
    public partial class Betreuung : ControlBase
    {
        public void Unbetreute_Init(object sender, EventArgs args)
        {
            if (!CheckSession()) return;
            Unbetreute.Items.Clear();
            IPerson p = fm.EigenePersonendaten();
            if(p != null)
            {
                IUnterkunftPerson[] ua = p.GetUnterkuenfte(fm);
                foreach(IUnterkunftPerson up in ua)
                {
                    // Only residents as of today are considered, and a null result skips the
                    // accommodation.
                    IFluechtling[] fl = up.Unterkunft.GetFluechtlinge(fm, DateTime.Today);
                    if(fl != null)
                    {
                        foreach(IFluechtling f in fl)
                        {
                            // An empty carer array marks the refugee as having no carer. The item
                            // shows the accommodation name, the refugee's name and KennNummer, and
                            // its value holds the id that the other handlers parse again.
                            if(f.GetBetreuer(fm).Length == 0)
                                Unbetreute.Items.Add(new ListItem(String.Format("{0}: {1} ({2})", up.Unterkunft.Name, f.NameVorname, f.KennNummer), f.id.ToString()));
                        }
                    }
                }
            }
        }

        public void Unbetreute_Changed(object sender, EventArgs args)
        {
            if (!CheckSession()) return;
            ListItem li = Unbetreute.SelectedItem;
            if (li == null)
                return;
            IFluechtling f = fm.GetItem<IFluechtling>(int.Parse(li.Value), true, false, false, true);
            flBild.Src = Fotos.BildURL(f);
        }

        public void BetreuungUebernehmen_Click(object sender, EventArgs args)
        {
            if (!CheckSession()) return;
            if(Unbetreute.Items.Count == 0)
            {
                BetreuungMeldung.Text = "Keine unbetreuten Flüchtlinge vorhanden";
                return;
            }
            int[] idx = Unbetreute.GetSelectedIndices();
            if(idx == null || idx.Length == 0)
            {
                BetreuungMeldung.Text = "Bitte einen unbetreuten Flüchtling aus der Liste wählen";
                return;
            }
            // The success text is set first and is replaced by any non-blank message that
            // NeuerBetreuer returns, so with several selections the last failure message is the
            // one shown.
            BetreuungMeldung.Text = "Betreuung übernommen";
            foreach(ListItem li in Unbetreute.Items)
            {
                if(li.Selected)
                {
                    IFluechtling f = fm.GetItem<IFluechtling>(int.Parse(li.Value), true, false, false, true);
                    string e = f.NeuerBetreuer(fm, fm.EigenePersonendaten(), true, false);
                    if(!String.IsNullOrWhiteSpace(e))
                        BetreuungMeldung.Text = e;
                }
            }
            Unbetreute_Init(sender, args);
        }
    }
}
