// Stand-in for UnityEngine's Animator (headless: a state machine with no clips; see README).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		// The controller's graph, given by the scene: (state, trigger) => the state it leads to.
		public Dictionary<(string state, string trigger), string> transitions = new Dictionary<(string, string), string>();
		public float speed = 1f;

		string state = "";
		readonly Dictionary<string, int> integers = new Dictionary<string, int>();

		public void Play(string stateName) => state = stateName;

		public void SetTrigger(string name)
		{
			if (transitions.TryGetValue((state, name), out string next))
				state = next;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state);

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
