// Stand-in for TMPro.TMP_Text, TextMeshProUGUI and TextMeshPro: hold the text and its look as the game sets and reads them back; nothing is laid out or drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = "";
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected int m_maxVisibleCharacters = 99999;

		public virtual string text { get { return m_text; } set { m_text = value; } }
		public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
		public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { m_maxVisibleCharacters = value; } }

		public float alpha
		{
			get { return color.a; }
			set { Color c = color; c.a = value; color = c; }
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TextMeshPro : TMP_Text
	{
	}
}
