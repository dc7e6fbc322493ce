/*
 * Keeps one button of a group selected at a time, marking the selection by making that button
 * non-interactable while the others stay clickable. A button can be selected directly or by its
 * text. Selecting plays an accept sound unless told not to, notifies selectCallback and remembers
 * the requested text for currentSelectedButtonText.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UniqueButtonSelector : MonoBehaviour
{
    public List<Button> buttons { get; set; }

    public delegate void OnSelectCallback(Button selectedButton);
    public OnSelectCallback selectCallback;

    public int defaultSelected;

    private Button currentSelectedButton;
    private string attemptedSelectedText;

    void Start()
    {
        if(buttons != null && buttons.Count > 0)
        {
            // An out-of-range default only disables the first button, with no sound or callback,
            // and leaves the remembered text unset.
            if(defaultSelected >= buttons.Count)
            {
                buttons[0].interactable = false;
            }
            else
            {
                setButtonSelected(buttons[defaultSelected]);
            }
        }
    }

    public void setButtonSelected(Button selectedButton, bool playSound = true)
    {
        if (buttons != null)
        {
            foreach (Button button in buttons)
            {
                button.interactable = true;
            }
        }
        selectedButton.interactable = false;
        currentSelectedButton = selectedButton;
        if (playSound == true)
        {
            SoundManager.PlaySFX("accept");
        }

        if(selectCallback != null)
        {
            selectCallback(selectedButton);
        }

        // The string overload overwrites this with its own argument after this call returns.
        attemptedSelectedText = selectedButton.getText();
    }

    public void setButtonSelected(string buttonText, bool playSound = true)
    {        
        if (buttons != null)
        {
            foreach (Button button in buttons)
            {                
                if (button.getText() == buttonText)
                {
                    setButtonSelected(button, playSound);
                    break;
                }
            }
        }

        // This is set even when no button matched, so the reported text can name a button that was
        // never selected.
        attemptedSelectedText = buttonText;
    }

    public string currentSelectedButtonText()
    {
        return attemptedSelectedText;
    }

    private void OnDisable()
    {
        // With an empty list, the selection loops find nothing until the buttons are assigned
        // again.
        buttons = new List<Button>();
    }
}
