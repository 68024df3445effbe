// Stand-in for UnityEngine.GameObject (headless; every transform is a RectTransform; see README).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool persistent;

		public GameObject(string name)
		{
			this.name = name;
			transform = new RectTransform();
			Attach(transform);
			Headless.objects.Add(this);
		}

		public Transform transform { get; }
		public GameObject gameObject => this;
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public static GameObject Find(string name) => Headless.objects.Find(g => g.name == name && g.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (value == activeSelf)
				return;
			activeSelf = value;
			Refresh();
			if (value)
				Headless.ShowTextsIn(this);
		}

		// Brings the scripts of this object and its children up to date with whether they are active (Awake, OnEnable, OnDisable).
		internal void Refresh()
		{
			foreach (var c in components.ToArray())
				(c as MonoBehaviour)?.Refresh();
			foreach (Transform child in transform)
				child.gameObject.Refresh();
		}

		void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
				return transform;
			var c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			if (c is MonoBehaviour m)
			{
				Headless.behaviours.Add(m);
				m.Refresh();
			}
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

		// Depth first; inactive children are skipped unless asked for (this object is always searched, as in Unity).
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			Collect(found, includeInactive, true);
			return found.ToArray();
		}

		void Collect<T>(List<T> found, bool includeInactive, bool self = false)
		{
			if (!includeInactive && !self && !activeInHierarchy)
				return;
			found.AddRange(components.OfType<T>());
			foreach (Transform child in transform)
				child.gameObject.Collect(found, includeInactive);
		}

		// Calls the named method (public or not, with no argument or the one given) on each script here, as iTween's callbacks need.
		public void SendMessage(string methodName, object value = null)
		{
			bool received = false;
			foreach (var m in components.OfType<MonoBehaviour>().ToArray())
				received |= m.Send(methodName, value);
			if (!received)
				Debug.LogError($"SendMessage {methodName} has no receiver!");
		}

		internal GameObject CloneInto(Transform parent, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(name) { activeSelf = activeSelf };
			map[this] = copy;
			map[transform] = copy.transform;
			((RectTransform)copy.transform).CopyFrom((RectTransform)transform);
			copy.transform.SetParent(parent, false);
			foreach (var c in components)
				if (!(c is Transform))
				{
					var added = copy.AddComponent(c.GetType());
					map[c] = added;
					if (c is Behaviour b)
						((Behaviour)added).enabled = b.enabled;
				}
			foreach (Transform child in transform)
				child.gameObject.CloneInto(copy.transform, map);
			return copy;
		}
	}
}
