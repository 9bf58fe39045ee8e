namespace DBTools
{
    /// <summary>
    /// Variable für den aktuellen Benutzer persistent (nach Programmstart/-ende) holen/setzen
    /// </summary>
    public abstract class UserEnv
    {
        /// <summary>
        /// Base for settings kept per user under the key bezEnv; same shape as TorbetroEnv but read
        /// and written through the user store.
        /// </summary>
        public UserEnv(string bezEnv)
        {
            BezEnv = bezEnv;
        }

        public static int MaxZeichen { get => 1024; }

        public string BezEnv { get; private set; }

        /// <summary>
        /// A null fallback is passed so that only a value really stored for the user counts as
        /// entered.
        /// </summary>
        public bool WertEingetragen { get => !string.IsNullOrEmpty(Cfg.GetUserEnvString(BezEnv, (string)null)); }
    }

    public class UserEnvStr : UserEnv, ITorbetroUserEnv<string>, Utils.SetzbareVariable<string>
    {
        private string defaultVal;

        public UserEnvStr(string bezEnv, string defaultVal = "") : base(bezEnv)
        {
            this.defaultVal = defaultVal;
        }

        public string Value
        {
            // Here an empty stored string is returned as is where Cfg yields it; unlike
            // TorbetroEnvStr there is no second check against empty.
            get => Cfg.GetUserEnvString(BezEnv, defaultVal);
            set => Cfg.SetUserEnv(BezEnv, value);
        }
    }

    public class UserEnvBool : UserEnv
    {
        private bool defaultVal;

        public UserEnvBool(string bezEnv, bool defaultVal) : base(bezEnv)
        {
            this.defaultVal = defaultVal;
        }

        public bool Value
        {
            get => Cfg.GetUserEnvBool(BezEnv, defaultVal);
            set => Cfg.SetUserEnv(BezEnv, value);
        }
    }

    public class UserEnvDouble : UserEnv
    {
        private double defaultVal;

        public UserEnvDouble(string bezEnv, double defaultVal) : base(bezEnv)
        {
            this.defaultVal = defaultVal;
        }

        public double Value
        {
            get => Cfg.GetUserEnvDouble(BezEnv, defaultVal);
            set => Cfg.SetUserEnv(BezEnv, value);
        }
    }

    public class UserEnvInt : UserEnv, ITorbetroUserEnv<int>, Utils.SetzbareVariable<int>
    {
        private int defaultVal;

        public UserEnvInt(string bezEnv, int defaultVal) : base(bezEnv)
        {
            this.defaultVal = defaultVal;
        }

        public int Value
        {
            // Enumeration settings for the user store their numeric value through this int
            // setting.
            get => Cfg.GetUserEnvInt(BezEnv, defaultVal);
            set => Cfg.SetUserEnv(BezEnv, value);
        }
    }
}
