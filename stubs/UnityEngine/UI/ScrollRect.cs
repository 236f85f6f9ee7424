// Stand-in for UnityEngine.UI.ScrollRect: holds the normalized scroll position (setting it raises onValueChanged when it changes) and the velocity; there is no layout, dragging or inertia.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] private RectTransform m_Content;
		[SerializeField] private bool m_Horizontal = true;
		[SerializeField] private bool m_Vertical = true;
		[SerializeField] private bool m_Inertia = true;
		[SerializeField] private float m_DecelerationRate = 0.135f;
		[SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		private Vector2 _normalizedPosition;
		private Vector2 _velocity;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
		public float decelerationRate { get { return m_DecelerationRate; } set { m_DecelerationRate = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public Vector2 velocity { get { return _velocity; } set { _velocity = value; } }

		public Vector2 normalizedPosition
		{
			get { return _normalizedPosition; }
			set { setPosition(value); }
		}

		public float horizontalNormalizedPosition
		{
			get { return _normalizedPosition.x; }
			set { setPosition(new Vector2(value, _normalizedPosition.y)); }
		}

		public float verticalNormalizedPosition
		{
			get { return _normalizedPosition.y; }
			set { setPosition(new Vector2(_normalizedPosition.x, value)); }
		}

		private void setPosition(Vector2 position)
		{
			// This stub raises the event inside the setter, compared with exact float equality.
			// Unity moves the content and raises it from LateUpdate once the content has actually
			// moved.
			if (position.x == _normalizedPosition.x && position.y == _normalizedPosition.y) return;
			_normalizedPosition = position;
			m_OnValueChanged.Invoke(_normalizedPosition);
		}

		public virtual void StopMovement() { _velocity = Vector2.zero; }

		public virtual void OnBeginDrag(PointerEventData eventData) { }
		public virtual void OnDrag(PointerEventData eventData) { }
		public virtual void OnEndDrag(PointerEventData eventData) { }
	}
}
