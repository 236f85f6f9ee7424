// Lobby economy: collect, daily spin, shops, trades, boosts and rating, each driven from the lobby
// through the calls its buttons make.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using com.absolute.data;
using com.absolute.system;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Game;

/// <summary>
/// Each test opens a lobby in a using block, so the Game is disposed even when an assert throws. It
/// writes save fields through profile as a JSON fragment, presses buttons by "Type.method" name
/// through tap, and advances time with wait before reading UserInfo.
/// </summary>
public class EconomyTests
{
	/// <summary>
	/// Casts the IAP controller to PurchasingManager so that completePurchaseForTest can finish a
	/// purchase; the cast throws InvalidCastException if the controller is of another type.
	/// </summary>
	private static PurchasingManager store
	{
		get { return (PurchasingManager)IAPManager.instance.controller; }
	}

	/// <summary>
	/// The local time as invariant-culture text, the form the JSON lastBonusLoginDate values are
	/// written in. The tests pass it where the day's bonus should count as already taken, unlike
	/// the spin test, which writes yesterday.
	/// </summary>
	private static string today
	{
		get { return DateTime.Now.ToString(CultureInfo.InvariantCulture); }
	}

	[Fact]
	public void collectPaysTheBankThenWaitsAndAVideoWithNoAdStillPays()
	{
		using (Game game = lobby())
		{
			// A bank of 6 with today's bonus already taken, so the Collect button leads to the
			// collect choice.
			profile("{\"_collectBank\":6,\"_collections\":{\"lastBonusLoginDate\":\"" + today + "\"}}");
			int tickets = UserInfo.instance.Tickets;
			tap("CollectButton.onClick");
			game.wait(2f);
			tap("CollectSelectionPopup.onCollectClick");
			Assert.Equal(tickets + 6, UserInfo.instance.Tickets);
			Assert.False(UserInfo.instance.collectReady);
			// After a collect the next one is 40 minutes away; the lower bound of 39.9 allows for
			// time spent by the steps in between.
			Assert.InRange(UserInfo.instance.nextCollectTimeSpan.TotalMinutes, 39.9, 40);

			// A second collect before that timer runs out must pay nothing, so the balance stays
			// at +6.
			tap("CollectSelectionPopup.onCollectClick");
			Assert.Equal(tickets + 6, UserInfo.instance.Tickets);

			// An hour of FAST_COLLECT halves the wait, from 40 to 20 minutes.
			BoostManager.instance.addMinutesByType(BoostManager.BoostType.FAST_COLLECT, 60);
			Assert.InRange(UserInfo.instance.nextCollectTimeSpan.TotalMinutes, 19.9, 20);

			// The video still pays 2 more tickets (from +6 to +8) when no ad is shown, and it uses
			// one video, which leaves 4.
			tap("CollectSelectionPopup.onVideoClick");
			game.wait(1f);
			Assert.Equal(tickets + 8, UserInfo.instance.Tickets);
			Assert.Equal(4, UserInfo.instance.collectVideosLeft);
		}
	}

	[Fact]
	public void aClockSetBackADayBehindTheLastCollectShowsTheDateTimeMessage()
	{
		using (Game game = lobby())
		{
			// A last collect 30 hours in the future is what a device clock set back more than a
			// day would produce.
			double later = Utils.ConvertToUnixTimestamp(DateTime.UtcNow.AddHours(30));
			profile("{\"_collectBank\":0,\"_collectTime\":" + later.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",\"_collections\":{\"lastBonusLoginDate\":\"" + today + "\"}}");
			game.wait(2f);
			int tickets = UserInfo.instance.Tickets;
			tap("CollectButton.onClick");
			game.wait(2f);
			// The Error popup comes up in place of the collect choice; its title is read from the
			// titleText field.
			Error error = UnityEngine.Object.FindObjectOfType<Error>();
			Assert.Equal("UH OH!", text(error, "titleText"));
			Assert.Null(UnityEngine.Object.FindObjectOfType<CollectSelectionPopup>());
			// Confirming the error leads to the support center, and the ticket balance is left
			// untouched.
			error.onConfirmClick();
			game.wait(2f);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<SupportCenterPopup>());
			Assert.Equal(tickets, UserInfo.instance.Tickets);
		}
	}

	[Fact]
	public void theDailySpinPaysItsPrizeTimesTheStreakOnceADayAndThePremiumSpinOnlyWhenPaid()
	{
		using (Game game = lobby())
		{
			// The last bonus was yesterday, so today's spin is due. Streak index 2 is expected to
			// pay ×3 and to advance to index 3.
			profile("{\"_collections\":{\"lastBonusLoginDate\":\"" + DateTime.Now.AddDays(-1).ToString(CultureInfo.InvariantCulture) + "\",\"dailySpinMultiplierIndex\":2}}");
			// Only the first coin slice of the normal wheel has weight.
			DailySpinWheelContext wheel = MainGame.instance.settingsContext.dailySpinWheelContexts[0];
			// If the wheel had no coin slice, FindIndex would give -1, every weight would become
			// 0, and slices[prize] would throw at the assert.
			int prize = wheel.slices.FindIndex(s => s.rewardType == DailySpinWheel.DailySpinRewardType.COINS);
			for (int i = 0; i < wheel.sliceWeights.Count; i++)
			{
				wheel.sliceWeights[i] = i == prize ? 1f : 0f;
			}
			int coins = UserInfo.instance.Coins;

			tap("CollectButton.onClick");
			// The waits give the popup time to open and the wheel time to stop and pay before the
			// balance is read; e.g. a 100-coin slice must add 300.
			game.wait(4f);
			tap("DailySpinWheel.onSpinClick");
			game.wait(12f);
			Assert.Equal(coins + wheel.slices[prize].amount * 3, UserInfo.instance.Coins);
			Assert.Equal(3, UserInfo.instance.Collections.DailySpinMultiplierIndex);
			// Only the day of the stored bonus date is compared, since the time of day differs
			// from the moment of the assert.
			Assert.Equal(DateTime.Now.Date, UserInfo.instance.Collections.LastBonusLoginDate.Value.Date);
			Assert.False(UserInfo.instance.dailySpinAvailable);

			// Spinning again the same day needs a token. Calling premiumUnlock by name must be
			// refused with MethodAccessException, and with no token nothing is spent or unlocked.
			tap("DailySpinRewardPanel.onThanksClick");
			game.wait(5f);
			tap("DailySpinWheel.onSpinClick");
			game.wait(2f);
			Assert.Throws<MethodAccessException>(() => tap("DailySpinWheel.premiumUnlock"));
			Assert.Equal(0, UserInfo.instance.SpinTokens);
			Assert.False(UserInfo.instance.Collections.SpinPurchased);

			// Paid by the test: the token unlocks the premium spin, which spends it.
			store.completePurchaseForTest(MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.SPIN_TOKENS)[0].sku);
			// The completed token purchase credits exactly one token, which the next spin
			// consumes.
			Assert.Equal(1, UserInfo.instance.SpinTokens);
			tap("DailySpinWheel.onSpinClick");
			game.wait(12f);
			Assert.Equal(0, UserInfo.instance.SpinTokens);
			Assert.True(UserInfo.instance.Collections.SpinPurchased);

			// After the premium spin the collect choice follows, and a further Collect tap that
			// day must not bring back the spin popup.
			tap("DailySpinRewardPanel.onThanksClick");
			game.wait(5f);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<CollectSelectionPopup>());
			tap("CollectButton.onClick");
			game.wait(2f);
			Assert.Null(UnityEngine.Object.FindObjectOfType<DailySpinPopup>());

			// Last spun a month and a day ago: the streak starts again at x1.
			profile("{\"_collections\":{\"lastBonusLoginDate\":\"" + DateTime.Now.AddMonths(-1).AddDays(-1).ToString(CultureInfo.InvariantCulture) + "\"}}");
			tap("CollectButton.onClick");
			game.wait(4f);
			// currentMultiplier is read from the DailySpinMultiplier shown on the spin popup.
			Assert.Equal(1, find<DailySpinMultiplier>().currentMultiplier);
		}
	}

	[Fact]
	public void theDaysSpinIsStillSeenAfterTheRegionChanges()
	{
		// The test changes the process culture, so the old culture is saved here and restored in
		// finally, even if an assert throws.
		CultureInfo region = CultureInfo.CurrentCulture;
		try
		{
			using (Game game = lobby())
			{
				// The spin is taken under German formats, which write dates day first with dots.
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				tap("CollectButton.onClick");
				game.wait(4f);
				tap("DailySpinWheel.onSpinClick");
				game.wait(12f);

				// The check runs under US formats, which write dates month first, so the stored
				// spin date must read back the same whatever culture wrote it.
				CultureInfo.CurrentCulture = new CultureInfo("en-US");
				Assert.False(UserInfo.instance.dailySpinAvailable);
			}
		}
		finally
		{
			CultureInfo.CurrentCulture = region;
		}
	}

	[Fact]
	public void theShopsReachTheStoreAndCreditOnlyAPaidPack()
	{
		using (Game game = lobby())
		{
			int coins = UserInfo.instance.Coins;
			int tickets = UserInfo.instance.Tickets;
			// Tapping a coin pack and a ticket pack only reaches the store. Without a completed
			// purchase, no currency moves and Purchases stays 0.
			PopupManager.instance.openPopupById(PopupManager.PopupId.COIN_SHOP);
			game.wait(2f);
			UnityEngine.Object.FindObjectOfType<PurchaseDisplayItem>().onClick();
			game.wait(1f);
			tap("CoinShop.close");
			game.wait(1f);
			PopupManager.instance.openPopupById(PopupManager.PopupId.TICKET_SHOP);
			game.wait(2f);
			UnityEngine.Object.FindObjectOfType<PurchaseDisplayItem>().onClick();
			game.wait(1f);
			// Calling OnPurchaseSucceeded directly, with the argument text "null", must be refused
			// with MethodAccessException.
			Assert.Throws<MethodAccessException>(() => tap("IAPManager.OnPurchaseSucceeded", "null"));
			Assert.Equal(coins, UserInfo.instance.Coins);
			Assert.Equal(tickets, UserInfo.instance.Tickets);
			Assert.Equal(0, UserInfo.instance.Purchases);

			// Only a purchase the store completes credits the pack: the tickets rise by the pack's
			// ticket total and Purchases becomes 1.
			IAPContext pack = MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.TICKETS)[0];
			store.completePurchaseForTest(pack.sku);
			Assert.Equal(tickets + pack.getTotalAmountByType(CurrencyContext.CurrencyType.TICKETS), UserInfo.instance.Tickets);
			Assert.Equal(1, UserInfo.instance.Purchases);
		}
	}

	[Fact]
	public void keysAreTradedForCoinsAfterTheConfirmation()
	{
		using (Game game = lobby())
		{
			IAPContext pack = MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.KEYS)[0];
			// The coins are set to exactly the key pack's conversion cost, so the trade must leave
			// 0.
			profile("{\"_coins\":" + pack.conversionCost.denomination + "}");
			int keys = UserInfo.instance.Unlocks;
			PopupManager.instance.openPopupById(PopupManager.PopupId.KEY_SHOP);
			game.wait(2f);
			// The tile only asks for confirmation; the keys, held in Unlocks, arrive only after
			// the Error popup is confirmed.
			tap("TradeDisplayItem.onClick");
			game.wait(1f);
			Assert.Equal(keys, UserInfo.instance.Unlocks);
			tap("Error.onConfirmClick");
			game.wait(3f);
			Assert.Equal(keys + pack.getTotalAmountByType(CurrencyContext.CurrencyType.KEYS), UserInfo.instance.Unlocks);
			Assert.Equal(0, UserInfo.instance.Coins);
		}
	}

	// A gain counts up on the HUD after a second; a spend within that second shows at once and stays.
	[Fact]
	public void aSpendDuringTheCoinCountUpStaysOnTheHud()
	{
		using (Game game = lobby())
		{
			// Worked case from 1,000 coins: +100 starts a count-up toward 1,100, and −300 at 0.5 s
			// sets 800.
			UserInfo.instance.Coins += 100;
			game.wait(0.5f);
			UserInfo.instance.Coins -= 300;
			game.wait(2f);
			// By 2.5 s the HUD must show the final 800, not the count-up's 1,100. Both sides use
			// "n0" in the current culture, so the group separators match.
			Assert.Equal(UserInfo.instance.Coins.ToString("n0"), text(TopHUD.instance.coinDisplay, "amountText"));
		}
	}

	[Fact]
	public void tooFewCoinsForPowerupsFlipsTheTileToTheCoinShop()
	{
		using (Game game = lobby())
		{
			// 10 coins, too few for any powerup trade.
			profile("{\"_coins\":10}");
			int powerups = UserInfo.instance.Powerups;
			PopupManager.instance.openPopupById(PopupManager.PopupId.POWERUP_SHOP);
			game.wait(2f);
			// The first tap only flips the tile and opens no Error popup.
			tap("TradeDisplayItem.onClick");
			game.wait(1f);
			Assert.Null(UnityEngine.Object.FindObjectOfType<Error>());
			// The second tap, on the flipped tile, swaps the powerup shop for the coin shop.
			tap("TradeDisplayItem.onClick");
			game.wait(2f);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<CoinShop>());
			Assert.Null(UnityEngine.Object.FindObjectOfType<PowerupShop>());
			// Neither tap spends coins or adds powerups.
			Assert.Equal(powerups, UserInfo.instance.Powerups);
			Assert.Equal(10, UserInfo.instance.Coins);
		}
	}

	// The powerup help tells each of the seven powerups apart, and closing it returns to the shop.
	[Fact]
	public void thePowerupHelpExplainsEachPowerupThenReturnsToTheShop()
	{
		using (Game game = lobby())
		{
			PowerupShop.open();
			game.wait(2f);
			tap("PowerupShop.onPowerupHelpClick");
			game.wait(2f);
			PowerupHelpPopup help = find<PowerupHelpPopup>();
			// For each Powerup value, the help item whose private _powerupType matches is clicked.
			// Its outline must turn on, and the description shown in the popup is collected.
			var texts = Enum.GetValues(typeof(PowerupManager.Powerup)).Cast<PowerupManager.Powerup>().Select(powerup =>
			{
				// Single throws if a powerup has no help item or more than one.
				PowerupHelpItem item = UnityEngine.Object.FindObjectsOfType<PowerupHelpItem>().Single(i => field<PowerupManager.Powerup>(i, "_powerupType") == powerup);
				item.onClick();
				Assert.True(field<UnityEngine.UI.Image>(item, "_selectedOutlineImage").enabled);
				return text(help, "_powerupDescriptionText");
			}).ToList();
			// Seven different texts are required, so each click must change the description.
			Assert.Equal(7, texts.Distinct().Count());

			// Closing the help must bring the powerup shop back as showing.
			tap("PowerupHelpPopup.close");
			game.wait(2f);
			Assert.True(find<PowerupShop>().showing);
		}
	}

	[Fact]
	public void aBoostIsChargedOnceUntilItExpiresAndTheResetRenewsTheDailyChallenges()
	{
		using (Game game = lobby())
		{
			// 5,000 coins are enough for both boosts bought below.
			profile("{\"_coins\":5000}");
			PopupManager.instance.openPopupById(PopupManager.PopupId.BOOST_SHOP);
			game.wait(2f);
			BoostShopItem doubleXp = UnityEngine.Object.FindObjectsOfType<BoostShopItem>().First(i => i.boostType == BoostManager.BoostType.DOUBLE_XP);
			// The boost's cost is read from boostCosts, indexed by the enum value.
			int cost = BoostManager.instance.boostCosts[(int)BoostManager.BoostType.DOUBLE_XP];
			doubleXp.onBuyClick();
			game.wait(1f);
			tap("Error.onConfirmClick");
			game.wait(2f);
			Assert.Equal(5000 - cost, UserInfo.instance.Coins);
			// DOUBLE_XP lasts 240 minutes from now; the lower bound of 239 allows for time spent
			// by the steps.
			Assert.InRange((UserInfo.instance.Collections.doubleXPTimerDateTime - DateTime.UtcNow).TotalMinutes, 239, 240);

			// While the boost is active, a second buy click brings no confirmation, so it cannot
			// be charged again.
			UnityEngine.Object.FindObjectsOfType<BoostShopItem>().First(i => i.boostType == BoostManager.BoostType.DOUBLE_XP).onBuyClick();
			game.wait(1f);
			Assert.Null(UnityEngine.Object.FindObjectOfType<Error>());

			// Setting the timer one second in the past must end the boost within the next update.
			UserInfo.instance.Collections.DoubleXPTimer = Utils.ConvertToUnixTimestamp(DateTime.UtcNow.AddSeconds(-1));
			game.wait(1.5f);
			Assert.False(BoostManager.instance.activeByType(BoostManager.BoostType.DOUBLE_XP));

			// The traits of the current daily challenges, captured before the reset to compare
			// slot by slot.
			string[] dailies = UserInfo.instance.AchievementStats.currentAchievements.Select(a => a.trait).ToArray();
			UnityEngine.Object.FindObjectsOfType<BoostShopItem>().First(i => i.boostType == BoostManager.BoostType.ACHIEVEMENT_RESET).onBuyClick();
			game.wait(1f);
			tap("Error.onConfirmClick");
			game.wait(2f);
			Assert.Equal(5000 - cost - BoostManager.instance.boostCosts[0], UserInfo.instance.Coins);
			string[] renewed = UserInfo.instance.AchievementStats.currentAchievements.Select(a => a.trait).ToArray();
			// Every slot must get a new trait; a shorter renewed list would throw
			// IndexOutOfRangeException here.
			Assert.All(Enumerable.Range(0, dailies.Length), i => Assert.NotEqual(dailies[i], renewed[i]));
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<AchievementsPopup>());
		}
	}

	[Fact]
	public void theFifthCollectAsksForARatingThatPaysOnce()
	{
		using (Game game = lobby())
		{
			// With 4 collects already counted, this collect is the fifth.
			profile("{\"_collects\":4,\"_collectBank\":2,\"_collections\":{\"lastBonusLoginDate\":\"" + today + "\"}}");
			tap("CollectButton.onClick");
			game.wait(2f);
			tap("CollectSelectionPopup.onCollectClick");
			// Closing the collect choice is what lets the rating popup appear after the wait.
			tap("CollectSelectionPopup.close");
			game.wait(3f);
			int coins = UserInfo.instance.Coins;
			// Answering yes pays 500 coins and marks the reward as collected.
			tap("RatePopup.onYesClick");
			Assert.Equal(coins + 500, UserInfo.instance.Coins);
			Assert.True(UserInfo.instance.Collections.RateRewardCollected);
			// Later counts one close of the rating popup.
			tap("RatePopup.onLaterClick");
			game.wait(1f);
			Assert.Equal(1, UserInfo.instance.Collections.RateCloses);

			// Rating records the current version as rated and pays nothing more, so the coins stay
			// at +500.
			RatePopup.open(false);
			game.wait(2f);
			tap("RatePopup.onRateClick");
			game.wait(1f);
			Assert.Equal(UserInfo.instance.Version, UserInfo.instance.Collections.LastRatedVersion);
			Assert.Equal(coins + 500, UserInfo.instance.Coins);
			// Once this version is rated, opening the popup again shows nothing.
			RatePopup.open(false);
			game.wait(2f);
			Assert.Null(UnityEngine.Object.FindObjectOfType<RatePopup>());
		}
	}
}
