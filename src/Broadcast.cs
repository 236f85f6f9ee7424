/*
 * Holds a message text and an attachment stored as JSON text, which is decoded into a
 * BroadcastAttachment on request.
 */
using UnityEngine;
using System;

[Serializable]
public class Broadcast {

    /* === PRIVATE FIELDS == */
    [SerializeField] private string msg;
    [SerializeField] private string attached;

    /* === CONSTRUCTOR ===*/
    public Broadcast() {

    }

    /* === PUBLIC PROPERTIES === */

    public string Msg { get { 
        return msg;
    } }

    public BroadcastAttachment Attached { get {
        // Each read parses the stored text again and returns a new object.
        return JsonUtility.FromJson<BroadcastAttachment>(attached);
    }}
}
