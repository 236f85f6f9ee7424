/*
 * Keeps a 4 by 4 grid of per-game counters, saved to PlayerPrefs as JSON under one key. setData
 * and getData address the grid with cards from 1 to 4 and bet from 0 to 3. The serialization
 * callbacks flatten the grid into two parallel lists and rebuild it from them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GamesGeneratedSaveContext : ISerializationCallbackReceiver {

    private readonly string PLAYER_PREF_KEY = "GamesGeneratedSaveContext";

    [SerializeField] private GameGeneratedSaveContext[,] _data = new GameGeneratedSaveContext[4,4];

    /// <summary>
    /// JsonUtility skips a 2-D array, so the entries set in _data are saved here with their place in
    /// it, (cards - 1) * 4 + bet.
    /// </summary>
    [SerializeField] private List<int> _savedIndexes = new List<int>();
    [SerializeField] private List<GameGeneratedSaveContext> _saved = new List<GameGeneratedSaveContext>();

    public void setData(int cards_, int bet_, GameGeneratedSaveContext save_) {
        _data[cards_ - 1, bet_] = save_;
    }

    public GameGeneratedSaveContext getData(int cards_, int bet_) {
        return _data[cards_ - 1, bet_];
    }

    public void load() {
        if (PlayerPrefs.HasKey(PLAYER_PREF_KEY)) {
            // With no saved key, the grid is left as it is.
            JsonUtility.FromJsonOverwrite(PlayerPrefs.GetString(PLAYER_PREF_KEY), this);
        }
    }

    public void save() {
        PlayerPrefs.SetString(PLAYER_PREF_KEY, JsonUtility.ToJson(this));
    }

    public void OnBeforeSerialize() {
        // The lists are cleared first so that repeated saves do not append duplicates. Example:
        // position 7 is row 1, column 3, which is cards 2 and bet 3.
        _savedIndexes.Clear();
        _saved.Clear();
        for (int i = 0; i < _data.Length; i++) {
            if (_data[i / 4, i % 4] != null) {
                _savedIndexes.Add(i);
                _saved.Add(_data[i / 4, i % 4]);
            }
        }
    }

    public void OnAfterDeserialize() {
        for (int i = 0; i < _saved.Count; i++) {
            _data[_savedIndexes[i] / 4, _savedIndexes[i] % 4] = _saved[i];
        }
    }
}
