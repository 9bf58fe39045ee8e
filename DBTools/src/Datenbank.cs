/*
 * Wraps a native Firebird connection handle, held as an IntPtr, and drives it through
 * internal-call externs. It covers connecting or creating databases, running SQL for scalar, row,
 * column and matrix results, transactions, BLOBs, events, metadata checks and loading definition
 * scripts. Connect or CreateDB sets the handle and then InitConnection reads engine version,
 * protocol and client address. Parameterised overloads format the SQL with dConv.PrintF.
 * Multi-value results come back from native code as a count that dConv turns into arrays. Handles
 * of instances finalized without Dispose are queued on a static list and disconnected when the
 * next instance is constructed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Utils;
using System.Text;
using System.Text.RegularExpressions;
using IntPtr = System.IntPtr;

namespace DBTools
{
    /// <summary>
    /// Owns one native connection handle plus the prepared statements created on it; Dispose
    /// releases both through Disconnect.
    /// </summary>
    public class Datenbank:IDisposable
    {
        /// <summary>
        /// Filled by InitConnection from RDB$GET_CONTEXT; "?" when there is no handle and "???"
        /// when the query fails.
        /// </summary>
        public string EngineVersion
        { get; private set; }
        /// <summary>
        /// Chooses between the MON$ queries with and without the MON$SYSTEM_FLAG filter in ConCount
        /// and ListCon, and lets PatchFB5 skip native rewriting when true.
        /// </summary>
        public bool IsFB25
        { get; private set; }
        /// <summary>
        /// Empty for local connections and when there is no handle; otherwise the CLIENT_ADDRESS
        /// system context value.
        /// </summary>
        public string ClientAdress
        { get; private set; }
        /// <summary>
        /// "lokal" for local connections, "?" without a handle, otherwise the NETWORK_PROTOCOL
        /// system context value.
        /// </summary>
        public string NetworkProtokol
        { get; private set; }

        /// <summary>
        /// Static check that needs no connection; if the native call throws, it answers true, the
        /// same fallback InitConnection uses for IsFB25.
        /// </summary>
        public static bool SysIs25()
        {
            try
            {
                return FB_Is25();
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Handles collected by the finalizer; shared by all instances and always accessed under a
        /// lock on the list itself.
        /// </summary>
        private static List<IntPtr> CloseList = new List<IntPtr>();
        /// <summary>
        /// Disconnects every queued handle. It runs only from the constructor, so handles from
        /// finalized instances stay open until another Datenbank is created.
        /// </summary>
        private static void ProcessCloseList()
        {
            IntPtr[] l;
            // Copy and clear under the lock, then disconnect outside it, so a finalizer adding a
            // handle is never blocked by a slow native disconnect.
            lock(CloseList)
            {
                l=CloseList.ToArray();
                CloseList.Clear();
            }
            if(l.Length>0)
            {
                Cfg.LogMsg("ProcessCloseList");
                // Each handle is disconnected in its own try, so one failing disconnect is logged
                // and the remaining handles are still processed.
                foreach(IntPtr i in l)
                    try
                    {
                        FB_Disconnect(i);
                    }
                    catch(Exception x)
                            {
                                Cfg.LogMsg("Exception: {0}\n{1}", x.Message, x.StackTrace);
                            }
            }
        }

        /// <summary>
        /// Statements from GetPrepared, keyed by the exact SQL text; they belong to this instance
        /// and are closed and cleared only in Disconnect.
        /// </summary>
        private Dictionary<string, PreparedStatement> psCache = new Dictionary<string, PreparedStatement>();
        /// <summary>
        /// These per-purpose statements are prepared lazily on first use by SetCtx, GetCtx and the
        /// Gibt* checks, and are closed and nulled by ClearSubs.
        /// </summary>
        PreparedStatement stSetCtx;
        PreparedStatement stGetCtx;
        PreparedStatement stProc = null;
        PreparedStatement idxProc = null;
        PreparedStatement stTrigger = null;
        PreparedStatement stFunction = null;
        PreparedStatement stDomain = null;
        PreparedStatement stGenerator = null;

        /// <summary>
        /// IntPtr.Zero means not connected; Disconnect, DropDB and the finalizer reset it so a
        /// handle is never released twice by this instance.
        /// </summary>
        IntPtr db;

        #region DLLIMPORT
        /// <summary>
        /// Internal-call externs implemented by the runtime host. Most take the connection handle
        /// as the first argument. Those returning an int count hand the actual values to dConv,
        /// which builds arrays from them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern IntPtr FB_Connect(string dbName, string uName, string uPassword, string CharSet, string CryptString, int CachePages);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern IntPtr FB_CreateDB(string dbName, string uName, string uPassword, string CharSet, string CryptString, int CachePages);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern IntPtr FB_CreateDB2(string dbName, string uName, string uPassword, string CharSet, string CryptString, int CachePages,bool ForcedWrite);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_Disconnect(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_DropDB(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern string FB_GetHostVersion(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_Execute(IntPtr db, string sql);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_PrepareEvent(IntPtr db);

        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_WaitEvent(IntPtr db);

        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_EndEvent(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern int FB_AskEvent(IntPtr db,string evt);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern int FB_DoSQL_i(IntPtr db, string sql, int Def);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern double FB_DoSQL_d(IntPtr db, string sql, double Def);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern string FB_DoSQL_s(IntPtr db, string sql, string Def);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern int FB_xDoSQL(IntPtr db, string sql);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern int FB_aDoSQL(IntPtr db, string sql);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_mDoSQL(IntPtr db, string sql, out int rows, out int cols);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_BeginTrans(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_Commit(IntPtr db, bool keep);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_Rollback(IntPtr db, bool keep);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_PushTrans(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_PopTrans(IntPtr db, bool keep);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern IntPtr FB_OpenRecordset_(IntPtr db, string sql, bool Lazy, int PCount);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern int FB_ConCount(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern string FB_bPutBLOB_s(IntPtr db, byte[] buf, bool compress);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern byte[] FB_bGetBLOBBytes(IntPtr db, string bId, bool compress);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_bLoad(IntPtr db, string bId, bool compress);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_bSaveToFile(IntPtr db, string fName);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_bLoadFromFile(IntPtr db, string fName);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern string FB_bSave(IntPtr db, bool compress);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_ReloadMetaData(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern int FB_dbIsLocal(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern bool FB_dbIs25(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern bool FB_Is25();
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern string FB_dbHost(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern string FB_dbName(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_ReplikationsTabellen(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_ReplikationsTrigger(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_ReplikationsdatenLoeschen(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern int FB_ExportReplikation(IntPtr db, string fName);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern int FB_ImportReplikation(IntPtr db, string fName);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_CreateIdTrigger(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_SetSmartCommit(IntPtr db, bool sc);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern bool FB_GetSmartCommit(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern bool FB_GetAutoCommit(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void FB_DoSmartCommit(IntPtr db);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern string FB_FeldType(IntPtr db, string tName, string fName);
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern string FB_PatchFB5(IntPtr db, string sql);

        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern bool FB_GibtFeld(IntPtr db, string tName, string fName);

        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern bool FB_FeldAenderbar(IntPtr db, string tName, string fName);

        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern bool FB_GibtTabelle(IntPtr db, string tName);

        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern bool FB_IstView(IntPtr db, string tName);

        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern int FB_CurrentConnection(IntPtr db);

        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern string FB_RootTable(IntPtr db, string tName);

        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern string FB_FieldRootTable(IntPtr db, string tName, string fName);

        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern string FB_FieldRootField(IntPtr db, string tName, string fName);

        /// <summary>
        /// Public and static, so it can be called without a connection.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        public static extern string DB_CreateKey();

        [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        static extern void DB_SmartCommitAll();


        #endregion

        /// <summary>
        /// Starts unconnected and uses construction as the moment to release handles left behind by
        /// finalized instances.
        /// </summary>
        public Datenbank()
        {
            this.db=IntPtr.Zero;
            ProcessCloseList();
        }

        /// <summary>
        /// Runs after every connect or create attempt, including failed ones, so the version,
        /// protocol and address properties are always set.
        /// </summary>
        private void InitConnection()
        {
            if(this.db!=IntPtr.Zero)
            {
                try
                {
                    // An empty-string default is passed, so a missing context value yields ""
                    // rather than failing.
                    EngineVersion=DoSQL("","SELECT rdb$get_context('SYSTEM', 'ENGINE_VERSION') FROM rdb$database");
                    // Local connections skip the two context queries and get fixed values instead.
                    if(IsLocal())
                    {
                        NetworkProtokol="lokal";
                        ClientAdress="";
                    }
                    else
                    {
                        NetworkProtokol=DoSQL("", "SELECT rdb$get_context('SYSTEM', 'NETWORK_PROTOCOL') FROM rdb$database");
                        ClientAdress=DoSQL("", "SELECT rdb$get_context('SYSTEM', 'CLIENT_ADDRESS') FROM rdb$database");
                    }

                    Cfg.LogMsg("Engine: {0}, Prot: {1}, Client: {2}", EngineVersion, NetworkProtokol, ClientAdress);
                }
                catch(Exception)
                {
                    EngineVersion="???";
                }
            }
            else
            {
                EngineVersion="?";
                NetworkProtokol="?";
                ClientAdress="";
            }
            // FB_dbIs25 is only called with a live handle; without one IsFB25 is false. A throwing
            // call falls back to true.
            try
            {
                IsFB25=(db!=IntPtr.Zero) && FB_dbIs25(db);
            }
            catch(Exception)
            {
                IsFB25=true;
            }
            Cfg.LogMsg("FB25: {0}", IsFB25);
        }

        /// <summary>
        /// Interval constant that DBTimer's callers can use; nothing in this class reads it.
        /// </summary>
        private const int TimerIntervall = 300000;        

        /// <summary>
        /// Touches the connection by preparing and closing a trivial query against RDB$DATABASE.
        /// Any error is swallowed. The return value only says whether a handle is still held, so a
        /// broken connection still yields true.
        /// </summary>
        private bool DBTimer()
        {
            try
            {
                if(db!=IntPtr.Zero)
                {
                    PreparedStatement ps = new PreparedStatement(db);
                    ps.Prepare("SELECT * FROM RDB$DATABASE", false);
                    ps.Close();
                }
            }
            catch(Exception)
            {
            }
            return db!=IntPtr.Zero;
        }

        #region IDisposable Members

        /// <summary>
        /// Does not call native code. It queues the handle for ProcessCloseList and zeroes the
        /// field so nothing else in this instance uses it.
        /// </summary>
        ~Datenbank()
        {
            if(this.db!=IntPtr.Zero)
            {
                lock(CloseList)
                {// Datenbank wird im Garbage Collector gelöscht. Unbedingt löschen um Absturz zu vermeiden
                    CloseList.Add(this.db);
                }
                this.db=IntPtr.Zero;
            }
        }
        
        /// <summary>
        /// Equivalent to Disconnect; safe to call after a manual Disconnect because the handle
        /// check prevents a second native release.
        /// </summary>
        public void Dispose()
        {
            this.Disconnect();
        }

        #endregion

        /// <summary>
        /// The connection string is server, colon and path; for example server "srv" and path
        /// "/data/a.fdb" give "srv:/data/a.fdb". An empty server gives a leading colon. On Windows
        /// with a blank server, the path is first passed through Tools.ShortenPath. Returns false
        /// when the native call yields no handle.
        /// </summary>
        public bool Connect(string svName, string dbName, string uName, string uPassword, string CharSet, string CryptString, int CachePages = 0)
        {
            if(Utils.Tools.MSWindows &&
                String.IsNullOrWhiteSpace(svName))
                dbName=Utils.Tools.ShortenPath(dbName);

            // Any previous handle in this.db is overwritten here without being disconnected, so
            // call Disconnect first when reconnecting.
            this.db=Datenbank.FB_Connect(svName+":"+dbName, uName, uPassword, CharSet, CryptString, CachePages);
            this.InitConnection();
            
            return this.db!=IntPtr.Zero;
        }

        /// <summary>
        /// Same connection-string rule as Connect, with ForcedWrite forwarded to FB_CreateDB2.
        /// There is no return value; check isConnected afterwards.
        /// </summary>
        public void CreateDB(string svName, string dbName, string uName, string uPassword, string CharSet, string CryptString, int CachePages, bool ForcedWrite)
        {
            if(Utils.Tools.MSWindows &&
                String.IsNullOrWhiteSpace(svName))
                dbName=Utils.Tools.ShortenPath(dbName);
            this.db=Datenbank.FB_CreateDB2(svName+":"+dbName, uName, uPassword, CharSet, CryptString, CachePages, ForcedWrite);
            this.InitConnection();
        }
        
        /// <summary>
        /// Variant without the ForcedWrite flag, calling FB_CreateDB instead of FB_CreateDB2.
        /// </summary>
        public void CreateDB(string svName, string dbName, string uName, string uPassword, string CharSet, string CryptString, int CachePages=0)
        {
            if(Utils.Tools.MSWindows &&
                String.IsNullOrWhiteSpace(svName))
                dbName=Utils.Tools.ShortenPath(dbName);
            this.db=Datenbank.FB_CreateDB(svName+":"+dbName, uName, uPassword, CharSet, CryptString, CachePages);
            this.InitConnection();
        }

        /// <summary>
        /// Closes the lazily prepared per-purpose statements and nulls them, so the next Gibt*,
        /// SetCtx or GetCtx call prepares a fresh one on the current handle.
        /// </summary>
        void ClearSubs()
        {

            if(stProc!=null)
                stProc.Close();

            if(idxProc!=null)
                idxProc.Close();

            if(stTrigger!=null)
                stTrigger.Close();

            if(stFunction!=null)
                stFunction.Close();
            
            if(stDomain!=null)
                stDomain.Close();
            
            if(stGenerator!=null)
                stGenerator.Close();
            
            if(stSetCtx!=null)
                stSetCtx.Close();
            
            if(stGetCtx!=null)
                stGetCtx.Close();
            
            // Nulling is needed because the lazy-init checks test for null, not for closed.
            stProc=idxProc=stTrigger=stFunction=stDomain=stGenerator=stSetCtx=stGetCtx=null;
        }
        /// <summary>
        /// Statements are closed before the handle goes away. psCache is emptied, so
        /// GetPrepared after a reconnect prepares statements on the new connection.
        /// </summary>
        public void Disconnect()
        {
            ClearSubs();
            foreach (PreparedStatement ps in psCache.Values)
                ps.Close();
            psCache.Clear();
            
            if(this.db!=IntPtr.Zero)
            {
                Datenbank.FB_Disconnect(this.db);
                this.db=IntPtr.Zero;
            }
        }

        /// <summary>
        /// Only checks the field; it does not probe whether the server is still reachable.
        /// </summary>
        public bool isConnected()
        {
            return (db!=IntPtr.Zero);
        }

        /// <summary>
        /// Drops the database behind the current handle and leaves this instance unconnected. Only
        /// the per-purpose statements are closed here; psCache is left as is.
        /// </summary>
        public void DropDB()
        {
            ClearSubs();

            if(this.db!=IntPtr.Zero)
            {
                Datenbank.FB_DropDB(this.db);
                this.db=IntPtr.Zero;
            }
        }

        /// <summary>
        /// The event names reach native code through dConv.SendArray, so they must be sent before
        /// FB_PrepareEvent, which receives no array itself.
        /// </summary>
        public void PrepareEvent(params string[] evt)
        {
            dConv.SendArray(evt);
            Datenbank.FB_PrepareEvent(this.db);
        }

        /// <summary>
        /// WaitEvent, AskEvent and EndEvent act on whatever events PrepareEvent registered on this
        /// handle. AskEvent maps a nonzero native answer to true.
        /// </summary>
        public void WaitEvent()
        {
            Datenbank.FB_WaitEvent(this.db);
        }

        public bool AskEvent(string evt)
        {
            return Datenbank.FB_AskEvent(this.db, evt)!=0;
        }

        public void EndEvent()
        {
            Datenbank.FB_EndEvent(this.db);
        }

        /// <summary>
        /// Returns null rather than calling native code when there is no handle.
        /// </summary>
        public string GetHostVersion()
        {
            if(this.db==IntPtr.Zero)
                return null;
            return Datenbank.FB_GetHostVersion(this.db);
        }

        public void Execute(string sql)
        {
            Datenbank.FB_Execute(this.db, sql);
        }

        /// <summary>
        /// The format string and arguments go through dConv.PrintF, which fills the placeholders
        /// such as {S} or {SQ} used throughout this class.
        /// </summary>
        public void Execute(string sql, params object[] p)
        {
            Datenbank.FB_Execute(this.db, dConv.PrintF(sql, p));
        }

        /// <summary>
        /// Def is handed to the native call together with the formatted SQL; these DoSQL overloads
        /// read a single scalar.
        /// </summary>
        public int DoSQL(int Def, string sql, params object[] p)
        {
            return Datenbank.FB_DoSQL_i(this.db, dConv.PrintF(sql, p), Def);
        }

        /// <summary>
        /// Booleans travel as integers: a true default is sent as 1, and any nonzero result counts
        /// as true.
        /// </summary>
        public bool DoSQL(bool Def, string sql, params object[] p)
        {
            return Datenbank.FB_DoSQL_i(this.db, dConv.PrintF(sql, p), Def ? 1 : 0)!=0;
        }

        public double DoSQL(double Def, string sql, params object[] p)
        {
            return Datenbank.FB_DoSQL_d(this.db, dConv.PrintF(sql, p), Def);
        }

        /// <summary>
        /// Dates travel as OLE Automation doubles: the default is converted with ToOADate and the
        /// result back with FromOADate.
        /// </summary>
        public DateTime DoSQL(DateTime Def, string sql, params object[] p)
        {
            return DateTime.FromOADate(Datenbank.FB_DoSQL_d(this.db, dConv.PrintF(sql, p), Def.ToOADate()));
        }

        /// <summary>
        /// The default string is converted with dConv.Unicode2DB before it is passed down.
        /// </summary>
        public string DoSQL(string Def, string sql, params object[] p)
        {
            return Datenbank.FB_DoSQL_s(this.db, dConv.PrintF(sql, p), dConv.Unicode2DB(Def));
        }

        /// <summary>
        /// The native call returns only a count; dConv.GetValArray, GetStringArray or GetIntArray
        /// then build the array of that length. The x*, a* and m* families differ only in which
        /// native query runs.
        /// </summary>
        public object[] xDoSQL(string sql)
        {
            return dConv.GetValArray(Datenbank.FB_xDoSQL(this.db, sql));
        }

        public object[] xDoSQL(string sql, params object[] p)
        {
            return xDoSQL(dConv.PrintF(sql, p));
        }

        public string[] xDoSQL_s(string sql)
        {
            return dConv.GetStringArray(Datenbank.FB_xDoSQL(this.db, sql));
        }

        public string[] xDoSQL_s(string sql, params object[] p)
        {
            return xDoSQL_s(dConv.PrintF(sql, p));
        }

        public int[] xDoSQL_i(string sql)
        {
            return dConv.GetIntArray(FB_xDoSQL(this.db, sql));
        }

        public int[] xDoSQL_i(string sql, params object[] p)
        {
            return xDoSQL_i(dConv.PrintF(sql, p));
        }

        public object[] aDoSQL(string sql)
        {
            return dConv.GetValArray(FB_aDoSQL(this.db, sql));
        }

        public object[] aDoSQL(string sql, params object[] p)
        {
            return aDoSQL(dConv.PrintF(sql, p));
        }

        public string[] aDoSQL_s(string sql, params object[] p)
        {
            return dConv.GetStringArray(FB_aDoSQL(this.db, dConv.PrintF(sql, p)));
        }

        public int[] aDoSQL_i(string sql, params object[] p)
        {
            return dConv.GetIntArray(FB_aDoSQL(this.db, dConv.PrintF(sql, p)));
        }

        /// <summary>
        /// The native call reports the result shape; the flat array holds rows*cols values, for
        /// example 3 rows by 2 columns give 6 elements.
        /// </summary>
        public object[] mDoSQL(string sql, out int rows, out int cols)
        {
            FB_mDoSQL(this.db, sql, out rows, out cols);
            return dConv.GetValArray(rows*cols);
        }

        public object[] mDoSQL(string sql, out int rows, out int cols, params object[] p)
        {
            FB_mDoSQL(this.db, dConv.PrintF(sql, p), out rows, out cols);
            return dConv.GetValArray(rows*cols);
        }

        public string[] mDoSQL_s(string sql, out int rows, out int cols, params object[] p)
        {
            FB_mDoSQL(this.db, dConv.PrintF(sql, p), out rows, out cols);
            return dConv.GetStringArray(rows*cols);
        }

        /// <summary>
        /// Same native call as mDoSQL, but the values are returned as a rows-by-cols
        /// two-dimensional array.
        /// </summary>
        public object[,] mDoSQL2(string sql)
        {
            int rows,cols;
            FB_mDoSQL(this.db, sql, out rows, out cols);
            return dConv.GetValArray(rows, cols);
        }

        public object[,] mDoSQL2(string sql, params object[] p)
        {
            int rows,cols;
            FB_mDoSQL(this.db, dConv.PrintF(sql, p), out rows, out cols);
            return dConv.GetValArray(rows, cols);
        }

        public void BeginTrans()
        {
            Datenbank.FB_BeginTrans(this.db);
        }

        /// <summary>
        /// keep is passed straight to native code; LoadDefs relies on Commit(true) between
        /// statements and Commit(false) at the end.
        /// </summary>
        public void Commit(bool keep=false)
        {
            Datenbank.FB_Commit(this.db, keep);
        }

        public void Rollback(bool keep=false)
        {
            Datenbank.FB_Rollback(this.db, keep);
        }

        public void SetSmartCommit(bool sc)
        {
            Datenbank.FB_SetSmartCommit(this.db, sc);
        }

        public void PushTrans()
        {
            Datenbank.FB_PushTrans(this.db);
        }

        public void PopTrans(bool commit)
        {
            Datenbank.FB_PopTrans(this.db, commit);
        }

        public bool IsSmartCommit()
        {
            return Datenbank.FB_GetSmartCommit(this.db);
        }

        public bool IsAutoCommit()
        {
            return Datenbank.FB_GetAutoCommit(this.db);
        }
        /// <summary>
        /// PopTrans(true) runs in finally, so the pushed transaction is popped with true even when
        /// p throws; the exception still propagates afterwards.
        /// </summary>
        public void InTrans(ProcDelegate p)
        {
            PushTrans();
            try
            {
                p();
            }
            finally
            {
                PopTrans(true);  
            }
        }

        public void DoSmartCommit()
        {
            Datenbank.FB_DoSmartCommit(this.db);
        }

        /// <summary>
        /// The L variant opens the recordset with the lazy flag set; the zero passed as parameter
        /// count means no parameters were sent.
        /// </summary>
        public Recordset OpenLRecordset(string sql)
        {
            return new Recordset(Datenbank.FB_OpenRecordset_(this.db, sql, true,0));
        }

        public Recordset OpenLRecordset(string sql, params object[] p)
        {
            return OpenLRecordset(dConv.PrintF(sql, p));
        }

        public Recordset OpenRecordset(string sql)
        {
            return new Recordset(Datenbank.FB_OpenRecordset_(this.db, sql, false, 0));
        }

        public Recordset OpenRecordset(string sql, params object[] p)
        {
            return OpenRecordset(dConv.PrintF(sql, p));
        }

        /// <summary>
        /// dConv.SendArray sends the parameter values and returns their count, which becomes the
        /// native PCount argument; this must happen in the same call, before the native open.
        /// </summary>
        public Recordset OpenRecordset(string sql, bool lazy, object[] Parameter)
        {
            return new Recordset(Datenbank.FB_OpenRecordset_(this.db, sql, lazy, dConv.SendArray(Parameter)));
        }

        public void ReloadMetaData()
        {
            Datenbank.FB_ReloadMetaData(this.db);
        }

        /// <summary>
        /// The new statement is bound to the current raw handle and is not tracked by this
        /// instance; the caller must close it.
        /// </summary>
        public PreparedStatement CreatePrepared()
        {
            return new PreparedStatement(this.db);
        }

        public PreparedStatement CreatePrepared(bool HatParameter, string sql, params object[] p)
        {
            PreparedStatement ret = CreatePrepared();
            ret.Prepare(sql, HatParameter, p); 
            return ret;
        }

        public PreparedStatement CreatePrepared(string sql, bool HatParameter)
        {
            PreparedStatement ret = CreatePrepared();
            ret.Prepare(sql, HatParameter); 
            return ret;
        }

        /// <summary>
        /// Statements are shared per exact SQL text. The HatParameter value of the first call for a
        /// text is the one that counts. Callers must not close the result, because the cache still
        /// returns it; Disconnect closes it.
        /// </summary>
        public PreparedStatement GetPrepared(string sql, bool HatParameter = true)
        {
            PreparedStatement r;
            if (psCache.TryGetValue(sql, out r))
            {
                Cfg.LogMsg("Benutze Statement: {0}", sql);
                return r;
            }
            else
            {
                r = CreatePrepared(sql, HatParameter);
                psCache[sql] = r;
                return r;
            }
        }

        /// <summary>
        /// Last value computed by ConCount, kept so it can be read without another query.
        /// </summary>
        public int LastConCount
        { get; private set; }
        /// <summary>
        /// A local connection always reports 1 without querying. Otherwise it counts
        /// MON$ATTACHMENTS, leaving out system attachments when IsFB25 is false. If the query
        /// fails, the native count is used instead.
        /// </summary>
        public int ConCount()
        {
            if(IsLocal())
                return 1;

            try
            {
                if(IsFB25)
                {
                    LastConCount=DoSQL(1, "SELECT COUNT(*) FROM MON$ATTACHMENTS");
                }
                else
                {
                    LastConCount=DoSQL(1, "SELECT COUNT(*) FROM MON$ATTACHMENTS WHERE MON$SYSTEM_FLAG=0");
                }
            }
            catch(Exception)
            {
                LastConCount=Datenbank.FB_ConCount(this.db);
            }
            return LastConCount;
        }

        /// <summary>
        /// One string per remote attachment, as address, " - " and process, sorted; attachments
        /// without a remote address are left out.
        /// </summary>
        public string[] ListCon()
        {
            return aDoSQL_s(
               IsFB25 ? "SELECT MON$REMOTE_ADDRESS || ' - ' || MON$REMOTE_PROCESS FROM MON$ATTACHMENTS WHERE MON$REMOTE_ADDRESS IS NOT NULL ORDER BY 1"
                      : "SELECT MON$REMOTE_ADDRESS || ' - ' || MON$REMOTE_PROCESS FROM MON$ATTACHMENTS WHERE MON$REMOTE_ADDRESS IS NOT NULL  AND MON$SYSTEM_FLAG=0 ORDER BY 1");
        }

        /// <summary>
        /// Reads the remote address of this attachment. When it is four dotted number groups
        /// followed by a slash and digits, only the part before the slash is returned. Any other
        /// form is returned unchanged, and any error yields "".
        /// </summary>
        public string MyIP()
        {
            try
            {
                string s=this.DoSQL("", "SELECT MON$REMOTE_ADDRESS FROM MON$ATTACHMENTS WHERE MON$ATTACHMENT_ID=CURRENT_CONNECTION");
                Regex r=new Regex(@"^([0-9]+\.[0-9]+\.[0-9]+\.[0-9]+)\/[0-9]+$");
                Match m=r.Match(s);
                if(m.Success)
                    return m.Groups[1].Value;
                return s;
            }
            catch(Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 8192 serves both as the DoSQL default and as the value returned when the query throws.
        /// </summary>
        public int GetPageSize()
        {
            try
            {
                return this.DoSQL(8192, "SELECT MON$PAGE_SIZE FROM MON$DATABASE");
            }
            catch(Exception)
            {
                return 8192;
            }
        }

        /// <summary>
        /// Highest RDB$FORMAT number in RDB$FORMATS, or 0 on failure.
        /// </summary>
        public int GetMetaDataChangeCount()
        {
            try
            {
                return this.DoSQL(0, "SELECT max(RDB$FORMAT) FROM RDB$FORMATS");
            }
            catch(Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Null gives "". Bytes starting with the UTF-8 byte order mark EF BB BF are decoded as
        /// UTF-8 with U+FEFF removed. Anything else is decoded with dConv.enc1252 and then passed
        /// through dConv.DB2Unicode, unless SkipCharmap is set.
        /// </summary>
        public static string DecodeBlobBytes(byte[] b, bool SkipCharmap=false)
        {
            if (b==null)
            {
                return "";
            }
            else if((b.Length>=3) && (b[0]==0xef) && (b[1]==0xbb) && (b[2]==0xbf))
            {
                return Encoding.UTF8.GetString(b).Replace("\xfeff","");
            }
            else
            {
                string s=dConv.enc1252.GetString(b);
                return SkipCharmap ? s : dConv.DB2Unicode(s);
            }
        }

        /// <summary>
        /// A blank id returns "" without a native call; otherwise the bytes from GetBLOBBytes are
        /// decoded with the charmap step applied.
        /// </summary>
        public string GetBLOB(string bId, bool compress)
        {
            if(string.IsNullOrWhiteSpace(bId))
            {
                return "";
            }
            else
            {
                return DecodeBlobBytes(GetBLOBBytes(bId, compress));
            }
        }

        /// <summary>
        /// A blank id returns null. Results shorter than 30 bytes whose ASCII text contains "BLOB"
        /// and ends in three digits are also returned as null instead of as content.
        /// </summary>
        public byte[] GetBLOBBytes(string bId, bool compress)
        {
            if(string.IsNullOrWhiteSpace(bId))
            { 
                return null; 
            }
            else
            {
                byte[] r = FB_bGetBLOBBytes(this.db, bId, compress);
                if(r.Length < 30)
                {
                    string s = Encoding.ASCII.GetString(r);
                    Regex rr = new Regex(@"^.*BLOB.*[0-9][0-9][0-9]$");
                    if(rr.IsMatch(s))
                        return null;
                }
                return r;
            }

        }

        /// <summary>
        /// Two native steps share one buffer on the handle: FB_bLoad reads the BLOB into it and
        /// FB_bSaveToFile writes it out, so the order cannot be swapped.
        /// </summary>
        public void SaveBLOB(string bId, string fName, bool compress)
        {
            FB_bLoad(this.db, bId, compress);
            FB_bSaveToFile(this.db, fName);
        }

        /// <summary>
        /// Null or empty input writes nothing and returns null; otherwise the native call returns
        /// the new BLOB's id as a string.
        /// </summary>
        public string PutBlob(byte[] b, bool compress)
        {
            if( (b==null) || (b.Length==0) )
            {
                return null;
            }
            else
            {
                return FB_bPutBLOB_s(this.db, b, compress);
            }
        }

        /// <summary>
        /// Fills the native buffer from the file, then FB_bSave stores it and returns the new id;
        /// the same buffer is used as in SaveBLOB.
        /// </summary>
        public string LoadBLOB(string fName, bool compress)
        {
            FB_bLoadFromFile(this.db, fName);
            return FB_bSave(this.db, compress);
        }

        /// <summary>
        /// Prefixes the UTF-8 bytes with the byte order mark, so DecodeBlobBytes later takes its
        /// UTF-8 branch and strips the mark again. Null or empty strings return null.
        /// </summary>
        public string PutBlob(string s, bool compress)
        {
            if (string.IsNullOrEmpty(s))
                return null;

            List<byte> l=new List<byte>();
            l.Add(0xef);
            l.Add(0xbb);
            l.Add(0xbf);
            l.AddRange(Encoding.UTF8.GetBytes(s));
            return PutBlob(l.ToArray(), compress);
        }

        /// <summary>
        /// Without a handle this is false, so the native check is only made on a live connection.
        /// </summary>
        public bool IsLocal()
        {
            return (this.db!=IntPtr.Zero) && (FB_dbIsLocal(db)!=0);
        }

        public string HostName()
        {
            return FB_dbHost(this.db);
        }

        public string dbName()
        {
            return FB_dbName(this.db);
        }

        /// <summary>
        /// Lists user tables only: names starting with RDB$, MON$ or SEC$ and views (non-null
        /// RDB$VIEW_BLR) are excluded. ohneReplikation also drops REP$ tables through the {S}
        /// placeholder.
        /// </summary>
        public string[] TabellenNamen(bool ohneReplikation)
        {
            return aDoSQL_s("SELECT RDB$RELATION_NAME FROM RDB$RELATIONS WHERE RDB$RELATION_NAME NOT LIKE 'RDB$%' AND RDB$RELATION_NAME NOT LIKE 'MON$%' AND RDB$RELATION_NAME NOT LIKE 'SEC$%' {S} AND RDB$VIEW_BLR IS NULL ORDER BY RDB$RELATION_NAME", ohneReplikation ? "AND RDB$RELATION_NAME NOT LIKE 'REP$%'" : "");
        }

        /// <summary>
        /// Returns table names ordered so that referenced tables come first, for example to fill or
        /// copy tables in foreign-key order. idx, when given, restricts the list to the names it
        /// contains before sorting.
        /// </summary>
        public string[] TabellenReihenfolge(bool ohneReplikation = false, Utils.Set<string> idx = null)
        {
            Utils.Set<string> fKeys;
            // Each entry is "referenced|referencing": t1 owns the unique key named by
            // RDB$CONST_NAME_UQ, and t2 owns the foreign-key constraint.
            fKeys=new Utils.Set<string>(aDoSQL_s("SELECT Trim(t1.RDB$RELATION_NAME) || '|' || trim(t2.RDB$RELATION_NAME) FROM RDB$RELATION_CONSTRAINTS t1 INNER JOIN RDB$REF_CONSTRAINTS r ON t1.RDB$CONSTRAINT_NAME=r.RDB$CONST_NAME_UQ INNER JOIN RDB$RELATION_CONSTRAINTS t2 ON t2.RDB$CONSTRAINT_NAME=r.RDB$CONSTRAINT_NAME WHERE\tt1.RDB$RELATION_NAME NOT LIKE 'RDB$%' AND \tt2.RDB$RELATION_NAME NOT LIKE 'RDB$%' AND \tt1.RDB$RELATION_NAME NOT LIKE 'MON$%' AND \tt2.RDB$RELATION_NAME NOT LIKE 'MON$%' AND \tt1.RDB$RELATION_NAME NOT LIKE 'SEC$%' AND \tt2.RDB$RELATION_NAME NOT LIKE 'SEC$%' {S}", ohneReplikation ? "AND \tt1.RDB$RELATION_NAME NOT LIKE 'REP$%' AND \tt2.RDB$RELATION_NAME NOT LIKE 'REP$%' ": ""));
            string[] ret=TabellenNamen(ohneReplikation);
            if(idx!=null)
            {
                Console.WriteLine("Tabellen gesamt: {0}", ret.Length);
                ret=Array.FindAll(ret, delegate(string s){
                                      return idx.Contains(s);});
                Console.WriteLine("Tabellen gefüllt: {0}", ret.Length);
            }
            // Stable reorder so a table comes after every table it references: when a later table
            // j is referenced by ret[i], it is swapped forward and the inner scan restarts (j =
            // ret.Length) so the newly placed ret[i] is checked again. With cyclic foreign keys
            // the swaps at one position are capped, so the order within the cycle is arbitrary.
            for (int i=0; i < ret.Length - 1; i++)
            {
                // Example: ret [ORDERS, CUSTOMERS] with fKeys containing "CUSTOMERS|ORDERS". At
                // i=0, j=1 the key matches, so they swap to [CUSTOMERS, ORDERS], tausch becomes 1
                // and j restarts. The check "ORDERS|CUSTOMERS" then fails and the scan ends.
                int tausch=0;
                for (int j=ret.Length - 1; j > i; j--)
                {
                    if (fKeys.Contains(ret[j] + "|" + ret[i]) && tausch < ret.Length - i)
                        {
                        string tmp = ret[i];
                        ret[i] = ret[j];
                        ret[j] = tmp;
                        tausch++;
                        j = ret.Length;
                    }
                }
            }
            return ret;
        }

        public void ReplikationsTabellen()
        {
            FB_ReplikationsTabellen(this.db);
        }

        public void ReplikationsTrigger()
        {
            FB_ReplikationsTrigger(this.db);
        }

        public void ReplikationsdatenLoeschen()
        {
            FB_ReplikationsdatenLoeschen(this.db);
        }

        /// <summary>
        /// Excluded names are sent through dConv.SendArray before the export call, which takes only
        /// the file name; a nonzero native result means success.
        /// </summary>
        public bool ExportReplikation(string fName, params string[] excl)
        {
            dConv.SendArray(excl);
            return ( FB_ExportReplikation(this.db, fName)!=0 );
        }

        public bool ImportReplikation(string fName)
        {
            return ( FB_ImportReplikation(this.db, fName) != 0);
        }

        public void CreateIdTrigger()
        { 
            FB_CreateIdTrigger(db);
        }

        /// <summary>
        /// Raw handle for code that calls native functions directly; it becomes IntPtr.Zero after
        /// Disconnect or DropDB.
        /// </summary>
        public IntPtr GetHandle()
        {
            return db;
        }

        public int current_connection
        {
            get
            {
                return FB_CurrentConnection(this.db);
            }
        }

        public string RootTable(string tName)
        {
            return FB_RootTable(this.db, tName);
        }

        public string RootTable(string tName, string fName)
        {
            return FB_FieldRootTable(this.db, tName, fName);
        }

        public string RootField(string tName, string fName)
        {
            return FB_FieldRootField(this.db, tName, fName);
        }

        public string FeldType(string tName, string fName)
        {
            return FB_FeldType(this.db, tName, fName);
        }

        /// <summary>
        /// GibtFeld, GibtTabelle, IstView and the later Gibt* checks log their result through
        /// Cfg.LogMsg before returning it.
        /// </summary>
        public bool GibtFeld(string tName, string fName)
        {
            bool r=FB_GibtFeld(this.db, tName, fName);
            Cfg.LogMsg("GibtFeld({0},{1}): {2}", tName, fName, r);
            return r;
        }

        public bool FeldAenderbar(string tName, string fName)
        {
            return FB_FeldAenderbar(this.db, tName, fName);
        }

        public string FieldDomain(string tName, string fName)
        {
            return FB_FeldType(this.db, tName, fName);
        }

        /// <summary>
        /// Because of short-circuiting, the view lookup only runs when the table exists and
        /// auchViews is false; a view then counts as not existing.
        /// </summary>
        public bool GibtTabelle(string tName, bool auchViews=true)
        {
            bool ret=FB_GibtTabelle(this.db, tName) && (auchViews || (!FB_IstView(this.db, tName)));
            Cfg.LogMsg("GibtTabelle({0},auchViews={2}): {1}", tName, ret, auchViews);
            return ret;
        }

        public bool IstView(string tName)
        {
            bool ret=FB_IstView(this.db, tName);
            Cfg.LogMsg("IstView({0})={1}", tName, ret);
            return ret;
        }
        
        /// <summary>
        /// The name is upper-cased because the catalog is compared as stored; a missing table
        /// simply counts zero constraints and gives false.
        /// </summary>
        public bool GibtPrimaryKey(string tName)
        {
            bool ret=DoSQL(0, "SELECT COUNT(*) FROM RDB$Relation_Constraints WHERE RDB$Constraint_Type='PRIMARY KEY' AND RDB$Relation_Name{=SQ}", tName.ToUpper())>0;
            Cfg.LogMsg("GibtPrimaryKey({0}): {1}", tName, ret);
            return ret;
        }

        /// <summary>
        /// True when RDB$RELATION_TYPE is 4 or 5. An unknown table returns the default 0 and
        /// therefore false.
        /// </summary>
        public bool IsTempTable(string tName)
        {
            bool ret=DoSQL(0, "SELECT RDB$RELATION_TYPE FROM RDB$RELATIONS WHERE RDB$RELATION_NAME{=SQ}", tName.ToUpper()).In(4,5);
            Cfg.LogMsg("IsTempTable({0}): {1}", tName, ret);
            return ret;
        }
        
        /// <summary>
        /// The statement is prepared once per connection and reused with a new parameter. The name
        /// is upper-cased before the lookup. The same pattern is followed by GibtIndex,
        /// GibtTrigger, GibtFunction, GibtDomain and GibtGenerator.
        /// </summary>
        public bool GibtProcedure(string pName)
        {
            if (stProc==null)
                stProc=CreatePrepared("SELECT COUNT(*) FROM RDB$PROCEDURES WHERE RDB$PROCEDURE_NAME=?", true);
            
            stProc.SetParam(0, pName.ToUpper());
            bool ret=stProc.DoSQL(0)!=0;
            Cfg.LogMsg("GibtProcedure({0}): {1}", pName, ret);
            return ret;
        }
        
        public bool GibtIndex(string iName)
        {
            if (idxProc==null)
                idxProc=CreatePrepared("SELECT COUNT(*) FROM RDB$INDICES WHERE RDB$INDEX_NAME=?", true);
            
            idxProc.SetParam(0, iName.ToUpper());
            bool ret=idxProc.DoSQL(0)!=0;
            Cfg.LogMsg("GibtIndex({0}): {1}", iName, ret);
            return ret;
        }

        public bool GibtTrigger(string tName)
        {
            if (stTrigger==null)
                stTrigger=CreatePrepared("SELECT COUNT(*) FROM RDB$TRIGGERS WHERE RDB$TRIGGER_NAME=?", true);
            
            stTrigger.SetParam(0, tName.ToUpper());
            bool ret=stTrigger.DoSQL(0)!=0;
            Cfg.LogMsg("GibtTrigger({0}): {1}", tName, ret);
            return ret;
        }

        public bool GibtFunction(string functionName)
        {
            if (stFunction==null)
                stFunction=CreatePrepared("SELECT COUNT(*) FROM RDB$FUNCTIONS WHERE RDB$FUNCTION_NAME=?", true);
            
            stFunction.SetParam(0, functionName.ToUpper());
            bool ret=stFunction.DoSQL(0)!=0;
            Cfg.LogMsg("GibtFunction({0}): {1}", functionName, ret);
            return ret;
        }

        public bool GibtDomain(string DomainName)
        {
            if (stDomain==null)
                stDomain=CreatePrepared("SELECT COUNT(*) FROM RDB$FIELDS WHERE RDB$FIELD_NAME=?", true);
            
            stDomain.SetParam(0, DomainName.ToUpper());
            bool ret=stDomain.DoSQL(0)!=0;
            Cfg.LogMsg("GibtDomain({0}): {1}", DomainName, ret);
            return ret;
        }

        public bool GibtGenerator(string GeneratorName)
        {
            if (stGenerator==null)
                stGenerator=CreatePrepared("SELECT COUNT(*) FROM RDB$GENERATORS WHERE RDB$GENERATOR_NAME=?", true);
            
            stGenerator.SetParam(0, GeneratorName.ToUpper());
            bool ret=stGenerator.DoSQL(0)!=0;
            Cfg.LogMsg("GibtGenerator({0}): {1}", GeneratorName, ret);
            return ret;
        }

        /// <summary>
        /// Draws random ids from Tools.RandomInt(1, Int32.MaxValue) until COUNT(*) for that id in
        /// the given table is zero. The table name is inserted as text via {S}, while the id is a
        /// bound parameter. On a table holding almost every value the loop can take many rounds.
        /// </summary>
        public int GetId(string tName)
        {
            int id=0;
            using(PreparedStatement ps=this.CreatePrepared(true, "SELECT COUNT(*) FROM {S} WHERE id=?", tName))
            {
                do
                {
                    id=Tools.RandomInt(1, Int32.MaxValue);
                    ps.SetParam(0, id);
                }while(ps.DoSQL(0)>0);
                ps.Close();
            }
            return id;
        }

        /// <summary>
        /// Drops every trigger whose name starts with REP$, one DROP TRIGGER per row, and closes
        /// the recordset afterwards.
        /// </summary>
        public void ReplikationsTriggerEntfernen()
        {
            Recordset rec=this.OpenRecordset("SELECT RDB$TRIGGER_NAME FROM RDB$TRIGGERS WHERE upper(strleft(RDB$TRIGGER_NAME, 4)) = 'REP$'");
            while(!rec.Eof)
            {
                this.Execute("DROP TRIGGER {S}", rec.GetCol(0));
                rec.MoveNext();
            }
            rec.Close();
        }

        /// <summary>
        /// Sets a USER_SESSION context variable, which stays visible to later SQL on this same
        /// attachment. Wert is turned into a string with Tools.GetString.
        /// </summary>
        public void SetCtx(string Name, object Wert)
        {
            if (stSetCtx==null)
                stSetCtx=CreatePrepared("SELECT RDB$SET_CONTEXT('USER_SESSION',?,?) FROM RDB$DATABASE", true);
            stSetCtx.SetParam(0,Name);
            stSetCtx.SetParam(1, Tools.GetString(Wert));
            Cfg.LogMsg("SetCtx({0},{1})", Name, Wert);
            stSetCtx.DoSQL();
        }
        
        /// <summary>
        /// Reads a USER_SESSION variable set by SetCtx on this connection, with "" passed as the
        /// default.
        /// </summary>
        public string GetCtx(string Name)
        {
            if (stGetCtx == null)
                stGetCtx = CreatePrepared("SELECT RDB$GET_CONTEXT('USER_SESSION',?) FROM RDB$DATABASE", true);
            stGetCtx.SetParam(0, Name);
            return stGetCtx.DoSQL("");
        }

        public bool ReplikationsTriggerVorhanden()
        {
            return DoSQL(0, "SELECT COUNT(*) FROM RDB$TRIGGERS WHERE upper(SubString(RDB$TRIGGER_NAME FROM 1 FOR 4)) = 'REP$'") != 0;
        }

        public void UpdateStatistics()
        {
            this.UpdateStatistics("");
        }

        /// <summary>
        /// A blank name refreshes every index in RDB$INDICES; otherwise only the indices of the
        /// upper-cased table are refreshed. Each gets its own SET STATISTICS INDEX statement.
        /// </summary>
        public void UpdateStatistics(string tName)
        {
            Recordset r;
            if (String.IsNullOrWhiteSpace(tName))
            {
                r = this.OpenRecordset("SELECT RDB$INDEX_NAME FROM RDB$INDICES");
            }
            else
            {
                r = this.OpenRecordset("SELECT RDB$INDEX_NAME FROM RDB$INDICES WHERE RDB$RELATION_NAME{=SQ}", tName.ToUpper());
            }
            while (!r.eof())
            {
                this.Execute("SET STATISTICS INDEX {S}", r.GetCol(0));
                r.MoveNext();
            }
            r.Close();
        }

        /// <summary>
        /// Shared by all instances for the whole process. It stores one entry per host, including
        /// "" when the service manager connection failed, so a host is only queried once.
        /// </summary>
        static readonly Dictionary<string, string> ServerVersionen=new Dictionary<string, string>();

        /// <summary>
        /// On Windows with a local connection, the answer depends only on whether fbclient.dll in
        /// the program directory is smaller than 1,500,000 bytes. Otherwise the cached or freshly
        /// queried server version string must contain "Firebird 1.5".
        /// </summary>
        public bool IsServer15()
        {
            if(Utils.Tools.MSWindows &&
                IsLocal())
            {
                FileInfo fi=new FileInfo(Path.Combine(Utils.Tools.ProgrammVerzeichnis, "fbclient.dll"));
                return fi.Length<1500000;
            }
            else
            {
                string host=HostName();
                string version;
                if(!ServerVersionen.TryGetValue(host, out version))
                {
                    ServiceManager sm=new ServiceManager();
                    if(sm.Connect(host, "SERVICE_USER", "PASSWORD_PLACEHOLDER"))
                    {
                        version=sm.ServerVersion();
                    }
                    else
                    {
                        version="";
                    }
                    ServerVersionen[host]=version;
                }
                return version.Contains("Firebird 1.5");
            }
        }

        #region Defs
        /// <summary>
        /// Turns script lines into statements. With SQLDatei, text after "--" is cut and lines are
        /// joined until one ends in '@'. Spaces are normalised and script-control commands are
        /// dropped. With MacroExpand, ##NAME=VALUE# lines define {NAME} replacements for later
        /// lines.
        /// </summary>
        public static List<string> LoadDefLines(string[] zeilen, bool MacroExpand=true, bool SQLDatei=false)
        {
            List<string> ret=new List<string>();
            Dictionary<string, string> defs=new Dictionary<string, string>();
            // Group 1 is the name, up to the '='; group 2 is the value, up to the next '#'. The
            // name is trimmed later, the value is not.
            Regex defMatch=new Regex(@"##([^=]+)=([^#]+)#");
            string line="";

            List<Tuple<Regex,string>> regexen=new List<Tuple<Regex, string>>();
            // The first pattern collapses every run of spaces to one; the rest remove spaces on
            // either side of , ( ) ; and =.
            regexen.Add(Tuple.Create<Regex,string>(new Regex(@"  *"), " "));
            regexen.Add(Tuple.Create<Regex,string>(new Regex(@"\, +"), ","));
            regexen.Add(Tuple.Create<Regex,string>(new Regex(@" +\,"), ","));
            regexen.Add(Tuple.Create<Regex,string>(new Regex(@"\( +"), "("));
            regexen.Add(Tuple.Create<Regex,string>(new Regex(@" +\("), "("));
            regexen.Add(Tuple.Create<Regex,string>(new Regex(@"\) +"), ")"));
            regexen.Add(Tuple.Create<Regex,string>(new Regex(@" +\)"), ")"));
            regexen.Add(Tuple.Create<Regex,string>(new Regex(@"\; +"), ";"));
            regexen.Add(Tuple.Create<Regex,string>(new Regex(@" +\;"), ";"));
            regexen.Add(Tuple.Create<Regex,string>(new Regex(@"\= +"), "="));
            regexen.Add(Tuple.Create<Regex,string>(new Regex(@" +\="), "="));

            foreach (string z in zeilen)
            {
                string l=z;
                if (SQLDatei)
                {
                    l=l.Vor("--").Trim().Replace("\n", "").Replace("\r", "").Replace("\t", " ");
                    // A trailing '@' ends a statement; a lone "@" ends it without adding text.
                    // Text still pending when the input runs out is not emitted.
                    if(l.EndsWith("@"))
                    {
                        if(l.Length>1)
                        {
                            if(line.Length>0)
                                line+=" ";
                            line+=l.Prefix(l.Length-1);
                        }
                        try
                        {
                            foreach(var r in regexen)
                                if(r.Item1.IsMatch(line))
                                    line=r.Item1.Replace(line, r.Item2);
                        }
                        catch(Exception)
                        {
                        }
                        // Done after the space rules, so a '~' in the script yields a space that
                        // those rules no longer remove, for example next to a comma.
                        line=line.Replace('~', ' ');
                        // These prefix checks are case-sensitive, so only upper-case SET TERM, SET
                        // SQL, SET NAMES, CONNECT, CREATE DATABASE and DROP DATABASE statements
                        // are dropped.
                        if( (line.StartsWith("SET TERM")) ||
                            (line.StartsWith("SET SQL")) ||
                            (line.StartsWith("SET NAMES")) ||
                            (line.StartsWith("CONNECT")) ||
                            (line.StartsWith("CREATE DATABASE")) ||
                            (line.StartsWith("DROP DATABASE")) )
                        {
                            line="";
                            continue;
                        }
                    }
                    else
                    {
                        if(line.Length>0)
                            line+=" ";
                        line+=l;
                        continue; // ende der Zeile
                    }
                }
                else
                {
                    line=l;
                }
                if(!String.IsNullOrWhiteSpace(line))
                {
                    // Any statement containing this text, in any letter case, is discarded.
                    if(line.ToLower().Contains("declare external function trim"))
                    { // Patch
                        line="";
                        continue;
                    }
                }
                if(!String.IsNullOrWhiteSpace(line))
                {
                    if(MacroExpand)
                    {
                        Match result=defMatch.Match(line);
                        // Example: "##T=KUNDEN#" stores {T} → "KUNDEN" and is not emitted, and a
                        // later "SELECT * FROM {T}" becomes "SELECT * FROM KUNDEN". Definitions
                        // only affect lines that come after them.
                        if(result.Success &&
                            !String.IsNullOrWhiteSpace(result.Groups[1].Value) &&
                            !String.IsNullOrWhiteSpace(result.Groups[2].Value))
                        {
                            defs["{"+result.Groups[1].Value.Trim()+"}"]=result.Groups[2].Value;
                        }
                        else
                        {
                            foreach(string d in defs.Keys)
                                line=line.Replace(d, defs[d]);
                            ret.Add(line);
                        }
                    }
                    else
                    {
                        ret.Add(line);
                    }
                }
                line="";
            }
            return ret;
        }

        /// <summary>
        /// Leaves the SQL unchanged when IsFB25 is true; otherwise native code may rewrite it.
        /// </summary>
        public string PatchFB5(string sql)
        {
            if(IsFB25)
                return sql;
            return FB_PatchFB5(this.db, sql);
        }

        /// <summary>
        /// Runs the statements from LoadDefLines in one transaction. tabellen gates ordinary
        /// statements, and zusätze gates triggers, indices, ALTER TABLE and UPDATE OR INSERT. Each
        /// executed statement is committed with Commit(true). The UPDATE OR INSERT statements are
        /// deferred until after CreateIdTrigger.
        /// </summary>
        public void LoadDefs(string[] zeilen, string DBVersionString, bool tabellen=true, bool zusätze=true)
        {
            BeginTrans();
            try
            {
                List<string> lines=Datenbank.LoadDefLines(zeilen);
                List<string> triggers=new List<string>();
                foreach(string line in lines)
                {
                    string PatchedLine=this.PatchFB5(line);
                    bool doit=false;
                    if( PatchedLine.StartsWith("CREATE TRIGGER", StringComparison.OrdinalIgnoreCase) ||
                        PatchedLine.StartsWith("CREATE INDEX", StringComparison.OrdinalIgnoreCase) ||
                        PatchedLine.StartsWith("ALTER TABLE", StringComparison.OrdinalIgnoreCase) ||
                        PatchedLine.StartsWith("UPDATE OR INSERT INTO", StringComparison.OrdinalIgnoreCase))
                    {
                        doit=zusätze;
                    }
                    else
                    {
                        doit=tabellen;
                    }
                    if(doit)
                    {
                        if(PatchedLine.StartsWith("UPDATE OR INSERT INTO", StringComparison.OrdinalIgnoreCase))
                        {
                            triggers.Add(PatchedLine);
                        }
                        else
                        {
                            this.Execute(PatchedLine);
                            this.Commit(true);
                        }
                    }
                }
                // Deferred data statements run after the id triggers exist, followed by writing
                // DBVersionString when it is not blank.
                if(zusätze)
                {
                    this.CreateIdTrigger();
                    this.Commit(true);
                    foreach(string t in triggers)
                    {
                        this.Execute(t);
                    }
                    if(!String.IsNullOrWhiteSpace(DBVersionString))
                        this.Execute("UPDATE OR INSERT INTO TorbetroEnvironment (Name,Wert) VALUES ('HERAVERSION',{SQ}) Matching(Name)", DBVersionString);
                }
            }
            finally
            {
                // Commit(false) runs even when a statement throws, so work done before the error
                // is committed. ReloadMetaData and UpdateStatistics below are skipped in that case
                // because the exception propagates.
                this.Commit(false);
            }
            this.ReloadMetaData();
            this.UpdateStatistics("");
        }
        #endregion

        #region SQL-Funktionen
        /// <summary>
        /// Static helpers that build SQL fragments with dConv.PrintF for embedding in WHERE
        /// clauses.
        /// </summary>
        public static class SqlBefehle
        {
            #region ZeitraumBefehle
            /// <summary>
            /// Produces " (f &gt;= von AND f &lt;= bis) ". A null bound is replaced by
            /// DateTime.MinValue or MaxValue, so an open end still gives a valid comparison.
            /// </summary>
            public static string DatumLiegtInZeitraum(string feldDatum, DateTime? zeitraumVon, DateTime? zeitraumBis)
            {
                return dConv.PrintF(" ({S} >= {D} AND {S} <= {D}) ", feldDatum, zeitraumVon ?? DateTime.MinValue, feldDatum, zeitraumBis ?? DateTime.MaxValue);
            }

            /// <summary>
            /// With komplett, both the start and the end field must lie in the range (AND);
            /// otherwise either one is enough (OR). The result is wrapped in one extra pair of
            /// parentheses.
            /// </summary>
            public static string DatumZeitbereichLiegtInZeitraum(string feldZeitbereichVon, string feldZeitbereichBis, DateTime? zeitraumVon, DateTime? zeitraumBis, bool komplett = false)
            {
                string ret = " ("+DatumLiegtInZeitraum(feldZeitbereichVon, zeitraumVon, zeitraumBis);
                ret += (komplett) ? " AND " : " OR ";
                ret += $"{DatumLiegtInZeitraum(feldZeitbereichBis, zeitraumVon, zeitraumBis)}) ";

                return ret;
            }
            #endregion
        }
        #endregion
    }
}
