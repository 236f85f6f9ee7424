/*
 * Holds one leaderboard group's state: its id, next reset timestamp, current score, counts of
 * first, second and third place wins, last win timestamp and member players. Every field has a
 * public get/set wrapper. Two read-only helpers convert the reset time and find the entry flagged
 * as the user.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.absolute.data;

[Serializable]
public class LeaderboardGroupContext {
    [SerializeField] private int _id; //id
    [SerializeField] private double _ts; //timestamp
    [SerializeField] private int _score;//current score
    [SerializeField] private int _1;//1st place wins
    [SerializeField] private int _2;//2nd place wins
    [SerializeField] private int _3;//3rd place wins
    [SerializeField] private double _w;//last win timestamp
    [SerializeField] private List<LeaderboardPlayerContext> _players;//List of players in the group
    
    public int id {
        get { return _id; }
        set { _id = value; }
    }

    public double nextResetTimeStamp {
        get { return _ts; }
        set { _ts = value; }
    }

    public int currentScore {
        get { return _score; }
        set { _score = value; }
    }

    public int firstPlaceWins {
        get { return _1; }
        set { _1 = value; }
    }

    public int secondPlaceWins {
        get { return _2; }
        set { _2 = value; }
    }

    public int thirdPlaceWins {
        get { return _3; }
        set { _3 = value; }
    }

    public double lastWinTimeStamp {
        get { return _w; }
        set { _w = value; }
    }

    public List<LeaderboardPlayerContext> players {
        get { return _players; }
        set { _players = value; }
    }

    public DateTime nextResetDateTime {
        get {
            // Converts through Utils.FromUnixTimeMilliseconds, like the other stored timestamps.
            return Utils.FromUnixTimeMilliseconds(nextResetTimeStamp);
        }
    }

    public LeaderboardPlayerContext user {
        // Returns the first player whose isUser is true, or null when no player is flagged.
        get { return _players.Find(player => player.isUser); }
    }
}
