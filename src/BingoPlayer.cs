using System;
using System.Collections.Generic;
using com.absolute.system;

/// <summary>
/// The profile of a simulated rival. The pool is the list of names below; a player's index is its
/// position there and never changes. The user's own leaderboard slot is index -1.
/// </summary>
public class BingoPlayer
{
    private const char SAVE_SEPARATOR = '|';

    /// <summary>
    /// At least 24 distinct names are needed: a new daily board draws 24 different rivals.
    /// </summary>
    private static readonly string[] USERNAMES = new string[] {
        "LuckyLou", "BingoBella", "DaubQueen", "MaxBet Mike", "Sunny", "Captain Card",
        "Granny Gigi", "HotStreak", "Lola B.", "NumberNinja", "Pattern Pete", "Jackpot Jen",
        "Dottie", "Ace", "Marvin", "Clover", "Ticket Tina", "Rocco", "Stampy", "Ruby",
        "Chester", "Big Bingo Bob", "Kiki", "Full House Fran", "Ziggy", "Penny", "Bubbles",
        "Gus", "Wanda", "Happy Hal"
    };

    private int _index;
    private string _username = string.Empty;
    private int _avatar;
    private AvatarContext.Color _avatarColor;
    private int _daubber;
    private DaubContext.Color _daubColor;
    private int _backer;

    public int index { get { return _index; } }
    public string username { get { return _username; } }
    public int avatar { get { return _avatar; } }
    public AvatarContext.Color avatarColor { get { return _avatarColor; } }
    public int daubber { get { return _daubber; } }
    public DaubContext.Color daubColor { get { return _daubColor; } }
    public int backer { get { return _backer; } }

    /* STATIC FUNCTIONS */

    /// <summary>
    /// A random player of the pool with a random look, drawn with the content and colour weights
    /// of the settings.
    /// </summary>
    public static BingoPlayer randomUser
    {
        get
        {
            BingoPlayer player = getUser(UnityEngine.Random.Range(0, USERNAMES.Length));
            SettingsContext settings = MainGame.instance.settingsContext;

            int avatar = AvatarContext.randomAvatarByCategory(ContentItemContext.getRandomCategory());
            if (avatar != ContentItemContext.CONTENT_NOT_FOUND)
            {
                player._avatar = avatar;
            }
            if (settings.avatarColorWeights.Count > 0)
            {
                player._avatarColor = (AvatarContext.Color)Utils.weightedRandom(settings.avatarColorWeights);
            }

            int daub = DaubContext.randomDaubByCategory(ContentItemContext.getRandomCategory());
            if (daub != ContentItemContext.CONTENT_NOT_FOUND)
            {
                player._daubber = daub;
            }
            if (settings.daubColorWeights.Count > 0)
            {
                player._daubColor = (DaubContext.Color)Utils.weightedRandom(settings.daubColorWeights.ConvertAll(weight => (float)weight));
            }
            if (settings.backerWeights.Count > 0)
            {
                player._backer = Utils.weightedRandom(settings.backerWeights.ConvertAll(weight => (float)weight));
            }
            return player;
        }
    }

    /// <summary>
    /// The pool player of that index with a plain look that depends on the index only. Never null:
    /// an index outside the pool, such as the user's -1, gives a player with that index too.
    /// </summary>
    public static BingoPlayer getUser(int index)
    {
        BingoPlayer player = new BingoPlayer();
        player._index = index;
        if (index >= 0 && index < USERNAMES.Length)
        {
            player._username = USERNAMES[index];
        }
        if (index >= 0)
        {
            int avatarCount = DownloadManager.instance.avatars.Count;
            int daubCount = DownloadManager.instance.daubbers.Count;
            player._avatar = avatarCount > 0 ? index % avatarCount : 0;
            player._daubber = daubCount > 0 ? index % daubCount : 0;
            player._daubColor = (DaubContext.Color)(index % ((int)DaubContext.Color.PINK + 1));
        }
        return player;
    }

    /// <summary>
    /// Reads what LeaderboardPlayerContext.toLocalSaveString wrote. Never null: text that cannot be
    /// read gives getUser(-1), which matches no rival.
    /// </summary>
    public static BingoPlayer fromSaveString(string saveString)
    {
        string[] parts = saveString == null ? new string[0] : saveString.Split(SAVE_SEPARATOR);
        int index, avatar, avatarColor, daubber, daubColor, backer;
        if (parts.Length != 7 ||
            !int.TryParse(parts[0], out index) ||
            !int.TryParse(parts[2], out avatar) ||
            !int.TryParse(parts[3], out avatarColor) ||
            !int.TryParse(parts[4], out daubber) ||
            !int.TryParse(parts[5], out daubColor) ||
            !int.TryParse(parts[6], out backer))
        {
            return getUser(LeaderboardPlayerContext.USER_ID);
        }

        BingoPlayer player = new BingoPlayer();
        player._index = index;
        player._username = Uri.UnescapeDataString(parts[1]);
        player._avatar = avatar;
        player._avatarColor = (AvatarContext.Color)avatarColor;
        player._daubber = daubber;
        player._daubColor = (DaubContext.Color)daubColor;
        player._backer = backer;
        return player;
    }

    /// <summary>
    /// Seven fields joined with '|'. The name is URL-escaped, so the text holds no comma and no '|'.
    /// </summary>
    public static string toSaveString(int index, string username, int avatar, AvatarContext.Color avatarColor, int daubber, DaubContext.Color daubColor, int backer)
    {
        return string.Join(SAVE_SEPARATOR.ToString(), new string[] {
            index.ToString(),
            Uri.EscapeDataString(username ?? string.Empty),
            avatar.ToString(),
            ((int)avatarColor).ToString(),
            daubber.ToString(),
            ((int)daubColor).ToString(),
            backer.ToString()
        });
    }
}
