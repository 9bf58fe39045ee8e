/*
 * Serves the single start page that handles tenant choice, login, password reset and logout, and
 * switches between tabbed views once a user is signed in. On each request, Page_Load restores the
 * signed-in object from the session, sets tab visibility from the user's rights and resolves the
 * tenant through GetMandant, which Login_Click, Vergessen_Click and Mandanten_Init also use. The
 * tabs array ties each button to the MainView index at the same position, so Tab_Click and
 * Highlight depend on that order. A successful login stores the user in the session under "fm" and
 * the tenant in a cookie, then redirects so the next Page_Load picks both up.
 */
using flInterface;
using Utils;
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace flWeb
{
   public class Default : PageBase
   {
      #region Steuerelemente
      protected string Mandant;
      protected HtmlForm Form1;
      protected Label Version;
      protected Label AnwenderEintrag;
      protected Button Warnungen;
      protected Button SprachKurse;
      protected Button Betreuung;
      protected Button Info;
      protected Button Antraege;
      protected Button OffeneVorgaenge;
      protected Button KursVerwaltung;
      protected Button SprachPruefungen;
      protected Button Passwort;
      protected Button Abmelden;
      protected MultiView MainView;
      protected View vLogin;
      protected Label lMandantAuswahl;
      protected DropDownList MandantenAuswahl;
      protected HtmlInputText lgName;
      protected HtmlInputPassword lgPassword;
      protected Button btnLogin;
      protected Button btnVergessen;
      protected Label LoginMeldung;
      protected View vWarnungen;
      protected View vSprachKurse;
      protected View vBetreuung;
      protected View vInfo;
      protected View vAntraege;
      protected View vOffeneVorgaenge;
      protected View vKursVerwaltung;
      protected View vSprachPruefungen;
      protected View vPasswort;
      #endregion

      #region Ablauf
      /// <summary>
      /// Index 0 is null to line up with the login view at index 0. Tab_Click uses a button's
      /// position here as the MainView index, and the last entry is the logout button.
      /// </summary>
      private Button[] tabs;

      /// <summary>
      /// Later sources override earlier ones: session, then cookie, then the Mandant request
      /// parameter, then the dropdown selection (only when MitAuswahlBox is true). Each of the last
      /// three counts only if it is in the LoadMandanten list. For example, with tenants {A,B},
      /// session A and cookie B, the result is B. If nothing was found and exactly one tenant
      /// exists, that one is used; otherwise null can be returned.
      /// </summary>
      private string GetMandant(bool MitAuswahlBox)
      {
         string[] r = LoadMandanten();
         string m = (string)Session["Mandant"];
         var c   = Request.Cookies["Mandant"];
         if (c != null && Array.IndexOf<string>(r, c.Value) >= 0)
            m = c.Value;
         var p = Request.Params["Mandant"];
         if (p != null && Array.IndexOf<string>(r, p) >= 0)
            m = p;
         if (MitAuswahlBox)
         {
            var li = MandantenAuswahl.SelectedItem;
            if (li != null && Array.IndexOf<string>(r, li.Value) >= 0)
               m = li.Value;
         }
         if (m == null && r.Length == 1)
            m = r[0];
         return m;
      }

      private void Page_Load(object sender, EventArgs e)
      {
         // When fm is not set yet, the object stored at login is cloned rather than used directly,
         // and GetDB is called on the clone.
         if (fm == null)
         {
            var sfm = (IFlueMa)Session["fm"];
            if (sfm != null)
            {
               fm = sfm.Clone(false);
               fm.GetDB();
            }
         }
         var me = fm?.EigenePersonendaten();
         // The five main tabs need both the FL_VERWALTEN right and at least one entry from
         // GetUnterkuenfte.
         var erlaubt = me != null && me.HatRecht(fm, Berechtigung.FL_VERWALTEN) && me.GetUnterkuenfte(fm).Length > 0;
         tabs = new Button[] {
            null, Warnungen, SprachKurse, Betreuung, Info, Antraege, OffeneVorgaenge, KursVerwaltung, SprachPruefungen, Passwort, Abmelden
         };
         Warnungen.Visible = erlaubt;
         SprachKurse.Visible = erlaubt;
         Betreuung.Visible = erlaubt;
         Info.Visible = erlaubt;
         Antraege.Visible = erlaubt;
         OffeneVorgaenge.Visible = me != null && me.HatRecht(fm, Berechtigung.ANTRAEGE_BEARBEITEN, Berechtigung.ANTRAEGE_ARCHIVIEREN);
         // With no user (me null) these two tabs stay visible; the active view is then forced to
         // the login view below anyway.
         KursVerwaltung.Visible = me == null || me.GetTraeger(fm).Length > 0;
         SprachPruefungen.Visible = me == null || me.HatRecht(fm, Berechtigung.SPRACHKURSE_ABRECHNEN);
         // This is resolved on every request without the dropdown, so the dropdown's choice only
         // takes effect in Login_Click and Vergessen_Click.
         Session["Mandant"] = GetMandant(false);
         var mandanten = LoadMandanten().Length > 1;
         lMandantAuswahl.Visible = mandanten;
         MandantenAuswahl.Visible = mandanten;
         if (string.IsNullOrWhiteSpace((string)Session["Mandant"]))
            AnwenderEintrag.Text = "Kein Mandant ausgewählt";
         else
         {
            string m = (string)Session["Mandant"];
            var ms = GetFMS(m, true);
            AnwenderEintrag.Text = ms?.AnwenderEintrag ?? $"Der Mandant '{m}' kann nicht verwendet werden";
         }
         Version.Text = VersionDate();
         // When not signed in, view 0 (login) is shown and the last tab is highlighted.
         if (me == null || fm == null)
         {
            MainView.ActiveViewIndex = 0;
            Highlight(tabs.Length - 1);
         }
         else
         {
            // The loop skips the null login slot and hidden tabs, moving forward to the first
            // visible one. For example, from view 0 with Warnungen hidden and SprachKurse visible,
            // it stops at index 2. It relies on a visible tab existing at or after the current
            // index.
            while (tabs[MainView.ActiveViewIndex] == null || !tabs[MainView.ActiveViewIndex].Visible)
               MainView.ActiveViewIndex++;
            Highlight(MainView.ActiveViewIndex);
         }
      }

      protected void Tab_Click(object sender, EventArgs e)
      {
         // Only buttons held in tabs switch views, and only while fm is set.
         int i = Array.IndexOf<object>(tabs, sender);
         if (i >= 0 && fm != null)
         {
            Highlight(i);
            MainView.ActiveViewIndex = i;
         }
      }

      /// <summary>
      /// Marks the tab at idx light grey and all others wheat. Null entries are skipped, and an idx
      /// outside the array leaves every tab wheat.
      /// </summary>
      private void Highlight(int idx)
      {
         for (int i = tabs.Length - 1; i >= 0; --i)
            if (tabs[i] != null)
               tabs[i].BackColor = i == idx ? System.Drawing.Color.LightGray : System.Drawing.Color.Wheat;
      }

      protected void LogOut_Click(object sender, EventArgs args)
      {
         // The connection is closed and the session dropped only when signed in; the redirect
         // always happens and reloads the page in its login state.
         if (fm != null)
         {
            fm.CloseConnection();
            Session.Remove("fm");
            Session.Abandon();
         }
         Response.Redirect("Default.aspx");
      }

      /// <summary>
      /// Checks tenant, then the presence of name and password, stopping at the first message. Only
      /// users with ExternerAnwender set are accepted.
      /// </summary>
      public void Login_Click(object sender, EventArgs args)
      {
         string m = GetMandant(true);
         if (m == null)
         {
            LoginMeldung.Text = "Bitte wählen Sie einen Mandanten aus.";
            return;
         }
         if (string.IsNullOrWhiteSpace(lgName.Value) || string.IsNullOrWhiteSpace(lgPassword.Value))
         {
            LoginMeldung.Text = "Bitte geben Sie Anmeldenamen und Passwort ein.";
            return;
         }
         var fms = GetFMS(m, true);
         bool warGesperrt = false;
         var me = fms?.Login(lgName.Value, lgPassword.Value, out warGesperrt);
         // A valid login by a user without ExternerAnwender gets the same messages as failed
         // credentials.
         if (me == null || !me.ExternerAnwender)
         {
            if (fms == null)
               LoginMeldung.Text = $"Der Mandant '{m}' kann nicht verwendet werden";
            else if (warGesperrt)
               LoginMeldung.Text = "Der Zugang wird wegen wiederholter Fehleingabe des Passwortes gesperrt";
            else
               LoginMeldung.Text = "Die Zugangsdaten sind nicht in Ordnung";
         }
         else
         {
            Session["fm"] = me;
            // The cookie keeps the tenant for twelve months from today so GetMandant can pick it
            // up on later visits. The redirect starts a new request in which Page_Load restores
            // the user from the session.
            var cookie = new System.Web.HttpCookie("Mandant", m)
            {Expires=DateTime.Today.AddMonths(12)};
            Response.Cookies.Add(cookie);
            Response.Redirect("./");
         }
      }

      public void Vergessen_Click(object sender, EventArgs args)
      {
         string m = GetMandant(true);
         if (m == null)
         {
            LoginMeldung.Text = "Bitte wählen Sie einen Mandanten aus.";
            return;
         }
         if (string.IsNullOrWhiteSpace(lgName.Value))
         {
            LoginMeldung.Text = "Bitte geben Sie den Anmeldenamen ein.";
            return;
         }
         var fms = GetFMS(m, true);
         if (fms == null)
         {
            LoginMeldung.Text = $"Der Mandant '{m}' kann nicht verwendet werden";
            return;
         }
         // Only the login name is needed here; the returned flag decides which message appears.
         var ok = fms.NeuesPasswort(lgName.Value, false);
         if (ok)
            LoginMeldung.Text = "Sie erhalten ein neues Passwort per Mail";
         else
            LoginMeldung.Text = "Leider kann kein Passwort versendet werden.";
      }

      /// <summary>
      /// Fills the dropdown from LoadMandanten and preselects the tenant resolved without the
      /// dropdown, since its items are being rebuilt here.
      /// </summary>
      public void Mandanten_Init(object sender, EventArgs args)
      {
         var m = LoadMandanten();
         MandantenAuswahl.Items.Clear();
         foreach (var mm in m)
            MandantenAuswahl.Items.Add(mm);
         var sel = GetMandant(false);
         if(!string.IsNullOrWhiteSpace(sel))
            MandantenAuswahl.SelectedIndex = Array.IndexOf<string>(m, sel);
      }
      #endregion
   }
}
