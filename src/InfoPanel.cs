/*
 * Sets the launch button label to "Continue" when the panel starts.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InfoPanel : MonoBehaviour
{
    public Text launchText;

    private void Start()
    {
        this.launchText.text = "Continue";
    }

    private void Update()
    {
    }
}
