/*
 * Registers MapState as a Parse object subclass when this Unity component's Awake runs.
 */
using UnityEngine;
using Parse;

public class ExtraParseInitialization : MonoBehaviour {
    private void Awake()
    {
        ParseObject.RegisterSubclass<MapState>();
    }
}
