/*
 * Holds the avatar, avatar container and lock sprites as inspector-assigned fields.
 */
using UnityEngine;

public class AvatarBundle : MonoBehaviour
{
	public Sprite avatarSprite;

	public Sprite avatarContainerSprite;

	public Sprite lockSprite;
}
