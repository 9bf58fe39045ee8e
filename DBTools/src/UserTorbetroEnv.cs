/*
 * Layers a per-user setting over a Torbetro setting with the same key. Reads ask the user store,
 * passing the Torbetro value as its fallback, and the constructor default is the final fallback.
 * Writes go to both stores, so they agree after a set. The base class has separate checks for
 * whether each store holds a value. In the typed variants, the Torbetro read (with the default) is
 * evaluated first and then handed to the user read.
 */
using System;

namespace DBTools
{
    /// <summary>
    /// Basisklasse, um Environmentvariable aus Environment vorzubelegen als auch Localvarible und 
    /// Persistent auf Environment und sich sofern persistent im Userbereich zu speichern, 
    /// um einstellungen beim Benutzer bei dessen nächsten Anmeldung oder einem anderen Rechner des 
    /// Benutzers vorzufinden.
    /// </summary>
    public abstract class TorbetroUserEnv
    {
        public TorbetroUserEnv(string bezEnv)
        {
            BezEnv = bezEnv;
        }

        /// <summary>
        /// The smaller of the two store limits, because a value is written to both stores. With
        /// both limits at 1024, this gives 1024.
        /// </summary>
        public static int MaxZeichen { get => Math.Min(TorbetroEnv.MaxZeichen, UserEnv.MaxZeichen); }

        public string BezEnv { get; private set; }

        /// <summary>
        /// This checks only the Torbetro store; WertEingetragenUser checks the user store.
        /// </summary>
        public bool WertEingetragen { get => !string.IsNullOrEmpty(Cfg.GetTorbetroEnv(BezEnv)); }

        public bool WertEingetragenUser { get => !string.IsNullOrEmpty(Cfg.GetUserEnvString(BezEnv, (string)null)); }
    }

    public class TorbetroUserEnvStr : TorbetroUserEnv, ITorbetroUserEnv<string>, Utils.SetzbareVariable<string>
    {
        private string defaultVal;

        public TorbetroUserEnvStr(string bezEnv, string defaultVal = "") : base(bezEnv)
        {
            this.defaultVal = defaultVal;
        }

        public string Value
        {
            get
            {
                // The Torbetro value is the fallback for the user lookup. Whatever comes back,
                // null or "" is then replaced by defaultVal, so a stored empty string never
                // reaches the caller.
                string val = Cfg.GetUserEnvString(BezEnv, Cfg.GetTorbetroEnv(BezEnv));
                if (string.IsNullOrEmpty(val))
                {
                    val = defaultVal;
                }
                return val;
            }

            set
            {
                // The Torbetro copy is written first and the user copy second. If the second write
                // throws, only the Torbetro store holds the new value.
                Cfg.SetTorbetroEnv(BezEnv, value);
                Cfg.SetUserEnv(BezEnv, value);
            }
        }
    }

    public class TorbetroUserEnvBool : TorbetroUserEnv, Utils.SetzbareVariable<bool>
    {
        private bool defaultVal;

        public TorbetroUserEnvBool(string bezEnv, bool defaultVal) : base(bezEnv)
        {
            this.defaultVal = defaultVal;
        }

        public bool Value
        {
            // defaultVal is the fallback for the Torbetro read, and that result is the fallback
            // for the user read. Precedence is therefore user, then Torbetro, then default.
            get => Cfg.GetUserEnvBool(BezEnv, Cfg.GetTorbetroEnvBool(BezEnv, defaultVal));
            set
            {
                Cfg.SetTorbetroEnv(BezEnv, value);
                Cfg.SetUserEnv(BezEnv, value);
            }
        }
    }

    public class TorbetroUserEnvDouble : TorbetroUserEnv
    {
        private double defaultVal;

        public TorbetroUserEnvDouble(string bezEnv, double defaultVal) : base(bezEnv)
        {
            this.defaultVal = defaultVal;
        }

        public double Value
        {
            get => Cfg.GetUserEnvDouble(BezEnv, Cfg.GetTorbetroEnvDouble(BezEnv, defaultVal));
            set
            {
                Cfg.SetTorbetroEnv(BezEnv, value);
                Cfg.SetUserEnv(BezEnv, value);
            }
        }
    }

    public class TorbetroUserEnvInt : TorbetroUserEnv, ITorbetroUserEnv<int>, Utils.SetzbareVariable<int>
    {
        private int defaultVal;

        public TorbetroUserEnvInt(string bezEnv, int defaultVal) : base(bezEnv)
        {
            this.defaultVal = defaultVal;
        }

        public int Value
        {
            // Same nesting as the bool and double variants. The int default reaches Cfg only when
            // neither store yields a value.
            get => Cfg.GetUserEnvInt(BezEnv, Cfg.GetTorbetroEnvInt(BezEnv, defaultVal));
            set
            {
                Cfg.SetTorbetroEnv(BezEnv, value);
                Cfg.SetUserEnv(BezEnv, value);
            }
        }
    }
}
