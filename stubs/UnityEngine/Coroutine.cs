// Stand-in for UnityEngine.YieldInstruction, Coroutine, WaitForSeconds and WaitForEndOfFrame: what a coroutine yields; EngineLoop resumes it.
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator m_routine;
		internal MonoBehaviour m_host;
		internal bool m_done;
		internal object m_waitFor;
		internal int m_waitFrame;
		internal double m_waitTime;
		internal int m_waitEndOfFrame;

		internal Coroutine(MonoBehaviour host, IEnumerator routine)
		{
			m_host = host;
			m_routine = routine;
		}
	}

	// Counted in scaled game time from the frame it is yielded in.
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;

		public WaitForSeconds(float seconds)
		{
			m_seconds = seconds;
		}
	}

	// Resumes after every Update of the frame, before objects are destroyed.
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
