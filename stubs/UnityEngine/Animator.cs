// Stand-in for UnityEngine.Animator: remembers the triggers set and the state last played; no animation runs.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		private HashSet<string> _triggers = new HashSet<string>();
		private string _state = "";

		public void SetTrigger(string name) { _triggers.Add(name); }
		public void ResetTrigger(string name) { _triggers.Remove(name); }
		public void Play(string stateName) { _state = stateName; }
		public void Play(string stateName, int layer) { _state = stateName; }
		public void Play(string stateName, int layer, float normalizedTime) { _state = stateName; }
	}
}
