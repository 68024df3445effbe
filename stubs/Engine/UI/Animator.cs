// Stand-in for UnityEngine's Animator (headless: a state machine with no clips; see README).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		// The controller's graph, given by the scene: (state, trigger) => the state it leads to; with no trigger (null),
		// the state it goes on to when it has played (a frame after it was entered, as there are no clips).
		public Dictionary<(string state, string trigger), string> transitions = new Dictionary<(string, string), string>();
		public float speed = 1f;

		string state = "";
		int entered;
		readonly Dictionary<string, int> integers = new Dictionary<string, int>();

		public void Play(string stateName) => Enter(stateName);

		public void SetTrigger(string name)
		{
			if (transitions.TryGetValue((State, name), out string next))
				Enter(next);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(State);

		string State => Headless.frame > entered && transitions.TryGetValue((state, null), out string next) ? Enter(next) : state;

		string Enter(string stateName)
		{
			entered = Headless.frame;
			return state = stateName;
		}

		public void SetInteger(string name, int value) => integers[name] = value;
		public int GetInteger(string name) => integers.GetValueOrDefault(name);
	}

	public struct AnimatorStateInfo
	{
		readonly string name;

		internal AnimatorStateInfo(string name) => this.name = name;

		public bool IsName(string name) => this.name == name;
	}
}
