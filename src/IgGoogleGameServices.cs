using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public static class IgGoogleGameServices {
	public static object loginMarker { get; private set; }

	private static AndroidJavaObject helper;

	private static bool cloudProcessing = false;

	public class Achievement {
		public string id;
		public string name;
		public int steps;
		public int totalSteps;
		public bool unlocked;
		public bool incremental;
	}

	public class LeaderboardPlayerScore : IgLeaderBoards.LeaderBoardScores {
		public bool found;
		public bool success;
	}

	public class LeaderboardTopScores {
		public readonly List<IgLeaderBoards.LeaderBoardScores> scores = new List<IgLeaderBoards.LeaderBoardScores>();
		public int playerIdx = -1;
		public bool success;
	}

	public class CloudOperationResult {
		public bool success;
		public string data;
	}

	public static bool Init(string clientId, string accountName) {
		if(Application.platform != RuntimePlatform.Android) return false;
		if(helper != null) return true;
		#if UNITY_ANDROID
		using (AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject activity = activityClass.GetStatic<AndroidJavaObject> ("currentActivity"))
			{
				try {
					helper = new AndroidJavaObject ("ru.dalvivio.GoogleGameServices");
				} catch (Exception) {
					// on error no google-services package
					return false;
				}
				if(activity != null && helper != null) {
					helper.Call<bool>("init", activity, accountName != null ? accountName : string.Empty);
					return true;
				}
				return false;
			}
		}
		#else
			return false;
		#endif
	}

	public static void Close() {
		SignOut();
		if(Application.platform != RuntimePlatform.Android) return;
		if(helper == null) return;
		helper.Call("finish");
		helper.Dispose();
		helper = null;
	}

	/// <summary>Non blocking, call in Update</summary>
	public static bool SignIn() {
		if(helper == null) return false;
		return helper.Call<bool>("SignIn");
	}

	public static void SignOut() {
		if(helper == null) return;
		helper.Call("SignOut");
		loginMarker = null;
	}

	public static IEnumerator WaitSignIn() {
		while(helper != null) {
			if(!string.IsNullOrEmpty(helper.Call<string>("GetAuthResult"))) {
				if(helper.Call<string>("GetAuthResult") == "success") loginMarker = new object();
				break;
			}
			yield return null;
		}
	}

	public static bool IsLoggedIn() {
		return helper != null && helper.Call<string>("GetAuthResult") == "success" && loginMarker != null;
	}

	public static bool IsSignedIn() {
		return helper != null && helper.Call<bool>("HasAuthorised");
	}

	public static bool NeedSignout() {
		return IsLoggedIn() && helper != null && !helper.Call<bool>("CheckExtendedSignIn");
	}

	public static void ShowAllLeaderBoards() {
		if(helper == null) return;
		helper.Call("showAllLeaderBoards");
	}

	public static IEnumerator LoadAchievements(List<Achievement> result) {
		result.Clear();
		if(helper == null) yield break;
		if(!IsLoggedIn()) yield break;
		helper.Call("LoadAchievements");
		while(IsLoggedIn()) {
			if(!helper.Call<bool>("IsAchievementsLoaded")) {
				yield return null;
			} else {
				int size = helper.Call<int>("GetNumberAchievements");
				for(int i=0; i<size; i++) {
					var ach = new Achievement();
					ach.id = helper.Call<string>("GetAchievementId", i);
					ach.name = helper.Call<string>("GetAchievementName", i);
					ach.totalSteps = helper.Call<int>("GetAchievementTotalSteps", i);
					ach.incremental = (ach.totalSteps != 0);
					ach.steps = 0;
					ach.unlocked = false;
					int steps = helper.Call<int>("GetAchievementSteps", i);
					if(steps == -3) continue;
					if(steps == -1) {
						ach.unlocked = true;
						ach.steps = ach.totalSteps;
					} else if (steps >= 0) {
						ach.steps = steps;
					}
					result.Add(ach);
				}
				break;
			}
		}
	}

	public static void ShowLeaderBoards(string leaderBoardId) {
		if(helper == null) return;
		helper.Call("showLeaderBoards", leaderBoardId);
	}

	public static void ShowAchievements() {
		if(helper == null) return;
		helper.Call("showAchievements");
	}

	public static void SubmitScore(string leaderBoardId, long score) {
		if(helper == null) return;
		helper.Call("submitScore", leaderBoardId, score);
	}

	public static string GetPlayerName() {
		return helper == null ? null : helper.Call<string>("GetPlayerName");
	}

	public static string GetPlayerID() {
		return helper == null ? null : helper.Call<string>("GetPlayerID");
	}

	public static string GetCurrentAccountName() {
		return helper == null ? null : helper.Call<string>("GetCurrentAccountName");
	}

	public static void UnlockAchievement(string achievementId) {
		if(helper == null) return;
		helper.Call("unlockAchievement", achievementId);
	}

	public static void IncrementAchievement(string achievementId, int steps) {
		if(helper == null) return;
		helper.Call("incrementAchievement", achievementId, steps);
	}

	private static int GetCloudMaxKey()
	{
		if(helper == null) return -1;
		return helper.Call<int>("GetCloudMaxKey");
	}

	private static int GetCloudMaxStateSize()
	{
		if(helper == null) return -1;
		return helper.Call<int>("GetCloudMaxStateSize");
	}

	private static int GetCloudMaxSnapshotSize()
	{
		if(helper == null) return -1;
		return helper.Call<int>("GetCloudMaxDataSize");
	}

	public static bool SaveStateToCloud(int keyNum, string data)
	{
		if(data == null) return false;
		if(keyNum > GetCloudMaxKey()) return false;
		if(helper == null) return false;
		helper.Call("saveToCloud", keyNum, data);
		return true;
	}

	public static IEnumerator LoadStateFromCloud(int keyNum, CloudOperationResult result)
	{
		while(cloudProcessing) yield return null;
		if(keyNum > GetCloudMaxKey() || helper == null)
		{
			result.success = false;
			result.data = null;
			yield break;
		}
		cloudProcessing = true;
		int resolveConflictCount = 3;
		helper.Call("loadFromCloud", keyNum, false);
		string res;
		while(true) {
			res = helper.Call<string>("GetCloudLoadResult");
			if(string.IsNullOrEmpty(res) && GetCloudMaxKey() >= 0) {
				yield return null;
			} else {
				if(res == "conflict") {
					resolveConflictCount--;
					if(resolveConflictCount < 0) break;
					helper.Call("loadFromCloud", keyNum, true);
				} else {
					break;
				}
			}
		}
		result.success = res == "success";
		result.data = null;
		if(result.success) {
			string str = helper.Call<string>("GetLoadedData");
			if(str != null) result.data = str;
		}
		cloudProcessing = false;
	}

	public static IEnumerator SaveSnapshotToCloud(string snapshotName, string data, string owner, CloudOperationResult result)
	{
		while(cloudProcessing) yield return null;
		result.success = false;
		if(data == null) yield break;
		if(string.IsNullOrEmpty(snapshotName)) yield break;
		if(owner != GetPlayerID()) yield break;
		if(helper == null) yield break;
		cloudProcessing = true;
		helper.Call("SaveSnapshot", snapshotName, data);
		string res = null;
		while (IsSignedIn()) {
			res = helper.Call<string>("GetCloudLoadResult");
			if(!string.IsNullOrEmpty(res)) break;
			yield return null;
		}
		if(res != "success") {
			//NOOP
		} else {
			result.success = true;
		}
		cloudProcessing = false;
		yield break;
	}

	public static IEnumerator LoadSnapshotFromCloud(string snapshotName, CloudOperationResult result)
	{
		while(cloudProcessing) yield return null;
		result.success = false;
		result.data = null;
		if(string.IsNullOrEmpty(snapshotName) || helper == null) yield break;
		cloudProcessing = true;
		int resolveConflictCount = 3;
		helper.Call("LoadSnapshot", snapshotName);
		while (IsSignedIn()) {
			string res = helper.Call<string>("GetCloudLoadResult");
			if(string.IsNullOrEmpty(res)) {
				yield return null;
			} else {
				if(res == "conflict") {
					resolveConflictCount--;
					if(resolveConflictCount >= 0) {
						helper.Call("ResolveConflict");
						continue;
					}
				}
				result.success = res == "success";
				result.data = null;
				if(result.success) {
					string str = helper.Call<string>("GetLoadedData");
					if(str != null) result.data = str;
				}
				cloudProcessing = false;
				break;
			}
		}
		cloudProcessing = false;
	}

	public static IEnumerator RequestLeaderboardPlayerScore(string leaderBoardId, LeaderboardPlayerScore result)
	{
		if(helper == null) yield break;
		if(result == null) yield break;
		using(AndroidJavaObject request = helper.Call<AndroidJavaObject>("RequestLeaderboardPlayerScore", leaderBoardId)) {
			while(!request.Get<bool>("finished")) {
				yield return null;
			}
			if(request.Get<bool>("success")) {
				result.score = (int)request.Get<long>("score");
				result.rank = (int)request.Get<long>("rank");
				result.playerName = request.Get<string>("player");
				result.found = request.Get<bool>("found");
				result.success = true;
			} else {
				//NOOP
			}
		}
	}

	public static IEnumerator RequestLeaderboardTopScores(string leaderBoardId, int maxEntries, LeaderboardTopScores result)
	{
		if(helper == null) yield break;
		if(result == null) yield break;
		using(AndroidJavaObject request = helper.Call<AndroidJavaObject>("RequestLeaderboardTopScores", leaderBoardId, maxEntries)) {
			while(!request.Get<bool>("finished")) {
				yield return null;
			}
			string playerID = GetPlayerID();
			if(request.Get<bool>("success")) {
				using(AndroidJavaObject scores = request.Get<AndroidJavaObject>("scores")) {
					int size = scores.Call<int>("size");
					for(int i = 0; i < size; i++) {
						using(var score = scores.Call<AndroidJavaObject>("get", i)) {
							var s = new LeaderboardPlayerScore();
							s.score = (int)score.Get<long>("score");
							s.rank = (int)score.Get<long>("rank");
							s.playerName = score.Get<string>("player");
							if(playerID == score.Get<string>("playerId")) result.playerIdx = result.scores.Count;
							result.scores.Add(s);
						}
					}
				}
				result.success = true;
			} else {
				//NOOP
			}
		}
	}
}
