// Stand-in for UnityEngine.AudioSource and AudioClip: hold the clip, volume, pitch, mute and play state the game sets; no sound is made.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		private float _length;

		public float length { get { return _length; } }
	}

	public class AudioSource : Behaviour
	{
		private AudioClip _clip;
		private float _volume = 1f;
		private float _pitch = 1f;
		private bool _mute;
		private bool _loop;
		private bool _isPlaying;

		public AudioClip clip { get { return _clip; } set { _clip = value; } }
		public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
		public float pitch { get { return _pitch; } set { _pitch = value; } }
		public bool mute { get { return _mute; } set { _mute = value; } }
		public bool loop { get { return _loop; } set { _loop = value; } }
		public bool isPlaying { get { return _isPlaying; } }

		public void Play() { _isPlaying = _clip != null; }
		public void Stop() { _isPlaying = false; }
		public void Pause() { _isPlaying = false; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}
}
