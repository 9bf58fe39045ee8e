using System;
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

		public static IntPtr LoadLibrary(string libName)
		{
			return dlopen(libName, RTLD_NOW | RTLD_GLOBAL);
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
