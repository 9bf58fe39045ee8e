/*
 * Loads script source text into a code package and runs named jobs from it against an IFlueMa.
 * Before each run, RunJob sets the static context fields on the script base classes and takes the
 * database, releasing it when the job ends. Two adapter classes expose global or per-user
 * environment values of IFlueMa as settable string variables.
 */
using System;

using flInterface;

using DBTools;

namespace flDatabase
{
    public class TCodePackage : ICodePackage
    {
        CodePackage cPkg;

        public TCodePackage(string src)
        {
            cPkg = new CodePackage(typeof(DVScriptBase), typeof(Utils.Tools).Assembly, typeof(IFlueMa).Assembly);
            // Splitting on both CR and LF with empty entries removed makes CRLF text yield no
            // blank lines; genuinely blank lines are dropped too.
            cPkg.LoadCode(src.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
            cPkg.FinishLoad();
        }

        public string GetErrors()
        {
            return cPkg.GetErrors();
        }

        public void RunJob(IFlueMa fm, string jobName, IFluechtling curFl) 
        {
            // These fields are static, so every package and concurrent run shares them, and the
            // last caller's values win.
            ScriptBaseClass.fm = fm;
            DVScriptBase.curFl = curFl;
            // The database is taken before the try, so the finally releases it even when the job
            // throws.
            fm.GetDB();
            try
            {
                Cfg.LogMsg("Starte Code {0}", jobName);
                cPkg.RunCode(jobName);
            }
            finally
            {
                fm.ReleaseDB();
            }
        }

        public bool HatJob(string jobName)
        {
            return cPkg.HatCode(jobName);
        }

    }
    public class DVScriptBase : ScriptBaseClass
    {
        /// <summary>
        /// Stays null until the first RunJob sets it for the job about to run.
        /// </summary>
        public static IFluechtling curFl = null;
    }

    public class EnvSetter : Utils.SetzbareVariable<string>
    {
        IFlueMa fm;
        EnvVal Name;
        public EnvSetter(IFlueMa fm, EnvVal Name)
        {
            this.fm = fm; this.Name = Name;
        }

        public string Value
        {
            get { return fm.GetEnv(Name, ""); }
            set { fm.SetEnv(Name, value); }
        }
    }

    public class UserEnvSetter : Utils.SetzbareVariable<string>
    {
        IFlueMa fm;
        EnvVal Name;
        public UserEnvSetter(IFlueMa fm, EnvVal Name)
        {
            this.fm = fm; this.Name = Name;
        }

        public string Value
        {
            get { return fm.GetUserEnv(Name, ""); }
            set { fm.SetUserEnv(Name, value); }
        }
    }
}
