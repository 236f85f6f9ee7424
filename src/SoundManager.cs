/*
 * Plays effect and voice clips through one AudioSource and background music through a second one,
 * reached through a static instance set in Awake. Start applies the saved music mute and volume,
 * then subscribes to settings changes and game state changes; OnDestroy unsubscribes. Effects are
 * found by casting a Sound value to an index into the serialized clip list, so the inspector list
 * order must follow the enum order. Music starts with a one-second fade in from silence and stops
 * after a one-second fade out: entering the main lobby starts the lobby clip, and entering the
 * waiting room fades it out.
 */
using UnityEngine;
using System.Collections.Generic;
using com.absolute.system;

public class SoundManager : MonoBehaviour {

  /// <summary>
  /// Each value's position is its index into sounds (ACHIEVEMENT is 0, AWARD is 1), so inserting or
  /// reordering members shifts every later clip unless the list is reordered to match.
  /// </summary>
  public enum Sound {
    ACHIEVEMENT,
    AWARD,

    LATE_BINGO,
    NORMAL_BINGO,

    BONUS,

    CHEER,
    CHEER_2,
    
    CHEST,

    CLICK,
    CLICK3,

    COIN,
    COIN_GAIN,

    COLLECT,

    DAUB,
    DAUB_COIN,
    DAUB_STAMP,

    DISAPPOINT,
    ERROR,

    GAIN_AVATAR,

    GAIN_SOMETHING,

    LEVEL_UP,

    POP,

    POSITIVE,

    POWERUP_CHEST,
    POWERUP_COIN,
    POWERUP_FREE_DAUB,
    POWERUP_INSTAWIN,
    POWERUP_READY,
    POWERUP_STAMP,

    SUCCESS_1,
    SUCCESS_2,
    SUCCESS_3,

    SUDDEN_DEATH,

    SUPER_LEVEL,

    STAMP_GAIN,
    TWINKLE,

    XP_GAIN,

    // Countdown
    COUNT_0,
    COUNT_1,
    COUNT_2,
    COUNT_3,
    COUNT_4,
    COUNT_5,
    COUNT_6,
    COUNT_7,
    COUNT_8,
    COUNT_9,
    COUNT_10,
    COUNT_11,
    COUNT_12,
    COUNT_13,
    COUNT_14,
    COUNT_15,

    // Fireworks
    FIREWORK_CRACKLE_1,
    FIREWORK_CRACKLE_2,
    FIREWORK_CRACKLE_3,
    FIREWORK_EXPLODE_1,
    FIREWORK_EXPLODE_2,
    FIREWORK_EXPLODE_3,
    FIREWORK_EXPLODE_4,
    FIREWORK_SHOOT_1,
    FIREWORK_SHOOT_2,
    FIREWORK_SHOOT_3,
    FIREWORK_SHOOT_4,

    // Revamped
    DAUB_XP,
    DAUB_TICKET,

    POWERUP_TICKET,

    STAMP_RESULTS,

    WOOSH,
    CLICK2,
    UNLOCK,
    LOCK,

    TICKET,

    BOOK_OPEN,
    BOOK_CLOSE,

    FOUND,

    SPIN,
    RISE,
    COUNT,
    POSITIVE_HIT,

    SCROLL,
    WOOSH_REVERSE,

    DAUB_STAMP_EPIC,

    CHEST_EPIC,
    POWERUP_CHEST_EPIC,

    BOUNCE,

    BET_LEVEL_1,
    BET_LEVEL_2,
    BET_LEVEL_3,
    BET_LEVEL_4
  }

  private static SoundManager _instance;
  [SerializeField] private AudioSource _audioSource;
  
  [SerializeField] private AudioSource musicSource;
  [SerializeField] private AudioClip lobbyMusic;

  [SerializeField] private List<AudioClip> sounds = new List<AudioClip> ();

  public static SoundManager instance {
    get {
      return _instance;
    }
  }

  public AudioSource audioSource {
    get { return _audioSource; }
  }

  /// <summary>
  /// Keeps repeated subscribe or unsubscribe calls from attaching or detaching the handlers twice.
  /// </summary>
  bool _subscribedToEvents = false;

  /// <summary>
  /// The flag changes even when playerSettingsContext is null, so if the context was null at Start,
  /// no later call attaches the handlers.
  /// </summary>
  private void subscribeToEvents (bool subscribe) {
    if (_subscribedToEvents == subscribe) {
      return;
    }
    _subscribedToEvents = subscribe;
    if (subscribe == true) {
      if (MainGame.instance.playerSettingsContext != null) {
        MainGame.instance.playerSettingsContext.SettingsChangedEvent += onSettingsChanged;
        MainGame.instance.StateChangedEvent += onGameStateChanged;
      }
    } else {
      if (MainGame.instance.playerSettingsContext != null) {
        MainGame.instance.playerSettingsContext.SettingsChangedEvent -= onSettingsChanged;
        MainGame.instance.StateChangedEvent -= onGameStateChanged;
      }
    }
  }

  /// <summary>
  /// Any other state leaves the music as it is.
  /// </summary>
  private void onGameStateChanged(MainGame.GameState oldState, MainGame.GameState newState) {
    switch (newState) {
      case MainGame.GameState.MAIN_LOBBY:
        playMusic(lobbyMusic);
        break;
      case MainGame.GameState.WAITING_ROOM:
        stopMusic();
        break;
    }
  }

  private void onSettingsChanged() {
    if (musicSource != null) {
      musicSource.mute = MainGame.instance.playerSettingsContext.musicMuted;
      musicSource.volume = MainGame.instance.playerSettingsContext.musicVolume;
    }
  }

  void Awake () {
    _instance = this;
  }
  
  // Use this for initialization
  void Start () {
    // Settings are applied before subscribing so the music source starts with the saved values
    // even though no settings event has fired yet.
    onSettingsChanged();
    subscribeToEvents(true);
  }
  
  private void OnDestroy () {
    subscribeToEvents(false);
  }

  /// <summary>
  /// Returns without sound when effects are off or the slot holds no clip; the list needs an entry
  /// at the enum value's index, or the List indexer throws.
  /// </summary>
  public void playSound (Sound soundToPlay) {
    if (MainGame.instance.playerSettingsContext.sfx == false) {
      return;
    }
    AudioClip clip = sounds [(int) soundToPlay];
    if (clip == null) {
      return;
    }
    if (_audioSource != null) {
      _audioSource.PlayOneShot (clip);
    }
  }

  /// <summary>
  /// Pitch is set on the shared source and is not reset, so later playSound calls also play at this
  /// pitch until another call here changes it.
  /// </summary>
  public void playSoundAdvanced (Sound soundToPlay, float vol, float pitch = 1f) {
    if (MainGame.instance.playerSettingsContext.sfx == false) {
      return;
    }
    AudioClip clip = sounds [(int) soundToPlay];
    if (clip == null) {
      return;
    }
    if (_audioSource != null) {
      _audioSource.pitch = pitch;
      // PlayOneShot scales the requested volume by the source volume, e.g. vol 0.5 with source
      // volume 0.8 plays at 0.4.
      _audioSource.PlayOneShot (clip, vol);
    }
  }

  public void playVoice (LocationSoundContext locationSound, LocationSoundContext.Voice voiceToPlay, bool playAlternate = false) {
    if (MainGame.instance.playerSettingsContext.voice == false || locationSound == null) {
      return;
    }
    // The voice index selects an entry in locationSound.voices; playAlternate picks that entry's
    // alternateSound instead of sound.
    AudioClip clip = playAlternate ? locationSound.voices [(int) voiceToPlay].alternateSound : locationSound.voices [(int) voiceToPlay].sound;
    if (clip == null) {
      return;
    }
    if (_audioSource != null) {
      _audioSource.PlayOneShot (clip);
    }
  }

  public void playMusic (LocationSoundContext locationSound) {
    if (locationSound != null && locationSound.backgroundMusic != null) {
      playMusic(locationSound.backgroundMusic);
    }
  }

  public void playMusic(AudioClip clip) {
    if (clip == null) {
      return;
    }
    // Asking for the clip already playing does nothing, so returning to the lobby does not restart
    // or refade the music.
    if (musicSource != null && clip == musicSource.clip && musicSource.isPlaying) {
      return;
    }
    if (musicSource != null) {
      musicSource.clip = clip;
      musicSource.Play ();
      // The fade always starts from 0, whatever the volume was, and rises to the saved musicVolume
      // over one second.
      LeanTween.ValueTo (gameObject, 0f, MainGame.instance.playerSettingsContext.musicVolume, 1f, 0f).setOnUpdate ((float value) => {
        musicSource.volume = value;
      });
    }
  }

  /// <summary>
  /// Fades from the current volume to 0 over one second, then stops; the volume stays at 0 until
  /// the next playMusic or settings change.
  /// </summary>
  public void stopMusic() {
    LeanTween.ValueTo(gameObject, musicSource.volume, 0f, 1f, 0f).setOnUpdate((float value) => {
      musicSource.volume = value;
    }).setOnComplete(()=>{
      musicSource.Stop();
    });
    
  }

  /// <summary>
  /// Only the effect and voice source changes; music volume comes from settings. Input is clamped,
  /// so 1.4 becomes 1 and -0.2 becomes 0.
  /// </summary>
  public void setVolume(float volume) {
    if (_audioSource != null) {
      _audioSource.volume = Mathf.Clamp01(volume);
    }
  }
}
