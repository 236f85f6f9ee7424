using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The maths of the simulated daily leaderboard. Each rival gets a number of bingos for the day, a
/// time frame (the UTC hours it plays in) and a time model (how its score grows inside that frame).
/// Its score at an hour is the share of those bingos made by then, plus the bingos it made in the
/// user's rounds, times pointsPerRivalBingo.
/// </summary>
[Serializable]
public class LeaderboardMathContext
{
    private const int RIVAL_COUNT = 24;
    private const double MILLISECONDS_PER_HOUR = 3600000d;

    [SerializeField] private int _pointsOffset = 0;
    /// <summary>
    /// The user's points for each own bingo or pattern are betPerCard times this.
    /// </summary>
    [SerializeField] private int _pointsMultiplier = 10;
    [SerializeField] private int _pointsPerRivalBingo = 20;
    [SerializeField] private int _minRivalBingos = 5;
    [SerializeField] private int _maxRivalBingos = 75;
    /// <summary>
    /// Within this many hours of the user's last top-3 finish, every rival gets this many extra
    /// bingos, so the next board is harder.
    /// </summary>
    [SerializeField] private float _recentWinHours = 48f;
    [SerializeField] private int _recentWinExtraBingos = 10;
    [SerializeField] private List<int> _timeFrameStartHours = new List<int>() { 0, 6, 12, 18 };
    [SerializeField] private List<int> _timeFrameEndHours = new List<int>() { 24, 18, 24, 24 };
    [SerializeField] private List<float> _timeFrameWeights = new List<float>() { 0.4f, 0.2f, 0.2f, 0.2f };
    /// <summary>
    /// The share of the bingos made by a point of the time frame is that point's progress (0 to 1)
    /// raised to this power: 1 is steady, below 1 plays early, above 1 plays late.
    /// </summary>
    [SerializeField] private List<float> _timeModelExponents = new List<float>() { 1f, 0.5f, 2f };
    [SerializeField] private List<float> _timeModelWeights = new List<float>() { 0.5f, 0.25f, 0.25f };

    public int pointsOffset { get { return _pointsOffset; } }
    public int pointsMultiplier { get { return _pointsMultiplier; } }

    /// <summary>
    /// One day's bingo count for each of the 24 rivals.
    /// </summary>
    public List<int> getRandomBingosValues(double lastWinTimeStamp)
    {
        int extraBingos = 0;
        if (lastWinTimeStamp > 0 && Utils.ConvertToUnixTimestamp(DateTime.UtcNow) - lastWinTimeStamp < _recentWinHours * MILLISECONDS_PER_HOUR)
        {
            extraBingos = _recentWinExtraBingos;
        }

        List<int> values = new List<int>();
        for (int i = 0; i < RIVAL_COUNT; i++)
        {
            values.Add(UnityEngine.Random.Range(_minRivalBingos, _maxRivalBingos + 1) + extraBingos);
        }
        return values;
    }

    public int getRandomWeightedTimeFrameIndex()
    {
        return Utils.weightedRandom(_timeFrameWeights);
    }

    public int getRandomWeightedTimeModelIndex()
    {
        return Utils.weightedRandom(_timeModelWeights);
    }

    /// <summary>
    /// A rival's score at a UTC hour, 24 being the end of the day. It never goes down as the hour
    /// grows.
    /// </summary>
    public int getInterpolatedScore(int hour, LeaderboardPlayerContext player)
    {
        LeaderboardPlayerContext.PlayerData data = player.data;
        int frame = Mathf.Clamp(data.timeFrameIndex, 0, _timeFrameStartHours.Count - 1);
        int model = Mathf.Clamp(data.timeModelIndex, 0, _timeModelExponents.Count - 1);

        float start = _timeFrameStartHours[frame];
        float end = _timeFrameEndHours[frame];
        float progress = end > start ? Mathf.Clamp01((hour - start) / (end - start)) : (hour >= end ? 1f : 0f);
        float share = Mathf.Pow(progress, _timeModelExponents[model]);

        int bingos = Mathf.FloorToInt(data.bingos * share) + data.localBingos;
        return _pointsOffset + bingos * _pointsPerRivalBingo;
    }
}
