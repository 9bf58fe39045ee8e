namespace flWeb
{
    public partial class Betreuung
    {
        protected global::System.Web.UI.WebControls.ListBox Unbetreute;
        protected global::System.Web.UI.HtmlControls.HtmlImage flBild;
        protected global::System.Web.UI.WebControls.Button BetreuungUebernehmen;
        protected global::System.Web.UI.WebControls.Label BetreuungMeldung;
    }
}
