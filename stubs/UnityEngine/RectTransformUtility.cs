// Stand-in for UnityEngine.RectTransformUtility: converts a screen point to a rectangle's local point (through the camera when one is given, else screen = world).
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 world = cam != null ? cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f)) : new Vector3(screenPoint.x, screenPoint.y, 0f);
			Vector3 local = Quaternion.Inverse(rect.rotation) * (world - rect.position);
			Vector3 scale = rect.lossyScale;
			localPoint = new Vector2(scale.x != 0f ? local.x / scale.x : 0f, scale.y != 0f ? local.y / scale.y : 0f);
			return true;
		}
	}
}
