using System;
using UnityEngine;

[Serializable]
public class GamesGeneratedSaveContext {

    private readonly string PLAYER_PREF_KEY = "GamesGeneratedSaveContext";

    /// <summary>
    /// Indexed by card count minus one (1 to 4) and bet (0 to 3); anything outside throws.
    /// </summary>
    [SerializeField] private GameGeneratedSaveContext[,] _data = new GameGeneratedSaveContext[4,4];

    public void setData(int cards_, int bet_, GameGeneratedSaveContext save_) {
        _data[cards_ - 1, bet_] = save_;
    }

    public GameGeneratedSaveContext getData(int cards_, int bet_) {
        return _data[cards_ - 1, bet_];
    }

    /// <summary>
    /// Overwrites fields in place and leaves the defaults when nothing has been saved yet.
    /// </summary>
    public void load() {
        if (PlayerPrefs.HasKey(PLAYER_PREF_KEY)) {
            JsonUtility.FromJsonOverwrite(PlayerPrefs.GetString(PLAYER_PREF_KEY), this);
        }
    }

    public void save() {
        PlayerPrefs.SetString(PLAYER_PREF_KEY, JsonUtility.ToJson(this));
    }
}
