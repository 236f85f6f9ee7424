/*
 * Base for the entries on the results summary. Every overload is an empty virtual, so each
 * subclass overrides only the init forms it uses.
 */
using UnityEngine;

public abstract class SummaryDisplayItem : MonoBehaviour
{
    public virtual void init(int amount, float delay = 0f) { }
    public virtual void init(int amount, string details, float delay = 0f) { }
    public virtual void initStamps(StampEarningsContext context, float delay = 0f) { }
    public virtual void initEpicChest(int amount, float delay = 0f) { }
}
