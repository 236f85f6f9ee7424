/*
 * Gives a callable hook that makes the linked stamp display advance to its next row.
 */
using UnityEngine;

public class SummaryStampDisplayHelper : MonoBehaviour
{
    [SerializeField] private SummaryStampDisplay _summaryStampDisplay;
    
    public void onStampAnimatorStart()
    {
        _summaryStampDisplay.updateStamps();
    }
}
