namespace flWeb
{
    public partial class OffeneVorgaenge
    {
        protected global::System.Web.UI.WebControls.Label VorgangLabel;
        protected global::System.Web.UI.WebControls.ListBox Bewohner;
        protected global::System.Web.UI.WebControls.ListBox Unterkuenfte;
        protected global::System.Web.UI.WebControls.ListBox Vorgaenge;
        protected global::System.Web.UI.WebControls.Label VorgangMeldung;
        protected global::System.Web.UI.WebControls.Label OwnerLabel;
        protected global::System.Web.UI.WebControls.TextBox AntragsText;
        protected global::System.Web.UI.WebControls.TextBox BearbeitungsVermerk;
        protected global::System.Web.UI.WebControls.TextBox Eintrag;
        protected global::System.Web.UI.WebControls.TextBox Historie;
        protected global::System.Web.UI.WebControls.Panel BefehlsButtons;
        protected global::System.Web.UI.WebControls.Button btnAbschießen;
        protected global::System.Web.UI.WebControls.Button btnBearbeitungsschritt;
        protected global::System.Web.UI.WebControls.Button btnWeiterleiten;
        protected global::System.Web.UI.WebControls.Panel AbschließenDialog;
        protected global::System.Web.UI.WebControls.Label LblAbschließenKalender;
        protected global::System.Web.UI.WebControls.Label LblWeiterleitung;
        protected global::System.Web.UI.WebControls.TextBox AbschließenText;
        protected global::System.Web.UI.WebControls.Calendar AbschließenKalender;
        protected global::System.Web.UI.WebControls.ListBox Weiterleitung;
        protected global::System.Web.UI.WebControls.Button AbschließenOK;
        protected global::System.Web.UI.WebControls.Button AbschließenCancel;
    }
}
