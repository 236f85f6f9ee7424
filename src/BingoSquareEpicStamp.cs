/*
 * Epic stamp special square. Init picks one stamp sprite for both icons. The set-up swings the
 * foreground stamp in a mirrored pendulum sway down to the center, drops falling particles,
 * reveals the background icon and fades the foreground out. On daub it sets the particle material
 * from the rank that BingoSquare rolled and shows an XP gain after 0.5 s.
 */
using System.Collections.Generic;
using UnityEngine;

public class BingoSquareEpicStamp : BingoSquareBase
{
    [SerializeField] private List<Sprite> _stampSprites;
    [SerializeField] private List<Material> _stampMaterials = new List<Material>();
    [SerializeField] private ParticleSystemRenderer _stampParticleRenderer;
    [SerializeField] private GameObject _frontFallingParticleEffect;
    [SerializeField] private GameObject _frontImageContainer;

    public override void Init(int number_)
    {
        base.Init(number_);
        // Random.Range with integers excludes the maximum, so the index is 0 to 3 and
        // _stampSprites needs at least four entries.
        int spriteIndex = Random.Range(0, 4);
        _backgroundIcon.sprite = _stampSprites[spriteIndex];
        _foregroundIcon.sprite = _stampSprites[spriteIndex];
    }

    public override void AnimateSetSquare(float delay_, bool instant_ = false)
    {
        if (instant_)
        {
            delay_ /= 3;
        }
        else
        {
            Utils.leanSetTimeout(delay_, () => {
                SoundManager.instance.playSound(SoundManager.Sound.POWERUP_STAMP);
            }, null);
        }
        
        // A 50/50 roll between 1 and -1 mirrors the whole sway path.
        int swayDir = 1;
        if (Random.Range(0, 2) > 0)
        {
            swayDir = -1;
        }

        _foregroundIcon.gameObject.SetActive(true);
        // An instant set-up only activates the foreground icon; the sway, particles and fade are
        // all skipped, and the background icon stays hidden.
        if (!instant_)
        {
            // With swayDir 1: the stamp starts at (-70, 60) tilted -8°, swings to (70, 40) at +8°
            // over 0.6 s, back to (-70, 20) at -8° over 0.7 s, then settles upright at (0, 0) over
            // 0.75 s. It finishes at delay + 2.05 s, when the background icon appears.
            _frontImageContainer.transform.localPosition = new Vector3(70 * -swayDir, 60, 0);
            _frontImageContainer.transform.eulerAngles = new Vector3(0, 0, 8f * -swayDir);

            LeanTween
                .MoveToLocal(
                    _frontImageContainer,
                    new Vector3(70 * swayDir, 40, 0),
                    0.6f,
                    delay_)
                .setEase(LeanTweenType.easeInOutSine);

            LeanTween
                .RotateToLocal(
                    _frontImageContainer,
                    new Vector3(0, 0, 8f * swayDir),
                    0.6f,
                    delay_)
                .setEase(LeanTweenType.easeInOutSine);

            LeanTween
                .MoveToLocal(
                    _frontImageContainer,
                    new Vector3(70 * -swayDir, 20, 0),
                    0.7f,
                    delay_ + 0.6f)
                .setEase(LeanTweenType.easeInOutSine);

            LeanTween
                .RotateToLocal(
                    _frontImageContainer,
                    new Vector3(0, 0, 8f * -swayDir),
                    0.7f,
                    delay_ + 0.6f)
                .setEase(LeanTweenType.easeInOutSine);

            LeanTween
                .RotateToLocal(
                    _frontImageContainer,
                    new Vector3(0, 0, 0),
                    .75f,
                    delay_ + 1.3f)
                .setEase(LeanTweenType.easeInOutSine);

            LeanTween
                .MoveToLocal(
                    _frontImageContainer,
                    new Vector3(0, 0, 0),
                    .75f,
                    delay_ + 1.3f)
                .setEase(LeanTweenType.easeInOutSine)
                .setOnComplete(() => {
                    _backgroundIcon.gameObject.SetActive(true);
                });

            LeanTween.ScaleFrom(_foregroundIcon.gameObject, Vector3.zero, 0.5f, delay_).setEase(LeanTweenType.linear);

            // The falling particles restart at delay + 0.5 s, when the foreground's scale-in ends.
            Utils.leanSetTimeout(
                delay_ + 0.5f,
                () => {
                    _frontFallingParticleEffect.SetActive(false);
                    _frontFallingParticleEffect.SetActive(true);
                },
                gameObject
            );

            // The fade is scheduled from delay + 2.25 s, just after the sway settles. On
            // completion it hides the foreground and stops the falling particles.
            LeanTween
                .FadeTo(
                    _foregroundIcon.gameObject,
                    0.0f,
                    2f,
                    delay_ + 2.25f,
                    true)
                .setOnComplete(() => {
                    _foregroundIcon.gameObject.SetActive(false);
                    _frontFallingParticleEffect.SetActive(false);
                });
        }
    }

    public override void HandleSelectSquare(BingoSquare square_)
    {
        // StampRank carries the +6 offset added in BingoSquare, so subtracting 6 gives back the
        // weighted index; for example, rank 8 selects material index 2.
        _stampParticleRenderer.material = _stampMaterials[(int)square_.StampRank - 6];
        _particleEffects.SetActive(false);
        _particleEffects.SetActive(true);
        SoundManager.instance.playSound(SoundManager.Sound.DAUB_STAMP_EPIC);

        Utils.leanSetTimeout(
            0.5f,
            () => {
                square_.DaubObject.AnimateXpGain();
            },
            gameObject
        );
    }
}
