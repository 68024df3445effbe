// Stand-in for UnityEngine.SceneManagement (headless: a scene is what the builder registered under its name builds; see README).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Only Single exists here; Unity also has Additive.
	/// </summary>
	public enum LoadSceneMode { Single }

	public struct Scene
	{
		internal readonly int handle;

		internal Scene(int handle, string name)
		{
			this.handle = handle;
			this.name = name;
		}

		public string name { get; }
		public bool isLoaded => handle == SceneManager.loaded;

		// Every root object but those kept with DontDestroyOnLoad.
		public GameObject[] GetRootGameObjects() => Headless.objects.Where(g => g.transform.parent == null && !g.persistent).ToArray();
	}

	public static class SceneManager
	{
		internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly Queue<(string name, AsyncOperation operation)> pending = new Queue<(string, AsyncOperation)>();
		static Scene active = new Scene(0, "");
		internal static int loaded;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		// The load happens at the start of the next frame.
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			// An unknown name throws here, whereas Unity logs an error and returns null.
			if (!builders.ContainsKey(sceneName))
				throw new ArgumentException($"There is no scene named '{sceneName}' (no builder was registered for it).");
			var operation = new AsyncOperation();
			pending.Enqueue((sceneName, operation));
			return operation;
		}

		public static Scene GetActiveScene() => active;

		internal static void LoadPending()
		{
			while (pending.TryDequeue(out var load))
			{
				foreach (var g in Headless.objects.ToArray())
					if (g.transform.parent == null && !g.persistent)
						Headless.DestroyNow(g);
				Headless.screen.WriteLine($"== scene {load.name} ==");
				active = new Scene(active.handle + 1, load.name);
				Headless.Deferred(builders[load.name]);
				loaded = active.handle;
				try
				{
					sceneLoaded?.Invoke(active, LoadSceneMode.Single);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				load.operation.isDone = true;
			}
		}

		internal static void Reset()
		{
			builders.Clear();
			pending.Clear();
			active = new Scene(0, "");
			loaded = 0;
			sceneLoaded = null;
		}
	}
}
