namespace flWeb
{
    public partial class Antraege
    {
        protected global::System.Web.UI.WebControls.ListBox Fluechtlinge;
        protected global::System.Web.UI.HtmlControls.HtmlImage flBild;
        protected global::System.Web.UI.WebControls.ListBox AntragsListe;
        protected global::System.Web.UI.HtmlControls.HtmlTable DetailsFlüchtling;
        protected global::System.Web.UI.HtmlControls.HtmlTable DetailsVorgang;
        protected global::System.Web.UI.WebControls.Button AntragBeginnen;
        protected global::System.Web.UI.WebControls.ListBox AntragsArten;
        protected global::System.Web.UI.WebControls.TextBox AntragsText;
        protected global::System.Web.UI.WebControls.Button AntragSenden;
        protected global::System.Web.UI.WebControls.Button AntragAbbrechen;
        protected global::System.Web.UI.WebControls.Label AntragMeldung;
    }
}
