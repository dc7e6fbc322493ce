/// <summary>
/// Holds name, id, email and objectId as settable strings; the argument constructor takes objectId
/// before email, both defaulting to empty.
/// </summary>
public class FriendData {
    public FriendData() {
    }

    public FriendData(string _name, string _id, string _objectId = "", string _email = "") {
        name = _name;
        id = _id;
        email = _email;
        objectId = _objectId;
    }

    public string name { get; set; }
    public string id { get; set; }
    public string email { get; set; }
    public string objectId { get; set; }
}
