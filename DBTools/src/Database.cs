/*
 * Declares shared delegate signatures, enumerations for quote style, field type, field separator
 * and line ending, and an interface that adds a BezEnv name to Utils.SetzbareVariable<T>.
 */
namespace DBTools
{
    public delegate bool BackupProgress(string tName, int cur, int total);
    public delegate void DatabaseUpdateHelperDelegate();

    public enum QuoteZeichen
    {
        keines = 0,
        einfach = 1,
        doppelt = 2,
    }
    public enum fType
    {
        ftVariant,
        ftString,
        ftFloat,
        ftInteger,
        ftDate,
        ftBlob,
        ftBoolean,
        ftCurrency,
        ftColor,
    }

    public enum Trennzeichen
    {
        Tab,
        Semikolon,
        Komma,
        Pipe,
    }

    public enum ZeilenVorschub
    {
        standard,
        windows,
        linux,
        macos,
    }

    public interface ITorbetroUserEnv<T> : Utils.SetzbareVariable<T>
    {
        string BezEnv { get; }
    }
}
