// Stand-in for the Unity engine's physics: layers (LayerMask), colliders, Rigidbody (holds its values, no simulation) and Physics.Raycast, which hits the collider the user points at.
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		// The engine's built-in layers and the project's own layers (from 8 on), as the game's code names them.
		static readonly string[] names = BuildNames();
		static string[] BuildNames()
		{
			string[] n = new string[32];
			n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
			n[8] = "Territory"; n[9] = "CameraTarget"; n[10] = "Fortress"; n[11] = "FighterAnimations"; n[12] = "MarketBlock";
			return n;
		}

		public int value;

		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int bits) => new LayerMask { value = bits };

		public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0) mask |= 1 << layer;
			}
			return mask;
		}
	}

	public class Collider : Component
	{
		[SerializeField] bool enabledValue = true;
		public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
	}

	public class MeshCollider : Collider { }

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;
		public Transform transform => collider != null ? collider.transform : null;
	}

	public static class Physics
	{
		// The collider of the object the user points at; the host sets it while a touch or click is on that object.
		public static Collider pointed;

		// There is no physics world here: a ray hits the pointed collider when it can be hit (alive, its object active,
		// the collider enabled, its layer in the mask) and lies within maxDistance of the ray's origin.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			Collider c = pointed;
			if (!c || !c.gameObject.Live || !c.enabled) return false;
			if (((1 << c.gameObject.layer) & layerMask) == 0) return false;
			Vector3 point = c.transform.position;
			float distance = Vector3.Distance(ray.origin, point);
			if (distance > maxDistance) return false;
			hitInfo = new RaycastHit { collider = c, point = point, distance = distance };
			return true;
		}
	}

	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	// Holds its values; nothing integrates them (no physics simulation runs here).
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public bool useGravity = true;
		public bool isKinematic;
		// The engine's default cap on angular speed, in radians per second.
		const float maxAngularVelocity = 7f;

		// Force and Acceleration act over one physics step; Force and Impulse are divided by the mass.
		Vector3 Change(Vector3 v, ForceMode mode)
		{
			switch (mode)
			{
				case ForceMode.Force: return v * (Time.fixedDeltaTime / mass);
				case ForceMode.Acceleration: return v * Time.fixedDeltaTime;
				case ForceMode.Impulse: return v / mass;
				default: return v;
			}
		}

		public void AddForce(Vector3 force, ForceMode mode) { if (!isKinematic) velocity += Change(force, mode); }
		// The inertia of the body is taken as its mass (no collider shapes to derive it from).
		public void AddTorque(Vector3 torque)
		{
			if (isKinematic) return;
			Vector3 w = angularVelocity + Change(torque, ForceMode.Force);
			angularVelocity = w.magnitude > maxAngularVelocity ? w.normalized * maxAngularVelocity : w;
		}
	}
}
