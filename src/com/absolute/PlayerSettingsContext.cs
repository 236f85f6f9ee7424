using System;
using UnityEngine;

namespace com.absolute
{
	/// <summary>
	/// The player's own settings (music, sound effects, caller voice, countdown, frame rate). Every
	/// change is saved at once and raises SettingsChangedEvent.
	/// </summary>
	[Serializable]
	public class PlayerSettingsContext
	{
		public delegate void OnSettingsChanged();

		private const string PLAYER_PREF_KEY = "PlayerSettings";
		private const int LOW_FRAME_RATE = 30;
		public const int HIGH_FRAME_RATE = 60;

		[SerializeField] private bool _musicMuted;
		[SerializeField] private float _musicVolume = 1f;
		[SerializeField] private bool _sfx = true;
		[SerializeField] private bool _voice = true;
		[SerializeField] private bool _countSound = true;
		[SerializeField] private int _frameRate = LOW_FRAME_RATE;

		public event OnSettingsChanged SettingsChangedEvent;

		public bool musicMuted
		{
			get { return _musicMuted; }
			set
			{
				_musicMuted = value;
				save();
			}
		}

		public float musicVolume
		{
			get { return _musicVolume; }
			set
			{
				_musicVolume = value;
				save();
			}
		}

		public bool sfx
		{
			get { return _sfx; }
			set
			{
				_sfx = value;
				save();
			}
		}

		public bool voice
		{
			get { return _voice; }
			set
			{
				_voice = value;
				save();
			}
		}

		public bool countSound
		{
			get { return _countSound; }
			set
			{
				_countSound = value;
				save();
			}
		}

		public int frameRate
		{
			get { return _frameRate; }
		}

		/// <summary>
		/// Restores the saved settings and applies the frame rate.
		/// </summary>
		public void load()
		{
			if (PlayerPrefs.HasKey(PLAYER_PREF_KEY))
			{
				JsonUtility.FromJsonOverwrite(PlayerPrefs.GetString(PLAYER_PREF_KEY), this);
			}

			Application.targetFrameRate = _frameRate;
		}

		/// <summary>
		/// Switches between 30 and 60 frames per second.
		/// </summary>
		public void toggleFPS()
		{
			_frameRate = _frameRate == HIGH_FRAME_RATE ? LOW_FRAME_RATE : HIGH_FRAME_RATE;
			Application.targetFrameRate = _frameRate;
			save();
		}

		private void save()
		{
			PlayerPrefs.SetString(PLAYER_PREF_KEY, JsonUtility.ToJson(this));

			if (SettingsChangedEvent != null)
			{
				SettingsChangedEvent();
			}
		}
	}
}
