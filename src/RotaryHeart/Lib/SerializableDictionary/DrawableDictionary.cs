/*
 * Abstract base holding a ReorderableList and a RequiredReferences asset as public fields.
 */
using UnityEngine;
using UnityEngine.Events;

namespace RotaryHeart.Lib.SerializableDictionary
{
    public abstract class DrawableDictionary
    {
        public ReorderableList reorderableList;
        public RequiredReferences reqReferences;
    }
}
