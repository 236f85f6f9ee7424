// Stand-in for TMPro.TMP_InputField: holds the typed text; setting it raises onValueChanged when it changes, as in TextMesh Pro. No keyboard: text is set by code.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] protected string m_Text = "";
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public string text
		{
			get { return m_Text; }
			set { set(value, true); }
		}

		private void set(string value, bool sendCallback)
		{
			value = value ?? "";
			if (m_Text == value) return;
			m_Text = value;
			if (sendCallback) m_OnValueChanged.Invoke(m_Text);
		}
	}
}
