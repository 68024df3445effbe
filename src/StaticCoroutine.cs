using System.Collections;
using UnityEngine;

/// <summary>
/// Provides a way for static classes to create coroutines.
/// </summary>
public static class StaticCoroutine {
	
	private class CoroutineHolder : MonoBehaviour { }

	private static CoroutineHolder _runner;
	/// <summary>
	/// The holder is created lazily, and again if it was destroyed, since Unity's null check covers
	/// destroyed objects. It is kept across scene loads.
	/// </summary>
	private static CoroutineHolder runner {
		get {
			if (_runner == null)
			{
				_runner = new GameObject("Static Corotuine Runner").AddComponent<CoroutineHolder>();
			}

			Object.DontDestroyOnLoad(_runner);

			return _runner;
		}
	}

	/// <summary>
	/// Coroutines run on the shared holder, so they outlive whichever object started them.
	/// </summary>
	public static void StartCoroutine(IEnumerator coroutine) {
		runner.StartCoroutine(coroutine);
	}

}
