// Stand-in for UnityEngine.MonoBehaviour (headless: messages found by reflection, coroutines; see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		bool awoken, onEnabled;
		internal bool started, queued;

		// Enabled and active in the hierarchy, and told so (OnEnable has run).
		internal bool Runs => onEnabled && !destroyed;

		// Awake the first time the object is active in the hierarchy; OnEnable/OnDisable as that or `enabled` changes.
		// While a scene is built or an object copied, this waits until the whole of it is done.
		internal void Refresh()
		{
			if (Headless.deferred != null)
			{
				if (!queued)
					Headless.deferred.Add(this);
				queued = true;
				return;
			}
			if (destroyed)
				return;
			if (!awoken && gameObject.activeInHierarchy)
			{
				awoken = true;
				Send("Awake");
			}
			bool on = enabled && gameObject.activeInHierarchy;
			if (on != onEnabled)
			{
				onEnabled = on;
				Send(on ? "OnEnable" : "OnDisable");
			}
			if (!gameObject.activeInHierarchy)
				StopAllCoroutines();
		}

		internal void Shutdown()
		{
			if (onEnabled)
			{
				onEnabled = false;
				Send("OnDisable");
			}
			if (awoken)
				Send("OnDestroy");
			StopAllCoroutines();
		}

		// Calls a message method declared here or in a base class, public or not; an exception is logged. False if there is none.
		internal bool Send(string message, object value = null)
		{
			var key = (GetType(), message);
			if (!methods.TryGetValue(key, out var method))
			{
				for (var t = GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1);
				methods[key] = method;
			}
			if (method == null)
				return false;
			try
			{
				method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		// Runs the routine at once up to its first yield.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
				return null;
			}
			var coroutine = new Coroutine(this, routine);
			coroutine.Step();
			return coroutine;
		}

		public void StopCoroutine(IEnumerator routine) => Coroutine.running.Find(c => c.owner == this && c.routine == routine)?.Stop();

		public void StopCoroutine(Coroutine routine) => routine?.Stop();

		public void StopAllCoroutines()
		{
			foreach (var c in Coroutine.running.ToArray())
				if (ReferenceEquals(c.owner, this))
					c.Stop();
		}
	}
}
