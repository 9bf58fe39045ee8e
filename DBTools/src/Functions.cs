/*
 * Registers the native hedbcon library's calls once per process through Load, forwards log
 * messages to Cfg.DB_LogEntry, and declares two exception types.
 */
using System;
using System.Runtime.InteropServices;

namespace DBTools;


public static class HEDBCon
{
    private static bool SetupDone = false;

    [DllImport("hedbcon", EntryPoint = "DB_RegisterCalls")]
    private static extern void DB_RegisterCalls();

    private static void DoLog(string msg)
    {
        Cfg.DB_LogEntry(msg);
    }

    public static bool Load()
    {
        if (!SetupDone)
        {
            DB_RegisterCalls();
            // The flag is set only after the native call returns, so a throwing registration
            // leaves Load able to retry.
            SetupDone = true;
        }

        return true;
    }
}

public class AndereVerbindungException(string message) : Exception(message);

public class AlteProgrammversionException(string msg) : ApplicationException(msg);
