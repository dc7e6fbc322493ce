/*
 * Menu entry for one tutorial: setTutorial shows its title and first step's sprite, so the
 * tutorial needs at least one step, and pressing the button opens it through TutorialManager in
 * menu mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialItem : MonoBehaviour {

	public Text title;
	public Image preivewImage;
    public Button button;

    TutorialManager.Tutorial _tutorial;

    public void setTutorial(TutorialManager.Tutorial tutorial)
    {
        _tutorial = tutorial;
        preivewImage.sprite = tutorial.tutorialSteps[0].sprite;
        title.text = tutorial.title;

        button.setPointerEvent(PointerEventType.PointerDown, () =>
        {
            TutorialManager.instance.showTutorial(_tutorial.id, true);
        }, "accept");
    }

}
