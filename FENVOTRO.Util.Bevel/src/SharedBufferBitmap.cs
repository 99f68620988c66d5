/*
 * Exposes a set of bitmaps to native code as an array of pixel pointers and keeps every bitmap
 * locked from Load until Release.
 */
using FENVOTRO.Util.Primitives;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace FENVOTRO.Util.Bevel
{
	public class SharedBufferBitmap : SharedBuffer<Bitmap, IntPtr>
	{
		private Bitmap[] bmps;
		private BitmapData[] bmpData;

		#region SharedBuffer's abstract method implementation

		public void Load(Bitmap[] images)
		{
			// One rectangle taken from the first image is used for all images, so the array must
			// not be empty and each image must be at least as large as the first.
			Rectangle rect = new Rectangle(0, 0, images[0].Width, images[0].Height);

			int nbImages = images.Length;
			bmps = images;

			bmpData = new BitmapData[nbImages];

			for (int i = 0; i < nbImages; i++)
			{
				bmpData[i] = images[i].LockBits(rect, ImageLockMode.ReadOnly, images[i].PixelFormat);
			}

			_data = new IntPtr[nbImages];
			for (int i = 0; i < nbImages; i++)
			{
				_data[i] = bmpData[i].Scan0;
			}

			Count = images.Length;

			// Once done, copy data to unmanaged memory
			CopyToMarshalled();
		}

		public override void Release()
		{
			
			// Release relies on Load having stored the bitmaps and their lock data.
			for (int i = 0; i < bmps.Length; i++)
			{
				bmps[i].UnlockBits(bmpData[i]);
			}
			base.Release();
		}
		#endregion
	}
}
