// Profile and customisation: the profile, avatars, daubers, avatar trade and team, each driven from the lobby
// through the calls its buttons make.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.absolute.data;
using com.absolute.system;
using UnityEngine;
using Xunit;
using static Game;

public class ProfileTests
{
	/// <summary>
	/// The cast lets a null from Program.find pass through, so a caller that then reads a member
	/// fails with a null reference rather than here.
	/// </summary>
	private static T live<T>() where T : Object
	{
		return (T)Program.find(typeof(T));
	}

	// The tip the HUD's coin counter shows, as the game's own answer to a purchase it can't afford.
	private static string coinTip()
	{
		// The tip object must be active before its text is read, so leftover text from an earlier
		// tip cannot satisfy a check on its own.
		CoinDisplay coins = live<CoinDisplay>();
		Assert.True(field<GameObject>(coins, "notif").activeSelf);
		return field<TMPro.TMP_Text>(coins, "notifText").text;
	}

	private static string errorMessage()
	{
		// The popup must be showing before its message is read; every confirm or cancel these
		// tests make goes through this one Error popup.
		Error error = live<Error>();
		Assert.True(error.showing);
		return field<TMPro.TMP_Text>(error, "messageText").text;
	}

	private static AvatarSelectItem avatarTile(int avatar)
	{
		// The argument is a position in the popup's _avatarItems list, used as the avatar id:
		// avatarTile(2) is the loader at index 2. An id past the list's end throws
		// ArgumentOutOfRangeException.
		return field<List<AvatarSelectItemLoader>>(live<AvatarSelectPopup>(), "_avatarItems")[avatar].AvatarItem;
	}

	private static AvatarSelectColorItem avatarColor(AvatarContext.Color color)
	{
		// First throws InvalidOperationException when no colour item carries the colour, so a
		// colour the popup does not list fails the test at this call.
		return field<List<AvatarSelectColorItem>>(live<AvatarSelectPopup>(), "_avatarColors").First(item => field<AvatarContext.Color>(item, "color") == color);
	}

	[Fact]
	public void anAvatarAndAColourBoughtFromTheProfileStayEquippedAfterARestart()
	{
		string data;
		using (Game game = lobby(null, true))
		{
			// The folder path is kept before the game is disposed, so the second lobby starts from
			// what the first one saved rather than from memory.
			data = game.data;
			// 1600 covers both prices traced below: 1600 - 500 for avatar 2 leaves 1100, then 1100
			// - 1000 for the colour leaves 100.
			UserInfo.instance.Coins = 1600;
			tap("UserDisplayWidget.onClick");
			game.wait(2f);
			Assert.True(live<UserProfilePopup>().showing);
			tap("UserProfilePopup.onAvatarClick");
			game.wait(3f);

			// Selecting the tile only picks it. The buy tap opens a dialog naming the price, and
			// the coins fall only after that dialog is confirmed.
			avatarTile(2).onClick();
			tap("AvatarSelectPopup.onBuyClick");
			game.wait(1f);
			Assert.Contains("500 coins", errorMessage());
			tap("Error.onConfirmClick");
			game.wait(3f);
			// The bought avatar is equipped as well as unlocked, without a separate save step.
			Assert.Equal(2, UserInfo.instance.Avatar);
			Assert.Equal(1100, UserInfo.instance.Coins);

			// Holding a locked colour previews it, a press let go at once does not, and the click of the release is
			// taken by the preview.
			AvatarSelectColorItem held = avatarColor(AvatarContext.Color.INVERT_GHOST_WARP);
			// The pointer events take null event data. A 0.2 s hold is too short to start a
			// preview, while the 1 s hold on the next press is long enough.
			held.OnPointerDown(null);
			game.wait(0.2f);
			held.OnPointerUp(null);
			game.wait(1f);
			Assert.NotEqual(AvatarContext.Color.INVERT_GHOST_WARP, live<AvatarSelectPopup>().currentPreviewColor);
			held.OnPointerDown(null);
			game.wait(1f);
			held.OnPointerUp(null);
			held.onClick();
			Assert.Equal(AvatarContext.Color.INVERT_GHOST_WARP, live<AvatarSelectPopup>().currentPreviewColor);
			// Checks for a null Error before reading showing, because no Error may have been
			// created yet in this game.
			Assert.False(find<Error>() != null && find<Error>().showing);

			// A second, plain click on the locked colour is what opens its buy dialog.
			held.onClick();
			game.wait(1f);
			tap("Error.onConfirmClick");
			game.wait(3f);
			Assert.Equal(AvatarContext.Color.INVERT_GHOST_WARP, UserInfo.instance.AvatarColor);
			Assert.Equal(100, UserInfo.instance.Coins);

			// Closing hands control back to the profile popup the avatar popup was opened from,
			// not to the lobby.
			tap("AvatarSelectPopup.close");
			game.wait(2f);
			Assert.True(live<UserProfilePopup>().showing);
		}
		using (Game game = lobby(data))
		{
			Assert.Equal(2, UserInfo.instance.Avatar);
			// The dictionary value is the number of copies owned: 1 for avatar 2. The colour must
			// be both equipped and in the unlocked list.
			Assert.Equal(1, UserInfo.instance.Collections.avatarDictionary[2]);
			Assert.Equal(AvatarContext.Color.INVERT_GHOST_WARP, UserInfo.instance.AvatarColor);
			Assert.Contains(AvatarContext.Color.INVERT_GHOST_WARP, UserInfo.instance.Collections.UnlockedAvatarColors);
			Assert.Equal(100, UserInfo.instance.Coins);
		}
	}

	[Fact]
	public void tooFewCoinsOrAnUnsavedPickEndInTheGamesOwnMessage()
	{
		using (Game game = lobby())
		{
			// 400 is below both prices (500 for the avatar), so neither purchase reaches a confirm
			// dialog. The coin counter's tip answers instead and the balance stays at 400.
			UserInfo.instance.Coins = 400;
			AvatarSelectPopup.open(true);
			game.wait(3f);

			avatarTile(2).onClick();
			tap("AvatarSelectPopup.onBuyClick");
			Assert.Contains("You need more coins to get this avatar", coinTip());
			avatarColor(AvatarContext.Color.INVERT_GHOST_WARP).onClick();
			Assert.Contains("You need more Coins to get this color", coinTip());
			Assert.Equal(400, UserInfo.instance.Coins);

			// Avatar 1 is picked but not saved, so closing asks whether to save. Cancelling
			// discards the pick, leaving Avatar at its starting 0, and returns to the profile
			// popup.
			avatarTile(1).onClick();
			tap("AvatarSelectPopup.close");
			game.wait(1f);
			Assert.Contains("Did you want to save it?", errorMessage());
			tap("Error.onCancelClick");
			game.wait(2f);
			Assert.Equal(0, UserInfo.instance.Avatar);
			Assert.True(live<UserProfilePopup>().showing);
		}
	}

	[Fact]
	public void aDaubberAndADaubColourBoughtWithCoinsAreEquipped()
	{
		using (Game game = lobby())
		{
			// 1500 is spent exactly by the daubber and the yellow colour together, so the balance
			// ends at 0.
			UserInfo.instance.Coins = 1500;
			tap("UserDisplayWidget.onClick");
			game.wait(2f);
			tap("UserProfilePopup.onDaubClick");
			game.wait(3f);
			DaubSelectPopup popup = live<DaubSelectPopup>();
			Assert.True(popup.showing);

			// Index 1 in _daubItems is the daubber that must then read as UserInfo.Daubber 1.
			field<List<DaubSelectItemLoader>>(popup, "_daubItems")[1].daubSelectItem.onClick();
			tap("DaubSelectPopup.onBuyClick");
			game.wait(1f);
			tap("Error.onConfirmClick");
			game.wait(3f);
			Assert.Equal(1, UserInfo.instance.Daubber);
			Assert.Contains(1, UserInfo.instance.Collections.UnlockedDaubs);

			DaubSelectColorItem yellow = field<List<DaubSelectColorItem>>(popup, "_daubColors").First(item => field<DaubContext.Color>(item, "color") == DaubContext.Color.YELLOW);
			// The 1 s hold sets the item's _previewing flag. As with the avatar colour, the first
			// click after release is taken by the preview, and the second click opens the buy
			// dialog.
			yellow.OnPointerDown(null);
			game.wait(1f);
			Assert.True(field<bool>(yellow, "_previewing"));
			yellow.OnPointerUp(null);
			yellow.onClick();
			yellow.onClick();
			game.wait(1f);
			tap("Error.onConfirmClick");
			game.wait(3f);
			Assert.Equal(DaubContext.Color.YELLOW, UserInfo.instance.DaubColor);
			Assert.Contains(DaubContext.Color.YELLOW, UserInfo.instance.Collections.UnlockedDaubColors);
			Assert.Equal(0, UserInfo.instance.Coins);
		}
	}

	[Fact]
	public void spareAvatarsTradedForAChestAreRemovedAndItsCoinsCredited()
	{
		using (Game game = lobby())
		{
			// Eight copies of avatar 6 with one equipped. The trade offers 7, auto-pick puts 6 in,
			// and 8 - 6 leaves the 2 copies checked after the spin.
			for (int i = 0; i < 8; i++)
			{
				UserInfo.instance.gainAvatar(6);
			}
			UserInfo.instance.Avatar = 6;
			// Every reward the reels can land on is one the reward popup credits.
			RewardChestContext table = MainGame.instance.settingsContext.avatarTradeRewardContext;
			Assert.All(table.normalRewards.Concat(table.rareRewards).Concat(table.epicRewards), reward => Assert.True(reward.rewardType == ChestRewardType.COIN || reward.rewardType == ChestRewardType.TICKET));
			// A chest rolled before and not yet applied keeps its reward.
			PlayerPrefs.SetString("cSpinNORMAL", "{\"rewards\":[{\"rewardType\":3,\"amount\":500}]}");
			// The balance must rise by exactly the 500 stored under cSpinNORMAL, and the key must
			// be gone. This shows the stored roll was paid rather than a new one.
			int coins = UserInfo.instance.Coins;
			AvatarSelectPopup.open(true);
			game.wait(3f);
			avatarTile(6).onClick();
			tap("AvatarSelectPopup.onTurnInClick");
			game.wait(2f);
			AvatarTradePopup trade = live<AvatarTradePopup>();
			// Offered copies plus copies already in the trade always sum to 7. The copy held back
			// for the equipped avatar is never offered.
			Assert.Equal(7, trade.currentAvatarInventory[6] + trade.currentTradesCount);

			tap("AvatarTradePopup.autoPick", "true");
			Assert.Equal(6, trade.currentTradesCount);
			tap("AvatarTradePopup.onTradeClick");
			game.wait(2f);
			tap("ChestSpinPopup.onSpinClick");
			game.wait(10f);
			Assert.Equal(coins + 500, UserInfo.instance.Coins);
			Assert.Equal(2, UserInfo.instance.Collections.avatarDictionary[6]);
			Assert.False(PlayerPrefs.HasKey("cSpinNORMAL"));

			tap("ChestRewardPopup.onThanksClick");
			game.wait(2f);
			// After the thanks tap the trade popup is still open, with its trade emptied and ready
			// for another trade.
			Assert.Contains(trade, PopupManager.instance.openPopups);
			Assert.Equal(0, trade.currentTradesCount);
		}
	}

	[Fact]
	public void anAvatarDownloadTheLobbyStartedShowsInThePreviewThatJoinedIt()
	{
		using (Game game = lobby())
		{
			// Opening and closing the popup once with avatar 3 equipped comes before the download
			// sequence below.
			UserInfo.instance.gainAvatar(3);
			UserInfo.instance.Avatar = 3;
			AvatarSelectPopup.open();
			game.wait(3f);
			tap("AvatarSelectPopup.close");
			game.wait(2f);

			UserInfo.instance.gainAvatar(22);
			UserInfo.instance.gainAvatar(23);
			// The lobby's picture starts the download of 22, the popup's preview joins it, then the lobby moves on to 23.
			UserInfo.instance.Avatar = 22;
			AvatarSelectPopup.open();
			UserInfo.instance.Avatar = 23;
			game.wait(3f);
			// The download of 22 finished even though the lobby switched to 23 first. The
			// preview's material not being the undownloaded placeholder shows the joined download
			// reached the preview.
			Assert.False(DownloadManager.instance.avatars[22].missingDownload);
			UserDisplay preview = field<UserDisplay>(live<AvatarSelectPopup>(), "_userPreview");
			Assert.NotEqual(MainGame.instance.contentContext.undownloadedMaterial.name, field<AsyncAvatarImage>(preview, "_avatarAsyncImage").avatarImage.material.name);
		}
	}

	[Fact]
	public void anAwardometerAvatarAlreadyOwnedIsPaidInCoinsAndTickets()
	{
		using (Game game = lobby())
		{
			UserInfo.instance.gainAvatar(3);
			// The odds are written over the settings so that all the weight sits on the first of
			// the three entries. Ten points make the chest collectable when the popup closes.
			JsonUtility.FromJsonOverwrite("{\"_awardometerOdds\":[1,0,0]}", MainGame.instance.settingsContext);
			AchievementManager.instance.context.totalAwardometerPoints = 10;
			int coins = UserInfo.instance.Coins;
			AchievementsPopup.open();
			game.wait(2f);
			tap("AchievementsPopup.close");
			game.wait(3f);
			// Avatar 3 stays at one copy, and the coins rise by exactly coinsPerAwardometer
			// instead.
			Assert.Equal(1, UserInfo.instance.Collections.avatarDictionary[3]);
			Assert.Equal(coins + MainGame.instance.settingsContext.coinsPerAwardometer, UserInfo.instance.Coins);
		}
	}

	[Fact]
	public void reopeningTheTradeTabKeepsAvatarsWhoseCopiesWereAllInTheTrade()
	{
		using (Game game = lobby())
		{
			// Two copies of 7 are both put into the trade by two clicks. Switching category must
			// empty the trade and still list 7, though no copy was left out of the trade.
			UserInfo.instance.gainAvatar(7);
			UserInfo.instance.gainAvatar(7);
			AvatarTradePopup.open();
			game.wait(2f);
			AvatarTradePopup trade = live<AvatarTradePopup>();
			AvatarTradeInventoryItem seven = field<List<AvatarTradeInventoryItem>>(trade, "_inventoryItems").First(item => item.avatarId == 7);
			seven.onClick();
			seven.onClick();
			tap("AvatarTradePopup.switchCategory", "1");
			Assert.Equal(0, trade.currentTradesCount);
			Assert.Contains(field<List<AvatarTradeInventoryItem>>(trade, "_inventoryItems"), item => item.avatarId == 7);
		}
	}

	[Fact]
	public void aSecondKeyTradeStillHasItsCustomBurst()
	{
		using (Game game = lobby())
		{
			IAPContext pack = MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.KEYS)[0];
			// Coins for exactly two packs: 2 × denomination. After both confirmed trades the
			// balance is 0, and the item's customPlosion object must still exist for the second
			// trade.
			UserInfo.instance.Coins = 2 * pack.conversionCost.denomination;
			KeyShop.open();
			game.wait(2f);
			for (int i = 0; i < 2; i++)
			{
				tap("TradeDisplayItem.onClick");
				game.wait(1f);
				tap("Error.onConfirmClick");
				game.wait(3f);
			}
			Assert.Equal(0, UserInfo.instance.Coins);
			Assert.True(field<GameObject>(live<TradeDisplayItem>(), "customPlosion") != null);
		}
	}

	[Fact]
	public void theFirstTeamIsFreeFromLevelFiveAndASwitchCostsCoins()
	{
		using (Game game = lobby())
		{
			tap("TeamButton.onClick");
			game.wait(1f);
			// At the starting level the team button opens no team popup.
			Assert.Null(PopupManager.instance.getOpenPopup<TeamSelectPopup>(PopupManager.PopupId.TEAM_SELECT));

			// FromJsonOverwrite writes _level and _coins straight into UserInfo, giving level 5
			// with 1500 coins without playing.
			JsonUtility.FromJsonOverwrite("{\"_level\":5,\"_coins\":1500}", UserInfo.instance);
			tap("TeamButton.onClick");
			game.wait(2f);
			TeamSelectItem hoops = Object.FindObjectsOfType<TeamSelectItem>().First(item => field<UserInfo.Team>(item, "team") == UserInfo.Team.HOOPS);
			hoops.onClick();
			game.wait(1f);
			Assert.Contains("The first time is free!", errorMessage());
			tap("Error.onConfirmClick");
			game.wait(2f);
			Assert.Equal(UserInfo.Team.HOOPS, UserInfo.instance.Collections.Team);
			// The first pick is free, so the balance stays 1500.
			Assert.Equal(1500, UserInfo.instance.Coins);

			TeamSelectItem abra = Object.FindObjectsOfType<TeamSelectItem>().First(item => field<UserInfo.Team>(item, "team") == UserInfo.Team.ABRADOODLE);
			// 999 is refused and 1500 is accepted, leaving 500, so a switch costs 1000: one coin
			// more than 999.
			UserInfo.instance.Coins = 999;
			abra.onClick();
			Assert.Contains("You don't have enough coins to switch teams!", coinTip());
			UserInfo.instance.Coins = 1500;
			abra.onClick();
			game.wait(1f);
			tap("Error.onConfirmClick");
			game.wait(2f);
			Assert.Equal(UserInfo.Team.ABRADOODLE, UserInfo.instance.Collections.Team);
			Assert.Equal(500, UserInfo.instance.Coins);
		}
	}
}
