/*
 * Accumulates what one bingo round earned and decides which post-round popups are due. The copy
 * constructor gives a snapshot whose lists and stamp earnings are separate objects, reset clears
 * everything for the next round, and save writes the current state as JSON to PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.absolute.data;

[Serializable]
public class RoundEarningsContext
{
    public int xp;
    public int chests;
    public int epicChests;
    public int coins;
    public int tickets;
    public int bingos;
    public int patterns;
    public int betPerCard;
    public int cardsPlayed;
    public int ballsCalled;
    public int shouldWin;
    public int instantWins;
    public bool levelup;
    public bool hasAwardometer;
    public int leaderboard_rank_old = 0;
    public int leaderboard_score_old = 0;
    public int leaderboard_score_delta = 0;
    public int locationCoinsPerCoinSquare;
    public LocationContext.Location location;

    public List<int> places = new List<int>();
    public List<int> locationCoinsPerBingoPlace = new List<int>();

    public List<BingoBoard.SpecialPatterns> wonPatterns = new List<BingoBoard.SpecialPatterns>();
    public List<AchievementContext.Difficulty> completedAchievements = new List<AchievementContext.Difficulty>();
    public List<string> completedWeeklyAchievements = new List<string>();

    public StampEarningsContext stampEarningsContext = new StampEarningsContext();

    /// <summary>
    /// Lists are copied into new instances, so later edits to the original round do not show
    /// through in the snapshot.
    /// </summary>
    public RoundEarningsContext(RoundEarningsContext copy)
    {
        shouldWin = copy.shouldWin;
        instantWins = copy.instantWins;
        hasAwardometer = copy.hasAwardometer;
        xp = copy.xp;
        chests = copy.chests;
        epicChests = copy.epicChests;
        coins = copy.coins;
        tickets = copy.tickets;
        bingos = copy.bingos;
        patterns = copy.patterns;
        levelup = copy.levelup;
        location = copy.location;
        betPerCard = copy.betPerCard;
        cardsPlayed = copy.cardsPlayed;
        ballsCalled = copy.ballsCalled;
        leaderboard_rank_old = copy.leaderboard_rank_old;
        leaderboard_score_old = copy.leaderboard_score_old;
        leaderboard_score_delta = copy.leaderboard_score_delta;
        locationCoinsPerCoinSquare = copy.locationCoinsPerCoinSquare;
        locationCoinsPerBingoPlace = new List<int>(copy.locationCoinsPerBingoPlace);
        places = new List<int>(copy.places);
        wonPatterns = new List<BingoBoard.SpecialPatterns>(copy.wonPatterns);
        completedAchievements = new List<AchievementContext.Difficulty>(copy.completedAchievements);
        completedWeeklyAchievements = new List<string>(copy.completedWeeklyAchievements);
        stampEarningsContext = new StampEarningsContext(copy.stampEarningsContext);
    }

    /// <summary>
    /// Only xp is checked, so a round with coins but zero xp still counts as empty.
    /// </summary>
    public bool isEmpty { get { return xp == 0; } }

    /// <summary>
    /// Also true when the weekly achievements report a claimable reward, even if this round
    /// completed nothing.
    /// </summary>
    public bool shouldShowAchievementsPopup { get { return completedAchievements.Count > 0 || hasAwardometer || AchievementManager.instance.weeklyAchievementsHasClaimableReward; } }

    /// <summary>
    /// A round with no location never shows the stamp popup; otherwise any earned stamp, or a
    /// pending turn-in or ticket collect, shows it.
    /// </summary>
    public bool shouldShowStampPopup { get { if (location == LocationContext.Location.NONE) { return false; } return stampEarningsContext.totalStamps > 0 || stampEarningsContext.pendingTurnIn || stampEarningsContext.pendingTicketCollect; } }

    public void reset()
    {
        shouldWin = 0;
        instantWins = 0;
        xp = 0;
        chests = 0;
        epicChests = 0;
        coins = 0;
        tickets = 0;
        bingos = 0;
        patterns = 0;
        betPerCard = 0;
        cardsPlayed = 0;
        ballsCalled = 0;
        leaderboard_rank_old = 0;
        leaderboard_score_old = 0;
        leaderboard_score_delta = 0;
        locationCoinsPerCoinSquare = 0;
        levelup = false;
        hasAwardometer = false;
        // Setting NONE here also keeps shouldShowStampPopup false until a new location is set.
        location = LocationContext.Location.NONE;
        // Lists are cleared in place, so anything holding these list references sees them emptied
        // too.
        locationCoinsPerBingoPlace.Clear();
        places.Clear();
        wonPatterns.Clear();
        completedAchievements.Clear();
        completedWeeklyAchievements.Clear();
        stampEarningsContext.reset();
    }

    public void save()
    {
        // JsonUtility writes the serializable public fields, including the nested stamp earnings,
        // under the gameInProgress key and replaces any earlier save.
        PlayerPrefs.SetString("gameInProgress", JsonUtility.ToJson(this));
    }
}
