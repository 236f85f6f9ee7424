// Settings, support, tutorial, version prompt, broadcasts, opt-in and messages, each run from the
// start's boot through the calls its buttons make.
using System;
using System.IO;
using System.Reflection;
using com.absolute;
using com.absolute.data;
using com.absolute.system;
using Firebase.Messaging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

public class SettingsTests
{
	// A new player's game. The tour's queue is static and a process runs one game, but the tests run many:
	// a tour an earlier test left running is dropped, as a fresh start would have it.
	private static Game newPlayer()
	{
		((System.Collections.IList)typeof(Ftux).GetField("_queue", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
		// The queue is cleared before the Game is built, so the new game's boot starts the tour
		// from an empty queue.
		return new Game();
	}

	// A data folder whose server answers with these versions (the app is version 100).
	private static string serverAt(int currentVersion, int minimumVersion, bool rewardedUpdate)
	{
		// A new GUID-named folder per call keeps each test's server files apart. Its server
		// subfolder holds server.json and the files the tests read back.
		string data = Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(data, "server"));
		writeVersions(data, currentVersion, minimumVersion, rewardedUpdate);
		return data;
	}

	private static void writeVersions(string data, int currentVersion, int minimumVersion, bool rewardedUpdate)
	{
		// Doubled braces are literal braces in string.Format, and the bool is written in lower
		// case as JSON expects. For example, (110, 90, true) writes currentVersion 110,
		// minimumVersion 90 and rewardedUpdate true.
		File.WriteAllText(Path.Combine(data, "server", "server.json"), string.Format(
			"{{\"currentVersion\":{0},\"minimumVersion\":{1},\"rewardedUpdate\":{2}}}", currentVersion, minimumVersion, rewardedUpdate ? "true" : "false"));
	}

	private static string serverFile(Game game, string name)
	{
		string path = Path.Combine(game.data, "server", name);
		// A missing file reads as empty, so a test can assert that nothing was sent by comparing
		// with the empty string.
		return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
	}

	[Fact]
	public void settingsAndThePushOptOutAreKeptAcrossARestart()
	{
		string data;
		using (Game game = lobby(null, true))
		{
			data = game.data;
			tap("HomeButton.onClick");
			game.wait(2f);
			SettingsPopup settings = find<SettingsPopup>();
			Assert.True(settings.showing);
			Assert.True(field<Toggle>(settings, "_pushNotificationsToggle").isOn);

			// Each setting is flipped once from its default. The push toggle is also checked in
			// accounts.json as soon as it changes.
			field<SoundToggle>(settings, "_soundToggle").onClick();
			field<SoundToggle>(settings, "_voiceToggle").onVoiceClick();
			tap("MusicVolumeControl.setVolume", "0.5");
			tap("FrameRateButton.onClick");
			tap("AutoDaubToggle.onClick");
			field<Toggle>(settings, "_pushNotificationsToggle").isOn = false;
			game.wait(1f);
			Assert.Contains("\"pushOptOut\":true", serverFile(game, "accounts.json"));
		}
		// A bare Game from the same folder boots on its own. After 10 s it must read back every
		// setting, including the frame rate of 60 that one button press chose.
		using (Game game = new Game(data))
		{
			game.wait(10f);
			PlayerSettingsContext settings = MainGame.instance.playerSettingsContext;
			Assert.False(settings.sfx);
			Assert.False(settings.voice);
			Assert.Equal(0.5f, settings.musicVolume);
			Assert.Equal(60, settings.frameRate);
			Assert.False(BoostManager.instance.autoDaubOn);
			Assert.True(MainGame.instance.pushNotificationsContext.opt_out);
		}
	}

	[Fact]
	public void theSupportCentreSavesNameAndEmailAndSendsAMessage()
	{
		using (Game game = lobby())
		{
			tap("HomeButton.onClick");
			game.wait(2f);
			// Opting out before the name is saved shows that the name save writes accounts.json
			// with pushOptOut true at its end.
			tap("SettingsPopup.onPushNotificationsToggle", "false");
			tap("SettingsPopup.onSupportClick");
			game.wait(2f);
			SupportCenterPopup support = find<SupportCenterPopup>();
			tap("SupportCenterPopup.onUpdateProfileClick");
			field<TMP_InputField>(support, "usernameInputField").text = "Sam";
			tap("SupportCenterPopup.saveName");
			game.wait(1f);
			Assert.Equal("Sam", UserInfo.instance.Name);
			Assert.EndsWith("\"pushOptOut\":true}", serverFile(game, "accounts.json").Trim());

			// An address with nothing after the @ is refused with the game's message. The email
			// stays empty and the support centre stays open.
			field<TMP_InputField>(support, "emailInputField").text = "sam@";
			tap("SupportCenterPopup.saveEmail");
			game.wait(2f);
			Assert.Equal("Please enter a valid e-mail address.", text(find<Error>(), "messageText"));
			Assert.Equal("", UserInfo.instance.Email);
			tap("Error.onConfirmClick");
			game.wait(2f);
			Assert.True(support.showing);
			field<TMP_InputField>(support, "emailInputField").text = "sam@example.com";
			tap("SupportCenterPopup.saveEmail");
			game.wait(1f);
			Assert.Equal("sam@example.com", UserInfo.instance.Email);
			Assert.Contains("\"email\":\"sam@example.com\"", serverFile(game, "accounts.json"));

			tap("SupportCenterPopup.onFaqClick");
			// Dropdown value 2 selects the FAQ entry identified by its opening words.
			tap("SupportCenterPopup.onDropdownValueChanged", "2");
			Assert.StartsWith("Your order may have been delayed", text(support, "faqMessageText"));
			tap("SupportCenterPopup.onBackClicked");
			game.wait(1f);

			tap("SupportCenterPopup.onSupportMessageClick");
			game.wait(1f);
			// A three-character message leaves the send button disabled. Sending anyway writes
			// nothing, so support.json reads empty.
			field<TMP_InputField>(support, "supportMessageInputField").text = "Hi!";
			tap("SupportCenterPopup.onMessageChanged");
			Assert.False(field<Button>(support, "supportMessageSendButton").interactable);
			tap("SupportCenterPopup.sendSupportMessage");
			game.wait(1f);
			Assert.Equal("", serverFile(game, "support.json"));

			field<TMP_InputField>(support, "supportMessageInputField").text = "My tickets are gone.";
			tap("SupportCenterPopup.sendSupportMessage");
			game.wait(2f);
			// The sent message carries the saved name, and the sent panel is shown.
			string kept = serverFile(game, "support.json");
			Assert.Contains("\"msg\":\"My tickets are gone.\"", kept);
			Assert.Contains("\"name\":\"Sam\"", kept);
			Assert.True(field<GameObject>(support, "supportMessageSentPanel").activeSelf);
		}
	}

	[Fact]
	public void aMessageTheServerCannotTakeIsKeptAsADraft()
	{
		using (Game game = lobby())
		{
			UserInfo.instance.Email = "sam@example.com";
			SupportCenterPopup.open(SupportCenterPopup.SupportPage.SUPPORT_MESSAGE);
			game.wait(2f);
			SupportCenterPopup support = find<SupportCenterPopup>();
			// A message of only spaces is refused with an error. The text is kept under
			// lastSupportMessage rather than lost.
			field<TMP_InputField>(support, "supportMessageInputField").text = "     ";
			tap("SupportCenterPopup.sendSupportMessage");
			game.wait(2f);
			Assert.StartsWith("<b>Unable to send message!</b>", text(find<Error>(), "messageText"));
			Assert.Equal("     ", PlayerPrefs.GetString("lastSupportMessage"));
		}
	}

	[Fact]
	public void aNewPlayerIsShownRoundTheLobbyAndSettingsReplayTheTour()
	{
		using (Game game = newPlayer())
		{
			game.wait(10f);
			tap("BroadcastPopup.close");
			game.wait(2f);
			Ftux ftux = find<Ftux>();
			Assert.True(ftux.showing);
			Assert.StartsWith("Hey there! I'm Abradoodle.", text(ftux, "messageText"));
			// Two taps move past the greeting to the level-meter step. Skipping hides the tour and
			// sets inGameFtuxFirstBall to 1.
			tap("Ftux.onClick");
			tap("Ftux.onClick");
			game.wait(1f);
			Assert.StartsWith("This is your <color=yellow>Level Meter</color>.", text(ftux, "messageText"));
			tap("Ftux.onSkipClick");
			game.wait(2f);
			Assert.False(ftux.showing);
			Assert.Equal(1, PlayerPrefs.GetInt("inGameFtuxFirstBall"));

			tap("HomeButton.onClick");
			game.wait(2f);
			// Replaying from settings starts at the level-meter step and deletes the
			// inGameFtuxFirstBall key.
			tap("SettingsPopup.onTutorialClick");
			game.wait(2f);
			Assert.True(ftux.showing);
			Assert.StartsWith("This is your <color=yellow>Level Meter</color>.", text(ftux, "messageText"));
			Assert.False(PlayerPrefs.HasKey("inGameFtuxFirstBall"));
		}
	}

	[Fact]
	public void theFirstBallOfANewPlayersRoundPausesForAHint()
	{
		using (Game game = newPlayer())
		{
			game.wait(10f);
			tap("BroadcastPopup.close");
			game.wait(2f);
			tap("CardSelect.open", "HOTSPRINGS");
			game.wait(3f);
			tap("CardSelect.onPlayClick");
			// The wait lets the round start. It must be IN_GAME, showing the number-call hint,
			// with BingoGame's _paused set.
			game.wait(15f);
			Ftux ftux = find<Ftux>();
			Assert.Equal(MainGame.GameState.IN_GAME, MainGame.instance.state);
			Assert.True(ftux.showing);
			Assert.StartsWith("Numbers are called here!", text(ftux, "messageText"));
			Assert.True(field<bool>(find<BingoGame>(), "_paused"));
		}
	}

	[Fact]
	public void aRewardedUpdateIsPaidOnceTheAppIsUpToDate()
	{
		// The server lists 110 as current and 90 as minimum, against the app's 100. An update is
		// offered with a reward, and the update tap records RewardUpdate.
		string data = serverAt(110, 90, true);
		using (Game game = new Game(data, true))
		{
			game.wait(10f);
			VersionUpdatePopup prompt = find<VersionUpdatePopup>();
			Assert.Equal("Update Available!", text(prompt, "_titleText"));
			Assert.True(field<GameObject>(prompt, "_rewardPanel").activeSelf);
			tap("VersionUpdatePopup.onUpdateClick");
			Assert.True(UserInfo.instance.Collections.RewardUpdate);
		}
		// With current lowered to 100, the next start finds the app up to date. It pays once: the
		// flag clears and the unlimited powerup timer runs more than 14 minutes ahead.
		writeVersions(data, 100, 90, true);
		using (Game game = new Game(data))
		{
			game.wait(10f);
			Assert.Equal("AWWWW YEAH!", text(find<VersionUpdatePopup>(), "_titleText"));
			Assert.False(UserInfo.instance.Collections.RewardUpdate);
			Assert.True(UserInfo.instance.Collections.unlimitedPowerupTimerDateTime > DateTime.UtcNow.AddMinutes(14));
		}
	}

	[Fact]
	public void aRecommendedUpdateIsAskedOnceADay()
	{
		// Without a reward the prompt shows no reward panel, and closing it lets the boot go on to
		// the broadcast.
		string data = serverAt(110, 90, false);
		using (Game game = new Game(data, true))
		{
			game.wait(10f);
			VersionUpdatePopup prompt = find<VersionUpdatePopup>();
			Assert.Equal("Update Available!", text(prompt, "_titleText"));
			Assert.False(field<GameObject>(prompt, "_rewardPanel").activeSelf);
			tap("VersionUpdatePopup.close");
			game.wait(2f);
			Assert.NotNull(find<BroadcastPopup>());
		}
		// The second start, soon after, shows no prompt, and post-login completes.
		using (Game game = new Game(data))
		{
			game.wait(10f);
			Assert.Null(find<VersionUpdatePopup>());
			Assert.True(PostLoginManager.instance.Complete);
		}
	}

	[Fact]
	public void aForcedUpdateCannotBeClosed()
	{
		// A minimum of 110, above the app's 100, makes the update required. There is no close
		// button, the update tap leaves the prompt up, and post-login stays incomplete.
		using (Game game = new Game(serverAt(110, 110, false)))
		{
			game.wait(10f);
			VersionUpdatePopup prompt = find<VersionUpdatePopup>();
			Assert.Equal("Update Required!", text(prompt, "_titleText"));
			Assert.False(field<GameObject>(prompt, "_closeButton").activeSelf);
			tap("VersionUpdatePopup.onUpdateClick");
			game.wait(2f);
			Assert.True(prompt.showing);
			Assert.False(PostLoginManager.instance.Complete);
		}
	}

	[Fact]
	public void aBroadcastPaysItsGiftsOnceItsReplyOpensSupportAndAnOperatorsOneFollows()
	{
		string data;
		int coins;
		using (Game game = new Game(null, true))
		{
			data = game.data;
			game.wait(10f);
			Assert.Equal(1000, UserInfo.instance.Coins);
			Assert.Equal(110, UserInfo.instance.Tickets);
			UserInfo.instance.Email = "sam@example.com";
			// Reply opens the support centre on its message page. Post-login completes only once
			// that popup is closed.
			tap("BroadcastPopup.onReplyClick");
			game.wait(2f);
			Assert.True(field<GameObject>(find<SupportCenterPopup>(), "supportMessagePanel").activeSelf);
			Assert.False(PostLoginManager.instance.Complete);
			tap("SupportCenterPopup.close");
			game.wait(2f);
			Assert.True(PostLoginManager.instance.Complete);
			// A broadcast attaching 5 tickets and no coins takes tickets from 110 to 115 and hides
			// the coin attachment.
			BroadcastPopup.open(JsonUtility.FromJson<Broadcast>("{\"msg\":\"Tickets\",\"attached\":\"{\\\"tickets\\\":5}\"}"));
			game.wait(2f);
			Assert.False(field<GameObject>(find<BroadcastPopup>(), "coinAttachment").activeSelf);
			Assert.Equal(115, UserInfo.instance.Tickets);
			coins = UserInfo.instance.Coins;
		}
		// The operator's broadcasts, written where the README says, reach the player at the next start.
		File.WriteAllText(Path.Combine(data, "server", "broadcasts.json"), "[{\"id\":\"welcome\",\"msg\":\"Welcome\"},{\"id\":\"news\",\"msg\":\"Hello there\"}]");
		// The second entry's text is shown, and the balance equals the one saved, so this start
		// paid no coins.
		using (Game game = new Game(data))
		{
			game.wait(10f);
			Assert.Equal("Hello there", text(find<BroadcastPopup>(), "responseText"));
			Assert.Equal(coins, UserInfo.instance.Coins);
		}
	}

	// Unanswered (a bad address, then the app closed), the form comes back at the next start.
	[Fact]
	public void aReturningPlayerIsAskedForTheEmailUntilAnswered()
	{
		string data;
		using (Game game = lobby(null, true))
		{
			data = game.data;
			// The first start, run to the lobby, asks for no email.
			Assert.Null(find<OptInPopup>());
		}
		using (Game game = new Game(data, true))
		{
			game.wait(10f);
			OptInPopup optIn = find<OptInPopup>();
			Assert.True(optIn.showing);
			// A bad address keeps the form open with the game's message, and no email is stored.
			// Leaving the game then brings the form back at the next start.
			field<TMP_InputField>(optIn, "_emailInputField").text = "sam@";
			tap("OptInPopup.handleSaveButtonClick");
			game.wait(2f);
			Assert.Equal("Please enter a valid e-mail address.", text(find<Error>(), "messageText"));
			Assert.Equal("", UserInfo.instance.Email);
			Assert.True(optIn.showing);
		}
		using (Game game = new Game(data))
		{
			game.wait(10f);
			OptInPopup optIn = find<OptInPopup>();
			field<TMP_InputField>(optIn, "_emailInputField").text = "sam@example.com";
			tap("OptInPopup.handleSaveButtonClick");
			game.wait(2f);
			Assert.Equal("sam@example.com", UserInfo.instance.Email);
		}
	}

	[Fact]
	public void theOptInSavesTheEmailAndTheOffersChoice()
	{
		using (Game game = new Game())
		{
			game.wait(10f);
			OptInPopup.open();
			game.wait(2f);
			OptInPopup optIn = find<OptInPopup>();
			// With the ads toggle off, OptIn is false, hasApprovedAds is 0, and accounts.json
			// holds the email followed by optIn false.
			field<Toggle>(optIn, "_emailAdsToggle").isOn = false;
			field<TMP_InputField>(optIn, "_emailInputField").text = "sam@example.com";
			tap("OptInPopup.handleSaveButtonClick");
			game.wait(2f);
			Assert.False(optIn.showing);
			Assert.Equal("sam@example.com", UserInfo.instance.Email);
			Assert.False(UserInfo.instance.OptIn);
			Assert.Equal(0, PlayerPrefs.GetInt("hasApprovedAds"));
			Assert.Contains("\"email\":\"sam@example.com\",\"optIn\":false", serverFile(game, "accounts.json"));
		}
	}

	[Fact]
	public void aPushTokenIsSentAndMessagesPayTheirAmounts()
	{
		using (Game game = lobby())
		{
			// The token is stored in the push context and sent to the server's accounts.json.
			FirebaseMessaging.receiveToken("token-1");
			game.wait(1f);
			Assert.Equal("token-1", MainGame.instance.pushNotificationsContext.token);
			Assert.Contains("\"token\":\"token-1\"", serverFile(game, "accounts.json"));

			int coins = UserInfo.instance.Coins;
			int tickets = UserInfo.instance.Tickets;
			// A message with showInGame=1 opens the message popup and pays its 100 coins and 5
			// tickets.
			FirebaseMessaging.receiveMessage("fcm", "message=Hello%20there&showInGame=1&coins=100&tickets=5");
			game.wait(2f);
			Assert.Equal("Hello there", text(find<MessageNotifPopup>(), "messageText"));
			Assert.Equal(coins + 100, UserInfo.instance.Coins);
			Assert.Equal(tickets + 5, UserInfo.instance.Tickets);
			tap("MessageNotifPopup.close");
			game.wait(1f);

			// Without message text the payment shows in the collection popup instead. The totals
			// reach +150 coins and +7 tickets.
			FirebaseMessaging.receiveMessage("fcm", "coins=50&tickets=2");
			game.wait(5f);
			Assert.NotNull(find<CollectionNotifPopup>());
			Assert.Equal(coins + 150, UserInfo.instance.Coins);
			Assert.Equal(tickets + 7, UserInfo.instance.Tickets);

			// After the collection popup has gone, another 60 coins and 2 tickets give +210 and
			// +9. A tickets-only message then hides the coin attachment.
			game.wait(6f);
			Assert.Null(find<CollectionNotifPopup>());
			FirebaseMessaging.receiveMessage("fcm", "coins=60&tickets=2");
			game.wait(5f);
			Assert.Equal(coins + 210, UserInfo.instance.Coins);
			Assert.Equal(tickets + 9, UserInfo.instance.Tickets);
			FirebaseMessaging.receiveMessage("fcm", "message=Tickets&showInGame=1&tickets=3");
			game.wait(2f);
			Assert.False(field<GameObject>(find<MessageNotifPopup>(), "coinAttachment").activeSelf);
		}
	}
}
