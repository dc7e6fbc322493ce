// Stand-in for UnityEngine.Advertisements (Unity Ads): once initialised an ad is always ready, and showing one finishes at once.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		/// <summary>
		/// Always true here, whereas Unity Ads reports true only on the platforms it supports.
		/// </summary>
		public static bool isSupported => true;
		public static bool isInitialized { get; private set; }

		public static void Initialize(string gameId)
		{
			Debug.Log("Advertisement initialised for game " + gameId);
			isInitialized = true;
		}

		public static bool IsReady() => isInitialized;
		public static bool IsReady(string placementId) => isInitialized;

		public static void Show(string placementId, ShowOptions showOptions)
		{
			ShowResult result = IsReady(placementId) ? ShowResult.Finished : ShowResult.Failed;
			Debug.Log("Advertisement " + (placementId ?? "(default placement)") + ": " + result);
			showOptions?.resultCallback?.Invoke(result);
		}
	}
}
