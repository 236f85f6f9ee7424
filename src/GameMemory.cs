/*
 * Gathers one round's player statistics as plain public counters and writes them out as a single
 * CSV row with a matching header. Callers fill the counters and _roundEarnings during play and
 * call setCurrentUserStats to copy the running totals from UserInfo. They then call save, which
 * stamps the time, builds the header and data lists side by side and passes both to
 * CSVHelper.saveToLocal. The two lists are matched only by position, so any column added, removed
 * or moved in one must be mirrored at the same index in the other, including the "-" divider
 * columns.
 */
using System;
using System.Collections.Generic;
using com.absolute.data;
using com.absolute.system;

/// <summary>
/// Every int counter starts at zero, whether or not it has an initializer. Nothing in this class
/// resets them, so a reused instance carries its values into the next save.
/// </summary>
[Serializable]
public class GameMemory
{
    //main
    public RoundEarningsContext _roundEarnings;
    /// <summary>
    /// Assigned only inside save, from the local clock, and written with DateTime.ToString, so its
    /// text follows the current culture's date format.
    /// </summary>
    public DateTime _timeStamp;
    public int _level = 0;
    public int _xp;
    public int _cardsPlayed = 0;
    /// <summary>
    /// Unlike the totals around it, setCurrentUserStats does not refresh this; whatever the caller
    /// stored is exported as the Location Tickets column.
    /// </summary>
    public int _locationTickets = 0;
    public int _bingosWon = 0;
    public int _coins = 0;
    public int _tickets = 0;
    public int _powerups = 0;
    public int _keys = 0;
    public int _levelUpCoins;
    public int _levelUpTickets;

	//round earnings
    public int _leaderboardPoints = 0;
    public int _ballsCalled = 0;
    public int _card1Bingos = 0;
    public int _card2Bingos = 0;
    public int _card3Bingos = 0;
    public int _card4Bingos = 0;

    //powerups
    public int _powerupChest = 0;
    public int _powerupCoins = 0;
    public int _powerupDaub = 0;
    public int _powerupDoubleDaub = 0;
    public int _powerupInstantWin = 0;
    public int _powerupTicket = 0;
    public int _powerupXp = 0;

    //special squares
    public int _specialSquareChest = 0;
    public int _specialSquareEpicChest;
    public int _specialSquareCoin;
    public int _specialSquareTicket;
    public int _specialSquareStamp;
    public int _specialSquareXp;

    //chests
    public int _chests = 0;
    public int _epicChests = 0;
    public int _chestCoins = 0;
    public int _chestTickets = 0;
    public int _chestAvatars = 0;
    public int _chestDaubs = 0;
    public int _chestKeys = 0;
    public int _chestPowerups = 0;
    public int _chestXp;
    public int _chestStamps;
    
    //stamps
    public int _stampsGained;
    public int _stampTickets;
    public int _stampAvatars;

    //awardometer
    public int _awardometerCoins;
    public int _awardometerTickets;
    public int _awardometerAvatars;
    public int _awardometerDaubs;

    //weekly achievement
    public int _weeklyAchievementCoins;
    public int _weeklyAchievementTickets;
    public int _weeklyAchievementKeys;
    public int _weeklyAchievementPowerups;

    //purchases
    public int _ticketsPurchased;
    public int _coinsPurchased;
    public int _keysPurchased;
    public int _powerupsPurchased;
    
    //misc
    
    public int _easyAchievementReset;
    public int _mediumAchievementReset;
    public int _hardAchievementReset;
    
    public int _avatarsTradedCommon;
    public int _avatarsTradedRare;
    public int _avatarsTradedEpic;
    public int _avatarTradeCoins;
    public int _avatarTradeTickets;

    /// <summary>
    /// Copies a snapshot of the player's running totals. Cards played and bingos won come from
    /// Collections, and the key count comes from Unlocks. Call it before save so the exported
    /// totals reflect the current state rather than an older snapshot.
    /// </summary>
    public void setCurrentUserStats(UserInfo userInfo)
    {
        _level = userInfo.Level;
        _xp = userInfo.Experience;
        _cardsPlayed = userInfo.Collections.CardsPlayed;
        _bingosWon = userInfo.Collections.BingosWon;
        _coins = userInfo.Coins;
        _tickets = userInfo.Tickets;
        _powerups = userInfo.Powerups;
        _keys = userInfo.Unlocks;
    }

    /// <summary>
    /// The timestamp is refreshed first so the first column records when this save happened. Two
    /// equal-length lists are then built, the won-pattern names are joined into one cell, and the
    /// pair is handed over under a fixed file name.
    /// </summary>
    public void save()
    {
        _timeStamp = DateTime.Now;
        // Column titles in export order. Each "-" entry is a divider column with a literal "-" at
        // the same position in the data row.
        var header = new List<string>
        {
            "TimeStamp",
            "Level",
            "Total XP",
            "Cards Played",
            "Location Tickets",
            "Should Win",
            "Total Bingos Won",
            "Instant Wins",
            "Total Coins",
            "Total Tickets",
            "Total Powerups",
            "Total Keys",
            "-",
            "Xp Gained",
            "Chests Gained",
            "Epic Chests Gained",
            "Coins Gained",
            "Tickets Gained",
            "Stamps Gained",
            "Bingos Gained",
            "Leaderboard Points Gained",
            "Balls Called",
            "Patterns Gained",
            "Patterns Won",
            "-",
            "Card 1 Bingos",
            "Card 2 Bingos",
            "Card 3 Bingos",
            "Card 4 Bingos",
            "-",
            "Powerup Chest",
            "Powerup Coins",
            "Powerup Daub",
            "Powerup Double Daub",
            "Powerup Instant Win",
            "Powerup Ticket",
            "Powerup XP",
            "-",
            "SpecialSquare Chest",
            "SpecialSquare Epic Chest",
            "SpecialSquare Coin",
            "SpecialSquare Ticket",
            "SpecialSquare Stamp",
            "SpecialSquare XP",
            "-",
            "Levelup Tickets",
            "Levelup Coins",
            "-",
            "Chest Avatars",
            "Chest Daubs",
            "Chest Coins",
            "Chest Tickets",
            "Chest Keys",
            "Chest Powerups",
            "Chest XP",
            "Chest Stamps",
            "-",
            "Stamp Avatars",
            "Stamp Tickets",
            "-",
            "Awardometer Avatars",
            "Awardometer Daubs",
            "Awardometer Coins",
            "Awardometer Tickets",
            "-",
            "Weekly Achievement Coins",
            "Weekly Achievement Tickets",
            "Weekly Achievement Keys",
            "Weekly Achievement Powerups",
            "-",
            "Tickets Purchased",
            "Coins Purchased",
            "Powerups Purchased",
            "Keys Purchased",
            "-",
            "Easy Achievement Reset",
            "Medium Achievement Reset",
            "Hard Achievement Reset",
            "-",
            "Common Avatars Traded",
            "Rare Avatars Traded",
            "Epic Avatars Traded",
            "Avatar Trade Coins",
            "Avatar Trade Tickets"
        };

        // Values follow exactly the header's order. The should-win flag is concatenated to an
        // empty string, so it prints as True or False. The Patterns Won cell starts empty because
        // it is filled after the list is built.
        var data = new List<string>
        {
            _timeStamp.ToString(),
            _level.ToString(),
            _xp.ToString(),
            _cardsPlayed.ToString(),
            _locationTickets.ToString(),
            string.Empty + _roundEarnings.shouldWin,
            _bingosWon.ToString(),
            _roundEarnings.instantWins.ToString(),
            _coins.ToString(),
            _tickets.ToString(),
            _powerups.ToString(),
            _keys.ToString(),
            "-",
            _roundEarnings.xp.ToString(),
            _chests.ToString(),
            _epicChests.ToString(),
            _roundEarnings.coins.ToString(),
            _roundEarnings.tickets.ToString(),
            _stampsGained.ToString(),
            _roundEarnings.bingos.ToString(),
            _leaderboardPoints.ToString(),
            _ballsCalled.ToString(),
            _roundEarnings.patterns.ToString(),
            "" ,
            "-",
            _card1Bingos.ToString(),
            _card2Bingos.ToString(),
            _card3Bingos.ToString(),
            _card4Bingos.ToString(),
            "-",
            _powerupChest.ToString(),
            _powerupCoins.ToString(),
            _powerupDaub.ToString(),
            _powerupDoubleDaub.ToString(),
            _powerupInstantWin.ToString(),
            _powerupTicket.ToString(),
            _powerupXp.ToString(),
            "-",
            _specialSquareChest.ToString(),
            _specialSquareEpicChest.ToString(),
            _specialSquareCoin.ToString(),
            _specialSquareTicket.ToString(),
            _specialSquareStamp.ToString(),
            _specialSquareXp.ToString(),
            "-",
            _levelUpTickets.ToString(),
            _levelUpCoins.ToString(),
            "-",
            _chestAvatars.ToString(),
            _chestDaubs.ToString(),
            _chestCoins.ToString(),
            _chestTickets.ToString(),
            _chestKeys.ToString(),
            _chestPowerups.ToString(),
            _chestXp.ToString(),
            _chestStamps.ToString(),
            "-",
            _stampAvatars.ToString(),
            _stampTickets.ToString(),
            "-",
            _awardometerAvatars.ToString(),
            _awardometerDaubs.ToString(),
            _awardometerCoins.ToString(),
            _awardometerTickets.ToString(),
            "-",
            _weeklyAchievementCoins.ToString(),
            _weeklyAchievementTickets.ToString(),
            _weeklyAchievementKeys.ToString(),
            _weeklyAchievementPowerups.ToString(),
            "-",
            _ticketsPurchased.ToString(),
            _coinsPurchased.ToString(),
            _powerupsPurchased.ToString(),
            _keysPurchased.ToString(),
            "-",
            _easyAchievementReset.ToString(),
            _mediumAchievementReset.ToString(),
            _hardAchievementReset.ToString(),
            "-",
            _avatarsTradedCommon.ToString(),
            _avatarsTradedRare.ToString(),
            _avatarsTradedEpic.ToString(),
            _avatarTradeCoins.ToString(),
            _avatarTradeTickets.ToString()
        };
        

        // For won patterns A and B the cell becomes "A B " with a trailing space; with none it
        // stays empty.
        foreach (var wonPattern in _roundEarnings.wonPatterns)
        {
            // Index 23 is Patterns Won: columns 0 to 11 run from TimeStamp to Total Keys, 12 is
            // the divider, and 13 to 22 run from Xp Gained to Patterns Gained. Inserting any
            // column before it shifts this index.
            data[23] += wonPattern + " ";
        }


        CSVHelper.saveToLocal(header, data, "SamsMemories");
    }
}
