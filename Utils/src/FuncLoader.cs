using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Utils
{
	/// <summary>
	/// Lädt native Bibliotheken und ihre Funktionen zur Laufzeit (dlopen/dlsym).
	/// </summary>
	public static class FuncLoader
	{
		private const int RTLD_NOW = 2;
		private const int RTLD_GLOBAL = 0x100;

		[DllImport("libdl.so.2")]
		private static extern IntPtr dlopen(string fileName, int flags);

		[DllImport("libdl.so.2")]
		private static extern IntPtr dlsym(IntPtr handle, string name);

		/// <summary>Lädt die Bibliothek über den Suchpfad des Systems, sonst aus dem Verzeichnis dieser Assembly.</summary>
		public static IntPtr LoadLibrary(string libName)
		{
			IntPtr h = dlopen(libName, RTLD_NOW | RTLD_GLOBAL);
			if (h == IntPtr.Zero && !Path.IsPathRooted(libName))
				h = dlopen(Path.Combine(Path.GetDirectoryName(typeof(FuncLoader).Assembly.Location), libName), RTLD_NOW | RTLD_GLOBAL);
			return h;
		}

		public static IntPtr GetProcAddress(IntPtr library, string function)
		{
			return dlsym(library, function);
		}

		public static T LoadFunction<T>(IntPtr procAddress)
		{
			if (procAddress == IntPtr.Zero) return default(T);
			return Marshal.GetDelegateForFunctionPointer<T>(procAddress);
		}
	}
}
