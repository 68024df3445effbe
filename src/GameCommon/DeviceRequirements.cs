/*
 * Holds minimum screen, memory, CPU and OS-version thresholds for a device and checks the running
 * device against them. Check returns false at the first threshold the device falls short of. A
 * threshold of zero turns its test off. The memory, CPU and OS tests also pass when the device
 * reports zero. OS versions use the same packed integer form as the constants.
 */
using System.Text.RegularExpressions;
using UnityEngine;

namespace GameCommon {

	[System.Serializable]
	public class DeviceRequirements {
		public const int WINDOWS_XP = 50100;
		public const int WINDOWS_VISTA = 60000;
		public const int WINDOWS_7 = 60100;
		public const int WINDOWS_8P1 = 60300;
		public const int WINDOWS_10 = 100000;

		public const int ANDROID_JELLYBEAN = 40100;	// Android 4.1
		public const int ANDROID_KITKAT = 40400;		// Android 4.4
		public const int ANDROID_LOLLIPOP = 50000;		// Android 5.0
		public const int ANDROID_MARSHMALLOW = 60000;	// Android 6.0
		public const int ANDROID_NOUGAT = 70000;		// Android 7.0
		public const int ANDROID_OREO = 80000;			// Android 8.0

		public const int OSX_MOUNTAIN_LION = 100800;
		public const int OSX_MAVERICKS = 100900;
		public const int OSX_YOSEMITE = 101000;
		public const int OSX_EL_CAPITAN = 101100;
		public const int OSX_SIERRA = 101200;
		public const int OSX_HIGH_SIERRA = 101300;
		
		// https://docs.unity3d.com/Manual/class-PlayerSettingsAndroid.html (see minimum API level)
		// https://support.apple.com/en-gb/HT201472 (for iOS versions)

		public int minScreenWidth;
		public int minScreenHeight;
		public float minSysRamGb;
		public float minGfxRamGb;
		public float minCpuSpeedGhz;
		/// <summary>
		/// Packed as major*10000 + minor*100 + patch, so Android 8.0 is 80000 and OS X 10.13 is
		/// 101300.
		/// </summary>
		public int minOsVerAaBbCc;		// This is #.##.# as int value

		public bool Check() {
			// Width is compared with the longer side and height with the shorter, so a 1080x1920
			// portrait screen passes a 1920x1080 minimum.
			int longerScreenDim = Mathf.Max(Screen.width, Screen.height);
			if (minScreenWidth > 0 && longerScreenDim < minScreenWidth)
				return false;

			int shorterScreenDim = Mathf.Min(Screen.width, Screen.height);
			if (minScreenHeight > 0 && shorterScreenDim < minScreenHeight)
				return false;

			// Memory is reported in megabytes, so 4096 becomes 4.0 GB; CPU frequency below is in
			// megahertz, so 2400 becomes 2.4 GHz.
			float ramGb = SystemInfo.systemMemorySize / 1024f;
			if (minSysRamGb > 0f && ramGb > 0f && ramGb < minSysRamGb)
				return false;

			float vramGb = SystemInfo.graphicsMemorySize / 1024f;
			if (minGfxRamGb > 0f && vramGb > 0f && vramGb < minGfxRamGb)
				return false;

			float cpuGhz = SystemInfo.processorFrequency / 1000f;
			if (minCpuSpeedGhz > 0f && cpuGhz > 0f && cpuGhz < minCpuSpeedGhz)
				return false;

			int osVerAaBbCc = OsVersionInt();
			if (minOsVerAaBbCc > 0 && osVerAaBbCc > 0 && osVerAaBbCc < minOsVerAaBbCc)
				return false;

			return true;
		}

		private int OsVersionInt() {
			int result = 0;
			int deepestLevel = 0;
			// Keeps the dotted number with the most parts, or the first one on a tie, and weights
			// its parts by 10000, 100 and 1. "Android OS 8.1.0" gives 80100, and no match gives 0.
			foreach (Match m in Regex.Matches(SystemInfo.operatingSystem, @"\b\d+(\.\d{1,2}){1,2}\b")) {
				var split = m.Value.Split('.');
				if (split.Length <= deepestLevel)
					continue;
				deepestLevel = split.Length;
				result = 0;
				for (int i = 0; i < split.Length; i++)
					result += int.Parse(split[i]) * (int)Mathf.Pow(100f, 2f - i);
			}
			return result;
		}
	}
}
