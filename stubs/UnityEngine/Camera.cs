// Stand-in for the Unity engine's Camera: Camera.main and a real perspective projection over the Screen size and fieldOfView.
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

		// The first enabled camera tagged MainCamera in the scene.
		public static Camera main =>
			Engine.SceneObjects().Where(g => g.activeInHierarchy && g.tag == "MainCamera")
				.SelectMany(g => g.GetComponents<Camera>()).FirstOrDefault(c => c.enabled);

		static float Aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
		float TanHalfFov => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

		// Screen point in pixels (0,0 bottom left); z is the distance in front of the camera in world units.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float t = TanHalfFov;
			float x = v.x / (v.z * t * Aspect), y = v.y / (v.z * t);
			return new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, v.z);
		}

		// Viewport point from (0,0) bottom left to (1,1) top right; z is the distance in front of the camera.
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float t = TanHalfFov;
			Vector3 local = new Vector3((position.x * 2f - 1f) * position.z * t * Aspect, (position.y * 2f - 1f) * position.z * t, position.z);
			return transform.position + transform.rotation * local;
		}

		// The ray starts on the near plane and goes away from the camera through the screen point.
		public Ray ScreenPointToRay(Vector3 position)
		{
			float w = Screen.width > 0 ? Screen.width : 1, h = Screen.height > 0 ? Screen.height : 1;
			Vector3 onNear = ViewportToWorldPoint(new Vector3(position.x / w, position.y / h, nearClipPlane));
			return new Ray(onNear, onNear - transform.position);
		}
	}
}
