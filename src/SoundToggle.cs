/*
 * A settings switch that flips either the effects setting or the voice setting and animates on/off
 * labels and a sliding knob to match. OnEnable calls bindUI, which passes the stored setting so
 * the visuals show it, and only then marks the toggle initialized; later clicks invert the state.
 * Until the onToggle slide completes, further clicks are ignored. The isSfx and isVoice flags
 * choose which setting bindUI reads, while onClick always drives effects and onVoiceClick always
 * drives voice.
 */
using UnityEngine;
using UnityEngine.UI;
using com.absolute.system;

public class SoundToggle : MonoBehaviour {

  [SerializeField]
  GameObject audioBars;
  [SerializeField]
  GameObject onText;
  [SerializeField]
  GameObject offText;
  [SerializeField]
  GameObject onToggle;
  [SerializeField]
  GameObject offToggle;

  bool _soundEnabled = false;
  bool _animating = false;
  /// <summary>
  /// Before the first OnEnable finishes, the guard is skipped, so the first bindUI always runs a
  /// full update. After that this stays true, so on re-enable a stored value equal to _soundEnabled
  /// redraws nothing.
  /// </summary>
  bool _initialized = false;

  [SerializeField] bool isVoice = false;
  [SerializeField] bool isSfx = false;

  private void OnEnable () {
    bindUI ();
    _initialized = true;
  }

  public void onClick () {
    toggleSound ();
  }

  public void onVoiceClick () {
    toggleVoice ();
  }

  void toggleSound (bool? enable = null) {
    if (_initialized == true) {
      // && binds tighter than ||, so this returns when a requested value already matches, or
      // whenever an animation is running.
      if (enable != null && _soundEnabled == enable.Value || _animating == true) {
        return;
      }
    }
    // Only the completion of the onToggle move clears this, so a new click is accepted only after
    // that move ends and only when onToggle is assigned.
    _animating = true;
    _soundEnabled = enable != null ? enable.Value : !_soundEnabled;
    MainGame.instance.playerSettingsContext.sfx = _soundEnabled;
    if (audioBars != null) {
      audioBars.SetActive (_soundEnabled);
    }
    if (onText != null) {
      LeanTween.FadeTo (onText, _soundEnabled ? 1f : 0f, 0.1f, 0f, isRecttransform: true);
    }
    if (offText != null) {
      LeanTween.FadeTo (offText, _soundEnabled ? 0f : 1f, 0.1f, 0f, isRecttransform: true);
    }
    if (onToggle != null) {
      LeanTween.FadeTo (onToggle, _soundEnabled ? 1f : 0f, 0.25f, 0f, isRecttransform: true);
      // Both knobs slide to +66 when on and -66 when off over 0.5 s, while the text fades take 0.1
      // s and the knob fades 0.25 s.
      LeanTween
        .MoveXToLocal (onToggle, _soundEnabled ? 66f : -66f, 0.5f)
        .setOnComplete (() => {
          _animating = false;
        });
    }
    if (offToggle != null) {
      LeanTween.FadeTo (offToggle, _soundEnabled ? 0f : 1f, 0.25f, 0f, isRecttransform: true);
      LeanTween
        .MoveXToLocal (offToggle, _soundEnabled ? 66f : -66f, 0.5f);
    }
    // The setting is written before this call, and playSound checks it, so turning effects off
    // plays no click and turning them on does.
    SoundManager.instance.playSound (SoundManager.Sound.CLICK2);
  }

  /// <summary>
  /// Same steps as toggleSound, but writes the voice setting; the click still depends on the
  /// effects setting.
  /// </summary>
  void toggleVoice(bool? enable = null) {
    if (_initialized == true) {
      if (enable != null && _soundEnabled == enable.Value || _animating == true) {
        return;
      }
    }
    _animating = true;
    _soundEnabled = enable != null ? enable.Value : !_soundEnabled;
    MainGame.instance.playerSettingsContext.voice = _soundEnabled;
    if (audioBars != null) {
      audioBars.SetActive (_soundEnabled);
    }
    if (onText != null) {
      LeanTween.FadeTo (onText, _soundEnabled ? 1f : 0f, 0.1f, 0f, isRecttransform: true);
    }
    if (offText != null) {
      LeanTween.FadeTo (offText, _soundEnabled ? 0f : 1f, 0.1f, 0f, isRecttransform: true);
    }
    if (onToggle != null) {
      LeanTween.FadeTo (onToggle, _soundEnabled ? 1f : 0f, 0.25f, 0f, isRecttransform: true);
      LeanTween
        .MoveXToLocal (onToggle, _soundEnabled ? 66f : -66f, 0.5f)
        .setOnComplete (() => {
          _animating = false;
        });
    }
    if (offToggle != null) {
      LeanTween.FadeTo (offToggle, _soundEnabled ? 0f : 1f, 0.25f, 0f, isRecttransform: true);
      LeanTween
        .MoveXToLocal (offToggle, _soundEnabled ? 66f : -66f, 0.5f);
    }
    SoundManager.instance.playSound (SoundManager.Sound.CLICK2);
  }

  /// <summary>
  /// Passing the stored value makes each toggle set that value instead of inverting it.
  /// </summary>
  public void bindUI () {
    if (isSfx) {
      toggleSound (MainGame.instance.playerSettingsContext.sfx);
    }
    if (isVoice) {
      toggleVoice(MainGame.instance.playerSettingsContext.voice);
    }
  }
}
