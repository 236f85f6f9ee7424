/*
 * Animates a downloading label by cycling zero, one and two dots after the base text, changing
 * once per whole second of Time.time.
 */
using UnityEngine;
using TMPro;

public class DownloadingTextAnim : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _downloadText;

    [SerializeField]
    private string _baseText = "dOWNLOADING";

    [SerializeField]
    private string _postText = "\n (:";

    /// <summary>
    /// Starts at -1, so the first Update always writes the text.
    /// </summary>
    private int _lastSecond = -1;

    void Update()
    {
        // Example: Time.time 7.4 gives 7 % 3 = 1, one dot; at 8.0 it becomes 2, two dots.
        if ((int)Time.time != _lastSecond)
        {
            _lastSecond = (int)Time.time;
            switch (_lastSecond % 3)
            {
                case 0:
                    _downloadText.text = string.Format("{0} {1}", _baseText, _postText);
                    break;
                case 1:
                    _downloadText.text = string.Format("{0}. {1}", _baseText, _postText);
                    break;
                case 2:
                    _downloadText.text = string.Format("{0}.. {1}", _baseText, _postText);
                    break;
            }
        }
    }
}
