/*
 * Scales listed transforms by the shared Utils.scaleDelta factor on Awake, then raises
 * ResizeFinishedEvent.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ResizeItem
{
    public Transform itemTransform;
    [Range (1, 2)]
    public float scalePercentage = 1;
}

public class Resizer : MonoBehaviour
{
    [SerializeField]
    private List<ResizeItem> itemsToResize = new List<ResizeItem> ();

    private void Awake ()
    {
        resize ();
    }

    public void resize ()
    {
        float aspect = Utils.scaleDelta;
        for (int i = 0; i < itemsToResize.Count; i++)
        {
            // Below 0.98, the factor is multiplied by the item's percentage and clamped to 0..1.
            // For example, 0.8 × 1.2 gives 0.96. Each call multiplies the current scale again.
            float scaleDelta = Mathf.Clamp01 (aspect * ((aspect >= 0.98f) ? 1 : itemsToResize [i].scalePercentage));
            itemsToResize [i].itemTransform.localScale *= scaleDelta;
        }

        if (ResizeFinishedEvent != null)
        {
            ResizeFinishedEvent ();
        }
    }

    public delegate void OnResizeFinished();
    public event OnResizeFinished ResizeFinishedEvent;
}
