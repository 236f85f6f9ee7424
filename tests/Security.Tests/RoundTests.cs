// Playing a bingo round: card select, the round and its board, the results chain with its chests,
// and the autoplay bot Robert, each driven through the calls the screens' buttons make.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using com.absolute.data;
using com.absolute.system;
using UnityEngine;
using Xunit;
using static Game;

public class RoundTests
{
	// Boots to the lobby as a player who has seen the in-round tour, whose messages would otherwise hold the calls
	// until tapped away.
	private static Game boot()
	{
		Game game = lobby();
		tourSeen();
		return game;
	}

	private static void tourSeen()
	{
		foreach (string seen in new[] { "inGameFtuxFirstDaub", "inGameFtuxFirstBingo", "inGameFtuxFirstBall", "inGameFtuxFirstPowerup" })
		{
			PlayerPrefs.SetInt(seen, 1);
		}
	}

	// A tap on the lobby's first location (Hot Springs, centred), this many cards, then PLAY; the round is under
	// way on return.
	private static void play(Game game, int cards)
	{
		tap("LocationDisplayItem.onClick");
		game.wait(2f);
		for (int i = 1; i < cards; i++)
		{
			tap("CardSelectPanel.incrementCards", "1");
		}
		tap("CardSelect.onPlayClick");
		for (int i = 0; i < 40 && (BingoGame.instance == null || BingoGame.instance.state != BingoGame.BingoGameState.PLAYING); i++)
		{
			game.wait(0.5f);
		}
	}

	private static List<BingoSquare> squares(BingoBoard board)
	{
		return field<List<BingoSquare>>(board, "_squares");
	}

	// Board 0 dealt again with a card whose top row is the round's first five balls and whose other numbers
	// come late, so the top row is its only line for the first calls.
	private static List<int> dealTopRowFirst()
	{
		List<int> balls = BingoGame.instance.currentBalls;
		List<int> card = balls.Take(5).Concat(balls.Skip(40).Take(20)).ToList();
		card[12] = 0;
		BingoGame.instance.boards[0].init(0, card);
		return card;
	}

	private static void waitForCall(Game game, int call)
	{
		for (int i = 0; i < 100 && BingoGame.instance.currentCall < call; i++)
		{
			game.wait(0.5f);
		}
		Assert.Equal(call, BingoGame.instance.currentCall);
	}

	private static void daubCalled(BingoBoard board)
	{
		foreach (int number in BingoGame.instance.calledNumbers.ToArray())
		{
			board.selectNumber(number, false);
		}
	}

	// Taps through whatever the results chain opens until the lobby is back.
	private static void finishResults(Game game)
	{
		for (int i = 0; i < 20 && MainGame.instance.state != MainGame.GameState.MAIN_LOBBY; i++)
		{
			Popup open = PopupManager.instance.openPopups.LastOrDefault(p => p.active);
			if (open is Ftux)
			{
				((Ftux)open).onSkipClick();
			}
			else if (open is StampPopup)
			{
				((StampPopup)open).addPendingStamps();
				game.wait(6f);
				open.close();
			}
			else if (open != null)
			{
				open.close();
			}
			game.wait(3f);
		}
		Assert.Equal(MainGame.GameState.MAIN_LOBBY, MainGame.instance.state);
	}

	[Fact]
	public void aRoundOfTwoCardsChargesTheStakePaysWhatTheResultsShowAndReturnsToTheLobby()
	{
		using (Game game = boot())
		{
			int tickets = UserInfo.instance.Tickets;
			int coins = UserInfo.instance.Coins;
			play(game, 2);
			Assert.Equal(LocationContext.Location.HOTSPRINGS, BingoGame.instance.currentLocation.location);
			int bet = BingoGame.instance.betPerCard;
			Assert.Equal(2, BingoGame.instance.numberOfCards);
			Assert.Equal(LocationContext.Location.HOTSPRINGS.getContext().cardTicketCosts[0], bet);
			Assert.Equal(tickets - bet * 2, UserInfo.instance.Tickets);

			for (int i = 0; i < 600 && MainGame.instance.state == MainGame.GameState.IN_GAME; i++)
			{
				daubCalled(BingoGame.instance.boards[0]);
				daubCalled(BingoGame.instance.boards[1]);
				game.wait(1f);
			}

			RoundEarningsPopup results = find<RoundEarningsPopup>();
			Assert.True(results.active);
			RoundEarningsContext earnings = results.roundEarnings;
			Assert.True(earnings.ballsCalled > 8);
			Assert.True(earnings.xp > 0);
			Assert.Equal(earnings.bingos, earnings.places.Count);
			int placeCoins = earnings.places.Sum(place => earnings.locationCoinsPerBingoPlace[Math.Min(place, 3)]);
			Assert.Equal(0, (earnings.coins - placeCoins) % earnings.locationCoinsPerCoinSquare);
			Assert.Equal(coins + earnings.coins, UserInfo.instance.Coins);
			Assert.Equal(tickets - bet * 2 + earnings.tickets, UserInfo.instance.Tickets);

			// The chain spends its steps from these earnings, the level-up among them.
			int levelUpCoins = earnings.levelup ? MainGame.instance.settingsContext.levelUpCoins : 0;
			finishResults(game);
			Assert.True(MainLobby.instance.showing);
			Assert.False(PlayerPrefs.HasKey("gameInProgress"));
			Assert.Equal(coins + earnings.coins + levelUpCoins, UserInfo.instance.Coins);
		}
	}

	// The epic squares drawn for a setup (cards and bet) are kept for its next rounds, after a restart too.
	[Fact]
	public void theEpicsDrawnForASetupAreKeptForARestart()
	{
		string data;
		GameGeneratedSaveContext drawn;
		using (Game game = lobby(null, true))
		{
			data = game.data;
			tourSeen();
			play(game, 1);
			drawn = MainGame.instance.getGameGeneratedSaveData(1, 0);
		}
		using (Game game = lobby(data))
		{
			GameGeneratedSaveContext kept = MainGame.instance.getGameGeneratedSaveData(1, 0);
			Assert.Equal(drawn.epicStamps, kept.epicStamps);
			Assert.Equal(drawn.epicChests, kept.epicChests);
		}
	}

	[Fact]
	public void tooFewTicketsOpenTheNoTicketsPopupInsteadOfARound()
	{
		using (Game game = boot())
		{
			profile("{\"_tickets\":1,\"_unlocks\":1}");
			tap("LocationDisplayItem.onClick");
			game.wait(2f);
			// One key: the lobby shows the low-key notice (its low text, not the out one).
			Assert.False(field<GameObject>(TopHUD.instance.keyDisplay, "outText").activeSelf);
			tap("CardSelectPanel.incrementCards", "1");
			tap("CardSelect.onPlayClick");
			game.wait(2f);
			Assert.True(find<NoTicketsPopup>().active);
			Assert.Equal(MainGame.GameState.MAIN_LOBBY, MainGame.instance.state);
			Assert.Equal(1, UserInfo.instance.Tickets);
		}
	}

	// The board's rules: a tap daubs only a number that is on the card and already called.
	[Fact]
	public void aDaubCountsOnlyForACalledNumberOnTheCard()
	{
		using (Game game = boot())
		{
			play(game, 1);
			BingoBoard board = BingoGame.instance.boards[0];
			List<int> card = dealTopRowFirst();
			waitForCall(game, 1);
			int xp = UserInfo.instance.Experience;

			board.selectNumber(card[1], false);
			Assert.False(squares(board)[1].Daubbed);
			Assert.Equal(xp, UserInfo.instance.Experience);

			board.selectNumber(card[0], false);
			Assert.True(squares(board)[0].Daubbed);
			Assert.Equal(xp + BingoGame.instance.currentLocation.xpPerDaub, UserInfo.instance.Experience);
		}
	}

	// The round's screen: the meter starts empty, the board of called numbers shows each call, and the winner-sounds
	// and auto-daub switches each flip and save their setting.
	[Fact]
	public void theCallBoardShowsTheCallsAndTheRoundsSwitchesSaveTheirSettings()
	{
		using (Game game = boot())
		{
			play(game, 1);
			Assert.Equal(0f, field<UnityEngine.UI.Image>(PowerupManager.instance, "powerupFill").fillAmount);
			waitForCall(game, 3);
			List<TMPro.TMP_Text> numbers = field<List<TMPro.TMP_Text>>(find<BingoCallBoard>(), "_numbers");
			Assert.Equal(BingoGame.instance.calledNumbers.OrderBy(n => n), Enumerable.Range(1, 75).Where(n => numbers[n - 1].gameObject.activeSelf));

			bool countSound = MainGame.instance.playerSettingsContext.countSound;
			bool autoDaub = BoostManager.instance.autoDaubOn;
			tap("CountdownToggle.onClick");
			tap("AutoDaubGameToggle.OnClick");
			Assert.Contains("\"_countSound\":" + (!countSound).ToString().ToLower(), PlayerPrefs.GetString("PlayerSettings"));
			Assert.Equal(autoDaub ? 0 : 1, PlayerPrefs.GetInt("autoDaub"));
		}
	}

	// checkPossibleWin sees the top row win on the fifth ball and not before, as the round then bears out; the
	// line pays the location's coins for its place once, however often it is tapped again.
	[Fact]
	public void checkPossibleWinAgreesWithTheBallsAndALinePaysItsPlaceOnce()
	{
		using (Game game = boot())
		{
			play(game, 1);
			BingoBoard board = BingoGame.instance.boards[0];
			List<int> card = dealTopRowFirst();
			board.tempSetNumbers(card);
			Assert.False(board.checkPossibleWin(4, false, false));
			Assert.True(board.checkPossibleWin(5, false, false));

			waitForCall(game, 4);
			daubCalled(board);
			Assert.Equal(0, BingoGame.instance.roundEarnings.bingos);

			int coins = UserInfo.instance.Coins;
			waitForCall(game, 5);
			daubCalled(board);
			RoundEarningsContext earnings = BingoGame.instance.roundEarnings;
			Assert.Equal(1, earnings.bingos);
			int place = earnings.places.Single();
			Assert.Equal(coins + BingoGame.instance.currentLocation.coinsPerBingoPlace[Math.Min(place, 3)], UserInfo.instance.Coins);

			waitForCall(game, 7);
			daubCalled(board);
			foreach (int number in card.Take(5))
			{
				board.selectNumber(number, false);
			}
			Assert.Equal(1, BingoGame.instance.roundEarnings.bingos);
		}
	}

	// With no powerups left, a tap on the charged meter opens the no-powerups popup and holds the calls; closing
	// it lets them go on.
	[Fact]
	public void closingTheNoPowerupsPopupResumesThePausedRound()
	{
		using (Game game = boot())
		{
			play(game, 1);
			profile("{\"_powerups\":0}");
			for (int i = 0; i < 100 && !BingoGame.instance.paused; i++)
			{
				daubCalled(BingoGame.instance.boards[0]);
				tap("PowerupManager.onClick");
				game.wait(1f);
			}
			Assert.True(find<NoPowerupsPopup>().active);
			int call = BingoGame.instance.currentCall;
			game.wait(10f);
			Assert.Equal(call, BingoGame.instance.currentCall);

			tap("NoPowerupsPopup.close");
			game.wait(10f);
			Assert.False(BingoGame.instance.paused);
			Assert.True(BingoGame.instance.currentCall > call);
		}
	}

	// A tap on the charged meter spends a powerup, and the one it rolled lands on the card: a free daub (two for the
	// double daub) or a reward square.
	[Fact]
	public void aTapOnTheChargedMeterSpendsAPowerupOnTheCard()
	{
		using (Game game = boot())
		{
			play(game, 1);
			BingoBoard board = BingoGame.instance.boards[0];
			for (int i = 0; i < 100 && !field<bool>(PowerupManager.instance, "_ready"); i++)
			{
				daubCalled(board);
				game.wait(1f);
			}
			Func<int> marks = () => squares(board).Sum(s => (s.FreeDaubbed ? 1 : 0) + (s.SpecialType != BingoSquare.SpecialSquareType.NONE ? 1 : 0));
			int before = marks();
			int powerups = UserInfo.instance.Powerups;
			int used = UserInfo.instance.Collections.PowerupsUsed;

			tap("PowerupManager.onClick");
			Assert.Equal(powerups - 1, UserInfo.instance.Powerups);
			Assert.Equal(used + 1, UserInfo.instance.Collections.PowerupsUsed);
			Assert.Equal(before + (PowerupManager.instance.currentPowerup == PowerupManager.Powerup.DOUBLE_DAUB ? 2 : 1), marks());
		}
	}

	// The results as the round hands them on: the chests open with a key each and pay their reward, once however
	// quickly tapped again; a chest the keys no longer cover stays shut and the key display shows its out-of-keys
	// notice; then the lobby returns.
	[Fact]
	public void theResultsOpenAChestWithAKeyThenTheLobbyReturns()
	{
		using (Game game = boot())
		{
			profile("{\"_unlocks\":1}");
			JsonUtility.FromJsonOverwrite("{\"_chestOdds\":[0,0,0,1,0,0,0,0]}", MainGame.instance.settingsContext);
			int coins = UserInfo.instance.Coins;
			MainGame.instance.switchState(MainGame.GameState.ROUND_RESULTS);
			RoundEarningsPopup.open(JsonUtility.FromJson<RoundEarningsContext>("{\"xp\":30,\"coins\":100,\"chests\":2,\"bingos\":1,"
				+ "\"betPerCard\":1,\"cardsPlayed\":1,\"location\":1,\"locationCoinsPerCoinSquare\":10,\"places\":[0],"
				+ "\"locationCoinsPerBingoPlace\":[100,50,25,10],\"wonPatterns\":[],\"completedAchievements\":[],"
				+ "\"completedWeeklyAchievements\":[],\"stampEarningsContext\":{\"_stamps\":[0,0,0,0,0,0,0,0]}}"));
			game.wait(2f);
			tap("RoundEarningsPopup.close");
			game.wait(2f);

			ChestPopup chests = find<ChestPopup>();
			Assert.True(chests.active);
			Assert.Equal(2, chests.chests.Count);
			tap("ChestPopupItem.onClick");
			tap("ChestPopupItem.onClick");
			game.wait(4f);
			ChestPopupItem opened = chests.chests[0];
			Assert.True(opened.opened);
			Assert.Equal(ChestRewardType.COIN, opened.rewardType);
			Assert.True(opened.amount > 0);
			Assert.Equal(coins + opened.amount, UserInfo.instance.Coins);
			Assert.Equal(0, UserInfo.instance.Unlocks);

			tap("ChestPopupItem#1.onClick");
			game.wait(1f);
			Assert.False(chests.chests[1].opened);
			KeyDisplay keys = TopHUD.instance.keyDisplay;
			Assert.True(field<GameObject>(keys, "lowNotif").activeSelf);

			tap("ChestPopup.close");
			game.wait(3f);
			finishResults(game);
			Assert.Equal(coins + opened.amount, UserInfo.instance.Coins);
			Assert.False(PlayerPrefs.HasKey("gameInProgress"));
		}
	}

	// Two rounds back to back, the second started as the first leaves the game (as CardSelect's PLAY starts it):
	// the first round's delayed clean-up keeps to its own game room, sound context and bundle, so the second gets
	// under way with its sounds; and the lobby's music plays again after the second round too.
	[Fact]
	public void twoRoundsBackToBackGetUnderWayAndTheLobbyMusicPlaysAgain()
	{
		using (Game game = boot())
		{
			AudioSource music = field<AudioSource>(SoundManager.instance, "musicSource");
			play(game, 1);
			for (int i = 0; i < 30000 && MainGame.instance.state == MainGame.GameState.IN_GAME; i++)
			{
				game.wait(0.02f);
			}
			LocationContext location = BingoGame.instance.currentLocation;
			MainGame.instance.startBingoGame(location, 1, location.cardTicketCosts[0], false);
			for (int i = 0; i < 40 && (BingoGame.instance == null || BingoGame.instance.state != BingoGame.BingoGameState.PLAYING); i++)
			{
				game.wait(0.5f);
			}
			Assert.Equal(BingoGame.BingoGameState.PLAYING, BingoGame.instance.state);
			Assert.NotNull(MainGame.instance.currentSoundContext);

			for (int i = 0; i < 600 && MainGame.instance.state == MainGame.GameState.IN_GAME; i++)
			{
				game.wait(1f);
			}
			finishResults(game);
			Assert.True(music.isPlaying);
		}
	}

	// The bot, switched on as its data file would (before its Start), plays rounds back to back unattended and
	// writes one row per round, after the header, into the data folder.
	[Fact]
	public void robertPlaysThreeRoundsAndWritesARowForEach()
	{
		using (Game game = new Game())
		{
			tourSeen();
			EngineLoop.RegisterScene("Lobby", () =>
			{
				Scenes.buildLobby();
				JsonUtility.FromJsonOverwrite("{\"_active\":true}", EngineLoop.liveObjects().OfType<Robert>().First());
			});
			string csv = Path.Combine(game.data, "SamsMemories.csv");
			for (int i = 0; i < 200 && (!File.Exists(csv) || File.ReadAllLines(csv).Length < 4); i++)
			{
				game.wait(10f);
			}
			string[] rows = File.ReadAllLines(csv);
			Assert.Equal(4, rows.Length);
			Assert.StartsWith("TimeStamp,Level", rows[0]);
			Assert.Equal(new[] { 1, 2, 3 }, rows.Skip(1).Select(row => int.Parse(row.Split(',')[3])));
		}
	}
}
