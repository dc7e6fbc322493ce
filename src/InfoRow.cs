/*
 * Holds the text fields and images for one player's row of stats.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoRow : MonoBehaviour
{
	public Text playerName;
	public Text territories;
	public Text armies;
	public Text cards;
	public Image selectedImage;
	public Image backgroundImage;
}
