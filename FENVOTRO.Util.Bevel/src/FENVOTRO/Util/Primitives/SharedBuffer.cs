using System;
using System.Runtime.InteropServices;

namespace FENVOTRO.Util.Primitives
{
	/// <summary>
	/// Items of type T packed as elements of type U in managed memory (_data), then copied to
	/// unmanaged memory (Handle) for native calls. Release frees the unmanaged copy.
	/// </summary>
	public abstract class SharedBuffer<T, U> where U : struct
	{
		protected U[] _data;

		public int Count { get; protected set; }

		public IntPtr Handle { get; private set; } = IntPtr.Zero;

		/// <summary>
		/// Copies _data to a new unmanaged block, freeing any previous one.
		/// </summary>
		protected unsafe void CopyToMarshalled()
		{
			FreeHandle();
			long bytes = (long)_data.Length * Marshal.SizeOf(typeof(U));
			Handle = Marshal.AllocHGlobal((IntPtr)Math.Max(bytes, 1));
			GCHandle pinned = GCHandle.Alloc(_data, GCHandleType.Pinned);
			try
			{
				Buffer.MemoryCopy(pinned.AddrOfPinnedObject().ToPointer(), Handle.ToPointer(), bytes, bytes);
			}
			finally
			{
				pinned.Free();
			}
		}

		/// <summary>
		/// Allocates count zeroed elements, for native code to fill.
		/// </summary>
		protected void AllocateInternal(int count)
		{
			_data = new U[count];
			Count = count;
			CopyToMarshalled();
		}

		public virtual void Allocate(int count)
		{
			AllocateInternal(count);
		}

		public virtual void Release()
		{
			FreeHandle();
			_data = null;
			Count = 0;
		}

		private void FreeHandle()
		{
			if (Handle != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(Handle);
				Handle = IntPtr.Zero;
			}
		}
	}
}
