/*
 * Puts the object on the CameraTarget layer. When applyBacksideMaterial is set, it appends
 * UIManager's planet backside material to the renderer and attaches two orientation doodads at the
 * poles. Update scrolls that material's texture offset over time, and OnDestroy sets the offset
 * back to zero.
 */
using UnityEngine;

/// <summary>
/// Camera target.
/// </summary>
public class CameraTarget : MonoBehaviour {

	public int maxDistance;
	public int minDistance;
	public int radius;
	public int defaultDistance;
	public int switchDistance;

	public float backsideXSpeed = 0.08f;
	public float backsideYSpeed = 0.15f;

	public bool applyBacksideMaterial = true;

	float offSet;
	Material planetBacksideMaterial;
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start ()
	{
		gameObject.layer = LayerMask.NameToLayer ("CameraTarget");

		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		if (meshRenderer != null && applyBacksideMaterial) {
			// The back of the planets.
			var sharedMaterials = new Material[meshRenderer.materials.Length + 1];
			for(int i = 0; i < meshRenderer.materials.Length; i++) {
				sharedMaterials[i] = meshRenderer.materials[i];
			}
			sharedMaterials [meshRenderer.materials.Length] = UIManager.instance.planetBacksideMaterial;
			planetBacksideMaterial = UIManager.instance.planetBacksideMaterial;
			meshRenderer.materials = sharedMaterials;


		}

		if (applyBacksideMaterial) {
			GameObject doodad = GameObject.Instantiate (UIManager.instance.orientationDoodad);
			// The scale factor is radius/220 times 0.75, so a radius of 220 gives 0.75 of the
			// prefab's scale. The doodad sits 2% beyond the radius along the up axis.
			doodad.transform.localScale *= ((float)radius/220) * 0.75f;
			doodad.transform.position = transform.position + transform.up * (radius*1.02f);
			doodad.transform.up = transform.up;
			doodad.transform.parent = transform;


			// The second doodad mirrors the first below the object, with its up axis flipped.
			doodad = GameObject.Instantiate (UIManager.instance.orientationDoodad);
			doodad.transform.localScale *= ((float)radius/220) * 0.75f;
			doodad.transform.position = transform.position + transform.up * (radius*-1.02f);
			doodad.transform.rotation = Quaternion.Euler (doodad.transform.rotation.x, doodad.transform.rotation.y, 180);
			doodad.transform.up = -transform.up;
			doodad.transform.parent = transform;
		}

	}

	void Update () {
		if (planetBacksideMaterial != null) {
			// offSet accumulates seconds, so after 10 seconds the default speeds give an offset of
			// (0.8, 1.5).
			offSet+=Time.deltaTime;
			planetBacksideMaterial.mainTextureOffset = new Vector2(offSet * backsideXSpeed, offSet *backsideYSpeed);
		}
	}

	void OnDestroy () {
		// Resets the scroll so the material does not keep the shifted offset after this object is
		// destroyed.
		if (planetBacksideMaterial != null) {
			planetBacksideMaterial.mainTextureOffset = Vector2.zero;
		}
	}
}
