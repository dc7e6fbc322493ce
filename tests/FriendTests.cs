/*
 * These tests play several devices against one shared server folder, all inside a single GameRun.
 * Use points run.device at a named folder under run.root before each Launch, because Launch passes
 * run.device to the game as DEVICE_DATA. Assertions read what the game left on disk: All and User
 * read the server's per-class JSON records, PushId reads the current device's push id, and one
 * test edits the device's PlayerPrefs.json between launches. Each Launch is a fresh process, so
 * state carries from one step to the next only through these two folders.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>Friends, Facebook sign-in and push (O6), through the start's host; several devices share one server.</summary>
public class FriendTests
{
	/// <summary>
	/// This overwrites the mutable field, so every later Launch and PushId acts on this device
	/// until Use is called again.
	/// </summary>
	static void Use(GameRun run, string device) => run.device = Path.Combine(run.root, device);

	/// <summary>
	/// Directory.GetFiles throws if the class folder does not exist yet, so call this only after
	/// the server has written at least one record of that class.
	/// </summary>
	static JObject[] All(GameRun run, string className) =>
		Directory.GetFiles(Path.Combine(run.server, "classes", className), "*.json").Select(f => JObject.Parse(File.ReadAllText(f))).ToArray();

	/// <summary>
	/// Single throws when no user or more than one user has that username, so every lookup also
	/// asserts that the name is unique.
	/// </summary>
	static JObject User(GameRun run, string name) => All(run, "_User").Single(u => (string)u["username"] == name);

	/// <summary>
	/// Trim drops the trailing newline so the id compares equal to the strings stored in the
	/// server's pushIds arrays.
	/// </summary>
	static string PushId(GameRun run) => File.ReadAllText(Path.Combine(run.device, "onesignal_id.txt")).Trim();

	/// <summary>This device's user joins an online game against a random opponent, under that name.</summary>
	static string JoinRandomGame(GameRun run, string device, string name)
	{
		Use(run, device);
		// All these steps run in one process; callers ignore the printed output and check the
		// server records instead.
		return run.Launch("click MainNewGame", "click OnlineRandomGame", "click TutorialNext", "type UserNameInput " + name,
			"click UserNameAccept", "click PlayerSlot1", "click NewGameLaunch");
	}

	/// <summary>
	/// The {0} placeholder is filled with string.Format, and the final MarketClose leaves the
	/// market so that the commands appended after it start outside it.
	/// </summary>
	static readonly string[] Rename = { "click MainMarket", "click Nav Profile", "click ProfileNameChange", "type UserNameInput {0}", "click UserNameAccept", "click MarketClose" };

	[Fact]
	public void AFriendAddedInAGameShowsInTheNewGameMenuAndRecentOpponentsKeepTen()
	{
		using (var run = new GameRun())
		{
			JoinRandomGame(run, "alice", "ALICE");
			JoinRandomGame(run, "bob", "BOB");
			// Two random joins leave exactly one MapState record, so Bob's join was matched into
			// Alice's game rather than starting a second one.
			Assert.Single(All(run, "MapState"));
			string bob = (string)User(run, "BOB")["objectId"];

			// Alice has met ten opponents before this game.
			Use(run, "alice");
			string prefsFile = Path.Combine(run.device, "PlayerPrefs.json");
			JObject prefs = JObject.Parse(File.ReadAllText(prefsFile));
			// The list is stored as a JSON string inside the prefs object, not as a nested array,
			// which is why the check further down parses it a second time.
			prefs["recentFriends"] = new JArray(Enumerable.Range(0, 10).Select(i => new JObject { ["name"] = "Old" + i, ["id"] = "", ["email"] = "", ["objectId"] = "old" + i })).ToString();
			File.WriteAllText(prefsFile, prefs.ToString());

			// The first screen is taken before adding the sender of message row 0 and the second
			// after confirming; the Add button disappearing shows the add took effect.
			string game = run.Launch("click MainMarket", "click TutorialCancelArea", "click Launch Classic", "wait 5", "click MessageButton", "screen",
				"click MessageRow0Add", "click DialogButton1", "wait 1", "screen");
			string[] screens = GameRun.Screens(game);
			Assert.Contains("text MessageRow0Name: Bob", screens[0]);
			Assert.Contains("button MessageRow0Add", screens[0]);
			Assert.DoesNotContain("button MessageRow0Add", screens[1]);
			// The server's friendData on Alice's user must hold exactly one entry, and it must be
			// Bob's objectId.
			Assert.Equal(bob, (string)User(run, "ALICE")["friendData"].Single()["objectId"]);

			// The first screen, after SelectAI, lists BOB under his username with the default
			// picture; the second, after SelectHuman, lists Bob and shows two pages.
			string menu = run.Launch("click MainNewGame", "click OnlineFriendsGame", "click PlayerSlot1", "click SelectAI", "screen",
				"click FriendsClose", "click SelectHuman", "screen");
			screens = GameRun.Screens(menu);
			Assert.Contains("button Friend BOB [MFSFriendButton]", screens[0]);
			Assert.Contains("picture Friend BOB: DefaultProfilePicture", screens[0]);
			Assert.Contains("button Friend Bob [MFSFriendButton]", screens[1]);
			Assert.Contains("text FriendsPage: Page 1/2", screens[1]);
			JArray recent = JArray.Parse((string)JObject.Parse(File.ReadAllText(prefsFile))["recentFriends"]);
			// Worked example: Bob is pushed to the front, so old0 moves to index 1 and old8 to
			// index 9. old9 is dropped, so the list stays at ten entries.
			Assert.Equal(new[] { bob, "old0", "old8" }, new[] { recent[0], recent[1], recent[9] }.Select(f => (string)f["objectId"]));
			Assert.Equal(10, recent.Count);
			Assert.Empty(GameRun.Errors(game + menu));
		}
	}

	[Fact]
	public void FacebookLinksOrLogsInLoadsFriendsWithPicturesAndLogsOutToTheDeviceAccount()
	{
		using (var run = new GameRun())
		{
			Use(run, "bob");
			// No facebook_user.json is written for Bob, so this link relies on the game's default
			// account; the facebookId it stores is read back just below.
			run.Launch(Rename.Select(c => string.Format(c, "BOB")).Concat(new[] { "click MainFacebook", "wait 1" }).ToArray());
			string bobFacebook = (string)User(run, "BOB")["facebookId"];
			// Cy keeps the random name of a new account (too long for a friend button).
			Use(run, "cy");
			run.Launch("click MainFacebook", "wait 1");
			// At this point only Bob's and Cy's users exist, so Cy's is the single user whose
			// facebookId differs from Bob's. A null facebookId would also pass this test.
			string cyName = (string)All(run, "_User").Single(u => (string)u["facebookId"] != bobFacebook)["username"];
			string cyFacebook = (string)User(run, cyName)["facebookId"];
			string cyPush = PushId(run);

			// Alice's Facebook account, with her Facebook friends: Cy and Bob play, Carol does not.
			Use(run, "alice");
			var account = new JObject { ["id"] = "100", ["name"] = "Alice Face", ["email"] = "alice@example.org", ["friends"] = new JArray(
				new JObject { ["id"] = cyFacebook, ["name"] = "Cy Face" }, new JObject { ["id"] = bobFacebook, ["name"] = "Bob Face" }, new JObject { ["id"] = "999", ["name"] = "Carol" }) };
			// The device folder may not exist before its first launch, and the account file must
			// be in place before the game starts.
			Directory.CreateDirectory(run.device);
			File.WriteAllText(Path.Combine(run.device, "facebook_user.json"), account.ToString());
			// In one launch, Alice renames herself, links Facebook, and opens the friends list
			// (screen 0). She then taps FriendsTop, opens her profile (screen 1), and logs out of
			// Facebook (screen 2).
			string alice = run.Launch(Rename.Select(c => string.Format(c, "ALICE")).Concat(new[] { "click MainFacebook", "wait 1",
				"click MainNewGame", "click OnlineFriendsGame", "click PlayerSlot1", "click SelectAI", "screen", "click FriendsTop",
				"click FriendsClose", "click CloseSelection", "click NewGameBack", "click MainMarket", "click Nav Profile", "screen",
				"click ProfileFacebook", "wait 1", "screen" }).ToArray());
			string[] screens = GameRun.Screens(alice);
			Assert.Contains("button Friend Bob Face [MFSFriendButton]", screens[0]);
			Assert.Contains("picture Friend Bob Face: " + bobFacebook + " picture", screens[0]);
			Assert.DoesNotContain("Cy Face", screens[0]);
			Assert.DoesNotContain("Carol", screens[0]);
			// All three Facebook friends get the invite, including Carol, who has no user on the
			// server.
			Assert.Contains("FB.AppRequest 'Invite your friends to play': Star Engine sent to 3 friend(s)", alice);
			Assert.Contains("text ProfileFacebookName: Alice Face", screens[1]);
			Assert.Contains("button ProfileFacebook [Untagged]: Log Out", screens[1]);
			Assert.Contains("text DialogText: You are now disconnected from facebook", screens[2]);
			Assert.Contains("text ProfileUserName: ALICE", screens[2]);
			JObject aliceUser = User(run, "ALICE");
			Assert.Equal(new[] { "100", "Alice Face", "alice@example.org" }, new[] { "facebookId", "facebookName", "email" }.Select(k => (string)aliceUser[k]));
			// The friend order follows the order of the Facebook friends list; Carol is absent
			// because she has no user.
			Assert.Equal(new[] { cyName, "BOB" }, aliceUser["friendData"].Select(f => (string)f["username"]));

			// On Cy's device, Alice's Facebook account logs in to Alice's user; logging out comes back to Cy's.
			Use(run, "cy");
			// The same account object is reused for Cy's device, with a token key set to null.
			account["token"] = null;
			File.WriteAllText(Path.Combine(run.device, "facebook_user.json"), account.ToString());
			string asAlice = run.Launch("click MainFacebook", "wait 1", "click MainMarket", "click Nav Profile", "screen");
			Assert.Contains("text ProfileUserName: ALICE", GameRun.Screens(asAlice)[0]);
			// Logging in as Alice on Cy's device adds Cy's push id to Alice's user.
			Assert.Contains(cyPush, User(run, "ALICE")["pushIds"].Values<string>());
			// DialogButton3 answers the dialog that appears after ProfileFacebook logs out.
			string back = run.Launch("click MainMarket", "click Nav Profile", "click ProfileFacebook", "wait 1", "click DialogButton3", "screen");
			Assert.Contains("text ProfileUserName: Username not set", GameRun.Screens(back)[0]);
			Assert.DoesNotContain(cyPush, User(run, "ALICE")["pushIds"].Values<string>());
			// After the logout, Cy's push id leaves Alice's user and is back on Cy's own user.
			Assert.Contains(cyPush, User(run, cyName)["pushIds"].Values<string>());
			Assert.Empty(GameRun.Errors(alice + asAlice + back));
		}
	}

	[Fact]
	public void ATurnIsPushedToTheOtherDeviceWhichToastsAndOpensTheGame()
	{
		using (var run = new GameRun())
		{
			JoinRandomGame(run, "alice", "ALICE");
			Assert.Contains(PushId(run), User(run, "ALICE")["pushIds"].Values<string>());
			JoinRandomGame(run, "bob", "BOB");
			string bobPush = PushId(run);

			// Alice, the first player, places her fighters on one of her territories and ends her turn (the
			// camera turns to the South planet for D-F).
			JObject game = All(run, "MapState").Single();
			// This picks the territory with the smallest name among those owned by player 0, using
			// ordinal string comparison.
			string territory = ((JObject)game["territoryToOwnerMap"]).Properties().Where(p => (int)p.Value == 0).Min(p => p.Name);
			Use(run, "alice");
			// The army count is read from the server's record before the launch, so the command
			// places every placeable army.
			int armies = (int)game["placeableArmies"];
			// Names ordering before "D" need no planet switch, so a zero wait takes that slot; D
			// and later use FastSwitchButton.
			string turn = run.Launch("click MainMarket", "click TutorialCancelArea", "click Launch Classic", "wait 5",
				territory.CompareTo("D") < 0 ? "wait 0" : "click FastSwitchButton", "tap " + territory, "click FudAmount " + armies, "wait 2",
				"click TutorialCancelArea", "click NextStageButton", "click TutorialCancelArea", "click NextStageButton", "wait 5", "screen");
			Assert.Contains("text StatusBox: Bob's turn", GameRun.Screens(turn)[0]);
			// Ending the turn leaves a _Push record addressed to Bob's device.
			Assert.Contains(All(run, "_Push"), p => p["pushIds"].Values<string>().Contains(bobPush));

			Use(run, "bob");
			string bob = run.Launch("wait 2", "screen", "click ToastClickArea", "wait 8", "screen");
			string[] screens = GameRun.Screens(bob);
			Assert.Contains("OneSignal: notification 'Your turn on Classic.'", bob);
			Assert.Contains("text ToastText: Your turn against Alice on Classic.", screens[0]);
			Assert.Contains("(Classic,", screens[1]);
			// Worked example: a territory starting with 1 army gets 3 placed, so it shows "4
			// armies".
			Assert.Contains("territory " + territory + ": Alice, " + (1 + armies) + " armies", screens[1]);
			Assert.Contains("fighters to place", screens[1]);
			// Once Bob's device has received it, no _Push record targets Bob's id any more.
			Assert.DoesNotContain(All(run, "_Push"), p => p["pushIds"].Values<string>().Contains(bobPush));
			Assert.Empty(GameRun.Errors(turn + bob));
		}
	}
}
