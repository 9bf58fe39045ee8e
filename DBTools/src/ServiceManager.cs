/*
 * Asks a Firebird server for its version through the service manager of the client library.
 * Connect builds a service parameter block with user and password, attaches to "host:service_mgr"
 * and keeps the handle. ServerVersion queries once and then detaches, so each query needs a fresh
 * Connect.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DBTools {
    /// <summary>
    /// Zugang zum Service-Manager eines Firebird-Servers über die Service-Schnittstelle der
    /// Client-Bibliothek (fbclient).
    /// </summary>
    public class ServiceManager {
        [DllImport("fbclient")]
        private static extern IntPtr isc_service_attach(IntPtr[] status, short nameLen, string name, ref uint handle, short spbLen, byte[] spb);
        [DllImport("fbclient")]
        private static extern IntPtr isc_service_query(IntPtr[] status, ref uint handle, IntPtr reserved, short sendLen, byte[] send, short reqLen, byte[] req, short bufLen, byte[] buf);
        [DllImport("fbclient")]
        private static extern IntPtr isc_service_detach(IntPtr[] status, ref uint handle);

        private uint handle;

        public bool Connect(string aHost, string aUser, string aPasswort) {
            var spb = new System.Collections.Generic.List<byte> { 2, 2 }; // isc_spb_version, isc_spb_current_version
            // Each credential follows as a tag byte, a length byte, then its UTF-8 bytes.
            foreach (var (tag, wert) in new[] { ((byte)28, aUser), ((byte)29, aPasswort) }) { // isc_spb_user_name, isc_spb_password
                var b = Encoding.UTF8.GetBytes(wert);
                spb.Add(tag);
                spb.Add((byte)b.Length);
                spb.AddRange(b);
            }
            var status = new IntPtr[20];
            string name = aHost + ":service_mgr";
            handle = 0;
            isc_service_attach(status, (short)name.Length, name, ref handle, (short)spb.Count, spb.ToArray());
            // Success means no error code in the second status-vector entry and a nonzero handle.
            return status[1] == IntPtr.Zero && handle != 0;
        }

        /// <summary>Die Versionsangabe des Servers, z.B. "LI-V3.0.11.33637 Firebird 3.0".</summary>
        public string ServerVersion() {
            var status = new IntPtr[20];
            var buf = new byte[512];
            isc_service_query(status, ref handle, IntPtr.Zero, 0, null, 1, new byte[] { 55 }, (short)buf.Length, buf); // isc_info_svc_server_version
            // The service is detached right after the query, whatever the query's outcome.
            isc_service_detach(new IntPtr[20], ref handle);
            // The reply must start with the requested item tag; any other start, or an error,
            // gives an empty string.
            if (status[1] != IntPtr.Zero || buf[0] != 55) return "";
            // A two-byte little-endian length follows the tag: bytes 0x1A, 0x00 give 26
            // characters' worth of bytes, read from index 3.
            int len = buf[1] | (buf[2] << 8);
            return Encoding.UTF8.GetString(buf, 3, len);
        }
    }
}
