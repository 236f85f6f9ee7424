/*
 * Drives the progression systems from a lobby game and checks what they pay and save. Each test
 * first puts UserInfo, a manager or a round's earnings into the state a finished round would
 * leave. It then opens the matching popup or calls its handlers in the order the player's taps
 * would, waits game time for animations and saves, and compares balances and counters against
 * values read before. roundLeft and owned are the shared helpers: one builds an empty round in the
 * results state, the other counts what the player holds so a random reward can be checked either
 * way.
 */
using System;
using System.Linq;
using com.absolute.data;
using com.absolute.system;
using UnityEngine;
using Xunit;

// Stamps, leaderboard, achievements and the awardometer, level-up, boost timers: each driven from the lobby
// with the state a round leaves, through the buttons' own handlers.
public class ProgressTests
{
	// What a finished round at Hot Springs hands the results chain, in the form it is saved under "gameInProgress".
	private static RoundEarningsContext roundLeft()
	{
		// The state is set before the earnings are built, so the popups opened with them start
		// from ROUND_RESULTS. Several tests then check for MAIN_LOBBY once the chain closes.
		MainGame.instance.switchState(MainGame.GameState.ROUND_RESULTS);
		// Empty lists and eight zero stamp counts give a round with no places, patterns,
		// achievements or stamps. Callers add only what their test needs.
		return JsonUtility.FromJson<RoundEarningsContext>("{\"location\":1,\"places\":[],\"locationCoinsPerBingoPlace\":[],\"wonPatterns\":[],"
			+ "\"completedAchievements\":[],\"completedWeeklyAchievements\":[],\"stampEarningsContext\":{\"_stamps\":[0,0,0,0,0,0,0,0]}}");
	}

	private static T open<T>(PopupManager.PopupId id) where T : Popup
	{
		// Tests treat a null result as the popup being closed, as in the Assert.Null checks.
		return PopupManager.instance.getOpenPopup<T>(id);
	}

	// Avatars (each copy) and daubs the player holds.
	private static int owned()
	{
		// Daubs count once each and avatars count by copies: 2 daubs and avatars {3: 1, 6: 2} give
		// 2 + 1 + 2 = 5.
		int count = UserInfo.instance.Collections.UnlockedDaubs.Count;
		foreach (var avatar in UserInfo.instance.Collections.avatarDictionary)
		{
			count += avatar.Value;
		}
		return count;
	}

	[Fact]
	public void theLevelUpPaysItsTicketsAndCoinsOnce()
	{
		using (Game game = Game.lobby())
		{
			// Exactly requiredXp takes the player to level 2, the level whose popup names Location
			// 2.
			UserInfo.instance.gainXp(UserInfo.instance.requiredXp);
			int tickets = UserInfo.instance.Tickets;
			int coins = UserInfo.instance.Coins;
			RoundEarningsContext round = roundLeft();
			round.levelup = true;

			LevelupPopup.open(round);
			game.wait(0.5f);
			LevelupPopup popup = open<LevelupPopup>(PopupManager.PopupId.LEVELUP);
			Assert.Contains("Location 2", Game.text(popup, "locationText"));
			// The first close only clears round.levelup and keeps the popup up. The second hides
			// it, pays levelUpTickets and levelUpCoins, and returns to the lobby. The balances
			// equal start plus one payment, so nothing was paid twice.
			popup.close();
			game.wait(2f);
			Assert.True(popup.showing);
			Assert.False(round.levelup);

			popup.close();
			game.wait(2f);
			Assert.False(popup.showing);
			Assert.Equal(MainGame.GameState.MAIN_LOBBY, MainGame.instance.state);
			Assert.Equal(tickets + MainGame.instance.settingsContext.levelUpTickets, UserInfo.instance.Tickets);
			Assert.Equal(coins + MainGame.instance.settingsContext.levelUpCoins, UserInfo.instance.Coins);

			// Level 3 unlocks nothing.
			UserInfo.instance.gainXp(UserInfo.instance.requiredXp);
			// A fresh round without levelup set still opens the popup, but with its location text
			// hidden.
			LevelupPopup.open(roundLeft());
			game.wait(0.5f);
			Assert.False(Game.field<TMPro.TMP_Text>(open<LevelupPopup>(PopupManager.PopupId.LEVELUP), "locationText").gameObject.activeSelf);
		}
	}

	[Fact]
	public void stampPiecesCompleteStampsAndAFullCollectionPaysItsTickets()
	{
		using (Game game = Game.lobby())
		{
			LocationContext hotSprings = LocationContext.Location.HOTSPRINGS.getContext();
			// Progress is looked up by location index 0, the index for Hot Springs, and is read
			// again after each step.
			StampProgressContext progress = UserInfo.instance.Stamps.getOrCreateContextByLocationIndex(0);
			int redAvatar = hotSprings.stamps[0].rewardAvatarIndex;

			// One red stamp: its avatar, but no collection to turn in yet.
			RoundEarningsContext round = roundLeft();
			// 25 red pieces complete one red stamp. redCompletionIndex goes to 1 and the stamp's
			// avatar is granted, but no turn-in is pending yet.
			round.stampEarningsContext.addStamps(StampProgressContext.StampRank.RED, 25);
			StampPopup.open(hotSprings, round);
			game.wait(1f);
			StampPopup popup = open<StampPopup>(PopupManager.PopupId.STAMPS);
			popup.addPendingStamps();
			game.wait(6f);
			Assert.Equal(1, progress.redCompletionIndex);
			Assert.Equal(1, UserInfo.instance.Collections.avatarDictionary[redAvatar]);
			Assert.False(round.stampEarningsContext.pendingTurnIn);
			popup.stampsCompletePanel.close();
			game.wait(1f);
			popup.close();
			game.wait(1f);
			Assert.Equal(MainGame.GameState.MAIN_LOBBY, MainGame.instance.state);

			// The seven others complete the collection: turned in, it pays the location's tickets.
			round = roundLeft();
			// pieces[0] is never read. The loop gives rank i + 1 its count: i = 1 adds 20 of rank
			// 2, and i = 7 adds 1 of rank 8.
			int[] pieces = { 0, 20, 15, 10, 5, 3, 2, 1 };
			for (int i = 1; i < pieces.Length; i++)
			{
				round.stampEarningsContext.addStamps((StampProgressContext.StampRank)(i + 1), pieces[i]);
			}
			StampPopup.open(hotSprings, round);
			game.wait(1f);
			popup.addPendingStamps();
			game.wait(6f);
			Assert.True(progress.hasFullCollection);
			Assert.True(round.stampEarningsContext.pendingTurnIn);
			popup.stampsCompletePanel.close();
			game.wait(1f);
			// Turn-in, postcard close and ticket collection run in the popup's order. Tickets are
			// read just before collection, so the check isolates stampTurnInTickets. The full
			// collection is spent once the chain returns to the lobby.
			popup.turnInCollection();
			game.wait(4f);
			Assert.Equal(1, progress.turnInCount);
			popup.animatePostcardClose();
			game.wait(2f);
			int tickets = UserInfo.instance.Tickets;
			popup.collectTurnInTickets();
			game.wait(1f);
			Assert.Equal(tickets + hotSprings.stampTurnInTickets, UserInfo.instance.Tickets);
			open<TicketRewardPopup>(PopupManager.PopupId.TICKET_REWARD).close();
			game.wait(2f);
			Assert.False(popup.showing);
			Assert.Equal(MainGame.GameState.MAIN_LOBBY, MainGame.instance.state);
			Assert.False(progress.hasFullCollection);
		}
	}

	[Fact]
	public void theDailyBoardHasTwentyFourRivalsAndCountsTheUsersPointsFromLevelThree()
	{
		using (Game game = Game.lobby())
		{
			LeaderboardGroupContext board = LeaderboardManager.instance.context;
			// The user plus 24 distinct rival ids make 25 entries.
			Assert.Equal(25, board.players.Count);
			Assert.Equal(24, board.players.Where(p => !p.isUser).Select(p => p.id).Distinct().Count());
			// Below level 3 incrementScore returns 0, so the points are not counted. After two
			// level-ups the same 40 is counted and lands on the user's score.
			Assert.Equal(0, LeaderboardManager.instance.incrementScore(40));

			UserInfo.instance.gainXp(UserInfo.instance.requiredXp);
			UserInfo.instance.gainXp(UserInfo.instance.requiredXp);
			Assert.Equal(40, LeaderboardManager.instance.incrementScore(40));
			Assert.Equal(40, board.user.score);

			// At the day's end each rival has made all its bingos, at the data's 20 points a bingo.
			board.nextResetTimeStamp = Utils.ConvertToUnixTimestamp(DateTime.UtcNow.AddMinutes(-1));
			LeaderboardManager.instance.updateLeaderboard();
			Assert.All(board.players.Where(p => !p.isUser), p => Assert.Equal(p.data.bingos * 20, p.score));
		}
	}

	[Fact]
	public void equalScoresShareARankAndTheUserComesFirst()
	{
		using (Game game = Game.lobby())
		{
			UserInfo.instance.gainXp(UserInfo.instance.requiredXp);
			UserInfo.instance.gainXp(UserInfo.instance.requiredXp);
			LeaderboardGroupContext board = LeaderboardManager.instance.context;
			LeaderboardPlayerContext[] rivals = board.players.Where(p => !p.isUser).ToArray();
			for (int i = 0; i < rivals.Length; i++)
			{
				// Rival 0 gets 100, rivals 1 and 2 get 50, and the rest get 10. The user then adds
				// 50 to tie with two rivals.
				rivals[i].score = i == 0 ? 100 : i < 3 ? 50 : 10;
			}

			LeaderboardManager.instance.incrementScore(50);

			// In the tie the user is placed before the rivals, at index 1. The ranks are dense: 1,
			// 2, 2, 2, 3, and every 10-point rival gets rank 3, not a rank counted past the ties.
			Assert.Equal(board.user, board.players[1]);
			Assert.Equal(new[] { 1, 2, 2, 2, 3 }, board.players.Take(5).Select(p => p.rank));
			Assert.Equal(3, board.players.Last().rank);
		}
	}

	[Fact]
	public void atTheDaysEndTheFirstPlaceChestPaysItsRewardsAndANewBoardStarts()
	{
		using (Game game = Game.lobby())
		{
			UserInfo.instance.gainXp(UserInfo.instance.requiredXp);
			UserInfo.instance.gainXp(UserInfo.instance.requiredXp);
			// 100000 points makes the user first. Moving the reset a minute into the past ends the
			// day.
			LeaderboardManager.instance.incrementScore(100000);
			LeaderboardManager.instance.context.nextResetTimeStamp = Utils.ConvertToUnixTimestamp(DateTime.UtcNow.AddMinutes(-1));
			int oldBoard = LeaderboardManager.instance.context.id;
			LeaderboardRewardContext reward = MainGame.instance.leaderboardRewardContexts[0];
			int coins = UserInfo.instance.Coins;
			int tickets = UserInfo.instance.Tickets;
			int powerups = UserInfo.instance.Powerups;
			int keys = UserInfo.instance.Unlocks;

			// Offline the chest waits: no reward, the board stays finished.
			Application.internetReachability = NetworkReachability.NotReachable;
			// The finally restores reachability, so the online steps below and later tests do not
			// run offline.
			try
			{
				UnityEngine.Object.FindObjectOfType<LeaderboardButton>().onClick();
				game.wait(3f);
				open<LeaderboardPopup>(PopupManager.PopupId.LEADERBOARD).close();
				game.wait(2f);
				Assert.Null(open<LeaderboardPopup>(PopupManager.PopupId.LEADERBOARD));
				Assert.Equal(LeaderboardManager.LeaderboardStatus.FINISHED, LeaderboardManager.instance.getLeaderboardStatus());
				Assert.Equal(coins, UserInfo.instance.Coins);
			}
			finally
			{
				Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			}

			UnityEngine.Object.FindObjectOfType<LeaderboardButton>().onClick();
			game.wait(3f);
			LeaderboardPopup popup = open<LeaderboardPopup>(PopupManager.PopupId.LEADERBOARD);
			// Collect and then open chest 0, which pays leaderboardRewardContexts[0]. It turns on
			// both boosts, counts a first-place win and starts a board with a new id.
			popup.onCollectRewardClick();
			game.wait(2f);
			popup.onChestClick(0);
			game.wait(3f);
			Assert.Equal(coins + reward.coins, UserInfo.instance.Coins);
			Assert.Equal(tickets + reward.tickets, UserInfo.instance.Tickets);
			Assert.Equal(powerups + reward.powerups, UserInfo.instance.Powerups);
			Assert.Equal(keys + reward.keys, UserInfo.instance.Unlocks);
			Assert.True(BoostManager.instance.activeByType(BoostManager.BoostType.DOUBLE_XP));
			Assert.True(BoostManager.instance.activeByType(BoostManager.BoostType.FAST_COLLECT));
			Assert.Equal(1, LeaderboardManager.instance.context.firstPlaceWins);
			Assert.Equal(LeaderboardManager.LeaderboardStatus.VALID, LeaderboardManager.instance.getLeaderboardStatus());
			Assert.NotEqual(oldBoard, LeaderboardManager.instance.context.id);

			// The thanks tap closes the popup without paying again: coins are still start +
			// reward.coins.
			popup.onRewardsThanksClick();
			game.wait(2f);
			Assert.False(popup.showing);
			Assert.Equal(coins + reward.coins, UserInfo.instance.Coins);
		}
	}

	[Fact]
	public void aDailyTurnedInTwiceCountsOnceAndTenPointsOpenTheAwardometerChest()
	{
		using (Game game = Game.lobby())
		{
			AchievementManager achievements = AchievementManager.instance;
			// 9 points plus the easy daily reach the 10 that make the chest collectable.
			achievements.context.totalAwardometerPoints = 9;
			AchievementContext easy = achievements.currentDailyAchievements[0];
			RoundEarningsContext round = roundLeft();
			// The handler records each completed difficulty into the round, as the game's round
			// would. The single EASY entry shows that progressToComplete calls complete the daily
			// once.
			achievements.AchievementCompletedEvent += daily => round.completedAchievements.Add(daily.difficulty);
			for (int i = 0; i < easy.progressToComplete; i++)
			{
				achievements.tryCompleteAchievement(easy.trait);
			}
			Assert.Equal(new[] { AchievementContext.Difficulty.EASY }, round.completedAchievements);
			int coinsAndTickets = UserInfo.instance.Coins + UserInfo.instance.Tickets;
			int avatarsAndDaubs = owned();

			AchievementsPopup.open(round);
			game.wait(2f);
			AchievementsPopup popup = open<AchievementsPopup>(PopupManager.PopupId.ACHIEVEMENTS);
			AchievementDisplayItem item = UnityEngine.Object.FindObjectsOfType<AchievementDisplayItem>()[0];
			item.onGoClick();
			game.wait(1f);
			Assert.Equal(10, achievements.context.totalAwardometerPoints);
			Assert.True(achievements.canCollectAwardometer);
			Assert.True(round.hasAwardometer);

			// The second tap is a "Go!": no more points, the chest opens first.
			item.onGoClick();
			game.wait(6f);
			Assert.Equal(10, achievements.context.totalAwardometerPoints);
			Assert.True(popup.awardometer.rewardPopup.gameObject.activeSelf);
			Assert.Equal(1, achievements.context.awardometerCurrentCollects);
			Assert.False(achievements.canCollectAwardometer);
			// The chest's reward varies, so whichever one it gave is checked. Either coins plus
			// tickets rise by both per-awardometer amounts, or owned() rises by one.
			if (popup.awardometer.rewardPopup.rewardType == Awardometer.AwardometerReward.COINS_AND_TICKETS)
			{
				Assert.Equal(coinsAndTickets + MainGame.instance.settingsContext.coinsPerAwardometer + MainGame.instance.settingsContext.ticketsPerAwardometer,
					UserInfo.instance.Coins + UserInfo.instance.Tickets);
			}
			else
			{
				Assert.Equal(avatarsAndDaubs + 1, owned());
			}
			popup.awardometer.rewardPopup.onThanksClick();
			game.wait(3f);
			Assert.False(popup.showing);
		}
	}

	[Fact]
	public void aCompletedWeeklyPaysItsRewardOnce()
	{
		using (Game game = Game.lobby())
		{
			AchievementManager achievements = AchievementManager.instance;
			WeeklyAchievementContext weekly = achievements.currentWeeklyAchievements.First(w => w.rewardType == WeeklyAchievementContext.RewardType.COINS);
			// Progress is added one call at a time until the weekly becomes claimable.
			while (!weekly.canClaimReward)
			{
				achievements.tryCompleteAchievement(weekly.trait);
			}
			int coins = UserInfo.instance.Coins;

			UnityEngine.Object.FindObjectOfType<AchievementsButton>().onClick();
			game.wait(3f);
			AchievementsPopup popup = open<AchievementsPopup>(PopupManager.PopupId.ACHIEVEMENTS);
			// Display items follow scrambledWeeklyAchievements, so the weekly's index in that list
			// picks its item.
			WeeklyAchievementDisplayItem item = UnityEngine.Object.FindObjectsOfType<WeeklyAchievementDisplayItem>()[achievements.scrambledWeeklyAchievements.IndexOf(weekly)];
			item.onRewardClick();
			// A double tap pays rewardAmount only once and leaves no claimable weekly.
			item.onRewardClick();
			game.wait(3f);
			Assert.True(weekly.complete);
			Assert.Equal(coins + weekly.rewardAmount, UserInfo.instance.Coins);
			Assert.False(achievements.weeklyAchievementsHasClaimableReward);
		}
	}

	[Fact]
	public void aTapOnAProgressNoticeShowsTheNextForItsFullTime()
	{
		using (Game game = Game.lobby())
		{
			// Two weeklies whose traits no other challenge shares: one notice each.
			AchievementManager achievements = AchievementManager.instance;
			string easy = achievements.currentDailyAchievements[0].trait;
			// The easy daily's trait is excluded, and only traits held by a single weekly are
			// kept. Each call below then raises exactly one notice.
			WeeklyAchievementContext[] weeklies = achievements.currentWeeklyAchievements.Where(w => w.trait != easy)
				.GroupBy(w => w.trait).Where(g => g.Count() == 1).Select(g => g.First()).Take(2).ToArray();
			achievements.tryCompleteAchievement(weeklies[0].trait);
			achievements.tryCompleteAchievement(weeklies[1].trait);
			game.wait(1.5f);

			Game.tap("AchievementNotification.onClick");
			// 3.5 s after the tap, the second notice's text is shown at anchored x 15. The tap
			// started that notice's display time afresh.
			game.wait(3.5f);
			AchievementNotification notice = Game.find<AchievementNotification>();
			Assert.Equal(weeklies[1].fullDescriptionTotal, Game.text(notice, "descriptionText"));
			Assert.Equal(15f, Game.field<RectTransform>(notice, "mainRect").anchoredPosition.x);
		}
	}

	[Fact]
	public void dailiesAndWeekliesKeepTheirProgressAcrossARestart()
	{
		string data;
		string trait;
		int progress;
		using (Game game = Game.lobby(null, true))
		{
			data = game.data;
			// Dailies come in difficulty order 0, 1, 2, alongside 15 weeklies. One completion call
			// sets the easy daily's progress to 1, and the restart must restore both trait and
			// progress.
			Assert.Equal(new[] { 0, 1, 2 }, AchievementManager.instance.currentDailyAchievements.Select(a => (int)a.difficulty));
			Assert.Equal(15, AchievementManager.instance.currentWeeklyAchievements.Count);
			trait = AchievementManager.instance.currentDailyAchievements[0].trait;
			AchievementManager.instance.tryCompleteAchievement(trait);
			progress = AchievementManager.instance.currentDailyAchievements[0].currentProgress;
			Assert.Equal(1, progress);
		}
		using (Game game = Game.lobby(data))
		{
			Assert.Equal(trait, AchievementManager.instance.currentDailyAchievements[0].trait);
			Assert.Equal(progress, AchievementManager.instance.currentDailyAchievements[0].currentProgress);
		}
	}

	[Fact]
	public void aSecondBoostExtendsTheFirstAndDoublesTheXp()
	{
		using (Game game = Game.lobby())
		{
			BoostManager boosts = BoostManager.instance;
			boosts.addMinutesByType(BoostManager.BoostType.DOUBLE_XP, 30);
			boosts.addMinutesByType(BoostManager.BoostType.DOUBLE_XP, 30);
			// Two 30-minute adds end 59 to 60 minutes from now, so the second extends the first.
			// gainXp(10) returns 20 while the boost runs.
			Assert.InRange((boosts.timerByType(BoostManager.BoostType.DOUBLE_XP) - DateTime.UtcNow).TotalMinutes, 59, 60);
			Assert.Equal(20, UserInfo.instance.gainXp(10));
		}
	}
}
