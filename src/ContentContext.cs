/*
 * Serializable container of inspector-set content. It holds placeholder art for content that has
 * not been downloaded yet, plus the avatar and daub group dictionaries.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class ContentContext
{
	public const int AVATARS_PER_GROUP = 1;
	public const int DAUBS_PER_GROUP = 1;

	/// <summary>
	/// FormerlySerializedAs keeps values saved under the field's old name when that data is loaded
	/// into this field.
	/// </summary>
	[SerializeField, FormerlySerializedAs("_undownloadedDaubSprite")] private Sprite _undownloadedSprite = null;
	[SerializeField] private Material _undownloadedMaterial = null;
	[SerializeField] private AvatarGroupDictionary _avatarGroups = new AvatarGroupDictionary();
	[SerializeField] private DaubGroupDictionary _daubGroups = new DaubGroupDictionary();

	public Sprite undownloadedSprite { get { return _undownloadedSprite; } }
	public Material undownloadedMaterial { get { return _undownloadedMaterial; } }

	public AvatarGroupDictionary avatarGroups { get { return _avatarGroups; } }
	public DaubGroupDictionary daubGroups { get { return _daubGroups; } }
}
