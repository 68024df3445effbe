// Stand-in for UnityEngine's coroutines and yield instructions (headless; see README).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	// Yielded, it runs as a nested routine: checked at once, then once a frame while keepWaiting.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;

		public WaitUntil(Func<bool> predicate) => this.predicate = predicate;

		public override bool keepWaiting => !predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;

		public WaitWhile(Func<bool> predicate) => this.predicate = predicate;

		public override bool keepWaiting => predicate();
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> running = new List<Coroutine>();

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		readonly List<Coroutine> waiters = new List<Coroutine>();
		bool done;
		// When to resume: in which part of the frame (0 after FixedUpdate, 1 after Update, 2 at the end, -1 when another
		// coroutine ends), from which frame on, and once what holds.
		int phase, frame;
		Func<bool> until;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			stack.Push(routine);
			running.Add(this);
		}

		// Runs until the next yield that waits; a nested IEnumerator runs in place, and an exception ends it (logged).
		internal void Step()
		{
			until = null;
			while (stack.Count > 0)
			{
				var top = stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
				}
				if (done)
					return;
				if (!more)
					stack.Pop();
				else if (top.Current is IEnumerator nested)
					stack.Push(nested);
				else if (Wait(top.Current))
					return;
			}
			Stop();
			foreach (var w in waiters)
				if (!w.done)
					w.Step();
		}

		// False when the instruction needs no wait.
		bool Wait(object instruction)
		{
			switch (instruction)
			{
				case Coroutine c:
					if (c.done)
						return false;
					c.waiters.Add(this);
					phase = -1;
					return true;
				case AsyncOperation op:
					if (op.isDone)
						return false;
					until = () => op.isDone;
					break;
				case WaitForSeconds w:
					float end = Time.time + w.seconds;
					until = () => Time.time >= end;
					break;
				case WaitForFixedUpdate _:
					(phase, frame) = (0, Headless.frame);
					return true;
				case WaitForEndOfFrame _:
					(phase, frame) = (2, Headless.frame);
					return true;
			}
			(phase, frame) = (1, Headless.frame + 1);
			return true;
		}

		internal void Stop()
		{
			done = true;
			running.Remove(this);
		}

		internal static void Run(int phase)
		{
			foreach (var c in running.ToArray())
				if (!c.done && c.phase == phase && Headless.frame >= c.frame)
					try
					{
						if (c.until == null || c.until())
							c.Step();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
						c.Stop();
					}
		}
	}
}
