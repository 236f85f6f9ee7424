// The scenes of the game, built in code: what the Unity editor's Login and Lobby scenes and the game-room prefab hold.
using System;
using UnityEngine;
using com.absolute;
using com.absolute.system;

public static class Scenes
{
	public static void register()
	{
		EngineLoop.RegisterScene("Login", buildLogin);
		EngineLoop.RegisterScene("Lobby", buildLobby);
	}

	private static GameObject add(string name, params Type[] components)
	{
		GameObject gameObject = new GameObject(name);
		foreach (Type type in components)
		{
			gameObject.AddComponent(type);
		}
		return gameObject;
	}

	// CacheManager wakes before DownloadManager and rides on its root into the Lobby. So does DownloadNotif: the content
	// changes and expired events it tells of are found while the Login scene loads.
	public static void buildLogin()
	{
		add("AbsoluteWebServices", typeof(AbsoluteWebServices));
		add("DownloadManager", typeof(CacheManager), typeof(DownloadNotif), typeof(DownloadManager));
		add("Curtain", typeof(Curtain));
		add("TapjoyUnity", typeof(TapjoyUnity.Internal.TapjoyUnityInit));
		add("Login", typeof(Login));
	}

	public static void buildLobby()
	{
		// The test bot listens for the first MAIN_LOBBY, which MainGame.Start raises, so its Start runs first.
		add("Robert", typeof(Robert));
		add("MainGame", typeof(MainGame));
		add("PopupManager", typeof(PopupManager));
		// The lobby's scroll snap sits on the lobby root, so the location cards made under it find it as theirs.
		add("MainLobby", typeof(ScrollRectSnap), typeof(MainLobby));
		add("BingoBackground", typeof(BingoBackground));
		add("TopHUD", typeof(TopHUD));
		add("HomeButton", typeof(HomeButton));
		add("SoundManager", typeof(SoundManager));
		add("AssetBundleManager", typeof(AssetBundleManager));
		add("AchievementManager", typeof(AchievementManager));
		add("LeaderboardManager", typeof(LeaderboardManager));
		add("BoostManager", typeof(BoostManager));
		add("AdManager", typeof(AdManager));
		add("AnalyticsManager", typeof(AnalyticsManager));
		add("MessageManager", typeof(MessageManager));
		add("AchievementNotification", typeof(AchievementNotification));
		add("InventoryManager", typeof(InventoryManager));
		add("PostLoginManager", typeof(PostLoginManager));
	}
}
