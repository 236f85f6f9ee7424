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
		private float _orthographicSize = 5f;

		public CameraClearFlags clearFlags { get { return _clearFlags; } set { _clearFlags = value; } }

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
