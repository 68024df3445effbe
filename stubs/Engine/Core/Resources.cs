// Stand-in for UnityEngine.Resources and TextAsset (headless: files under Headless.resourcesPath; art is a blank placeholder; see README).
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		// The file at the path, or one that adds an extension to it (Unity leaves extensions out); null if there is none.
		public static T Load<T>(string path) where T : Object
		{
			string file = Path.Combine(Headless.resourcesPath, path), folder = Path.GetDirectoryName(file);
			if (!File.Exists(file))
				file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(file) + ".*").FirstOrDefault() : null;
			if (file == null)
				return null;
			var asset = typeof(T) == typeof(TextAsset) ? new TextAsset(File.ReadAllBytes(file)) : (Object)Activator.CreateInstance(typeof(T));
			asset.name = Path.GetFileNameWithoutExtension(file);
			return (T)asset;
		}

		public static void UnloadAsset(Object assetToUnload) { }

		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }

		internal TextAsset(byte[] bytes) => this.bytes = bytes;

		public byte[] bytes { get; }
		public string text => Encoding.UTF8.GetString(bytes);
	}
}
