using UnityEngine;

/// <summary>
/// The HUD's card animation clip, as the scene's Animator played it: the "animate" trigger shows the card just earned
/// (the button HudAttributes dressed with its picture and type) for the 2.8 seconds the HUD holds it, then hides it.
/// </summary>
public class CardAnimationClip : MonoBehaviour
{
	public Animator animator;
	public GameObject card;
	const float Length = 2.8f;
	float hideAt = -1f;

	void Update()
	{
		if (animator.GetBool("animate"))
		{
			animator.SetBool("animate", false);
			card.SetActive(true);
			hideAt = Time.time + Length;
		}
		else if (hideAt >= 0f && Time.time >= hideAt)
		{
			card.SetActive(false);
			hideAt = -1f;
		}
	}
}
