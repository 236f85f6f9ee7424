/*
 * Serializable description of a backer. Unity serialization stores its id, asset bundle name,
 * obtain method and material, and the id and material can also be changed at runtime.
 */
using System;
using UnityEngine;

[Serializable]
public class BackerContext
{
    #region Serialized Variables

    [SerializeField]
    private int _id;

    [SerializeField]
    private string _assetBundleName;

    [SerializeField]
    private ObtainMethod _obtainMethod;

    [SerializeField]
    private Material _material;
    
    #endregion
    
    #region Private variables

    /// <summary>
    /// Not marked SerializeField, so Unity does not save it; it stays null until assigned through
    /// the sprite setter.
    /// </summary>
    private Sprite _sprite;

    #endregion
    
    #region Getters

    public int id
    {
        get { return _id; }

        set
        {
            _id = value;
        }
    }

    public string AssetBundleName
    {
        get
        {
            return _assetBundleName;
        }
    }

    public ObtainMethod obtainMethod
    {
        get
        {
            return _obtainMethod;
        }
    }

    public Material material
    {
        get
        {
            return _material;
        }

        set
        {
            _material = value;
        }
    }

    public Sprite sprite
    {
        get
        {
            return _sprite;
        }

        set
        {
            _sprite = value;
        }
    }
    #endregion
}
