// Stand-in for UnityEngine.Component and UnityEngine.Behaviour: the part of a GameObject, and enabled, which gates Update.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return m_gameObject == null ? null : m_gameObject.m_transform; }
		}

		internal override string getName() { return m_gameObject == null ? base.getName() : m_gameObject.name; }
		internal override void setName(string value)
		{
			if (m_gameObject == null)
			{
				base.setName(value);
			}
			else
			{
				m_gameObject.name = value;
			}
		}

		/// <summary>
		/// Unity answers null when the component is missing, but this stub passes the call to
		/// GameObject.GetComponent, which adds the missing component instead (not on loaded
		/// placeholders).
		/// </summary>
		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return m_gameObject.GetComponent(type);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
				{
					return;
				}
				m_enabled = value;
				MonoBehaviour script = this as MonoBehaviour;
				if (script != null)
				{
					EngineLoop.refreshEnabled(script);
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; }
		}
	}
}
