using DirectShowLib;

namespace FENVOTRO.Scanner
{
	/// <summary>
	/// A value type, so a copy handed out by a driver holds the values as read and does not track
	/// later camera changes.
	/// </summary>
	public struct SettingRange
	{
		/// <summary>
		/// Gets or sets the minimum value of the setting (inclusive).
		/// </summary>
		public int Min { get; set; }

		/// <summary>
		/// Gets or sets the maximum value of the setting (inclusive).
		/// </summary>
		public int Max { get; set; }

		/// <summary>
		/// Gets or sets the smallest amount that this setting can be changed
		/// from one valid value to the next.
		/// </summary>
		public int Step { get; set; }

		/// <summary>
		/// Gets or sets the least intrusive value of this setting.
		/// </summary>
		public int Default { get; set; }

		/// <summary>
		/// Gets or sets the current value of this setting, as known when the SettingRange instance was
		/// instantiated by a setting driver.
		/// </summary>
		public int Current { get; set; }

		/// <summary>
		/// Gets or sets the camera control flag.
		/// </summary>
		/// <value>The camera control flag.</value>
		public CameraControlFlags? CameraControlFlag { get; set; }

		/// <summary>
		/// Gets or sets the video proc amp flag.
		/// </summary>
		/// <value>The video proc amp flag.</value>
		public VideoProcAmpFlags? VideoProcAmpFlag { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="SettingRange"/> is supported.
		/// </summary>
		/// <value><c>true</c> if supported; otherwise, <c>false</c>.</value>
		public bool Supported { get; set; }
	}
}
