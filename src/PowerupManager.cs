/*
 * Drives the in-game powerup meter: each number won charges a fill bar, and a full bar rolls a
 * weighted random powerup and arms the button. Game events from the serialized game reference feed
 * the meter: won numbers charge it, a used powerup starts a drain cooldown, reset clears every
 * tween and flag, and init adapts the ready label to the unlimited-powerups boost. The fields
 * _powerupState, _coolingDown and _ready gate each stage, so charging, picking, clicking and
 * cooling down happen in that order. Icon flips and fill changes are tweens, and several flags are
 * set only inside tween callbacks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class PowerupManager : MonoBehaviour
{
    public delegate void OnPowerupReady(Powerup powerup);
    public event OnPowerupReady PowerupReadyEvent;
    
    public enum Powerup {
        DAUB,
        DOUBLE_DAUB,
        COIN,
        CHEST,
        TICKET,
        INSTA_WIN,
        XP
    }

    private static PowerupManager _instance;
    public static PowerupManager instance { get { return _instance; } }
    [SerializeField]
    private BingoGame _bingoGame;
    [SerializeField]
    private GameObject powerupActiveParticles;
    [SerializeField]
    private GameObject powerupReady;
    [SerializeField]
    private GameObject unlimitedPowerupsIcon;
    [SerializeField]
    private TMP_Text powerupReadyText;
    [SerializeField]
    private RectTransform powerupReadyRect;
    [SerializeField]
    private Color normalColor;
    [SerializeField]
    private Color cooldownColor;
    [SerializeField]
    private Sprite normalSprite;
    [SerializeField]
    private Image powerupFill;
    [SerializeField]
    private Image powerupIcon;
    [SerializeField]
    private List<Sprite> powerupSprites = new List<Sprite>();

    /// <summary>
    /// Set only by pickNewPowerup and read by onClick, so its value is meaningful only while _ready
    /// is true.
    /// </summary>
    private Powerup _currentPowerup;
    public Powerup currentPowerup { get { return _currentPowerup; } }

    /// <summary>
    /// Charge in units where 3 means full; the fill image shows this value divided by 3.
    /// </summary>
    private float _powerupState;

    /// <summary>
    /// True from startCooldown until the drain tween completes or a reset; while set, won numbers
    /// add no charge.
    /// </summary>
    private bool _coolingDown;
    
    /// <summary>
    /// Guards subscribeToEvents so handlers are never added or removed twice.
    /// </summary>
    private bool _subscribedToEvents;

    /// <summary>
    /// Becomes true only when the second icon spin in pickNewPowerup finishes, so clicks during the
    /// flip are ignored.
    /// </summary>
    private bool _ready;

    private bool _unlimitedPowerups;

    private void Awake() {
        _instance = this;
        subscribeToEvents(true);
    }
    private void OnDestroy() {
        subscribeToEvents(false);
    }
    /// <summary>
    /// Removing with a new delegate instance still detaches the handler, because C# delegate
    /// equality compares target and method.
    /// </summary>
    private void subscribeToEvents(bool subscribe) {
        if(_subscribedToEvents == subscribe) {
            return;
        }
        _subscribedToEvents = subscribe;
        if(subscribe) {
            if(_bingoGame != null) {
                _bingoGame.NumberWonEvent += new BingoGame.OnNumberWon(onNumberWon);
                _bingoGame.PowerupUsedEvent += new BingoGame.OnPowerupUsed(onPowerupUsed);
                _bingoGame.ResetEvent += new BingoGame.OnReset(onReset);
                _bingoGame.InitEvent += new BingoGame.OnInit(onInit);
            }
        } else {
            if(_bingoGame != null) {
                _bingoGame.NumberWonEvent -= new BingoGame.OnNumberWon(onNumberWon);
                _bingoGame.PowerupUsedEvent -= new BingoGame.OnPowerupUsed(onPowerupUsed);
                _bingoGame.ResetEvent -= new BingoGame.OnReset(onReset);
                _bingoGame.InitEvent -= new BingoGame.OnInit(onInit);
            }
        }
    }

    private void onInit() {
        // Read once per game init, so the boost state and the cooldown length stay fixed for the
        // whole round.
        _unlimitedPowerups = BoostManager.instance.activeByType(BoostManager.BoostType.UNLIMITED_POWERUPS);
        if(_unlimitedPowerups) {
            unlimitedPowerupsIcon.SetActive(true);
            powerupReadyText.text = "READY!\n\n<size=-30>Click to use!";
            // The unlimited layout adds a blank line to the label and raises it 10.5 units on y to
            // make room for the extra icon.
            powerupReadyRect.anchoredPosition = new Vector2(34.35f, 10.5f);
        } else {
            unlimitedPowerupsIcon.SetActive(false);
            powerupReadyText.text = "READY!\n<size=-30>Click to use!";
            powerupReadyRect.anchoredPosition = new Vector2(34.35f, 0f);
        }
    }
    /// <summary>
    /// Cooldown starts when the game reports the powerup as used, not on the click itself.
    /// </summary>
    private void onPowerupUsed(Powerup powerupUsed) {
        startCooldown();
    }
    private void onNumberWon() {
        incrementState();
    }
    private void onReset() {
        // The fill, drain, colour and spin tweens of the last round are stopped before the reset.
        LeanTween.cancel(gameObject);
        LeanTween.cancel(powerupFill.gameObject);
        LeanTween.cancel(powerupIcon.gameObject);
        _powerupState = 0;
        powerupFill.fillAmount = 0;
        powerupFill.color = normalColor;
        _coolingDown = false;
        _ready = false;
        powerupReady.SetActive(false);
        powerupActiveParticles.SetActive(false);
        powerupIcon.sprite = normalSprite;
        powerupIcon.transform.localEulerAngles = Vector3.zero;
    }
    
    private void incrementState() {
        // A full meter or an active cooldown ignores wins, so the charge never goes past the first
        // value that reaches 3.
        if(_powerupState >= 3f || _coolingDown) {
            return;
        }
        // With one or two cards each win adds 1.5, so two wins fill the bar (fill 0.5, then 1.0);
        // with three or more cards it takes three wins (1/3, 2/3, 1).
        var increment = _bingoGame.numberOfCards > 2 ? 1f : 1.5f;
        _powerupState += increment;
        animatePower(_powerupState);
    }
    
    private void startCooldown() {
        powerupReady.SetActive(false);
        powerupActiveParticles.SetActive(false);
        // The icon turns a quarter turn in 0.1s, takes the plain sprite once edge-on, then turns
        // back to zero.
        LeanTween.rotateAroundLocal(powerupIcon.gameObject, Vector3.up, 90, 0.1f).setEase(LeanTweenType.linear).setOnComplete(()=>{
            powerupIcon.sprite = normalSprite;
        });
        LeanTween.RotateToLocal(powerupIcon.gameObject, Vector3.zero, 0.1f, 0.1f).setEase(LeanTweenType.linear);
        _coolingDown = true;
        _ready = false;
        // Charge is reset at once, but the visible fill only drains over the cooldown below.
        _powerupState = 0;
        LeanTween.color(powerupFill.GetComponent<RectTransform>(), cooldownColor, 0.25f);

        // The unlimited boost makes each cooldown longer, 13 seconds instead of 10.
        float timeToWait = _unlimitedPowerups ? 13f : 10f;
        // The bar drains from its current fill to 0.05 rather than to 0, and the next charge
        // tweens up from there.
        LeanTween.ValueTo(this.gameObject, powerupFill.fillAmount, 0.05f, timeToWait, 0f).setOnUpdate((value)=>{
            powerupFill.fillAmount = value;
        }).setOnComplete(()=>{
            powerupFill.color = normalColor;
            _coolingDown = false;
        });
    }
    
    private void animatePower(float amount) {
        // Fullness is decided before scaling, so a charge of 3 maps to a fill of 1 and triggers a
        // pick only after the fill tween ends.
        bool full = amount >= 3f;
        amount /= 3f;
        LeanTween.ValueTo(this.gameObject, powerupFill.fillAmount, amount, 0.5f, 0f).setOnUpdate((value)=>{
            powerupFill.fillAmount = value;
        }).setOnComplete(()=>{
            if(full) {
                pickNewPowerup();
            }
        });
    }

    /// <summary>
    /// Called from the UI; it only forwards the request, and the game raises PowerupUsedEvent,
    /// which starts the cooldown.
    /// </summary>
    public void onClick() {
        if(_bingoGame.state == BingoGame.BingoGameState.GAME_OVER) {
            return;
        }
        if(!_ready) {
            return;
        }
        _bingoGame.usePowerup(_currentPowerup);
    }

    private void pickNewPowerup() {
        // The weighted index is cast straight to the enum, so the odds list and powerupSprites
        // must both follow enum order.
        _currentPowerup = (Powerup)Utils.weightedRandom(_bingoGame.bingoSettings.powerupOdds);
        // A double daub is rerolled while the game's DaubUsed flag is set.
        if(_currentPowerup == Powerup.DOUBLE_DAUB && BingoGame.instance.DaubUsed) {
            pickNewPowerup();
            return;
        }
        LeanTween.rotateAroundLocal(powerupIcon.gameObject, Vector3.up, 270, 0.15f).setEase(LeanTweenType.linear);
        // Two 270 degree spins of 0.15s each, the second delayed 0.15s, swap the sprite at the
        // start of the second spin and arm the button when it ends.
        LeanTween.rotateAroundLocal(powerupIcon.gameObject, Vector3.up, 270, 0.15f).setEase(LeanTweenType.linear).setDelay(0.15f).setOnStart(()=>{
            powerupIcon.sprite = powerupSprites[(int)_currentPowerup];
        }).setOnComplete(()=>{
            _ready = true;
        });
        // Turning the particles off and then on again restarts their effect even if they were
        // still active.
        powerupActiveParticles.SetActive(false);
        powerupActiveParticles.SetActive(true);
        powerupReady.SetActive(true);
        SoundManager.instance.playSound(SoundManager.Sound.POWERUP_READY);
        if(PowerupReadyEvent != null) {
            PowerupReadyEvent(_currentPowerup);
        }
        // The first full meter a player ever gets pauses the game and, after half a second, queues
        // a tutorial message that unpauses it on completion; the saved key makes this happen once.
        if(!PlayerPrefs.HasKey("inGameFtuxFirstPowerup")) {
            PlayerPrefs.SetInt("inGameFtuxFirstPowerup", 1);
            _bingoGame.pause(true);
            Utils.leanSetTimeout(0.5f, ()=>{
                Ftux.queueMessage(new FtuxMessage {
                    message = "Awesome! Your <color=yellow>powerup meter</color> is charged! Tap to activate it!",
                    pos = Ftux.FtuxPosition.BOTTOM,
                    arrowPos = transform,
                    hasSkipButton = true,
                    onComplete = () => {
                        _bingoGame.pause(false);
                    }
                }, true);
            }, gameObject);
        }
    }
}
