/*
 * Shows the signed-in user name and changes that user's password once the new one has been entered
 * twice, identically.
 */
using System;
using System.Web.UI.WebControls;

namespace flWeb
{
    public partial class PasswortAendern : ControlBase
    {
        private void Page_Load(object sender, EventArgs e)
        {
            if (!CheckSession()) return;
                AnmeldeName.Text = fm.UserName;
        }

        public void PasswortAendern_Click(object sender, EventArgs args)
        {
            if (!CheckSession()) return;
                if (fm == null)
                {
                    Session.Abandon();
                    Response.Redirect("./");
                    return;                
                }

                var pk1 = NeuesPassword1.Value;
                var pk2 = NeuesPassword2.Value;

                // Both fields must be non-blank and equal. On a mismatch only the repeat field is
                // cleared, so the user enters just that one again. The result of SetPasswort
                // selects the success or the failure message.
                if(String.IsNullOrWhiteSpace(pk1) || String.IsNullOrWhiteSpace(pk2))
                    PasswortAendernMeldung.Text = "Bitte das neue Passwort eingeben";
                else if(pk1 != pk2)
                {
                    PasswortAendernMeldung.Text = "Die Passwort-Wiederholung ist nicht korrekt";
                    NeuesPassword2.Value = "";
                }
                else
                {
                    if(fm.SetPasswort(null, pk1))
                        PasswortAendernMeldung.Text = "Das Zugangspasswort wurde geändert";
                    else
                        PasswortAendernMeldung.Text = "Passwortänderung fehlgeschlagen";
                }
            }
    }
}
