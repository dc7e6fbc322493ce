/*
 * Holds a non-player character's name, expression sprites and color, set in the editor.
 */
using UnityEngine;

public class NpcConfiguration : MonoBehaviour
{
	public string firstName;
	public string lastName;
	public Sprite defaultExpression;
	public Sprite angry;
	public Sprite worried;
	public Sprite happy;
	public Sprite openMouth;
	public Color color;
}
