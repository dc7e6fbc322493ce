using System;

/// <summary>
/// Unix time in seconds, as MapState.expireTime and the server's map requests keep it.
/// </summary>
public static class DateTimeExtensions {

	static readonly DateTime UNIX_EPOCH = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Seconds since 1970-01-01 UTC. A local or unspecified time is taken as local time.
	/// </summary>
	public static long toUnixTime(this DateTime dateTime){
		return (long)Math.Floor ((dateTime.ToUniversalTime () - UNIX_EPOCH).TotalSeconds);
	}

	/// <summary>
	/// The local time of a Unix time in seconds, so it compares with DateTime.Now.
	/// </summary>
	public static DateTime fromUnixTime(this long unixTime){
		return UNIX_EPOCH.AddSeconds (unixTime).ToLocalTime ();
	}
}
