/*
 * Plays one randomly chosen animator state after a random delay between zero and the set maximum,
 * using a timeout tied to this object. It does nothing when there is no animator or no names.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomStartAnim : MonoBehaviour
{
    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private float _startDelayMaxx;

    [SerializeField]
    private List<string> _animNames = new List<string> ();

    public void playRandom ()
    {
        if ((_animator != null) && (_animNames.Count > 0))
        {
            float startDelay = Random.Range (0f, _startDelayMaxx);
            string animName = _animNames [Random.Range (0, _animNames.Count)];

            Utils.leanSetTimeout (startDelay, () => {
                _animator.Play (animName);
            }, gameObject);
        }
    }
}
