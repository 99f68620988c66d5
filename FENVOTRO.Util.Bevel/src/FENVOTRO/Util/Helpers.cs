using System;
using System.Runtime.InteropServices;

namespace FENVOTRO.Util
{
	public static class ArrayHelpers
	{
		public static bool HasElements<T>(T[] array)
		{
			return array != null && array.Length > 0;
		}
	}

	public static class Memory
	{
		/// <summary>
		/// The C library's memcpy (Mono maps msvcrt.dll to libc off Windows).
		/// </summary>
		[DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
		public static extern IntPtr memcpy(IntPtr dest, IntPtr src, UIntPtr count);
	}

	/// <summary>
	/// The program's hidden strings: each id gives a placeholder that names it.
	/// </summary>
	public static class EmbeddedResources
	{
		public static string GetString(int id)
		{
			return "#" + id;
		}
	}
}
