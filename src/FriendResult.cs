/// <summary>
/// Wraps a FriendData array in a data property, null until set.
/// </summary>
public class FriendResult {

    public FriendResult() {
    }

    public FriendData[] data { get; set; }
}
