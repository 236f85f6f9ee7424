// Stand-in for UnityEngine.Camera and CameraClearFlags: an orthographic camera whose ScreenToWorldPoint maps the screen onto its view; nothing is rendered.
namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4,
	}

	public class Camera : Behaviour
	{
		private CameraClearFlags _clearFlags = CameraClearFlags.Skybox;
		private Color _backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		private float _orthographicSize = 5f;
		private bool _orthographic = true;

		public CameraClearFlags clearFlags { get { return _clearFlags; } set { _clearFlags = value; } }
		public Color backgroundColor { get { return _backgroundColor; } set { _backgroundColor = value; } }
		public float orthographicSize { get { return _orthographicSize; } set { _orthographicSize = value; } }
		public bool orthographic { get { return _orthographic; } set { _orthographic = value; } }

		/// <summary>The first live enabled camera (there are no tags).</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
					if (camera.isActiveAndEnabled) return camera;
				return null;
			}
		}

		/// <summary>Orthographic mapping: the screen centre is the camera position, the screen height spans 2 * orthographicSize.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float unitsPerPixel = Screen.height > 0 ? 2f * _orthographicSize / Screen.height : 0f;
			Vector3 origin = transform.position;
			return new Vector3(origin.x + (position.x - Screen.width / 2f) * unitsPerPixel,
				origin.y + (position.y - Screen.height / 2f) * unitsPerPixel,
				origin.z + position.z);
		}
	}
}
