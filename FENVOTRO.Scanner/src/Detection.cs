/*
 * Chooses a camera driver interface by querying WMI with a scope and query read from embedded
 * resources. A device matches when its class GUID equals _videoManfacturerGUID and one property
 * contains an embedded substring. A second property's value then picks Windows or Logitech.
 */
using System;
using System.Management;
using FENVOTRO.Util;

namespace FENVOTRO.Scanner
{
	public enum CameraDriver
	{
		Logitech, Windows, Unknown
	}

	public static class UsbDriverDetection
	{
		#region Private Fields

		/// <summary>
		/// Parsed once when the type initializes, so a resource string that is not a valid GUID
		/// makes the type initializer throw.
		/// </summary>
		private static readonly Guid _videoManfacturerGUID = new Guid(EmbeddedResources.GetString(-1531160211));

		#endregion Private Fields

		#region Public Methods

		/// <summary>
		/// Determine which driver interface will be used by the camera driver.
		/// </summary>
		/// <returns>An enumeration describing what driver will be used.</returns>
		public static CameraDriver Driver()
		{
			// Stays Unknown when no device matches or the query returns nothing.
			CameraDriver driver = CameraDriver.Unknown;
			// The searcher, its results and each device are disposed however the search ends.
			using ManagementObjectSearcher searcher = new ManagementObjectSearcher(EmbeddedResources.GetString(-1531160264), EmbeddedResources.GetString(-1531160278));
			using ManagementObjectCollection devices = searcher.Get();
			foreach (ManagementObject item in devices)
			{
				using ManagementObject device = item;
				if (device[EmbeddedResources.GetString(-1531160306)] == null)
				{
					continue;
				}
				if (device[EmbeddedResources.GetString(-1531160066)] != null && device[EmbeddedResources.GetString(-1531160083)] != null)
				{
					Guid.TryParse(device[EmbeddedResources.GetString(-1531160306)].ToString(), out Guid classGuid);
					if (classGuid.Equals(_videoManfacturerGUID) && device[EmbeddedResources.GetString(-1531160066)].ToString().Contains(EmbeddedResources.GetString(-1531160101)))
					{
						// The property object is compared to a string, so this holds only when the
						// property is itself a string with that value.
						if (device[EmbeddedResources.GetString(-1531160083)].Equals(EmbeddedResources.GetString(-1531160137)))
						{
							driver = CameraDriver.Windows;
							// The first matching device decides the result, and later devices are
							// not examined.
							break;
						}
						if (device[EmbeddedResources.GetString(-1531160083)].Equals(EmbeddedResources.GetString(-1531160154)) || device[EmbeddedResources.GetString(-1531160083)].Equals(EmbeddedResources.GetString(-1531160172)))
						{
							driver = CameraDriver.Logitech;
							break;
						}
					}
				}
			}
			return driver;
		}

		#endregion Public Methods
	}
}
