/*
 * Extension methods that push a Rigidbody away from a point if it lies within a radius of a
 * center. The shorter overloads pass a zero offset and ForceMode.Force, then forward to the full
 * version.
 */
using UnityEngine;

public static class PPFXRigidbodyExtensions {

	public static void AddExplosionForce (this Rigidbody body, float explosionForce, Vector3 explosionRadiusCenter, float explosionRadius)	{
		AddExplosionForce (body, explosionForce, explosionRadiusCenter, explosionRadius, new Vector3(0F, 0F, 0F));
	}

	public static void AddExplosionForce (this Rigidbody body, float explosionForce, Vector3 explosionRadiusCenter, float explosionRadius, Vector3 explosionOriginPoint)	{
		AddExplosionForce (body, explosionForce, explosionRadiusCenter, explosionRadius, explosionOriginPoint, ForceMode.Force);
	}

	public static void AddExplosionForce (this Rigidbody body, float explosionForce, Vector3 explosionRadiusCenter, float explosionRadius, Vector3 explosionOriginPoint, ForceMode mode) {
		// The inclusive range test uses only the body's position, and there is no falloff inside
		// the radius.
		if (Vector3.Distance(body.transform.position, explosionRadiusCenter) <= explosionRadius) {

			// The direction is not normalized, so the push grows with distance: a body at (3,0,0)
			// with a zero center and force 10 gets (3,0,0)*2 = (6,0,0), and a body exactly at
			// center plus offset gets none.
			var dir = (body.transform.position - (explosionRadiusCenter + explosionOriginPoint));
			body.AddForce(dir * (explosionForce / 5F), mode);

		}
	}
}
