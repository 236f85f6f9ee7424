// Lobby, downloads and session upkeep: the location cards and the lobby banner, an event
// location's download, the promo, pause / resume / back, the cache and the download notice, each driven from
// the start's boot through the calls its buttons make.
using System;
using System.IO;
using System.Reflection;
using com.absolute.data;
using com.absolute.system;
using TMPro;
using UnityEngine;
using Xunit;
using static Game;

public class LobbyTests
{
	// The lobby card of a location.
	private static LocationDisplayItem card(string name)
	{
		return MainLobby.instance.displayItems.Find(item => item.gameObject.activeSelf && item.locationContext.name == name);
	}

	private static DownloadableLocationContext eventLocation
	{
		get { return DownloadManager.instance.downloadContext.locations["Event Location"]; }
	}

	[Fact]
	public void anOffCentreCardOnlyScrollsALockedOneTellsItsLevelAndTheBannerTakesThePlayerToTheEvent()
	{
		using (Game game = lobby())
		{
			// The event shares Location 2's display index and, being downloaded, goes ahead of it.
			Assert.Equal(new[] { "Hot Springs", "Event Location", "Location 2" }, DownloadManager.instance.locations.ConvertAll(location => location.name));
			ScrollRectSnap snap = MainLobby.instance.scrollRectSnap;
			card("Hot Springs").onClick();
			game.wait(2f);
			Assert.NotNull(PopupManager.instance.getOpenPopup<CardSelect>(PopupManager.PopupId.CARD_SELECT));
			tap("CardSelect.close");
			game.wait(2f);

			LocationDisplayItem locked = card("Location 2");
			locked.onClick();
			game.wait(1f);
			Assert.Equal(locked.locationContext.currentDisplayIndex, snap.currentIndex);
			Assert.False(field<GameObject>(locked, "lockNotif").activeSelf);
			Assert.Empty(PopupManager.instance.openPopups);
			locked.onClick();
			game.wait(1f);
			Assert.True(field<GameObject>(locked, "lockNotif").activeSelf);
			Assert.Equal("- UNLOCKS AT -\n<color=white><size=+30><b>level 2</b></color>", text(locked, "lockNotifText"));

			// The server's banner goes to the event location: the lobby scrolls there and taps its card.
			tap("LobbyBanner.onClick");
			game.wait(2f);
			Assert.Equal(card("Event Location").locationContext.currentDisplayIndex, snap.currentIndex);
			Assert.StartsWith("<color=white>downloading</color> <color=yellow>Event Location</color>", text(find<DownloadProgressPopup>(), "_headerText"));
		}
	}

	// The download is an HTTPRequest to the server stand-in: its bytes arrive through Callback, its progress through OnProgress.
	[Fact]
	public void anEventLocationDownloadsWithProgressThenItsRoundStarts()
	{
		using (Game game = lobby())
		{
			LocationDisplayItem item = card("Event Location");
			Assert.True(field<GameObject>(item, "downloadNotif").activeSelf);
			item.onClick();
			game.wait(1f);
			item.onClick();
			game.wait(3f);
			DownloadProgressPopup download = find<DownloadProgressPopup>();
			Assert.Equal("<color=white>downloading</color> <color=yellow>Event Location</color><size=-30> (100%)</size>", text(download, "_headerText"));
			Assert.True(field<GameObject>(download, "_confirmButton").activeSelf);
			string level = Path.Combine(CacheManager.instance.cacheDirectoryPath, "Event Location");
			Assert.Equal(new FileInfo(Path.Combine(AppContext.BaseDirectory, "Server", "Data", "files", "blank.bundle")).Length, new FileInfo(level).Length);
			Assert.Contains("\"_fileName\":\"Event Location\"", File.ReadAllText(CacheManager.instance.cachePath));

			tap("DownloadProgressPopup.onConfirmClick");
			game.wait(2f);
			Assert.False(field<GameObject>(item, "downloadNotif").activeSelf);
			Assert.NotNull(PopupManager.instance.getOpenPopup<CardSelect>(PopupManager.PopupId.CARD_SELECT));
			tap("CardSelect.onPlayClick");
			game.wait(10f);
			Assert.Equal(MainGame.GameState.IN_GAME, MainGame.instance.state);
			Assert.Equal("Event Location", BingoGame.instance.currentLocation.name);
			Assert.True(field<int>(BingoGame.instance, "_currentCall") > 0);
			// The event borrows Hot Springs' sounds, from its audio bundle.
			Assert.Equal(AssetBundleManager.BundleStatus.LOADED, AssetBundleManager.instance.getBundleStatus("hotsprings_audio"));
			Assert.NotNull(MainGame.instance.currentSoundContext);
		}
	}

	[Fact]
	public void aNewVersionOfADownloadedEventIsFetchedAsAnUpdate()
	{
		string data;
		using (Game game = lobby(null, true))
		{
			data = game.data;
			CardSelect.open(eventLocation.locationContext);
			game.wait(3f);
			tap("DownloadProgressPopup.onConfirmClick");
			game.wait(2f);
			// The device holds an older version of the event than the server's.
			JsonUtility.FromJsonOverwrite("{\"_md5\":\"older\"}", eventLocation);
			DownloadManager.instance.downloadContext.contentMd5 = "older";
			DownloadManager.instance.downloadContext.save();
		}
		using (Game game = lobby(data))
		{
			LocationDisplayItem item = card("Event Location");
			Assert.True(eventLocation.updated);
			Assert.True(field<GameObject>(item, "downloadNotif").activeSelf);
			Assert.Equal("A new event location is here!", text(item, "updateText"));
			CardSelect.open(item.locationContext);
			game.wait(3f);
			Assert.Equal("<color=white>Updating</color> <color=yellow>Event Location</color><size=-30> (100%)</size>", text(find<DownloadProgressPopup>(), "_headerText"));
			Assert.False(eventLocation.updated);
		}
	}

	[Fact]
	public void theBannersPromoIsShownAndThenOpensByItselfOnceForAReturningPlayer()
	{
		string data;
		using (Game game = lobby(null, true))
		{
			data = game.data;
			UserInfo.instance.Email = "sam@example.com";
			JsonUtility.FromJsonOverwrite("{\"_clickAction\":2,\"_popupId\":41}", DownloadManager.instance.downloadContext.lobbyBanner);
			tap("LobbyBanner.onClick");
			game.wait(2f);
			PromoPopup promo = find<PromoPopup>();
			Assert.True(field<UnityEngine.UI.Image>(promo, "_promoImage").gameObject.activeSelf);
			Assert.False(field<GameObject>(promo, "_loadingIndicator").activeSelf);
			Assert.True(CacheManager.instance.hasFile(CacheManager.PROMO_FILENAME));
			tap("PromoPopup.close");
			game.wait(2f);
			Assert.False(promo.showing);
		}
		using (Game game = new Game(data))
		{
			game.wait(10f);
			Assert.True(find<PromoPopup>().showing);
			Assert.True(MainLobby.instance.showing);
			Assert.Equal(DownloadManager.instance.downloadContext.promo.md5, DownloadManager.instance.downloadContext.lastPromoMd5);
			Assert.False(DownloadManager.instance.downloadContext.promo.shouldShow);
		}
	}

	[Fact]
	public void pauseSavesResumeChecksBroadcastsAndBackInTheLobbyQuits()
	{
		using (Game game = lobby())
		{
			UserInfo.instance.Coins += 77;
			EngineLoop.Pause(true);
			Assert.Contains("\"_coins\":" + UserInfo.instance.Coins + ",", PlayerPrefs.GetString("UserInfo"));

			// The operator sends the welcome again while the game is in the background.
			File.Delete(Path.Combine(game.data, "server", "broadcasts-sent.json"));
			EngineLoop.Pause(false);
			game.wait(2f);
			Assert.True(find<BroadcastPopup>().showing);
			tap("BroadcastPopup.close");
			game.wait(2f);

			Input.press(KeyCode.Escape);
			game.wait(0.1f);
			Assert.True(EngineLoop.quitRequested);
		}
	}

	[Fact]
	public void theCacheKeepsTheLobbyImagesForARestartWithNoServer()
	{
		string data;
		using (Game game = lobby(null, true))
		{
			data = game.data;
			Assert.True(CacheManager.instance.hasFile("LobbyBanner"));
		}
		using (Game game = new Game(data))
		{
			game.stopServer();
			game.wait(10f);
			LobbyBanner banner = find<LobbyBanner>();
			Assert.True(banner.gameObject.activeSelf);
			Assert.NotNull(field<UnityEngine.UI.Image>(banner, "_bannerImage").sprite);
			Assert.True(field<UnityEngine.UI.Image>(card("Event Location"), "titleImage").gameObject.activeSelf);
		}
	}

	// A cleared cache (an operator's broadcast) fetches the banner afresh when the lobby comes back, rather than
	// keeping the image it had loaded.
	[Fact]
	public void aClearedCacheLetsGoOfItsImagesAndFetchesTheBannerAgain()
	{
		using (Game game = lobby())
		{
			UnityEngine.UI.Image banner = field<UnityEngine.UI.Image>(find<LobbyBanner>(), "_bannerImage");
			Texture2D old = banner.sprite.texture;
			CacheManager.instance.clear();
			MainLobby.instance.activate(true);
			game.wait(2f);
			Assert.True(old == null);
			Assert.True(banner.sprite.texture != null);
		}
	}

	// A bundle unloaded while it still opens: the next request for it is answered.
	[Fact]
	public void aBundleUnloadedWhileOpeningOpensAgainOnTheNextRequest()
	{
		using (Game game = lobby())
		{
			string name = LocationContext.Location.HOTSPRINGS.getContext().postcardBundleName;
			Texture2D postcard = null;
			AssetBundleManager.instance.loadBundleAsset<Texture2D>(name, Application.streamingAssetsPath, "Postcard.png", texture => { });
			AssetBundleManager.instance.Unload(name);
			AssetBundleManager.instance.loadBundleAsset<Texture2D>(name, Application.streamingAssetsPath, "Postcard.png", texture => postcard = texture);
			game.wait(1f);
			Assert.NotNull(postcard);
		}
	}

	// Notices that come while one shows wait their turn: a tap on the one shown brings the next, which keeps its
	// full time on screen.
	[Fact]
	public void aTappedNoticeMakesWayForTheNextWhichStaysItsFullTime()
	{
		using (Game game = lobby())
		{
			// The new event's notice goes first.
			game.wait(5f);
			DownloadNotif.instance.showNotif("first");
			DownloadNotif.instance.showNotif("second");
			DownloadNotif.instance.showNotif("third");
			game.wait(1f);
			tap("DownloadNotif.onClick");
			game.wait(1f);
			Assert.Equal("second", text(DownloadNotif.instance, "messageText"));
			game.wait(11f);
			Assert.Equal("second", text(DownloadNotif.instance, "messageText"));
			Assert.Equal(0f, field<RectTransform>(DownloadNotif.instance, "mainRect").anchoredPosition.x);
			game.wait(2f);
			Assert.Equal("third", text(DownloadNotif.instance, "messageText"));
		}
	}

	[Fact]
	public void theDownloadNoticeTellsOfANewEventAndOfItsEnd()
	{
		string data;
		using (Game game = lobby(null, true))
		{
			data = game.data;
			Assert.Equal("A new event location is here!", text(DownloadNotif.instance, "messageText"));
			// Time passes: the event's end is behind us.
			eventLocation.expiration = 1;
			DownloadManager.instance.downloadContext.save();
		}
		using (Game game = lobby(data))
		{
			Assert.Equal("<color=yellow><size=+5><b>Event Ended!</b></size></color>\nEvent Location", text(DownloadNotif.instance, "messageText"));
			Assert.Null(card("Event Location"));
			Assert.DoesNotContain(DownloadManager.instance.locations, location => location.name == "Event Location");
		}
	}

	// The test bot, switched on by its data file, then killed and removed as the lobby opens: a chest spin is left to
	// the player, not spun by the removed bot.
	[Fact]
	public void aKilledAndRemovedBotLeavesTheChestSpinToThePlayer()
	{
		using (Game game = new Game())
		{
			EngineLoop.RegisterScene("Lobby", () =>
			{
				Scenes.buildLobby();
				JsonUtility.FromJsonOverwrite("{\"_active\":true}", find<Robert>());
			});
			for (int i = 0; i < 1000 && find<MainLobby>() == null; i++)
			{
				game.wait(0.02f);
			}
			game.wait(0.1f);
			Robert.instance.kill("test");
			UnityEngine.Object.Destroy(Robert.instance.gameObject);
			game.toLobby();
			ChestSpinPopup.open(Chest.ChestType.NORMAL);
			game.wait(5f);
			Assert.True(field<CanvasGroup>(find<ChestSpinPopup>(), "_openButtonCanvasGroup").interactable);
		}
	}

	[Fact]
	public void aRoundStartIsReportedToFirebaseAndUnityAnalytics()
	{
		using (Game game = lobby())
		{
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				CardSelect.open(LocationContext.Location.HOTSPRINGS.getContext());
				game.wait(2f);
				tap("CardSelect.onPlayClick");
				game.wait(10f);
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("[Firebase Analytics] LogEvent: PlayLocation {Location=Hot Springs, CardsPlayed=1, MaxBet=False, FirstSession=True}", output.ToString());
			Assert.Contains("[Unity Analytics] Custom: PlayLocation {Location=Hot Springs, CardsPlayed=1, MaxBet=False, FirstSession=True}", output.ToString());
		}
	}
}
