/*
 * Holds a row of two friend slots plus four spare slots, previous and next for each side, cloned
 * from friendSlotCache. instantiateCache creates them and sets the flag even with no template;
 * OnDisable destroys any spares and clears the references and the flag, so they must be created
 * again after the row is re-enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FriendRow : MonoBehaviour
{
	public FriendSlot leftSlot;
	public FriendSlot rightSlot;
	public Button left;
	public Image leftProfile;
	public Button right;
	public Image rightProfile;

	public FriendSlot friendSlotCache;

	public FriendSlot leftPrevious
	{
		get;
		set;
	}
	public FriendSlot leftNext
	{
		get;
		set;
	}
	public FriendSlot rightPrevious
	{
		get;
		set;
	}
	public FriendSlot rightNext
	{
		get;
		set;
	}
	public Boolean isCacheInstantiated
	{
		get;
		private set;
	}

	public void instantiateCache()
	{
		if(friendSlotCache != null)
		{
			leftPrevious = Instantiate(friendSlotCache);
			leftNext = Instantiate(friendSlotCache);
			rightPrevious = Instantiate(friendSlotCache);
			rightNext = Instantiate(friendSlotCache);
		}
		isCacheInstantiated = true;
	}

	void OnDisable()
	{
		if(leftPrevious != null)
		{
			Destroy(leftPrevious.gameObject);
		}
		if(leftNext != null)
		{
			Destroy(leftNext.gameObject);
		}
		if(rightPrevious != null)
		{
			Destroy(rightPrevious.gameObject);
		}
		if(rightNext != null)
		{
			Destroy(rightNext.gameObject);
		}
	
		leftPrevious = null;
		leftNext = null;
		rightPrevious = null;
		rightNext = null;
		isCacheInstantiated = false;
	}
}
