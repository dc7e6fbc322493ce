/*
 * Holds a battle space's preview, thumbnail, scene name, title and description.
 */
using UnityEngine;

public class BattleSpaceConfiguration : MonoBehaviour {
    public GameObject preview;
    public Sprite thumbnail;
    public string levelName;
    public string title;
    public string description;

}
