// Stands in for the game's Parse cloud code: credits, purchases with credits, inventory and the frigate exchange.
using System;
using Newtonsoft.Json.Linq;

namespace Parse
{
	internal static partial class CloudFunctions
	{
		/// <summary>Parameters only a store purchase carries. The stand-in cannot verify a store receipt, so a
		/// call that carries one is refused and grants nothing.</summary>
		static readonly string[] receiptFields = { "receipt", "originalJson", "transactionId", "productId", "payer", "passedClientValidation", "platform", "currencyCode" };

		static JObject Config()
		{
			return ParseServer.ReadServerFile("config.json") ?? new JObject();
		}

		/// <summary>amount [, rating] → the caller's new credit balance. A rating reward is given once per
		/// account, in the amount the config sets (ratingRewardAndroid). A call with store receipt
		/// fields is refused. The balance never goes below 0.</summary>
		static JToken AddCredits(CloudRequest request)
		{
			JObject user = request.RequireUser();
			foreach (string field in receiptFields)
				if (request.Params[field] != null)
					throw Fail("Receipt validation failed: the purchase could not be verified");
			if (!request.Has("amount"))
				throw Fail("amount required");
			int amount = request.Int("amount", 0);
			if (request.Bool("rating"))
			{
				if (user["recievedRatingReward"] != null && (bool)user["recievedRatingReward"])
					throw Fail("Rating reward already received");
				JToken configured = Config()["ratingRewardAndroid"];
				if (configured != null && configured.Type == JTokenType.Integer)
					amount = (int)configured;
				user["recievedRatingReward"] = true;
			}
			int balance = IntField(user, "credits") + amount;
			if (balance < 0)
				throw Fail("Insufficient credits");
			user["credits"] = balance;
			SaveUser(user);
			return balance;
		}

		/// <summary>itemName, quantity, price → the new balance after taking the price from the stored
		/// balance and adding the item to the stored inventory. The config's priceOverrides set the
		/// price of an item when they name it; otherwise the market price the game sends is used.</summary>
		static JToken BuyItem(CloudRequest request)
		{
			JObject user = request.RequireUser();
			string itemName = request.String("itemName");
			if (string.IsNullOrEmpty(itemName))
				throw Fail("itemName required");
			int quantity = request.Int("quantity", 1);
			if (quantity < 1)
				throw Fail("quantity must be at least 1");
			int price = request.Int("price", -1);
			var overrides = Config()["priceOverrides"] as JObject;
			JToken overridden = overrides == null ? null : overrides[itemName];
			if (overridden != null && (overridden.Type == JTokenType.Integer || overridden.Type == JTokenType.Float))
				price = (int)Math.Round((double)overridden);
			if (price < 0)
				throw Fail("Unknown price for " + itemName);
			int cost = price * quantity;
			int balance = IntField(user, "credits");
			if (balance < cost)
				throw Fail("Insufficient credits");
			balance -= cost;
			user["credits"] = balance;
			JObject entry = InventoryEntry(user, itemName, true);
			entry["quantity"] = IntField(entry, "quantity") + quantity;
			SaveUser(user);
			return balance;
		}

		/// <summary>itemName, quantity → takes that many of the item from the stored inventory; refused when
		/// the inventory holds fewer.</summary>
		static JToken ConsumeItem(CloudRequest request)
		{
			JObject user = request.RequireUser();
			string itemName = request.String("itemName");
			int quantity = request.Int("quantity", 1);
			JObject entry = InventoryEntry(user, itemName, false);
			if (entry == null || IntField(entry, "quantity") < quantity || quantity < 1)
				throw Fail("Not enough " + itemName + " in the inventory");
			entry["quantity"] = IntField(entry, "quantity") - quantity;
			SaveUser(user);
			return null;
		}

		/// <summary>No parameters. The frigate makes one exchange run, then is away for the config's
		/// frigateWaitTime minutes; a second run before it is back is refused. Answers the caller's user.</summary>
		static JToken ExchangeResources(CloudRequest request)
		{
			JObject user = request.RequireUser();
			JToken wait = Config()["frigateWaitTime"];
			int minutes = wait != null && wait.Type == JTokenType.Integer ? (int)wait : 0;
			DateTime now = DateTime.UtcNow;
			DateTime? last = ParseCoder.ParseDate((string)user["lastExchange"]);
			if (last.HasValue && now < last.Value.AddMinutes(minutes))
				throw Fail("The frigate has not returned yet");
			user["lastExchange"] = ParseCoder.FormatDate(now);
			SaveUser(user);
			return ParseServer.ObjectResult("_User", user, user);
		}

		/// <summary>The inventory holds one {itemName, quantity} entry per item.</summary>
		static JObject InventoryEntry(JObject user, string itemName, bool create)
		{
			JArray inventory = ArrayField(user, "inventory");
			foreach (JToken entry in inventory)
				if (entry is JObject && (string)entry["itemName"] == itemName)
					return (JObject)entry;
			if (!create)
				return null;
			var added = new JObject { ["itemName"] = itemName, ["quantity"] = 0 };
			inventory.Add(added);
			return added;
		}
	}
}
