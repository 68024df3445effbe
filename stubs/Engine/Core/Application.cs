// Stand-in for UnityEngine.Application (headless: a Linux player; quitting and opening addresses are left to the launcher; see README).
using System.Net.NetworkInformation;

namespace UnityEngine
{
	public static class Application
	{
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static string persistentDataPath => Headless.dataPath;
		// The game's own folder and the link it was started from: set by the launcher.
		public static string dataPath { get; set; } = System.AppContext.BaseDirectory;
		public static string absoluteURL { get; set; } = string.Empty;
		public static NetworkReachability internetReachability =>
			NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
		// No build integrity check can be made headless: it is never passed.
		public static bool genuine => false;
		public static bool genuineCheckAvailable => false;
		public static int targetFrameRate { get; set; } = -1;

		public static void OpenURL(string url) => Headless.screen.WriteLine("[OpenURL] " + url);
		public static void Quit() => Headless.quitRequested = true;
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17,
		WSAPlayerX86 = 18,
		WSAPlayerX64 = 19,
		WSAPlayerARM = 20,
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaLocalAreaNetwork = 2,
	}
}
