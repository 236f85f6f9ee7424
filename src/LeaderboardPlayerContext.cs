using System;
using UnityEngine;
using com.absolute.data;

/// <summary>
/// One entry of the daily leaderboard: the user (id -1) or a simulated rival (id = BingoPlayer.index).
/// Only id and data are serialized; the profile comes back from BingoPlayer or UserInfo, and the
/// scores and ranks are recomputed.
/// </summary>
[Serializable]
public class LeaderboardPlayerContext
{
    public const int USER_ID = -1;

    /// <summary>
    /// A rival's simulation state: the bingos it makes over the day, when it plays and how its
    /// score grows, and the bingos it made in the user's own rounds.
    /// </summary>
    [Serializable]
    public class PlayerData
    {
        [SerializeField] private int _b;
        [SerializeField] private int _f;
        [SerializeField] private int _m;
        [SerializeField] private int _l;

        public PlayerData()
        {
        }

        public PlayerData(int bingos, int timeFrameIndex, int timeModelIndex)
        {
            _b = bingos;
            _f = timeFrameIndex;
            _m = timeModelIndex;
        }

        public int bingos { get { return _b; } }
        public int timeFrameIndex { get { return _f; } }
        public int timeModelIndex { get { return _m; } }

        public int localBingos
        {
            get { return _l; }
            set { _l = value; }
        }
    }

    [SerializeField] private int _id = USER_ID;
    [SerializeField] private PlayerData _d = new PlayerData();

    private int _score;
    private int _displayScore;
    private int _rank;
    private int _displayRank;
    private string _name = string.Empty;
    private int _avatar;
    private AvatarContext.Color _avatarColor;
    private int _daubber;
    private DaubContext.Color _daubColor;
    private int _backer;

    public LeaderboardPlayerContext()
    {
    }

    public LeaderboardPlayerContext(UserInfo user, int score)
    {
        _id = USER_ID;
        updateUser(user, score);
    }

    public LeaderboardPlayerContext(BingoPlayer player, PlayerData data)
    {
        _id = player.index;
        _d = data != null ? data : new PlayerData();
        setProfile(player);
    }

    public LeaderboardPlayerContext(BingoPlayer player, int bingos, int timeFrameIndex, int timeModelIndex)
    {
        _id = player.index;
        _d = new PlayerData(bingos, timeFrameIndex, timeModelIndex);
        setProfile(player);
    }

    public int id { get { return _id; } }
    public PlayerData data { get { return _d; } }
    public bool isUser { get { return _id == USER_ID; } }
    public string name { get { return _name; } }
    public int avatar { get { return _avatar; } }
    public AvatarContext.Color avatarColor { get { return _avatarColor; } }
    public int daubber { get { return _daubber; } }
    public DaubContext.Color daubColor { get { return _daubColor; } }
    public int backer { get { return _backer; } }

    public int score
    {
        get { return _score; }
        set { _score = value; }
    }

    public int displayScore
    {
        get { return _displayScore; }
        set { _displayScore = value; }
    }

    public int rank
    {
        get { return _rank; }
        set { _rank = value; }
    }

    public int displayRank
    {
        get { return _displayRank; }
        set { _displayRank = value; }
    }

    public void updateUser(UserInfo user, int score)
    {
        _name = user.Name;
        _avatar = user.Avatar;
        _avatarColor = user.AvatarColor;
        _daubber = user.Daubber;
        _daubColor = user.DaubColor;
        _backer = user.Backer;
        _score = _displayScore = score;
    }

    public void incrementTotalBingos(int amount)
    {
        _d.localBingos += amount;
    }

    /// <summary>
    /// The entry's id and profile as BingoPlayer.fromSaveString reads them. It holds no comma,
    /// because the saved entries are joined with commas.
    /// </summary>
    public string toLocalSaveString()
    {
        return BingoPlayer.toSaveString(_id, _name, _avatar, _avatarColor, _daubber, _daubColor, _backer);
    }

    private void setProfile(BingoPlayer player)
    {
        _name = player.username;
        _avatar = player.avatar;
        _avatarColor = player.avatarColor;
        _daubber = player.daubber;
        _daubColor = player.daubColor;
        _backer = player.backer;
    }
}
