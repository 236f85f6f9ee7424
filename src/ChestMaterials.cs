using System;
using UnityEngine;

/// <summary>
/// One material for each chest type, NONE included (the bet chest shows as NONE below max bet).
/// </summary>
[Serializable]
public class ChestMaterials
{
    [SerializeField] private Material _normal;
    [SerializeField] private Material _rare;
    [SerializeField] private Material _epic;
    [SerializeField] private Material _none;

    public Material materialByType(Chest.ChestType type)
    {
        switch (type)
        {
            case Chest.ChestType.NORMAL:
                return _normal;
            case Chest.ChestType.RARE:
                return _rare;
            case Chest.ChestType.EPIC:
                return _epic;
            default:
                return _none;
        }
    }
}
