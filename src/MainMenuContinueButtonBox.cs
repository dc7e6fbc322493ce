/*
 * Holds the buttons and texts of the main menu's continue box, with no logic of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuContinueButtonBox : MonoBehaviour
{
    public Button continueButton;
    public Button deleteButton;
    public Button newGameButton;
    public Text textHeader;
    public Text textContent;
}
