// Stand-in for UnityEngine.Transform and UnityEngine.RectTransform: the hierarchy, local/world values kept consistent, no layout.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;
		// Unity reads back the euler angles it was given (normalised to 0..360) while the rotation is unchanged.
		private bool m_hasEulerHint;
		private Vector3 m_eulerHint;
		private Quaternion m_eulerHintRotation;

		internal Transform()
		{
		}

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			// Any value is stored, including NaN components; Unity rejects such a position and
			// logs an error instead.
			set { m_localPosition = value; }
		}

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 localEulerAngles
		{
			get
			{
				if (m_hasEulerHint && m_eulerHintRotation.Equals(m_localRotation))
				{
					return m_eulerHint;
				}
				return m_localRotation.eulerAngles;
			}
			set
			{
				m_localRotation = Quaternion.Euler(value);
				m_eulerHint = new Vector3(normalizeAngle(value.x), normalizeAngle(value.y), normalizeAngle(value.z));
				m_eulerHintRotation = m_localRotation;
				m_hasEulerHint = true;
			}
		}

		public Vector3 eulerAngles
		{
			get { return m_parent == null ? localEulerAngles : rotation.eulerAngles; }
			set
			{
				if (m_parent == null)
				{
					localEulerAngles = value;
				}
				else
				{
					rotation = Quaternion.Euler(value);
				}
			}
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		public Vector3 lossyScale
		{
			// Scales multiply component by component and ignore rotation; Unity derives lossyScale
			// from the world matrix. For a child turned 90° about z under a parent scaled (2,1,1),
			// Unity reads (1,2,1) but this stub reads (2,1,1).
			get { return m_parent == null ? m_localScale : multiply(m_parent.lossyScale, m_localScale); }
		}

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get { return m_parent == null ? this : m_parent.root; }
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public Transform GetChild(int index)
		{
			// An index out of range throws ArgumentOutOfRangeException from the list, where Unity
			// throws a UnityException for a child out of bounds.
			return m_children[index];
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, m_parent))
			{
				return;
			}
			for (Transform t = parent; t != null; t = t.m_parent)
			{
				if (ReferenceEquals(t, this))
				{
					Debug.LogError("SetParent: a transform cannot become its own descendant.");
					return;
				}
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			SceneData scene = root.gameObject.m_scene;
			detach();
			if (parent != null)
			{
				attach(parent, -1);
				gameObject.m_scene = null;
			}
			else
			{
				gameObject.m_scene = scene ?? EngineLoop.activeSceneData;
			}
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				m_localScale = m_parent == null ? worldScale : divide(worldScale, m_parent.lossyScale);
			}
			EngineLoop.refreshActive(gameObject);
		}

		internal virtual void copyValues(Transform source)
		{
			m_localPosition = source.m_localPosition;
			m_localRotation = source.m_localRotation;
			m_localScale = source.m_localScale;
			m_hasEulerHint = source.m_hasEulerHint;
			m_eulerHint = source.m_eulerHint;
			m_eulerHintRotation = source.m_eulerHintRotation;
		}

		internal void attach(Transform parent, int index)
		{
			m_parent = parent;
			if (index < 0 || index > parent.m_children.Count)
			{
				parent.m_children.Add(this);
			}
			else
			{
				parent.m_children.Insert(index, this);
			}
		}

		internal void detach()
		{
			if (m_parent != null)
			{
				m_parent.m_children.RemoveAt(m_parent.indexOfChild(this));
				m_parent = null;
			}
		}

		private int indexOfChild(Transform child)
		{
			for (int i = 0; i < m_children.Count; i++)
			{
				if (ReferenceEquals(m_children[i], child))
				{
					return i;
				}
			}
			return -1;
		}

		public void SetSiblingIndex(int index)
		{
			// A root transform keeps its place here; in Unity, this call reorders the root objects
			// of the scene.
			if (m_parent == null)
			{
				return;
			}
			Transform parent = m_parent;
			parent.m_children.RemoveAt(parent.indexOfChild(this));
			parent.m_children.Insert(Mathf.Clamp(index, 0, parent.m_children.Count), this);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		// Finds a child by name, or a descendant by a path such as "a/b".
		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.m_children)
				{
					if (child.gameObject.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public Vector3 TransformPoint(Vector3 localPoint)
		{
			Vector3 inParent = m_localPosition + m_localRotation * multiply(m_localScale, localPoint);
			return m_parent == null ? inParent : m_parent.TransformPoint(inParent);
		}

		public Vector3 InverseTransformPoint(Vector3 worldPoint)
		{
			Vector3 inParent = m_parent == null ? worldPoint : m_parent.InverseTransformPoint(worldPoint);
			return divide(Quaternion.Inverse(m_localRotation) * (inParent - m_localPosition), m_localScale);
		}

		public IEnumerator GetEnumerator()
		{
			return new List<Transform>(m_children).GetEnumerator();
		}

		private static float normalizeAngle(float angle)
		{
			angle %= 360f;
			if (angle < 0f)
			{
				angle += 360f;
			}
			return angle >= 360f ? angle - 360f : angle;
		}

		private static Vector3 multiply(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		private static Vector3 divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}
	}

	// Every GameObject here carries a RectTransform, as the game's objects are UI objects; anchoredPosition is localPosition's x and y.
	public sealed class RectTransform : Transform
	{
		internal Vector2 m_sizeDelta = new Vector2(100f, 100f);
		internal Vector2 m_pivot = new Vector2(0.5f, 0.5f);

		internal override void copyValues(Transform source)
		{
			base.copyValues(source);
			RectTransform rect = source as RectTransform;
			if (rect != null)
			{
				m_sizeDelta = rect.m_sizeDelta;
				m_pivot = rect.m_pivot;
			}
		}

		public Vector2 anchoredPosition
		{
			get { return new Vector2(m_localPosition.x, m_localPosition.y); }
			set { m_localPosition = new Vector3(value.x, value.y, m_localPosition.z); }
		}

		public Vector2 sizeDelta
		{
			get { return m_sizeDelta; }
			set { m_sizeDelta = value; }
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				m_sizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, m_pivot);
			}
		}
	}
}
