// Stand-in for UnityEngine.MonoBehaviour: the game's scripts; messages are sent by EngineLoop, coroutines run on the frame loop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_started;
		internal bool m_enabledCalled;
		internal List<Coroutine> m_coroutines;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineLoop.startCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			EngineLoop.stopCoroutine(routine);
		}
	}
}
