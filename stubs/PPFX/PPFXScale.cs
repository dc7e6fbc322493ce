// Stand-in for the particle-effects pack's PPFXScale component: holds the scale applied to its particle systems.
using UnityEngine;

public class PPFXScale : MonoBehaviour
{
	public float particleScale = 1f;
}
