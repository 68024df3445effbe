// Stand-in for Unity's player loop (headless): the launcher and tests step frames, press keys and register scenes here (see README).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Headless
	{
		public static TextWriter screen = Console.Out;
		public static bool quitRequested;
		public static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SkyriseCity");
		public static string resourcesPath = "Resources";

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static List<MonoBehaviour> deferred;
		internal static int frame, ticks;
		static readonly ConcurrentQueue<Action> mainThread = new ConcurrentQueue<Action>();
		static readonly List<Component> shownTexts = new List<Component>();

		public static void RegisterScene(string name, Action builder) => SceneManager.builders[name] = builder;

		public static void PressKey(KeyCode key) => Input.Press(key);

		public static void RunOnMainThread(Action action) => mainThread.Enqueue(action);

		// Calls the game's [RuntimeInitializeOnLoadMethod] methods, as the player does at start.
		public static void RunStartupMethods(System.Reflection.Assembly game)
		{
			foreach (var type in game.GetTypes())
				foreach (var method in type.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
					if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
						method.Invoke(null, null);
		}

		// The screen: a text that changed or came into view during a frame is printed at the frame's end, once,
		// as "[<GameObject name>] <text>", if it is still in view and not empty.
		public static void ShowText(Component text, string value)
		{
			if (!shownTexts.Contains(text))
				shownTexts.Add(text);
		}

		internal static void ShowTextsIn(GameObject gameObject)
		{
			foreach (var text in gameObject.GetComponentsInChildren<TMPro.TMP_Text>())
				ShowText(text, text.text);
			foreach (var field in gameObject.GetComponentsInChildren<TMPro.TMP_InputField>())
				ShowText(field, field.text);
		}

		static void PrintTexts()
		{
			foreach (var c in shownTexts)
			{
				string value = c is TMPro.TMP_InputField field ? field.text : ((TMPro.TMP_Text)c).text;
				if (c && c.gameObject.activeInHierarchy && !string.IsNullOrEmpty(value))
					screen.WriteLine($"[{c.gameObject.name}] {value}");
			}
			shownTexts.Clear();
		}

		public static void Frame()
		{
			frame++;
			while (mainThread.TryDequeue(out var action))
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			Input.NextFrame();
			SceneManager.LoadPending();
			foreach (var b in behaviours.ToArray())
				if (b.Runs && !b.started)
				{
					b.started = true;
					b.Send("Start");
				}
			// FixedUpdate runs exactly once per frame here, whereas Unity runs it zero or more
			// times a frame on its fixed timestep.
			Call("FixedUpdate");
			Coroutine.Run(0);
			Call("Update");
			Coroutine.Run(1);
			Call("LateUpdate");
			DestroyPending();
			Coroutine.Run(2);
			DestroyPending();
			PrintTexts();
			ticks++;
		}

		static void Call(string message)
		{
			foreach (var b in behaviours.ToArray())
				if (b.Runs && b.started)
					b.Send(message);
		}

		// Runs the build with Awake/OnEnable held back, then gives them in the order the scripts were added.
		internal static void Deferred(Action build)
		{
			if (deferred != null)
			{
				build();
				return;
			}
			List<MonoBehaviour> held;
			deferred = new List<MonoBehaviour>();
			try
			{
				build();
			}
			finally
			{
				held = deferred;
				deferred = null;
			}
			foreach (var b in held)
			{
				b.queued = false;
				b.Refresh();
			}
		}

		static void DestroyPending()
		{
			while (destroyQueue.Count > 0)
			{
				var o = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				DestroyNow(o);
			}
		}

		// OnDisable/OnDestroy, children too; the object then equals null.
		internal static void DestroyNow(Object o)
		{
			// A Transform is skipped silently; Unity also refuses to destroy one, but logs an
			// error.
			if (o is null || o.destroyed || o is Transform)
				return;
			if (o is GameObject g)
			{
				foreach (Transform child in g.transform)
					DestroyNow(child.gameObject);
				foreach (var c in g.components.ToArray())
					DestroyNow(c);
				g.transform.Detach();
				g.transform.destroyed = true;
				objects.Remove(g);
			}
			else if (o is Component c)
			{
				if (c is MonoBehaviour m)
				{
					m.Shutdown();
					behaviours.Remove(m);
				}
				c.gameObject.components.Remove(c);
			}
			o.destroyed = true;
		}

		public static void Reset()
		{
			foreach (var g in objects)
			{
				g.destroyed = true;
				foreach (var c in g.components)
					c.destroyed = true;
			}
			objects.Clear();
			behaviours.Clear();
			destroyQueue.Clear();
			Coroutine.running.Clear();
			mainThread.Clear();
			shownTexts.Clear();
			deferred = null;
			SceneManager.Reset();
			Input.Reset();
			PlayerPrefs.Reset();
			AudioListener.volume = 1f;
			quitRequested = false;
			frame = ticks = 0;
		}
	}
}
