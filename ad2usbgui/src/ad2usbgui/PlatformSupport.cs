using System;
using System.IO;

namespace ad2usbgui
{
	public enum PlatformType
	{
		Windows,
		Linux,
		Mac
	}

	public static class PlatformSupport
	{
		/// <summary>
		/// Mono reports a Mac as Unix, so a Mac is told apart by its system folders.
		/// </summary>
		public static PlatformType Platform
		{
			get
			{
				if (Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Platform != PlatformID.MacOSX)
				{
					return PlatformType.Windows;
				}
				if (Directory.Exists("/System/Library/CoreServices") && Directory.Exists("/Applications"))
				{
					return PlatformType.Mac;
				}
				return PlatformType.Linux;
			}
		}
	}
}
