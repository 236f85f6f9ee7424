// Stand-in for UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>, UnityEvent<T0,T1>): working events. Invoke runs the serialized (inspector) calls, then the runtime listeners, over a snapshot taken at the call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	/// <summary>An inspector-wired call: a method, by name, on a target object. Instantiate copies it with the event and remaps the target.</summary>
	[Serializable]
	public class PersistentCall
	{
		[SerializeField] private Object m_Target;
		[SerializeField] private string m_MethodName;

		public PersistentCall() { }
		public PersistentCall(Object target, string methodName) { m_Target = target; m_MethodName = methodName; }

		public Object target { get { return m_Target; } }
		public string methodName { get { return m_MethodName; } }

		/// <summary>
		/// Picks the method only by name and argument count, and looks at private methods too.
		/// Unity's persistent calls also store a call mode and fixed arguments, which this stub
		/// does not have, so each call here gets the event's own arguments or none.
		/// </summary>
		internal void invoke(object[] args)
		{
			if (m_Target == null || string.IsNullOrEmpty(m_MethodName)) return;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (Type type = m_Target.GetType(); type != null; type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(flags | BindingFlags.DeclaredOnly))
				{
					if (method.Name != m_MethodName) continue;
					ParameterInfo[] parameters = method.GetParameters();
					if (parameters.Length == args.Length) { method.Invoke(m_Target, args); return; }
				}
				foreach (MethodInfo method in type.GetMethods(flags | BindingFlags.DeclaredOnly))
				{
					if (method.Name == m_MethodName && method.GetParameters().Length == 0) { method.Invoke(m_Target, new object[0]); return; }
				}
			}
		}
	}

	[Serializable]
	public class PersistentCallGroup
	{
		[SerializeField] private List<PersistentCall> m_Calls = new List<PersistentCall>();

		public List<PersistentCall> calls { get { if (m_Calls == null) m_Calls = new List<PersistentCall>(); return m_Calls; } }
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] private PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();

		[NonSerialized] private List<Delegate> _listeners = new List<Delegate>();

		private List<Delegate> listeners { get { if (_listeners == null) _listeners = new List<Delegate>(); return _listeners; } }

		protected void addListener(Delegate call) { listeners.Add(call); }
		/// <summary>
		/// Removes only the most recently added matching listener, while Unity removes every
		/// listener that matches.
		/// </summary>
		protected void removeListener(Delegate call)
		{
			for (int i = listeners.Count - 1; i >= 0; i--)
				if (listeners[i].Equals(call)) { listeners.RemoveAt(i); return; }
		}

		/// <summary>Removes the runtime listeners only, as in Unity.</summary>
		public void RemoveAllListeners() { listeners.Clear(); }

		public int GetPersistentEventCount() { return m_PersistentCalls == null ? 0 : m_PersistentCalls.calls.Count; }
		public Object GetPersistentTarget(int index) { return m_PersistentCalls.calls[index].target; }
		public string GetPersistentMethodName(int index) { return m_PersistentCalls.calls[index].methodName; }

		/// <summary>Wires a call as the inspector would (serialized with the event, so clones keep it).</summary>
		public void AddPersistentListener(Object target, string methodName)
		{
			if (m_PersistentCalls == null) m_PersistentCalls = new PersistentCallGroup();
			m_PersistentCalls.calls.Add(new PersistentCall(target, methodName));
		}

		protected void invoke(object[] args, Action<Delegate> callListener)
		{
			if (m_PersistentCalls != null)
				foreach (PersistentCall call in m_PersistentCalls.calls.ToArray()) call.invoke(args);
			foreach (Delegate listener in listeners.ToArray()) callListener(listener);
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { addListener(call); }
		public void RemoveListener(UnityAction call) { removeListener(call); }
		public void Invoke() { invoke(new object[0], d => ((UnityAction)d)()); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { addListener(call); }
		public void RemoveListener(UnityAction<T0> call) { removeListener(call); }
		public void Invoke(T0 arg0) { invoke(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0)); }
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { addListener(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { removeListener(call); }
		public void Invoke(T0 arg0, T1 arg1) { invoke(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1)); }
	}
}
