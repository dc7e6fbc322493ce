/*
 * Keeps per-item counts, soft currency included, in PlayerPrefsElite under keys passed through
 * toEncryptedString, and raises OnGoodBalanceChanged after changes. BuyItem checks the currency
 * balance, takes the price and gives one item. The credit methods also mirror each change onto the
 * current ParseUser's "credits" field.
 */
using UnityEngine;

using Parse;

/// <summary>
/// This class contains the method to verify a purchase and query the inventory of all purchases
/// </summary>
public class StoreInventory {
	public const string SOFT_CURRENCY_ID = "currency_soft";

	public delegate void OnGoodBalanceChangedDelegate(string productId, int balance, int amountAdded);
	public static event OnGoodBalanceChangedDelegate OnGoodBalanceChanged;

	/// <summary>
	/// A missing key reads as 0. A stored value that fails VerifyInt is overwritten with 0,
	/// listeners are told balance 0, and 0 is returned.
	/// </summary>
	public static int GetItemBalance(string key) {
		string encryptedKey = GameObjectExtensions.toEncryptedString(key);
		if (PlayerPrefsElite.HasKey(encryptedKey)) {
			if (PlayerPrefsElite.VerifyInt(encryptedKey))
			{
				return PlayerPrefsElite.GetInt(encryptedKey);
			}
			else
			{
				PlayerPrefsElite.SetInt(encryptedKey, 0); // at least reset it to a balance they can have
				//Also inform our balance change delegate so any watchers can reload their data
				if (OnGoodBalanceChanged != null)
				{
					OnGoodBalanceChanged.Invoke(key, 0, 0);
				}
				return 0;
			}

		} 
		else 
		{
			return 0; // there is no balance
		}
	}
	
	public static void BuyItem(string productId, int price)
	{
		// Example: 100 credits and price 30 leave 70 credits and one more of the product. With 20
		// credits, the exception is thrown and nothing changes.
		if (StoreInventory.GetItemBalance(SOFT_CURRENCY_ID) >= price) {
			StoreInventory.TakeItem(SOFT_CURRENCY_ID, price); // take away first
			StoreInventory.GiveItem(productId, 1);

		} else {
			throw new InsufficientFundsException();
		}
	}
	
	/// <summary>
	/// Only existing keys change, and the result isn't clamped, so taking 5 from 3 stores -2.
	/// Listeners get the old balance and the negative amount.
	/// </summary>
	public static void TakeItem(string productId, int quantity) {
		string key = GameObjectExtensions.toEncryptedString(productId);

		if (PlayerPrefsElite.HasKey(key)) {
			int balance = PlayerPrefsElite.GetInt(key);
			PlayerPrefsElite.SetInt(key, balance - quantity);

			if (OnGoodBalanceChanged != null)
			{
				OnGoodBalanceChanged.Invoke(productId, balance, -quantity);
			}
		}
	}

	/// <summary>
	/// Listeners receive the new balance and the previous one, which is 0 when the key was absent.
	/// </summary>
	public static void SetItemBalance(string productId, int balance)
	{
		string key = GameObjectExtensions.toEncryptedString(productId);
		int lastBalance = 0;

		if (PlayerPrefsElite.HasKey(key))
		{
			lastBalance = PlayerPrefsElite.GetInt(key);
			PlayerPrefsElite.SetInt(key, balance);
		}else{
			PlayerPrefsElite.SetInt(key, balance);
		}
		if (OnGoodBalanceChanged != null) {
			OnGoodBalanceChanged.Invoke (productId, balance, lastBalance);
		}

	}

	public static void SetCredits(int amount)
	{
		SetItemBalance(SOFT_CURRENCY_ID, amount);
		//also update the credits on the server
		if (ParseUser.CurrentUser != null)
		{
			ParseUser.CurrentUser["credits"] = amount;
		}
	}

	public static void AddCredits(int amount)
	{
		GiveItem(SOFT_CURRENCY_ID, amount);
		if (ParseUser.CurrentUser != null)
		{
			// The server value is adjusted from its own credits field, not copied from the local
			// balance.
			int currentBalance = ParseUser.CurrentUser.Get<int>("credits");
			ParseUser.CurrentUser["credits"] = amount + currentBalance;
		}
	}

	public static void RemoveCredits(int amount)
	{
		TakeItem(SOFT_CURRENCY_ID, amount);
		if (ParseUser.CurrentUser != null)
		{
			int currentBalance = ParseUser.CurrentUser.Get<int>("credits");
			ParseUser.CurrentUser["credits"] = currentBalance - amount;
		}
	}

	/// <summary>
	/// Listeners get the balance before the addition and the quantity added.
	/// </summary>
	public static void GiveItem(string productId, int quantity) {
		string key = GameObjectExtensions.toEncryptedString(productId);
		int balance = PlayerPrefsElite.GetInt(key);
		PlayerPrefsElite.SetInt(key, balance + quantity);

		if (OnGoodBalanceChanged != null) {
			OnGoodBalanceChanged.Invoke (productId, balance, quantity);
		}
	}


}

public class InsufficientFundsException: System.Exception {
}
