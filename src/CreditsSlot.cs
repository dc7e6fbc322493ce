/*
 * Holds one credits slot's title, price text, buy button and item id.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsSlot : MonoBehaviour
{
    public Text title;
	public Text price;
	public Button button;
	public string itemId;
}
