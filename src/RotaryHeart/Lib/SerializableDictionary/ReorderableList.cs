/*
 * Serializable class with no members, used as DrawableDictionary's list type.
 */
using System;
using UnityEngine;

namespace RotaryHeart.Lib.SerializableDictionary
{
    [Serializable]
    public class ReorderableList
    {
    }
}
