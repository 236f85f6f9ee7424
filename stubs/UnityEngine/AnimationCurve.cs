// Stand-in for UnityEngine.AnimationCurve and Keyframe: a serializable curve evaluated linearly between its keys (0 when it has none).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;

		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	[Serializable]
	public class AnimationCurve
	{
		/// <summary>
		/// This is a public field, unlike Unity's keys property, which returns a copy, so editing
		/// this array changes the curve at once.
		/// </summary>
		public Keyframe[] keys = new Keyframe[0];

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

		[Newtonsoft.Json.JsonIgnore] public int length { get { return keys == null ? 0 : keys.Length; } }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}

		public float Evaluate(float time)
		{
			if (keys == null || keys.Length == 0) return 0f;
			Keyframe[] sorted = (Keyframe[])keys.Clone();
			Array.Sort(sorted, (a, b) => a.time.CompareTo(b.time));
			if (time <= sorted[0].time) return sorted[0].value;
			Keyframe last = sorted[sorted.Length - 1];
			if (time >= last.time) return last.value;
			for (int i = 1; i < sorted.Length; i++)
			{
				if (time <= sorted[i].time)
				{
					Keyframe a = sorted[i - 1], b = sorted[i];
					float span = b.time - a.time;
					return span > 0f ? Mathf.LerpUnclamped(a.value, b.value, (time - a.time) / span) : b.value;
				}
			}
			return last.value;
		}
	}
}
