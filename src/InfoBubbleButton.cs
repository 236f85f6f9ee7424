/*
 * Button that plays a pop sound and shows its configured message in the info bubble at its rect's
 * world position.
 */
using UnityEngine;

public class InfoBubbleButton : MonoBehaviour
{
    public InformationBubble _infoBubble;

    [SerializeField]
    private RectTransform _rect;

    [SerializeField]
    private string _message = string.Empty;

    public void onClick()
    {
        SoundManager.instance.playSound(SoundManager.Sound.POP);
        _infoBubble.show(_message, _rect.position);
    }
}
