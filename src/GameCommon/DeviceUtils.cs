using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Common;
using Debug = UnityEngine.Debug;


namespace GameCommon {
	public static class DeviceUtils {

		public enum Platform {
			Android,
			IOs,
			OsX,
			Windows,
			Linux,
			WebGl,
			Unknown,
		}

		private static string KEY_PLATFORM = "platform";
		private static string KEY_SUBPLATFORM = "subplatform";
		private static string KEY_SCREEN_RES = "screen_resolution";
		private static string KEY_FULLSCREEN = "fullscreen";
		private static string KEY_WINDOW_SIZE = "window_size";
		private static string KEY_VERSION = "version";
		private static string KEY_SYSTEM_VERSION = "systemVersion";
		private static string KEY_OS = "operating_system";
		private static string KEY_IS_GENUINE = "is_genuine";
		private static string KEY_IS_HIGH_RESOLUTION_TIMER = "is_high_resolution_timer";
		private static string KEY_TIMER_FREQUENCY = "timer_frequency";
		private static string KEY_AN_BRAND = "brand";
		private static string KEY_AN_MODEL = "model";
		private static string KEY_AN_MANUFACTURER = "manufacturer";
		private static string KEY_AN_PRODUCT = "product";
		private static string KEY_AN_SERIAL = "serial";
		private static string KEY_IOS_UUID = "uuid";
		private static string KEY_IOS_MODEL = "model";
		private static string KEY_IOS_GENERATION = "generation";
		private static string KEY_IOS_SYSTEM_NAME = "systemName";
		private static string KEY_GRAPHICS_DEVICE_NAME = "graphics_device";
		private static string KEY_GRAPHICS_DEVICE_VENDOR = "graphics_vendor";
		private static string KEY_GRAPHICS_MEMORY_SIZE = "graphics_memory_size";
		private static string KEY_SYSTEM_MEMORY_SIZE = "system_memory_size";
		private static string KEY_NUM_PROCESSORS = "num_processors";
		private static string KEY_PROCESSOR_TYPE = "processor_vendor";
		private static string KEY_PROCESSOR_SPEED = "processor_speed";

		private static string[] IOS_MODELS = { "iPad", "iPod", "iPhone" } ;
		private static string IOS_MODEL_UNKNOWN = "unknown";
		private static string IOS_SYSTEM_NAME = "iPhone OS";

		public static UserDevice CurrentUserDevice() {
			return IsDesktopOS() ? UserDevice.WebDesktop : UserDevice.WebMobile;
		}

		private static Dictionary<RuntimePlatform, Platform> PLAYER_PLATFORMS = new Dictionary<RuntimePlatform, Platform>() {
			{ RuntimePlatform.Android, Platform.Android },
			{ RuntimePlatform.IPhonePlayer, Platform.IOs },
			{ RuntimePlatform.OSXEditor, Platform.OsX },
			{ RuntimePlatform.OSXPlayer, Platform.OsX },
			{ RuntimePlatform.LinuxPlayer, Platform.Linux },
			{ RuntimePlatform.LinuxEditor, Platform.Linux },
			{ RuntimePlatform.WebGLPlayer, Platform.WebGl },
			{ RuntimePlatform.WindowsEditor, Platform.Windows },
			{ RuntimePlatform.WindowsPlayer, Platform.Windows },
			{ RuntimePlatform.WSAPlayerARM, Platform.Windows },
			{ RuntimePlatform.WSAPlayerX64, Platform.Windows },
			{ RuntimePlatform.WSAPlayerX86, Platform.Windows }
		};

		public static Dictionary<string, string> GetDeviceInfo(string applicationVersion) {
			var resultDict = new Dictionary<string, string>();

			var platform = GetPlatform();

			resultDict[KEY_VERSION] = applicationVersion;
			resultDict[KEY_IS_GENUINE] = Application.genuineCheckAvailable ? Application.genuine.ToString() : string.Empty;
			resultDict[KEY_PLATFORM] = platform.ToString().ToLower();
			resultDict[KEY_SUBPLATFORM] = Application.platform.ToString();
			resultDict[KEY_OS] = SystemInfo.operatingSystem;

			resultDict[KEY_SCREEN_RES] = string.Format("{0}x{1}", Screen.currentResolution.width, Screen.currentResolution.height);
			resultDict[KEY_FULLSCREEN] = Screen.fullScreen.ToString();
			resultDict[KEY_WINDOW_SIZE] = string.Format("{0}x{1}", Screen.width, Screen.height);

			resultDict[KEY_IS_HIGH_RESOLUTION_TIMER] = Stopwatch.IsHighResolution.ToString();
			resultDict[KEY_TIMER_FREQUENCY] = Stopwatch.Frequency.ToString();

			resultDict[KEY_GRAPHICS_DEVICE_NAME] = SystemInfo.graphicsDeviceName;
			resultDict[KEY_GRAPHICS_DEVICE_VENDOR] = SystemInfo.graphicsDeviceVendor;
			resultDict[KEY_GRAPHICS_MEMORY_SIZE] = BlankIfZero(SystemInfo.graphicsMemorySize);
			resultDict[KEY_SYSTEM_MEMORY_SIZE] = BlankIfZero(SystemInfo.systemMemorySize);

			resultDict[KEY_PROCESSOR_TYPE] = SystemInfo.processorType;
			resultDict[KEY_PROCESSOR_SPEED] = BlankIfZero(SystemInfo.processorFrequency);
			resultDict[KEY_NUM_PROCESSORS] = BlankIfZero(SystemInfo.processorCount);

			if (platform == Platform.Android) {
				AddAndroidInfo(resultDict);
			}
			else if (platform == Platform.IOs) {
				AddIosInfo(resultDict);
			}

			return resultDict;
		}

		public static string GetDeviceUniqueId() {
			var deviceInfo = GetDeviceInfo(string.Empty);

			if (deviceInfo.ContainsKey(KEY_AN_SERIAL)) {
				return deviceInfo[KEY_AN_SERIAL];
			}
			else if (deviceInfo.ContainsKey(KEY_IOS_UUID)) {
				return deviceInfo[KEY_IOS_UUID];
			}

			return SystemInfo.deviceUniqueIdentifier;
		}

		public static string GetDataDirectory(string subdirName = null) {
			var path = Application.platform.ToString().EndsWith("Editor") ? "editor_data_directory" : Application.persistentDataPath;
			if (!Directory.Exists(path)) {
				Directory.CreateDirectory(path);
			}

			if (subdirName != null) {
				path = Path.Combine(path, subdirName);
				if (!Directory.Exists(path)) {
					Directory.CreateDirectory(path);
				}
			}
			return path;
		}

		public static bool IsDataDirectoryWritable() {
			try {
				string dir = Application.persistentDataPath;
				if ( dir == "" ) {
					return false;
				}
				string tmp = Path.Combine(dir, Path.GetRandomFileName());		// a new name, so that nothing there is deleted
				Directory.CreateDirectory(tmp);
				Directory.Delete(tmp); 
			} catch (UnauthorizedAccessException){
				return false;
			}
			return true;
		}

		public static bool MeetsMinSpecs(IDictionary<Platform, DeviceRequirements> platformRequirements) {
			var platform = GetPlatform();
			if (platformRequirements.ContainsKey(platform)) {
				return platformRequirements[platform].Check();
			}
			return true;
		}

		public static bool IsDesktopOS() {
			#if Mobile
			return false;
			#else
            return true;
			#endif
		}

		public static void ApplyStandardSettings() {
			Application.targetFrameRate = 60;
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}

		private static void AddAndroidInfo(Dictionary<string, string> toThis) {

		}

		private static void AddIosInfo(Dictionary<string, string> toThis) {

		}

		private static Platform GetPlatform() {
			return PLAYER_PLATFORMS.ContainsKey(Application.platform) ? PLAYER_PLATFORMS[Application.platform] : Platform.Unknown;
		}

		private static string BlankIfZero(int value) {
			return value != 0 ? value.ToString() : string.Empty;
		}
	}
}
