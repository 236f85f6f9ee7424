using UnityEngine;
using UnityEngine.UI;
using com.absolute.system;

/// <summary>
/// Connects a music volume slider and fill image to the player's stored music settings. OnEnable
/// loads the saved volume or the muted state into the UI. setVolume stores a new volume and clears
/// mute. toggleMute flips mute and shows either zero or the stored volume, leaving the stored
/// volume unchanged.
/// </summary>
public class MusicVolumeControl : MonoBehaviour 
{
	#region Bindings

	[SerializeField]
	private Slider volumeSlider;
	
	[SerializeField]
	private Image volumeLevelImage;
	
	#endregion
	
	#region Vars

	private bool _isMuted;
	
	/// <summary>
	/// True only inside toggleMute, while the slider is being set by code.
	/// </summary>
	private bool _ignoreVolume;
	
	#endregion

	#region Events

	private void OnEnable()
	{
		_isMuted = MainGame.instance.playerSettingsContext.musicMuted;
		if (!_isMuted)
		{
			// Going through setVolume also writes the stored volume back into the settings.
			setVolume(MainGame.instance.playerSettingsContext.musicVolume);
		}
		else
		{
			bindUI(0f);
		}
	}

	#endregion Events

	#region Utilities

	public void setVolume(float volume)
	{
		// Setting a slider's value raises its change event. While toggleMute updates the UI, this
		// return stops any setVolume call raised that way from unmuting and overwriting the stored
		// volume.
		if(_ignoreVolume)	return;

		// Choosing any volume, including 0, ends mute.
		_isMuted = false;
		MainGame.instance.playerSettingsContext.musicMuted = _isMuted;
		
		MainGame.instance.playerSettingsContext.musicVolume = volume;

		bindUI(volume);
	}

	private void bindUI(float volume)
	{
		// Both controls are optional; a missing one is skipped. While muted both show 0, whatever
		// volume is passed.
		if (volumeSlider != null){ volumeSlider.value = _isMuted ? 0 : volume;}
		if(volumeLevelImage != null){ volumeLevelImage.fillAmount = _isMuted ? 0f : volume;}
	}

	/// <summary>
	/// The stored volume is kept, so unmuting shows the earlier level again.
	/// </summary>
	public void toggleMute()
	{
		_isMuted = !_isMuted;
		MainGame.instance.playerSettingsContext.musicMuted = _isMuted;
		
		_ignoreVolume = true;
		bindUI(_isMuted ? 0f : MainGame.instance.playerSettingsContext.musicVolume);
		_ignoreVolume = false;
	}

	#endregion Utilities
}
