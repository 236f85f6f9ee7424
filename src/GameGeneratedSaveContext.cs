/*
 * Holds two counters, exposed as epicStamps and epicChests, which are set by the constructor or by
 * the properties.
 */
using System;
using UnityEngine;

[Serializable]
public class GameGeneratedSaveContext {

    /// <summary>
    /// The serialized names stay short, and the tooltips label the fields in the inspector.
    /// </summary>
    [SerializeField, Tooltip("Epic Stamps")] private int eS;
    [SerializeField, Tooltip("Epic Chests")] private int eC;

	public GameGeneratedSaveContext (int epicStamps_, int epicChests_) {
        this.eS = epicStamps_;
        this.eC = epicChests_;
    }

    public int epicStamps {
        get {return this.eS;}
        set {this.eS = value;}
    }

    public int epicChests {
        get {return this.eC;}
        set {this.eC = value;}
    }

}
