using System.Collections;
using UnityEngine; // for MonoBehaviour

namespace GameCommon {
	public static class CoroutineUtils {

		/// <summary>
		/// Provides a way to wrap any delegate function with a coroutine delegate.
		/// </summary>
		/// <returns>A coroutine delegate that wraps the provided function delegate.</returns>
		/// <param name="function">Function to wrap with a coroutine delegate.</param>
		/// <typeparam name="P">The 1st type parameter.</typeparam>
		public static System.Func<P, IEnumerator> AsCoroutine<P>(System.Action<P> function){
			// The returned coroutine calls the function on its first MoveNext and yields nothing.
			return new CoroutineFunctionWrapper<P>(function).Coroutine;
		}

		/// <summary>
		/// Provides a coroutine delegate that runs the given coroutine and then calls the function.
		/// </summary>
		/// <returns>The delegating coroutine.</returns>
		/// <param name="delegateCoroutine">Delegate coroutine.</param>
		/// <param name="function">Function.</param>
		/// <typeparam name="P">The 1st type parameter.</typeparam>
		public static System.Func<P, IEnumerator> AsDelegatingCoroutine<P>(System.Func<P, IEnumerator> delegateCoroutine, System.Action<P> function){
			return new DelegatingCoroutineFunctionWrapper<P>(function, delegateCoroutine).Coroutine;
		}
			
		private class CoroutineFunctionWrapper<P>{
			private System.Action<P> function;
			public CoroutineFunctionWrapper(System.Action<P> function){
				this.function = function;
			}

			public IEnumerator Coroutine(P param){
				function(param);
				yield break;
			}
		}

		private class DelegatingCoroutineFunctionWrapper<P>{
			private System.Action<P> function;
			private System.Func<P, IEnumerator> delegateCoroutine;
			public DelegatingCoroutineFunctionWrapper(System.Action<P> function, System.Func<P, IEnumerator> delegateCoroutine){
				this.function = function;
				this.delegateCoroutine = delegateCoroutine;
			}

			public IEnumerator Coroutine(P param){
				var en = delegateCoroutine(param);
				// Values yielded by the sub-coroutine are passed through unchanged. The function
				// runs only after it finishes without throwing.
				while(en.MoveNext()){ // run the subcoroutine, then call the function
					yield return en.Current;
				}
				function(param);
			}
		}

		/// <summary>
		/// Waits for each coroutine in turn, so this ends only after all of them have finished.
		/// </summary>
		public static IEnumerator WhileAny(params Coroutine[] coroutines){
			foreach(var cor in coroutines){
				yield return cor;
			}
		}

		public static IEnumerator WhileAny(MonoBehaviour coroutineOwner, params IEnumerator[] routines) {
			var coroutines = new Coroutine[routines.Length];
			for(var i = 0; i < routines.Length; i++){
				// All routines are started before any waiting, so they run concurrently.
				coroutines[i] = coroutineOwner.StartCoroutine(routines[i]);
			}
			var itr = WhileAny(coroutines);
			while(itr.MoveNext()) {
				yield return itr.Current;
			}
		}

		/// <summary>
		/// Start the passed coroutine, encapsulated in a try/catch block. If an exception is thrown,
		/// call the provided exception handling callback, which will receive the exception as its last argument.
		/// </summary>
		public static Coroutine StartCoroutine(
				this MonoBehaviour monoBehaviour, 
				IEnumerator routine, 
				System.Action<System.Exception> onException) {
			// Extension overload. Unity runs the wrapper, which stops the routine on its first
			// exception.
			return monoBehaviour.StartCoroutine(
				RunAndWaitForIEnumerator(routine, onException)
			);
		}

		/// <summary>
		/// Execute a given IEnumerator within a try/catch block. Yield the correct values while continuing. 
		/// Call the callback on a raised exception
		/// </summary>
		/// <param name="coroutine">
		/// The IEnumerator to execute
		/// </param>
		/// <param name="onException">
		/// A callback that accepts an exception. This will be called when the 
		/// coroutine throws an exception.
		/// </param>
		private static IEnumerator RunAndWaitForIEnumerator(
				IEnumerator coroutine, System.Action<System.Exception> onException) {

			// C# forbids yield inside a try that has a catch, so the value is captured inside the
			// try and yielded outside it.
			while (true) {
				object valueToYield;
				try {
					if (!coroutine.MoveNext()) {
						break;
					}
					valueToYield = coroutine.Current;
				}
				catch (System.Exception ex) {
					// After the handler runs, the routine ends. Exceptions thrown by the handler
					// itself, or inside coroutines Unity runs separately, are not caught here.
					onException(ex);
					break;
				}
				yield return valueToYield;
			}
		}
	}
}
