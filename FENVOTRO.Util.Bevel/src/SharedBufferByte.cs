/*
 * A shared buffer of raw bytes whose Allocate reserves exactly one element per requested count.
 */
using FENVOTRO.Util.Primitives;

namespace FENVOTRO.Util.Bevel
{
	public class SharedBufferByte : SharedBuffer<byte, byte>
	{
		#region SharedBuffer's abstract method implementation

		public override void Allocate(int count)
		{
			AllocateInternal(count);
		}
		#endregion
	}
}
