/*
 * Stores a nullable date as text in a string setting and tells three states apart. No stored text
 * means the constructor default, the marker KEIN_DATUM means an explicit null, and any other text
 * is parsed with GetDateNull. The base constructor calls the abstract InitEnvStr before defaultVal
 * is assigned, so overrides run before any subclass constructor body and may use only the key. The
 * three subclasses differ only in which string wrapper backs the value.
 */
using System;
using Utils;
using static Utils.Tools;

namespace DBTools
{
    public abstract class DateEnv
    {
        protected ITorbetroUserEnv<string> envStr;
        private DateTime? defaultVal;

        public DateEnv(string bezEnv, DateTime? defaultVal)
        {
            InitEnvStr(bezEnv);
            this.defaultVal = defaultVal;
        }

        protected abstract void InitEnvStr(string bezEnv);

        public DateTime? Value
        {
            get
            {
                // The cast selects the SetzbareVariable<string> getter. The object created by
                // InitEnvStr must implement that interface, or the cast throws
                // InvalidCastException.
                string val = ((Utils.SetzbareVariable<string>)envStr).Value;
                if (string.IsNullOrEmpty(val))
                {
                    return defaultVal;
                }
                else if (val == "KEIN_DATUM")
                {
                    return null;
                }
                else
                {
                    return GetDateNull(val);
                }
            }

            set
            {
                string valStr = DateTime2Str(value);
                // When DateTime2Str gives no text, the marker is stored instead. A later read then
                // returns null rather than falling back to defaultVal.
                if (string.IsNullOrEmpty(valStr))
                {
                    valStr = "KEIN_DATUM";
                }
                envStr.Value = valStr;
            }
        }
    }

    public class TorbetroEnvDate : DateEnv
    {
        public TorbetroEnvDate(string bezEnv, DateTime? defaultVal) : base(bezEnv, defaultVal)
        {
        }

        protected override void InitEnvStr(string bezEnv)
        {
            // TorbetroEnvStr is built with its own default "", so the DateEnv getter sees empty
            // and applies defaultVal itself.
            this.envStr = new TorbetroEnvStr(bezEnv);
        }
    }

    public class UserEnvDate : DateEnv
    {
        public UserEnvDate(string bezEnv, DateTime? defaultVal) : base(bezEnv, defaultVal)
        {
        }

        protected override void InitEnvStr(string bezEnv)
        {
            this.envStr = new UserEnvStr(bezEnv);
        }
    }

    public class TorbetroUserEnvDate : DateEnv
    {
        public TorbetroUserEnvDate(string bezEnv, DateTime? defaultVal) : base(bezEnv, defaultVal)
        {
        }

        protected override void InitEnvStr(string bezEnv)
        {
            this.envStr = new TorbetroUserEnvStr(bezEnv);
        }
    }
}
