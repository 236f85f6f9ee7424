/*
 * Holds a single sprite as a ScriptableObject asset, exposed through a read-write property.
 */
using UnityEngine;
using com.absolute.data;

public class AvatarGroup : ScriptableObject {
  private const int DOWNLOADED_START_INDEX = 185;
  private const int LAST_AVATAR_INDEX = 219;
  [SerializeField]
  private Sprite _sprite;

  #region Properties
  public Sprite sprite {
    get{ return _sprite; }
    set{ _sprite = value; }
  }
  #endregion
}
