// Stand-in for the Space Unity skybox camera script (SU_SpaceSceneCamera): plain, it renders nothing.
using UnityEngine;

public class SU_SpaceSceneCamera : MonoBehaviour
{
}
