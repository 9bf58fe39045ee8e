namespace flWeb
{
    public partial class PasswortAendern
    {
        protected global::System.Web.UI.WebControls.Label AnmeldeName;
        protected global::System.Web.UI.HtmlControls.HtmlInputPassword NeuesPassword1;
        protected global::System.Web.UI.HtmlControls.HtmlInputPassword NeuesPassword2;
        protected global::System.Web.UI.WebControls.Button btnPasswortAendern;
        protected global::System.Web.UI.WebControls.Label PasswortAendernMeldung;
    }
}
