/*
 * A paged friend picker that shows two friends per row, left and right, and leaves out anyone
 * already in UIManager's selectedFriends. The public populate only stores the list. The private
 * populate builds the visible page, and runs on OnEnable and from paginate. The Facebook button
 * starts a log-on. currentPage and numberOfPages are shared between paginate and populate:
 * paginate clamps the page, and populate recomputes the page count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MFSWindow : MonoBehaviour
{
	private int yOffset;
	public List<FriendRow> friendRows;
	private List<FriendData> friends;
	public Button leftPaginateButton;
	public Button rightPaginateButton;
	public Text pageCount;
	private int numberOfPages;
	private int currentPage;
	public Button topButton;
	public Button facebookButton;

	private void Start()
	{
		this.facebookButton.setPointerEvent(PointerEventType.PointerDown, delegate
		{
			UserManager.instance.facebookLogOn(null);
		}, string.Empty);
	}

	public void populate(List<FriendData> friendData)
	{
		this.friends = friendData;
	}

	/// <summary>
	/// direction is the step just taken, -1, 0 or 1. It is used to record the previous page and to
	/// look up the friend in the same slot on the neighbouring page.
	/// </summary>
	private void populate(int direction = 0)
	{
		if(this.friends != null && this.friendRows != null)
		{
			List<FriendData> currentFriends = removeSelectedFriends();
			// This assumes the page arrived at is one step in `direction` from the previous one.
			UserManager.instance.previousPage = this.currentPage - direction;
			// Each page holds two friends per row. For example, 3 rows and 13 friends give 13 / 6
			// + 1 = 3 pages.
			this.numberOfPages = currentFriends.Count / (this.friendRows.Count * 2) + 1;

			for(int i = 0; i < this.friendRows.Count; i++)
			{
				// The left slot of row i on page p is 2i + p * rows * 2. With 3 rows on page 1,
				// row 2 takes index 10, and its right slot takes 11.
				int index = (i * 2) + (this.currentPage * this.friendRows.Count * 2);
				if(index >= 0 && index < currentFriends.Count)
				{
					this.friendRows[i].gameObject.SetActive(true);
					FriendData friend = currentFriends[index];
					this.friendRows[i].left.setText(friend.name);
					string nextId = string.Empty;
					if(direction != 0){
						// This is the index of the same slot on the page one step further in
						// `direction`. Its id is passed along with the picture request, or an
						// empty string is passed when it falls outside the list.
						int nextIndex = (i * 2) + ((this.currentPage + direction) * this.friendRows.Count * 2);
						if(nextIndex < currentFriends.Count && nextIndex >= 0)
						{
							nextId = currentFriends[nextIndex].id;
						}
					}
					// false marks the left slot, and the right slot below passes true. The current
					// page is sent with each request.
					UserManager.instance.getFacebookProfilePicture(friend.id, this.friendRows[i], false, nextId, this.currentPage);
					index = (i * 2) + (this.currentPage * this.friendRows.Count * 2) + 1;
					if (index < currentFriends.Count){
						this.friendRows[i].right.gameObject.SetActive(true);
						friend = currentFriends[index];
						this.friendRows[i].right.setText(friend.name);
						nextId = string.Empty;
						if(direction != 0){
							int nextIndex = (i * 2) + ((this.currentPage + direction) * this.friendRows.Count * 2) + 1;
							if(nextIndex < currentFriends.Count && nextIndex > 0)
							{
								nextId = currentFriends[nextIndex].id;
							}
						}
						UserManager.instance.getFacebookProfilePicture(friend.id, this.friendRows[i], true, nextId, this.currentPage);
					}else{
						this.friendRows[i].right.gameObject.SetActive(false);
					}
				}else{
					this.friendRows[i].gameObject.SetActive(false);
				}
			}

			// This disables the right button on the last page. Re-enabling it is left to paginate.
			if(this.currentPage >= this.numberOfPages - 1){
				this.rightPaginateButton.interactable = false;
			}
			this.pageCount.text = string.Format("Page {0}/{1}", this.currentPage + 1, this.numberOfPages);
		}else if (this.friends == null || this.friends.Count < 1){
			for(int i = 0 ; i < this.friendRows.Count ; i++){
				this.friendRows[i].gameObject.SetActive(false);
			}
		}
	}

	private void OnEnable()
	{
		this.populate(1);
		if(this.currentPage == 0){
			this.leftPaginateButton.interactable = false;
		}
	}

	/// <summary>
	/// Builds a new list in the original order that skips any friend whose objectId matches a
	/// selected friend. The stored list is not changed.
	/// </summary>
	private List<FriendData> removeSelectedFriends()
	{
		List<FriendData> currentFriends = new List<FriendData>();
		bool containsFriend = false;
		foreach(FriendData friend in this.friends){
			containsFriend = false;
			foreach(FriendData selectedFriend in UIManager.instance.selectedFriends){
				if(selectedFriend.objectId == friend.objectId){
					containsFriend = true;
				}
			}
			if(!containsFriend){
				currentFriends.Add(friend);
			}
		}
		return currentFriends;
	}

	/// <summary>
	/// Returns the first friend with an exactly matching name, or null when none matches.
	/// </summary>
	public FriendData getFriendFromName(string friendName)
	{
		FriendData user = null;
		foreach(FriendData friend in this.friends){
			if(friend.name == friendName){
				user = friend;
				break;
			}
		}
		return user;
	}

	/// <summary>
	/// Moves one page and clamps currentPage to the range 0 to numberOfPages - 1. It sets both
	/// buttons' interactable state before populate redraws with the matching direction.
	/// </summary>
	public void paginate(bool right)
	{
		if(right){
			this.currentPage++;
			if(this.currentPage >= this.numberOfPages-1){
				this.rightPaginateButton.interactable = false;
				this.currentPage = this.numberOfPages-1;
			}
			this.leftPaginateButton.interactable = true;
			this.populate(1);
		}else{
			this.currentPage--;
			if(this.currentPage < 1){
				this.leftPaginateButton.interactable = false;
				this.currentPage = 0;
			}
			this.rightPaginateButton.interactable = true;
			this.populate(-1);
		}
	}
}
