/*
 * Base page that holds the data-access object for each request and the state shared by all
 * sessions of the process: the server name, the cached client list, one service per client and a
 * count of open sessions. fm is filled by ControlBase.CheckSession and released when the page
 * unloads, and the session counter is driven from Global's session hooks.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using flInterface;
using System.Collections.Generic;
using Utils;

namespace flWeb
{
    public class PageBase : System.Web.UI.Page
    {
        /// <summary>
        /// One service per client (Mandant), shared by all sessions and built on first request; the
        /// dictionary is static and is accessed under a lock on itself.
        /// </summary>
        private static Dictionary<string, IFlueMaService> GlobalFMS = new Dictionary<string, IFlueMaService>();

        public IFlueMa fm = null;
        private static int ActiveUsers = 0;
        private static string AeneasServer = null;
        private static string[] MandantenListe = null;

        private void Page_Init(object sender, EventArgs e) {
            
        }

        private void Page_Unload(object sender, EventArgs e)
        {
            // Releasing here pairs with the GetDB call made when CheckSession cloned the session
            // object. Clearing fm drops the page's reference to it.
            if(fm != null)
            {
                fm.ReleaseDB();
                fm = null;
            }
        }

        private void Page_PreLoad(object sender, EventArgs e)
        {
        }

        private void Page_LoadComplete(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// initialisiert AeneasServer erst jetzt (siehe Grund für Hostname-Speicherung bei IFlueMaService)
        /// </summary>
        private static void InitAeneasServer()
        {
            // The server name is read once per process from the AeneasServer environment variable.
            // It falls back to localhost when the variable is unset or blank.
            if(AeneasServer == null)
            {
                AeneasServer = Environment.GetEnvironmentVariable("AeneasServer");
                if (string.IsNullOrWhiteSpace(AeneasServer))
                    AeneasServer = "localhost";            
            }
        }

        public static string[] LoadMandanten()
        {
            InitAeneasServer();
            // The list stays cached until SessionOut sees the last session end.
            if(MandantenListe == null)
                MandantenListe = flDatabase.TFlueMaService.GetMandanten(AeneasServer);
            return MandantenListe;
        }

        public static IFlueMaService GetFMS(string Mandant, bool CreateNew=true)
        {
            // A blank client name returns null. An existing service is returned while the lock is
            // held, so concurrent first requests for one client build it only once.
            if (String.IsNullOrWhiteSpace(Mandant))
                return null;
            lock(GlobalFMS)
            {
                IFlueMaService fms;
                if(GlobalFMS.TryGetValue(Mandant, out fms))
                    return fms;
                InitAeneasServer();
                // With CreateNew false, a missing service yields null and nothing is created. A
                // constructor failure is logged and returns null without caching anything, so the
                // next call tries again.
                if(CreateNew)
                {
                    try {
                        fms = new flDatabase.TFlueMaService(AeneasServer, Mandant);
                        GlobalFMS[Mandant] = fms;
                        return fms;
                    } catch(Exception exception) {
                        DBTools.Cfg.LogMsg("Exception: {0}\n{1}", exception.Message, exception.StackTrace);
                        return null;
                    }
                }
            }
            return null;
        }

        public static void SessionIn()
        {
            {
                // A negative value is reset to zero before counting.
                if(ActiveUsers < 0)
                    ActiveUsers = 0;
                ++ActiveUsers;
                DBTools.Cfg.LogMsg("SessionIn: {0}", ActiveUsers);
            }
        }

        public static void SessionOut()
        {
            {
                --ActiveUsers;
                if(ActiveUsers < 0)
                    ActiveUsers = 0;
                DBTools.Cfg.LogMsg("SessionOut: {0}", ActiveUsers);
                if(ActiveUsers == 0)            // letzte Session abgelaufen
                {
                    MandantenListe = null;      // falls Datenbank verändert, dann kann jetzt die Mandanten-Liste neu geladen werden
                }
            }
        }

        /// <summary>
        /// Datum des Kompilats
        /// </summary>
        public string VersionDate()
        {
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            System.Reflection.AssemblyName an = asm.GetName();
            System.Version v = an.Version;
            // With build 0, the last write time of flWeb.dll in the bin folder is shown instead.
            if(v.Build == 0) {
                System.IO.FileInfo fi = new System.IO.FileInfo(Tools.CombinePath(Tools.ProgrammVerzeichnis, "bin", "flWeb.dll"));
                DateTime dt = fi.LastWriteTime;
                return dt.ToString("dd.MM.yyyy");
            }
            // Otherwise the build is added as days to the base date and the revision as two-second
            // steps. For example, a revision of 1800 adds 3600 seconds, which is one hour.
            DateTime t = new DateTime(2000, 1, 1);
            t = t.AddDays(v.Build).AddSeconds(v.Revision * 2);
            return t.ToString("dd.MM.yyyy");
        }
    }
}
