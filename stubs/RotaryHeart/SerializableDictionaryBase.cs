// Stand-in for RotaryHeart.Lib.SerializableDictionary.SerializableDictionaryBase (RotaryHeart's Serializable Dictionary): a dictionary that JsonUtility saves and restores through key and value lists.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RotaryHeart.Lib.SerializableDictionary
{
    // The real base class is DrawableDictionary, which is game-side source (src/) that this assembly cannot see; it only adds
    // editor fields. No collection interface is declared, so JsonUtility sees a plain object with two lists; foreach works
    // through the public GetEnumerator.
    [Serializable]
    public abstract class SerializableDictionaryBase<TKey, TValue> : ISerializationCallbackReceiver
    {
        [SerializeField] private List<TKey> _keys = new List<TKey>();
        [SerializeField] private List<TValue> _values = new List<TValue>();

        [NonSerialized] private Dictionary<TKey, TValue> _dict;

        private Dictionary<TKey, TValue> dict
        {
            get
            {
                if (_dict == null) _dict = new Dictionary<TKey, TValue>();
                return _dict;
            }
        }

        public int Count { get { return dict.Count; } }

        public TValue this[TKey key]
        {
            get { return dict[key]; }
            set { dict[key] = value; }
        }

        public void Add(TKey key, TValue value) { dict.Add(key, value); }

        public bool ContainsKey(TKey key) { return dict.ContainsKey(key); }

        public bool Remove(TKey key) { return dict.Remove(key); }

        public void Clear() { dict.Clear(); }

        public Dictionary<TKey, TValue>.Enumerator GetEnumerator() { return dict.GetEnumerator(); }

        public void OnBeforeSerialize()
        {
            _keys = new List<TKey>(dict.Keys);
            _values = new List<TValue>(dict.Values);
        }

        public void OnAfterDeserialize()
        {
            dict.Clear();
            if (_keys == null || _values == null) return;
            int count = Math.Min(_keys.Count, _values.Count);
            for (int i = 0; i < count; i++)
            {
                if (_keys[i] == null) continue;
                dict[_keys[i]] = _values[i];
            }
        }
    }
}
