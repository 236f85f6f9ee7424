/*
 * Runs a daily prize wheel: it animates the slices in and out, lets the player fling the wheel by
 * dragging or start it with a button, and lands it on a slice chosen in advance by weighted
 * random. init opens the scene and calls switchState, which hides the wheel, loads the settings
 * context for the new state, fills the slices and shows them again. Every state except NORMAL also
 * calls powerUp, which needs a premium unlock (already available or bought) before the wheel can
 * be spun. A spin runs spin, then a velocity tween, then slowSpin, then spinUpdate on each call,
 * then finishSpin and showReward. The _animating, _spinning and _state fields decide interactable,
 * which gates the input and the velocity sampling.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class DailySpinWheel : MonoBehaviour {
    public enum DailySpinRewardType {
        COINS,
        TICKETS,
        FAST_COLLECT,
        AUTO_DAUB,
        DOUBLE_XP,
        UNLIMITED_POWERUPS,
        KEYS,
        POWERUPS
    }

    public enum WheelState {
        NONE,
        NORMAL,
        TICKETS,
        COINS,
        TICKETS_AND_COINS,
        BLENDED,
        TICKETS_1,
        COINS_1,
        TICKETS_AND_COINS_1
    }

    /// <summary>
    /// 22.5 is 360 / 16, so the angle math treats the wheel as sixteen equal slices, with slice
    /// index i at i * 22.5 degrees.
    /// </summary>
    private const float DEGREES_PER_SLICE = 22.5f;
    /// <summary>
    /// onDragEnd clamps a fling into the range 10 to 15. spinUpdate adds the velocity straight onto
    /// the z angle on each call, so these values act as degrees per call there.
    /// </summary>
    private const float MIN_ANGULAR_VELOCITY = 10f;
    private const float MAX_ANGULAR_VELOCITY = 15f;
    private const int SELECTED_SLICE_OFFSET = 0;

    public delegate void OnStateChanged(WheelState lastState, WheelState newState);

    public event OnStateChanged StateChangedEvent;

    public DailySpinMultiplier spinMultiplier {
        get {
            return _spinMultiplier;
        }
    }
    public Material jackpotMaterial {
        get {
            return _jackpotMaterial;
        }
    }
    public List<Color> spinRewardColors {
        get {
            return _spinRewardColors;
        }
    }
    public List<Sprite> rewardSprites {
        get {
            return _rewardSprites;
        }
    }
    /// <summary>
    /// Uses the second spin-token purchase option once a spin has been bought, and the first one
    /// before that. The list from getIapsByType must therefore hold at least two entries when
    /// SpinPurchased is true.
    /// </summary>
    private IAPContext currentSpinIAPContext {
        get {
            IAPContext context = com.absolute.system.MainGame.instance.getIapsByType(CurrencyContext.CurrencyType.SPIN_TOKENS)[com.absolute.data.UserInfo.instance.Collections.SpinPurchased ? 1 : 0];
            return context;
        }
    }
    public WheelState state {
        get {
            return _state;
        }
    }
    /// <summary>
    /// Picks a powered wheel that cycles with the local day of the month. With a purchase it uses
    /// Day % 3 from TICKETS_1, so the 14th gives 2 and TICKETS_AND_COINS_1. Without one it uses Day
    /// % 4 from TICKETS, so the 14th gives 2 and TICKETS_AND_COINS.
    /// </summary>
    public WheelState powerWheelState {
        get {
            WheelState state = WheelState.NONE;

            if (com.absolute.data.UserInfo.instance.Collections.SpinPurchased) {
                int dayIndex = DateTime.Now.Day % 3;
                state = (WheelState)((int)WheelState.TICKETS_1 + dayIndex);
            } else {
                int dayIndex = DateTime.Now.Day % 4;
                state = (WheelState)((int)WheelState.NORMAL + 1 + dayIndex);
            }

            return state;
        }
    }
    /// <summary>
    /// False while show or hide is animating, while a spin runs, and before any state has been
    /// chosen. Drag input and velocity sampling stop in all three cases.
    /// </summary>
    public bool interactable {
        get {
            return !_animating && !_spinning && _state != WheelState.NONE;
        }
    }

    [SerializeField]
    private DailySpinPopup _spinPopup;
    [SerializeField]
    private DailySpinRewardPanel _rewardPanel;
    [SerializeField]
    private DailySpinMultiplier _spinMultiplier;
    [SerializeField]
    private DailySpinWheelContext _wheelContext;

    // update components
    [SerializeField]
    private UpdateComponent _dragUpdateComponent;
    [SerializeField]
    private UpdateComponent _spinUpdateComponent;

    // game objects
    [SerializeField]
    private GameObject _wheelContainer;
    [SerializeField]
    private GameObject _sliceContainer;
    [SerializeField]
    private GameObject _glassContainer;
    [SerializeField]
    private GameObject _sliceGlow;
    [SerializeField]
    private GameObject _backAura;
    [SerializeField]
    private GameObject _rainbowGlow;
    [SerializeField]
    private GameObject _hoopsMascot;
    [SerializeField]
    private GameObject _abraMascot;
    [SerializeField]
    private GameObject _mainTransform;
    [SerializeField]
    private GameObject _powerUpPlosion;
    [SerializeField]
    private GameObject _sliceWinPlosion;
    [SerializeField]
    private GameObject _spinButton;
    [SerializeField]
    private GameObject _spinText;
    [SerializeField]
    private GameObject _premiumSpinTextContainer;
    [SerializeField]
    private GameObject _premiumSpinTitle;
    [SerializeField]
    private GameObject _premiumSpinArrow;

    private GameObject _currentMascot;

    // ui components
    [SerializeField]
    private TMPro.TMP_Text _premiumSpinText;
    [SerializeField]
    private Image _spinImage;

    // wheel slices
    [SerializeField]
    private Material _sparkleMaterial;
    [SerializeField]
    private Material _jackpotMaterial;
    [SerializeField]
    private List<Color> _spinRewardColors = new List<Color>();

    // rect transforms
    [SerializeField]
    private RectTransform _dragReferenceRect;
    [SerializeField]
    private RectTransform _wheelRect;
    [SerializeField]
    private RectTransform _wheelGlow;

    // canvas groups
    [SerializeField]
    private CanvasGroup _pulseCanvasGroup;

    // item references
    [SerializeField]
    private List<DailySpinWheelItem> _items;
    [SerializeField]
    private List<Sprite> _rewardSprites;
    [SerializeField]
    private Sprite _backgroundImage;

    /// <summary>
    /// Awake's instaHide sets this to false. show and hide use it to skip a call when the wheel is
    /// already in the state that call would produce.
    /// </summary>
    private bool _showing = true;
    
    private WheelState _state;

    private WheelState _lastState;

    private Vector2 _dragStartPos;
    private Quaternion _lastRotation;

    private float _xDistance;
    private float _requiredDistance;
    private float _lastRotationDegrees;
    /// <summary>
    /// Pointer angle in degrees (0 to 360) captured by onDragStart. onDrag measures the drag
    /// against it.
    /// </summary>
    private float _startAngleDegrees;
    /// <summary>
    /// Sampled by onFixedUpdate while dragging, set by spin's tween, and then set again on each
    /// spinUpdate call during the slowdown.
    /// </summary>
    private float _wheelAngularVelocity;

    /// <summary>
    /// Slice chosen by spin before the wheel moves. slowSpin, finishSpin and showReward all read
    /// it.
    /// </summary>
    private int _rewardIndex;
    /// <summary>
    /// -1 or 1. It sets the sign of every rotation step during a spin and of the bounce in
    /// finishSpin.
    /// </summary>
    private int _velocityDirection;

    /// <summary>
    /// slowSpin sets both values, and spinUpdate counts _remainingDegrees down toward zero. Their
    /// ratio drives the slowdown.
    /// </summary>
    private float _remainingDegrees;
    private float _totalRotationNeeded;

    private bool _subscribedToEvents;
    private bool _animating;
    private bool _spinning;

    private bool _poweredUp;

    private bool _soundHold;

    private bool _premiumUnlocked;

    /// <summary>
    /// Collapses every part without tweens, so the first show animates from zero. The spin button
    /// stays hidden until init's one-second delay ends.
    /// </summary>
    private void Awake() {
        instaHide();
        _spinButton.SetActive(false);
    }

    private void OnDestroy() {
        subscribeToEvents(false);
    }

    /// <summary>
    /// The early return makes repeated calls harmless, so the handler is never added twice or
    /// removed when it was never added.
    /// </summary>
    private void subscribeToEvents(bool subscribe) {
        if (_subscribedToEvents == subscribe) {
            return;
        }
        _subscribedToEvents = subscribe;

        if (subscribe) {
            _spinMultiplier.MultiplierChangedEvent += onMultiplierChanged;
        } else {
            _spinMultiplier.MultiplierChangedEvent -= onMultiplierChanged;
        }
    }

    private void onMultiplierChanged(int multiplier) {
        if (_state != WheelState.NORMAL) return;
    }

    /// <summary>
    /// The event is raised after hide starts. When hide has nothing to animate, it runs startState
    /// at once, so the new wheel is already set up by the time listeners hear of it.
    /// </summary>
    public void switchState(WheelState newState) {
        _lastState = _state;
        _state = newState;
        hide(() => startState());

        if(StateChangedEvent != null) {
            StateChangedEvent(_lastState, _state);
        }
    }

    private void startState() {
        // Contexts are indexed by state minus one because NONE (0) has none: NORMAL uses entry 0
        // and TICKETS_AND_COINS_1 uses entry 7. Calling this with NONE would index -1, which is
        // out of range.
        _wheelContext = com.absolute.system.MainGame.instance.settingsContext.dailySpinWheelContexts[(int)_state - 1];
        initSlices();
        switch(_state) {
            case WheelState.NORMAL: // normal wheel
                show();
                break;
            case WheelState.TICKETS:
            case WheelState.COINS:
            case WheelState.TICKETS_AND_COINS:
            case WheelState.BLENDED:
            case WheelState.TICKETS_1:
            case WheelState.COINS_1:
            case WheelState.TICKETS_AND_COINS_1:
                // The power-up runs only once every slice has finished scaling in.
                show(() => powerUp());
                break;
        }
    }
    
    /// <summary>
    /// Turns the pointer into a local point in _dragReferenceRect, then measures the vector from
    /// that point toward the origin against the right axis. Vector2.Angle is unsigned (0 to 180),
    /// so the sign of the cross product's z chooses the side. For a point at (0, -10) the vector is
    /// (0, 10), the angle is 90, and z is -10, which gives 360 - 90 = 270. The % 360 keeps 0 from
    /// becoming 360.
    /// </summary>
    public void onDragStart() {
        if (!interactable) return;
        // In powered mode the wheel cannot be dragged until the premium spin is unlocked.
        if (_poweredUp && !_premiumUnlocked) return;

        _dragStartPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_dragReferenceRect, _dragStartPos, _spinPopup.canvasCamera, out _dragStartPos);

        float angle = Vector2.Angle(Vector2.zero - _dragStartPos, Vector2.right);
        _startAngleDegrees = Mathf.Sign(Vector3.Cross(Vector2.zero - _dragStartPos, Vector2.right).z) < 0 ?
            (360 - angle) % 360 :
            angle;

        _dragUpdateComponent.enabled = true;
    }

    /// <summary>
    /// Saves the current angle so the next drag continues from where the wheel was dropped. A fling
    /// slower than MIN_ANGULAR_VELOCITY starts no spin. A faster one keeps its sign and has its
    /// speed clamped: a sampled -22 gives direction -1 and speed 15.
    /// </summary>
    public void onDragEnd() {
        if (!interactable) return;
        if (_poweredUp && !_premiumUnlocked) return;

        _lastRotationDegrees = _wheelRect.localEulerAngles.z;
        _dragUpdateComponent.enabled = false;
        if(Mathf.Abs(_wheelAngularVelocity) >= MIN_ANGULAR_VELOCITY) {
            _velocityDirection = _wheelAngularVelocity < 0 ? -1 : 1;
            _wheelAngularVelocity = Mathf.Clamp(Mathf.Abs(_wheelAngularVelocity), MIN_ANGULAR_VELOCITY, MAX_ANGULAR_VELOCITY);
            spin();
        }
    }

    public void onDrag() {
        if (!interactable) return;
        if (_poweredUp && !_premiumUnlocked) return;

        Vector2 v = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_dragReferenceRect, v, _spinPopup.canvasCamera, out v);
        float angle = Vector2.Angle(Vector2.zero - v, Vector2.right);
        angle = Mathf.Sign(Vector3.Cross(Vector2.zero - v, Vector2.right).z) < 0 ?
            (360 - angle) % 360 :
            angle;
        // The wheel follows the pointer by taking the pointer's turn since the drag began away
        // from the saved wheel angle. With a saved angle of 30, a start of 90 and a pointer now at
        // 100, the wheel goes to 30 - 10 = 20.
        float rotationAngle = (_lastRotationDegrees - (angle - _startAngleDegrees));
        _wheelRect.localEulerAngles = new Vector3(0, 0, rotationAngle);
    }

    /// <summary>
    /// Finds the rotation since the previous call as a quaternion difference. ToAngleAxis always
    /// returns a positive angle in degrees, so the signed result comes from the z of the axis
    /// scaled by that angle. The angle is turned into radians and divided by Time.deltaTime. This
    /// stops during spins because interactable is false while _spinning is set.
    /// </summary>
    public void onFixedUpdate() {
        if (!interactable) return;

        Quaternion deltaRotation = _wheelRect.rotation * Quaternion.Inverse(_lastRotation);
        _lastRotation = _wheelRect.rotation;
        float angle;
        Vector3 axis;
        deltaRotation.ToAngleAxis(out angle, out axis);
        angle = angle * Mathf.Deg2Rad;
        _wheelAngularVelocity = (axis * angle * (1.0f / Time.deltaTime)).z;
    }

    /// <summary>
    /// Throttles the tick sound: after each SCROLL, more ticks are blocked for min(timeOut, 0.33)
    /// seconds. At velocity 10, timeOut is (15 - 10) / (2 + 30) ≈ 0.16 s. At 0.4 it is about 0.49
    /// s, capped at 0.33, so a slowing wheel ticks less often. Ticks stop while fewer than 22.5
    /// degrees are left.
    /// </summary>
    public void spinUpdate() {
        if(!_soundHold) {
            if(_remainingDegrees <= 0 || _remainingDegrees >= DEGREES_PER_SLICE) {
                _soundHold = true;
                float timeOut = (MAX_ANGULAR_VELOCITY - _wheelAngularVelocity) / ((_wheelAngularVelocity * 0.2f) + 30);
                SoundManager.instance.playSound(SoundManager.Sound.SCROLL);
                Utils.leanSetTimeout(Mathf.Min(timeOut, 0.33f), () => {
                    _soundHold = false;
                }, gameObject);
            }
        }
        // Before slowSpin runs, _remainingDegrees is zero or below, so this block is skipped and
        // the velocity tweened by spin drives the wheel.
        if (_remainingDegrees > 0) {
            // The ratio falls from 1 to 0. Below 0.5 it is reshaped to 2m - 2m², which still meets
            // the linear part at 0.5. For a total of 500 and 125 left, m = 0.25 becomes 0.375 and
            // the speed is 3.75. The 0.4 floor keeps the count reaching zero.
            float velocityMultiplier = _remainingDegrees / _totalRotationNeeded;
            if (velocityMultiplier < 0.5f) {
                velocityMultiplier = (2 - (velocityMultiplier / 0.5f)) * velocityMultiplier;
            }
            _wheelAngularVelocity = Mathf.Max(MIN_ANGULAR_VELOCITY * velocityMultiplier, 0.4f);
            _remainingDegrees -= Mathf.Abs(_wheelAngularVelocity);
            // When the count reaches zero or below, the negative remainder becomes the velocity,
            // and finishSpin turns off _spinUpdateComponent so no more updates run.
            if (_remainingDegrees <= 0) {
                _wheelAngularVelocity = _remainingDegrees;
                _wheelRect.transform.localEulerAngles += new Vector3(0, 0, _wheelAngularVelocity * -_velocityDirection);
                finishSpin();
            }
        }
        _wheelRect.transform.localEulerAngles += new Vector3(0, 0, _wheelAngularVelocity * _velocityDirection);
    }

    /// <summary>
    /// Lets drags and the spin button reach spin in powered mode. It also swaps the price label for
    /// the spin text and brings the greyed button back to full colour.
    /// </summary>
    public void premiumUnlock() {
        _premiumUnlocked = true;

        _premiumSpinTextContainer.SetActive(false);
        _spinText.SetActive(true);
        _spinImage.color = Color.white;

        SoundManager.instance.playSound(SoundManager.Sound.GAIN_AVATAR);
        LeanTween.scale(_spinText, Vector3.one, 2).setEase(LeanTweenType.easeOutElastic).setDelay(1);
    }

    /// <summary>
    /// While the premium spin is locked, a click starts a purchase. On success it credits the spin
    /// tokens from the bought context, saves, and unlocks. Otherwise it spins with the click
    /// settings: direction -1 at full speed.
    /// </summary>
    public void onSpinClick() {
        if (_poweredUp && !_premiumUnlocked) {
            IAPManager.instance.initiatePurchase(currentSpinIAPContext, (context) => {
                com.absolute.data.UserInfo.instance.SpinTokens += context.getTotalAmountByType(CurrencyContext.CurrencyType.SPIN_TOKENS);
                com.absolute.data.UserInfo.instance.save();
                premiumUnlock();
            });
        } else {
            spin(true);
        }
    }

    /// <summary>
    /// Does nothing, and does not call onComplete, when the wheel is already showing or animating.
    /// The slices fan out to -i * 22.5 degrees and scale in with a stagger. The last slice's scale
    /// completion runs onComplete, then after 0.5 s it clears _spinning and _animating, which makes
    /// the wheel interactable.
    /// </summary>
    private void show(System.Action onComplete = null) {
        if (_showing || _animating) return;
        _animating = true;
        _showing = true;
        LeanTween.scale(_glassContainer, Vector3.one, 0.5f).setEase(LeanTweenType.easeOutQuad).setDelay(0.35f);
        LeanTween.scaleY(_sliceGlow, 1, 0.15f).setEase(LeanTweenType.easeOutQuad).setOnStart(() => {
            _sliceGlow.SetActive(true);
        }).setDelay(0.6f);
        for (int i = 0; i < _items.Count; i++) {
            // The loop variable is shared across iterations, so each closure gets its own copy of
            // the index.
            int iter = i;
            System.Action onCompleteAction = null;
            if (i == _items.Count - 1) {
                onCompleteAction = () => {
                    if (onComplete != null) {
                        onComplete();
                    }
                    SoundManager.instance.playSound(SoundManager.Sound.POP);
                    Utils.leanSetTimeout(0.5f, () => {
                        _spinning = false;
                        _animating = false;
                        if (!_poweredUp) {
                            spinMultiplier.cancelButton.SetActive(true);
                            LeanTween.scale(_spinMultiplier.cancelButton, Vector3.one, 0.5f);
                        }
                    }, gameObject);
                    // A NORMAL wheel shows each slice's content when that slice finishes rotating.
                    // Other states show all the content at once after the last slice arrives.
                    if (_state != WheelState.NORMAL) {
                        for (int j = 0; j < _items.Count; j++) {
                            _items[j].showContent(true, false);
                        }
                    }
                };
            }
            LeanTween.rotateAroundLocal(_items[i].gameObject, Vector3.forward, -(i * DEGREES_PER_SLICE), 0.5f)
                .setDelay(i * 0.015f).setEase(LeanTweenType.easeOutQuad).setOnComplete(() => {
                    if (_state == WheelState.NORMAL) {
                        _items[iter].showContent(true, false);
                    }
                });
            LeanTween.scale(_items[i].gameObject, Vector3.one, 1).setDelay(i * 0.03f).setEase(LeanTweenType.easeOutElastic).setOnComplete(onCompleteAction)
                .setOnStart(() => {
                    if(iter % 2 == 0) {
                        SoundManager.instance.playSound(SoundManager.Sound.WOOSH);
                    }
                });
        }
    }

    /// <summary>
    /// When there is nothing to hide or an animation is running, onComplete runs at once with no
    /// animation. Otherwise it undoes show, and the last slice's completion clears _animating
    /// before calling onComplete.
    /// </summary>
    private void hide(System.Action onComplete = null) {
        if (!_showing || _animating) {
            if (onComplete != null) {
                onComplete();
            }
            return;
        }
        _animating = true;
        _showing = false;
        if (!_poweredUp) {
            _spinMultiplier.hideMeter();
        }
        if (_currentMascot != null) {
            LeanTween.scale(_currentMascot, Vector3.zero, 0.25f).setEase(LeanTweenType.easeInBack);
        }
        LeanTween.scale(_glassContainer, Vector3.zero, 0.5f).setEase(LeanTweenType.easeInQuad).setOnComplete(() =>
        {
            _rainbowGlow.SetActive(false);
        }).setDelay(0.5f);
        if (_poweredUp) {
            LeanTween.scale(_spinButton, Vector3.zero, 0.5f).setEase(LeanTweenType.easeInBack).setDelay(1);
            LeanTween.scale(_backAura, Vector3.zero, 0.5f).setEase(LeanTweenType.easeInQuad).setDelay(0.5f);
        }
        LeanTween.scaleY(_sliceGlow, 0, 0.25f).setDelay(0.5f).setOnComplete(() =>
        {
            _sliceGlow.SetActive(false);
            _sliceWinPlosion.SetActive(false);
        });
        for (int i = 0; i < _items.Count; i++) {
            System.Action onCompleteBeforeAction = null;
            int iter = i;
            if (i == _items.Count - 1) {
                onCompleteBeforeAction = () =>
                {
                    _animating = false;
                    for (int j = 0; j < _items.Count; j++) {
                        // rotateAroundLocal in show adds to the current rotation, so resetting to
                        // zero keeps each slice landing at -i * 22.5 on the next show instead of
                        // drifting.
                        _items[j].transform.localEulerAngles = Vector3.zero;
                    }
                    if (onComplete != null) {
                        onComplete();
                    }
                };
            }
            LeanTween.scale(_items[i].gameObject, Vector3.zero, 0.75f).setDelay(i * 0.03f).setOnStart(() =>
            {
                _items[iter].showContent(false, false);
            }).setEase(LeanTweenType.easeInElastic).setOnComplete(() =>
            {
                if(iter % 2 == 0){
                    SoundManager.instance.playSound(SoundManager.Sound.WOOSH);
                }
                if (onCompleteBeforeAction != null) {
                    onCompleteBeforeAction();
                }
            });
        }
    }

    /// <summary>
    /// Nothing here ever clears _poweredUp, so the gating in hide, spin and drag stays in powered
    /// mode for the life of the component. Slices that are not jackpots get the sparkle material.
    /// If a premium spin is already available it unlocks at once; if not, the button goes grey and
    /// shows a price such as "for $1.99", formatted with two decimals and group separators.
    /// </summary>
    private void powerUp() {
        _poweredUp = true;
        _spinMultiplier.cancelButton.SetActive(true);
        LeanTween.scale(_spinMultiplier.cancelButton, Vector3.one, 0.5f).setDelay(1);
        _powerUpPlosion.SetActive(true);
        _rainbowGlow.SetActive(true);
        _backAura.SetActive(true);
        SoundManager.instance.playSound(SoundManager.Sound.POWERUP_READY);
        LeanTween.scale(_premiumSpinTitle, Vector3.one, 0.5f);
        LeanTween.scale(_premiumSpinArrow, Vector3.one * 1.3f, 0.5f);
        for (int i = 0; i < _items.Count; i++) {
            if(!_items[i].sliceContext.isJackpotSlice)
                _items[i].image.material = _sparkleMaterial;
        }

        if (com.absolute.data.UserInfo.instance.premiumSpinAvailable) {
            premiumUnlock();
        } else {
            _premiumSpinText.text = string.Format("SPIN\n<size=-30>for ${0}</size>", currentSpinIAPContext.cost.ToString("n2"));
            _premiumSpinTextContainer.SetActive(true);
            _spinImage.color = Color.grey;
        }
        LeanTween.scale(_premiumSpinTextContainer, Vector3.one, 2).setEase(LeanTweenType.easeOutElastic);
    }

    /// <summary>
    /// Sets the same end state as a finished hide, but without tweens. The slice glow is flattened
    /// on y to match the scaleY that show uses to grow it, and the materials are cleared to remove
    /// any sparkle.
    /// </summary>
    private void instaHide() {
        _animating = false;
        _showing = false;
        _glassContainer.transform.localScale = Vector3.zero;
        _sliceGlow.transform.localScale = new Vector3(1, 0, 1);
        _sliceGlow.SetActive(false);
        _rainbowGlow.SetActive(false);
        _backAura.SetActive(false);
        _spinText.SetActive(false);
        _premiumSpinTextContainer.SetActive(false);
        _spinText.transform.localScale = Vector3.zero;
        _premiumSpinTextContainer.transform.localScale = Vector3.zero;
        for (int i = 0; i < _items.Count; i++) {
            _items[i].transform.localEulerAngles = Vector3.zero;
            _items[i].transform.localScale = Vector3.zero;
            _items[i].image.material = null;
            _items[i].showContent(false, true);
        }
    }

    /// <summary>
    /// After one second it picks a state: powerWheelState when a premium spin is available,
    /// otherwise the multiplier is set up and NORMAL is used. The team mascot appears only on a
    /// NORMAL wheel when a team is set: ABRADOODLE gets _abraMascot and any other team gets
    /// _hoopsMascot. An x scale of -1 mirrors it.
    /// </summary>
    public void init() {
        subscribeToEvents(true);

        BingoBackground.instance.setBackground(_backgroundImage);
        BingoBackground.instance.show(true);

        Curtain.instance.openCurtain();

        Utils.leanSetTimeout(1, () => {
            _spinButton.SetActive(true);
            if (com.absolute.data.UserInfo.instance.premiumSpinAvailable) {
                switchState(powerWheelState);
            } else {
                _spinMultiplier.init();
                switchState(WheelState.NORMAL);
            }
            com.absolute.data.UserInfo.Team team = com.absolute.data.UserInfo.instance.Collections.Team;
            if (team != com.absolute.data.UserInfo.Team.NONE && _state == WheelState.NORMAL) {
                _currentMascot = com.absolute.data.UserInfo.instance.Collections.Team == com.absolute.data.UserInfo.Team.ABRADOODLE ? _abraMascot : _hoopsMascot;
                _currentMascot.SetActive(true);
                LeanTween.scale(_currentMascot, new Vector3(-1, 1, 1), 1).setEase(LeanTweenType.easeOutElastic);
            }
        }, gameObject);
    }
    
    private void showReward() {
        _sliceWinPlosion.SetActive(true);
        SoundManager.instance.playSound(SoundManager.Sound.FOUND);
        // The multiplier applies to rewards only on the NORMAL wheel.
        bool useMultiplier = _state == WheelState.NORMAL;
        Utils.leanSetTimeout(1.5f, () => {
            _rewardPanel.init(_wheelContext.slices[_rewardIndex], useMultiplier);
        }, gameObject);
    }

    /// <summary>
    /// Does nothing while animating or already spinning. In powered mode it uses one spin token
    /// when any are left, so the count never goes below zero. Otherwise it records the multiplier
    /// index and the spin time. Setting _spinning also stops onFixedUpdate from overwriting the
    /// velocity.
    /// </summary>
    private void spin(bool wasClick = false) {
        if (_animating || _spinning) return;
        if(_poweredUp && com.absolute.data.UserInfo.instance.SpinTokens > 0) {
            com.absolute.data.UserInfo.instance.SpinTokens--;
            com.absolute.data.UserInfo.instance.save();
        }
        if (!_poweredUp) {
            com.absolute.data.UserInfo.instance.Collections.DailySpinMultiplierIndex = spinMultiplier.currentMultiplierIndex;
            com.absolute.data.UserInfo.instance.Collections.LastBonusLoginDate = DateTime.Now;
            com.absolute.data.UserInfo.instance.save(false);
        }
        LeanTween.alphaCanvas(_pulseCanvasGroup, 0.5f, 0.5f);
        _spinning = true;
        LeanTween.cancel(_spinMultiplier.cancelButton);
        _spinMultiplier.cancelButton.SetActive(false);
        _spinMultiplier.cancelButton.transform.localScale = Vector3.zero;
        LeanTween.scale(_spinText, Vector3.zero, 0.25f).setEase(LeanTweenType.easeOutQuint).setOnComplete(() => _spinText.SetActive(false));
        if (_poweredUp) {
            LeanTween.scale(_premiumSpinTitle, Vector3.zero, 0.5f);
            LeanTween.scale(_mainTransform, Vector3.one * 1.3f, 3).setEase(LeanTweenType.linear);
            LeanTween.alpha(_wheelGlow, 1, 0.5f);
        }
        // The prize is chosen here, before the wheel moves. The motion that follows only brings
        // that slice into place.
        _rewardIndex = Utils.weightedRandom(_wheelContext.sliceWeights);

        // A drag spin keeps the direction and clamped speed from onDragEnd. A click uses a fixed
        // direction and the top speed.
        if (wasClick) {
            _velocityDirection = -1;
            _wheelAngularVelocity = MAX_ANGULAR_VELOCITY;
        }

        _spinUpdateComponent.enabled = true;

        float fromVelocity = _wheelAngularVelocity;
        SoundManager.instance.playSound(SoundManager.Sound.SPIN);
        // Brings the speed down to MIN_ANGULAR_VELOCITY over 1.5 s, then hands over to slowSpin
        // for the slowdown to the chosen slice.
        LeanTween.value(gameObject, fromVelocity, MIN_ANGULAR_VELOCITY, 1.5f)
            .setOnUpdate((float value) => {
                _wheelAngularVelocity = value;
            })
            .setOnComplete(slowSpin);
    }

    /// <summary>
    /// Works out how far the wheel must still turn for slice _rewardIndex to land, adding one full
    /// turn. For direction -1, a start of 30 and index 4 (90 degrees), the delta 60 becomes -(360 -
    /// 60) = -300, and the total is |-300 - 360| = 660 degrees.
    /// </summary>
    private void slowSpin() {
        float startingAngle = Mathf.Abs(Utils.unwrapAngle(_wheelRect.localEulerAngles.z));
        float endingAngle = (_rewardIndex) * DEGREES_PER_SLICE;
        float deltaAngle = (endingAngle - startingAngle) * -_velocityDirection;

		if (deltaAngle > 0 && _velocityDirection == -1)
		{
			deltaAngle = -(360 - deltaAngle);
		}

		// For direction 1 the delta becomes end minus start, wrapped into 0 to 360. A start of 120
		// and an end of 90 give -30, then 330, so the total is 690.
		if(_velocityDirection == 1)
		{
			deltaAngle *= -1;
			if (deltaAngle < 0)
			{
				deltaAngle = 360 + deltaAngle;
			}
		}

		_totalRotationNeeded = Mathf.Abs(deltaAngle + (_velocityDirection * 360));
		// Starting the remainder at the total makes spinUpdate's speed ratio begin at 1.
		_remainingDegrees = Mathf.Abs(_totalRotationNeeded);

		LeanTween.alphaCanvas (_pulseCanvasGroup, 0, 5).setEase(LeanTweenType.easeOutQuad);
	}

	/// <summary>
	/// Plays a 2.5-degree overshoot and an elastic return, then highlights the winning slice. It
	/// saves the resting angle so the next drag starts from it, and shows the reward. Powered
	/// states also keep the glow pulsing.
	/// </summary>
	private void finishSpin()
	{
		_spinUpdateComponent.enabled = false;
		SoundManager.instance.playSound (SoundManager.Sound.SCROLL);
		LeanTween.rotateAroundLocal (_wheelRect, Vector3.forward, _velocityDirection * 2.5f, 0.25f).setEase(LeanTweenType.easeOutQuad).setOnComplete(() =>
        {
            SoundManager.instance.playSound(SoundManager.Sound.UNLOCK);
            _items[_rewardIndex].image.color = Color.white;
            LeanTween.rotateAroundLocal (_wheelRect, Vector3.forward, _velocityDirection * -2.5f, 1).setEase(LeanTweenType.easeOutElastic)
                .setOnComplete(() => {
                    if (_state != WheelState.NORMAL) {
                        LeanTween.alpha(_wheelGlow, 0.5f, 0.25f).setEase(LeanTweenType.easeInOutQuad).setLoopPingPong();
                    }
                    _lastRotationDegrees = _wheelRect.localEulerAngles.z;
                    LeanTween.scale(_mainTransform, Vector3.one, 3).setEase(LeanTweenType.linear).setDelay(1.5f);
                    showReward();
                });
        });
	}

    /// <summary>
    /// Pairs item i with slice i, so the context must hold at least as many slices as there are
    /// items.
    /// </summary>
    private void initSlices() {
        for (int i = 0; i < _items.Count; i++) {
            _items[i].init(_wheelContext.slices[i]);
        }
    }

    /// <summary>
    /// Unity's overloaded == treats a destroyed object as null, which makes this return after
    /// destruction. _animating is set after hide so the wheel stays non-interactive while the popup
    /// closes. If hide skips its animation, close runs at once.
    /// </summary>
    public void hideAndClose() {
        if(gameObject == null) {
            return;
        }
        if (_spinMultiplier != null && _spinMultiplier.cancelButton != null) {
            LeanTween.cancel(_spinMultiplier.cancelButton);
            _spinMultiplier.cancelButton.SetActive(false);
            _spinMultiplier.cancelButton.transform.localScale = Vector3.zero;
        }
        LeanTween.scale(_premiumSpinTitle, Vector3.zero, 0.5f).setEase(LeanTweenType.easeInBack);
        LeanTween.scale(_spinButton, Vector3.zero, 0.5f).setEase(LeanTweenType.easeInBack).setDelay(1);
        Curtain.instance.closeCurtain();
        hide(() => {
            _animating = true;
            _spinPopup.close();
        });
    }
}
