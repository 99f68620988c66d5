using FENVOTRO.Util.Primitives;
using System;

namespace FENVOTRO.Util.Bevel
{
	/// <summary>
	/// A block of native handles, allocated for native code to fill.
	/// </summary>
	public class SharedBufferIntPtr : SharedBuffer<IntPtr, IntPtr>
	{
	}
}
