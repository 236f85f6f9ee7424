/*
 * Server reply that adds the player's user info to the common fields.
 */
using System;
using UnityEngine;
using com.absolute.data;

[Serializable]
public class PlayerMessageResponse : MessageResponse
{
    public UserInfo player;
}
