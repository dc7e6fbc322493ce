/*
 * Keeps the given id on every call, but loads the picture into the image only while the slot is
 * active in the hierarchy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FriendSlot : MonoBehaviour
{
	public Button button;
	public Image image;

	public String facebookId
	{
		get;
		private set;
	}

	public void loadFacebookProfilePicture(String facebookIdTarget)
	{
		facebookId = facebookIdTarget;
		if(gameObject.activeInHierarchy == true)
		{
			UserManager.instance.loadFacebookPhotoIntoImage(facebookIdTarget, image);
		}
	}
}
