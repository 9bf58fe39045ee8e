/*
 * Application and session hooks. On start, the database settings are loaded and base
 * initialisation runs. Each session start and end adjusts PageBase's session counter, and the end
 * of a session also closes the connection of the object stored under "fm".
 */
using System;
using System.Web;
using System.Web.SessionState;

namespace flWeb
{
    public class Global : System.Web.HttpApplication
    {
        private void Application_Start(object sender, EventArgs e)
        {
            DBTools.HEDBCon.Load();
            flDatabase.DoInit.BaseInit();

        }

        private void Application_Error(object sender, EventArgs e)
        {
            Exception exc = Server.GetLastError();
            // HttpExceptions are not logged; any other unhandled exception is.
            if(!(exc is HttpException))
                Utils.Tools.LogException(exc, true, true);
        }

        private void Application_End(object sender, EventArgs e)
        {
        }

        protected void Session_Start(object sender, EventArgs e)
        {
            PageBase.SessionIn();
        }

        protected void Session_End(object sender, EventArgs e)
        {
            flDatabase.TFlueMa fm = (flDatabase.TFlueMa)Session["fm"];
            if(fm != null)
                fm.CloseConnection();
            PageBase.SessionOut();
        }

        private void Application_BeginRequest(Object sender, EventArgs e)
        {

        }

        private void Application_EndRequest(Object sender, EventArgs e)
        {

        }

        private void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }
    }
}
