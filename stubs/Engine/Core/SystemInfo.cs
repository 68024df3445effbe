// Stand-in for UnityEngine.SystemInfo (headless: what .NET tells of this machine; no graphics device; see README).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string operatingSystem => RuntimeInformation.OSDescription;
		public static string deviceUniqueIdentifier => Environment.MachineName;
		public static string graphicsDeviceName => "Null Device";
		public static string graphicsDeviceVendor => "";
		public static int graphicsMemorySize => 0;
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
		public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
		/// <summary>
		/// Fixed at 0, whereas Unity reports the processor's frequency in MHz.
		/// </summary>
		public static int processorFrequency => 0;
		public static int processorCount => Environment.ProcessorCount;
	}
}
