/*
 * Typed wrappers around a setting kept under a key and read and written through Cfg's Torbetro
 * calls. Each subclass holds a default from its constructor and passes it to Cfg on every read, so
 * the object caches no value. Assigning Value writes straight through to Cfg. The string and int
 * variants also implement ITorbetroUserEnv and SetzbareVariable, which the date and enum wrappers
 * rely on to wrap them.
 */
namespace DBTools
{
    /// <summary>
    /// Variable fürs ganze Programm persistent (nach dem Programmstart/-ende) bis zum nächsten Programmstart halten
    /// </summary>
    public abstract class TorbetroEnv
    {
        public TorbetroEnv(string bezEnv)
        {
            BezEnv = bezEnv;
        }

        /// <summary>
        /// A fixed limit of 1024 for callers to use. No setter in this file checks values against
        /// it.
        /// </summary>
        public static int MaxZeichen { get => 1024; }

        public string BezEnv { get; private set; }

        /// <summary>
        /// True only when the stored text is neither null nor empty. A key holding an empty string
        /// therefore counts as unset, matching the string getter's fallback.
        /// </summary>
        public bool WertEingetragen { get => !string.IsNullOrEmpty(Cfg.GetTorbetroEnv(BezEnv)); }
    }

    public class TorbetroEnvStr : TorbetroEnv, ITorbetroUserEnv<string>, Utils.SetzbareVariable<string>
    {
        private string defaultVal;

        public TorbetroEnvStr(string bezEnv, string defaultVal = "") : base(bezEnv)
        {
            this.defaultVal = defaultVal;
        }

        public string Value
        {
            get
            {
                string val = Cfg.GetTorbetroEnv(BezEnv);
                // An empty stored value is treated like a missing one. For example, a stored ""
                // with default "x" yields "x".
                if (string.IsNullOrEmpty(val))
                {
                    val = defaultVal;
                }
                return val;
            }

            set => Cfg.SetTorbetroEnv(BezEnv, value);
        }
    }

    public class TorbetroEnvBool : TorbetroEnv
    {
        private bool defaultVal;

        public TorbetroEnvBool(string bezEnv, bool defaultVal) : base(bezEnv)
        {
            this.defaultVal = defaultVal;
        }

        public bool Value
        {
            // Converting the stored text to bool and falling back to defaultVal both happen inside
            // Cfg.
            get => Cfg.GetTorbetroEnvBool(BezEnv, defaultVal);
            set => Cfg.SetTorbetroEnv(BezEnv, value);
        }
    }

    public class TorbetroEnvDouble : TorbetroEnv
    {
        private double defaultVal;

        public TorbetroEnvDouble(string bezEnv, double defaultVal) : base(bezEnv)
        {
            this.defaultVal = defaultVal;
        }

        public double Value
        {
            get => Cfg.GetTorbetroEnvDouble(BezEnv, defaultVal);
            set => Cfg.SetTorbetroEnv(BezEnv, value);
        }
    }

    public class TorbetroEnvInt : TorbetroEnv, ITorbetroUserEnv<int>, Utils.SetzbareVariable<int>
    {
        private int defaultVal;

        public TorbetroEnvInt(string bezEnv, int defaultVal) : base(bezEnv)
        {
            this.defaultVal = defaultVal;
        }

        public int Value
        {
            get => Cfg.GetTorbetroEnvInt(BezEnv, defaultVal);
            set => Cfg.SetTorbetroEnv(BezEnv, value);
        }
    }
}
