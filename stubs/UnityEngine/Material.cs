// Stand-in for UnityEngine.Material: a table of named shader properties (floats, ints, colours, textures) that the game sets and reads back; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private Dictionary<string, float> _floats = new Dictionary<string, float>();
		private Dictionary<string, Color> _colors = new Dictionary<string, Color>();
		private Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

		/// <summary>
		/// Unity's Material has no parameterless constructor and needs a Shader or a source
		/// Material. This one builds a material with no shader.
		/// </summary>
		public Material() { name = "Default Material"; }

		public Material(Material source)
		{
			if (source == null) throw new ArgumentNullException("source");
			name = source.name;
			_floats = new Dictionary<string, float>(source._floats);
			_colors = new Dictionary<string, Color>(source._colors);
			_textures = new Dictionary<string, Texture>(source._textures);
		}

		public void SetFloat(string propertyName, float value) { _floats[propertyName] = value; }
		public float GetFloat(string propertyName) { float value; return _floats.TryGetValue(propertyName, out value) ? value : 0f; }
		public void SetInt(string propertyName, int value) { _floats[propertyName] = value; }
		public void SetColor(string propertyName, Color value) { _colors[propertyName] = value; }
		public void SetTexture(string propertyName, Texture value) { _textures[propertyName] = value; }
	}
}
