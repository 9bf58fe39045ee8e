/*
 * Persists an enum value as its integer inside an int setting chosen by the subclass. The base
 * constructor converts the default to int and hands it to InitEnvInt, so the default lives in the
 * int wrapper, not here. Reads parse the stored int back with Enum.Parse.
 */
using System;

namespace DBTools
{
    public abstract class EnumEnv<TEnum>
    {
        protected ITorbetroUserEnv<int> envInt;

        public EnumEnv(string bezEnv, TEnum defaultVal)
        {
            InitEnvInt(bezEnv, EnumToInt(defaultVal));
        }

        protected abstract void InitEnvInt(string bezEnv, int defaultVal);

        public TEnum Value
        {
            get => IntToEnum(((Utils.SetzbareVariable<int>)envInt).Value);
            set => envInt.Value = EnumToInt(value);
        }

        private int EnumToInt(TEnum val)
        {
            // The value is boxed and then unboxed as int. An enum whose underlying type is not int
            // throws InvalidCastException here.
            return (int)(object)(val as ValueType);
        }

        private TEnum IntToEnum(int val)
        {
            // Enum.Parse on the number's text also accepts values with no named member. For
            // example, a stored 7 gives (TEnum)7 even if no member has value 7.
            return (TEnum)(Enum.Parse(typeof(TEnum), val.ToString()));
        }
    }

    public class TorbetroEnvEnum<TEnum> : EnumEnv<TEnum>
    {
        public TorbetroEnvEnum(string bezEnv, TEnum defaultVal) : base(bezEnv, defaultVal)
        {
        }

        protected override void InitEnvInt(string bezEnv, int defaultVal)
        {
            this.envInt = new TorbetroEnvInt(bezEnv, defaultVal);
        }
    }

    public class UserEnvEnum<TEnum> : EnumEnv<TEnum>
    {
        public UserEnvEnum(string bezEnv, TEnum defaultVal) : base(bezEnv, defaultVal)
        {
        }

        protected override void InitEnvInt(string bezEnv, int defaultVal)
        {
            this.envInt = new UserEnvInt(bezEnv, defaultVal);
        }
    }

    public class TorbetroUserEnvEnum<TEnum> : EnumEnv<TEnum>
    {
        public TorbetroUserEnvEnum(string bezEnv, TEnum defaultVal) : base(bezEnv, defaultVal)
        {
        }

        protected override void InitEnvInt(string bezEnv, int defaultVal)
        {
            this.envInt = new TorbetroUserEnvInt(bezEnv, defaultVal);
        }
    }
}
