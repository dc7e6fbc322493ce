/*
 * Extends Parse objects and users. It stores saved objects as local files and loads them from
 * JSON. It reads a user's win, loss and forfeit counts and friend list, and turns a failed or
 * canceled task into its Parse exception.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using Parse;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static partial class ParseObjectExtensions
{
	private static Dictionary<string, int> itemIndexOnMap;

	public static void saveToFile(this ParseObject parseObject){
		ApplicationManager.instance.saveParseObjectToFile (parseObject);
	}

	public static void removeFileFromDisk(this ParseObject parseObject){
		// Files are named by object id under the persistent data path; File.Delete does not throw
		// when the file is already gone.
		string path = Application.persistentDataPath + "/" + parseObject.ObjectId + ".data";
		File.Delete (path);
	}

	public static void deserialize(this ParseObject parseObject, string encodedString){
		Dictionary<string,object> decodedString = JsonConvert.DeserializeObject<Dictionary<string,object>> (encodedString);
		
		foreach (var atribute in decodedString) {
			object data = atribute.Value;
			// Nested JSON objects become dictionaries before being added; other values are added
			// as deserialized.
			if(atribute.Value != null && atribute.Value.GetType() == typeof(JObject)){
				data = convertJObjectToDictionary(atribute.Value);
			}
			parseObject.Add(atribute.Key,data);			
		}
		
		object objectId = null;
		// An ObjectID field is both added as a field and copied into ObjectId.
		decodedString.TryGetValue("ObjectID",out objectId);
		if (objectId != null) {
			parseObject.ObjectId = (string)decodedString["ObjectID"];
		}
	}

	/// <summary>
	/// Returns 0 for a null user or a missing field; losses and forfeits follow the same pattern.
	/// </summary>
	public static int wins(this ParseUser user){
		int wins = 0;
		if (user != null && user.ContainsKey("wins")) {
			wins = user.Get<int>("wins");
		}
		return wins;
	}

	public static int losses(this ParseUser user){
		int losses = 0;
		if (user != null && user.ContainsKey("losses")) {
			losses = user.Get<int>("losses");
		}
		return losses;
	}

	public static int forfeits(this ParseUser user){
		int forfeits = 0;
		if (user != null && user.ContainsKey("forfeits")) {
			forfeits = user.Get<int>("forfeits");
		}
		return forfeits;
	}

	public static List<FriendData> getUserFriends(this ParseUser user){
		List<FriendData> friends = null;
		// Returns null without a friendData key, and an empty list when the key holds null.
		if (user != null && user.ContainsKey ("friendData")) {
			friends = new List<FriendData>();
			if (user.ContainsKey ("friendData") && user["friendData"] != null) {
				// A list stored by setUserFriends comes back as is; otherwise the value is read as
				// raw dictionaries from the same user.
				if(user["friendData"].GetType () == typeof(List<FriendData>)){
					
					friends = (List<FriendData>)user["friendData"];
				}else{
					List<object> storedFriends = user.Get<List<object>> ("friendData");
					foreach (var friendData in storedFriends) {
						Dictionary<string,object> friendFields = (Dictionary<string,object>)friendData;
						FriendData friend = new FriendData(); 
						foreach (var atribute in friendFields) {
							// Keys map username to name, objectId to objectId and facebookId to
							// id; other keys are ignored.
							switch(atribute.Key){
							case "username":
								friend.name = (string)atribute.Value;
								break;
							case "objectId":
								friend.objectId = (string)atribute.Value;
								break;
							case "facebookId":
								friend.id = (string)atribute.Value;
								break;
							}	
						}
						friends.Add(friend);		
					}
				}
			}	
		}
		return friends;
	}

	public static void setUserFriends(this ParseUser user, List<FriendData> newFriends){
		user ["friendData"] = newFriends;
	}
	
	public static ParseException handleErrors(this System.Threading.Tasks.Task task, string functionName, bool retryOnRevokedSession = true){
		
		ParseException exception = null;
		// Returns null for a task that finished normally; for a canceled or faulted task the last
		// matching inner exception is returned.
		if (task.IsCanceled)
		{
			if (task.Exception != null)
			{
				foreach (Exception e in task.Exception.InnerExceptions)
				{
					exception = (ParseException)e;
				}
			}
			Debug.Log("The call was canceled on function " + functionName);
		}
		else if(task.IsFaulted)
		{
			foreach (Exception e in task.Exception.InnerExceptions)
			{
				if(e as ParseException != null){
					exception = e as ParseException;
				}
			}
			if (exception != null) {
				Debug.Log("The call was faulted for function " + functionName + " : " + exception.ToString());
			}else{
				Debug.Log("The call was faulted for function " + functionName);
			}
		}
		// The loading screen is hidden only when a Parse exception was found.
		if(exception != null){
			ApplicationManager.instance.loadingScreen.gameObject.SetActive(false);				
		}
		return exception;
	}
}
