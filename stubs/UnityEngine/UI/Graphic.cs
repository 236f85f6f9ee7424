// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic: hold colour and material (never null when read, as Unity's default material), the cull-state event; nothing is drawn, nothing fades.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		[SerializeField] private Material m_Material;
		[SerializeField] private Color m_Color = Color.white;

		[NonSerialized] private Material _defaultMaterial;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }

		/// <summary>The default material each graphic reads when none is set (a shared one in Unity).</summary>
		public virtual Material defaultMaterial
		{
			get { if (_defaultMaterial == null) _defaultMaterial = new Material(); return _defaultMaterial; }
		}

		public virtual Material material
		{
			get { return m_Material != null ? m_Material : defaultMaterial; }
			set { m_Material = value; }
		}

		public RectTransform rectTransform
		{
			get { RectTransform rect = transform as RectTransform; return rect != null ? rect : GetComponent<RectTransform>(); }
		}

		/// <summary>Unity fades the canvas renderer's tint, not <see cref="color"/>; headless nothing is drawn, so nothing changes.</summary>
		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { }
	}

	public class MaskableGraphic : Graphic
	{
		[Serializable]
		public class CullStateChangedEvent : UnityEvent<bool> { }

		[SerializeField] private CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();

		/// <summary>Raised by Unity's masks when the graphic scrolls out of (true) or into (false) view; headless nothing is culled, so only code raises it.</summary>
		public CullStateChangedEvent onCullStateChanged
		{
			get { if (m_OnCullStateChanged == null) m_OnCullStateChanged = new CullStateChangedEvent(); return m_OnCullStateChanged; }
			set { m_OnCullStateChanged = value; }
		}
	}
}
