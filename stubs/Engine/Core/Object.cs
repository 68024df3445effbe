// Stand-in for UnityEngine.Object (headless: a destroyed object equals null; see README).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Object
	{
		string objectName;
		internal bool destroyed;

		// A component's name is its GameObject's, as in Unity.
		Object Named => this is Component c ? c.gameObject : this;

		public string name
		{
			get => Named.objectName;
			set => Named.objectName = value;
		}

		// As Unity: a real null and a destroyed object compare equal.
		static bool Same(Object a, Object b) => a is null ? b is null || b.destroyed : b is null ? a.destroyed : ReferenceEquals(a, b);

		public static bool operator ==(Object a, Object b) => Same(a, b);
		public static bool operator !=(Object a, Object b) => !Same(a, b);
		public static implicit operator bool(Object o) => !Same(o, null);
		public override bool Equals(object other) => other is Object o ? Same(this, o) : other == null && destroyed;
		public override int GetHashCode() => base.GetHashCode();

		// Takes effect at the end of the frame.
		public static void Destroy(Object obj) => Headless.destroyQueue.Add(obj);

		public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).persistent = true;

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (var g in Headless.objects)
				if (g.activeInHierarchy)
					foreach (var c in g.components)
						if (c is T t)
							return t;
			return null;
		}

		// Copies the original's GameObject with its components and children; references inside the copied
		// hierarchy are pointed at the copies. Awake/OnEnable run once the whole copy is made.
		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			var source = original as GameObject ?? (original as Component).gameObject;
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			Headless.Deferred(() =>
			{
				source.CloneInto(parent, map).name = source.name + "(Clone)";
				foreach (var pair in map)
					if (pair.Key is Component c && !(c is Transform))
						CopyFields(c, (Component)pair.Value, map);
			});
			return (T)map[original];
		}

		// The engine's own components are copied whole; a game script's public serialised fields, as Unity's serialiser does.
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (t.Assembly == typeof(Object).Assembly || f.IsPublic && !f.IsInitOnly)
					{
						object value = f.GetValue(from);
						f.SetValue(to, value is Object o && map.TryGetValue(o, out var copy) ? copy : value is UnityEventBase e ? e.Copy() : value);
					}
		}
	}
}
