// Stand-in for UnityEngine.Events (headless: runtime listeners only; see README).
namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		// Instantiate gives a copy its own event with the same listeners.
		internal UnityEventBase Copy() => (UnityEventBase)MemberwiseClone();
	}

	public class UnityEvent : UnityEventBase
	{
		UnityAction calls;

		public void AddListener(UnityAction call) => calls += call;
		public void RemoveListener(UnityAction call) => calls -= call;
		public void Invoke() => calls?.Invoke();
	}

	/// <summary>
	/// No RemoveListener here, unlike Unity's UnityEvent&lt;T0&gt;.
	/// </summary>
	public class UnityEvent<T0> : UnityEventBase
	{
		UnityAction<T0> calls;

		public void AddListener(UnityAction<T0> call) => calls += call;
		public void Invoke(T0 arg0) => calls?.Invoke(arg0);
	}
}
