// Stand-in for UnityEngine.ParticleSystem: Emit adds particles (up to main.maxParticles) that stay until cleared; GetParticles/SetParticles read and write them. Nothing is simulated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			private Vector3 _position;
			private Vector3 _velocity;
			private float _size;
			private Color32 _color;
			private float _remainingLifetime;
			private float _startLifetime;

			public Vector3 position { get { return _position; } set { _position = value; } }
			public Vector3 velocity { get { return _velocity; } set { _velocity = value; } }
			public float size { get { return _size; } set { _size = value; } }
			public float startSize { get { return _size; } set { _size = value; } }
			public Color32 color { get { return _color; } set { _color = value; } }
			public Color32 startColor { get { return _color; } set { _color = value; } }
			public float remainingLifetime { get { return _remainingLifetime; } set { _remainingLifetime = value; } }
			public float startLifetime { get { return _startLifetime; } set { _startLifetime = value; } }
		}

		public struct MainModule
		{
			private ParticleSystem _system;

			internal MainModule(ParticleSystem system) { _system = system; }

			public int maxParticles { get { return _system._maxParticles; } set { _system._maxParticles = value; } }
		}

		public struct EmissionModule
		{
			private ParticleSystem _system;

			internal EmissionModule(ParticleSystem system) { _system = system; }

			public bool enabled { get { return _system._emissionEnabled; } set { _system._emissionEnabled = value; } }
		}

		private int _maxParticles = 1000;
		private bool _emissionEnabled = true;
		private bool _isPlaying;
		private List<Particle> _particles = new List<Particle>();

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public bool isPlaying { get { return _isPlaying; } }
		public bool isStopped { get { return !_isPlaying; } }
		public int particleCount { get { return _particles.Count; } }

		public void Play() { _isPlaying = true; }
		/// <summary>
		/// These overloads ignore withChildren, so child particle systems are not played, stopped
		/// or cleared with this one as they are in Unity.
		/// </summary>
		public void Play(bool withChildren) { Play(); }
		public void Stop() { _isPlaying = false; }
		public void Stop(bool withChildren) { Stop(); }
		public void Clear() { _particles.Clear(); }
		public void Clear(bool withChildren) { Clear(); }

		public void Emit(int count)
		{
			for (int i = 0; i < count && _particles.Count < _maxParticles; i++)
			{
				Particle p = new Particle();
				// Every particle starts at the transform's position with a fixed size of 1, a
				// white colour and a one-second lifetime; Unity takes these from the main module's
				// start settings and the shape module.
				p.position = transform.position;
				p.size = 1f;
				p.color = new Color32(255, 255, 255, 255);
				p.startLifetime = 1f;
				p.remainingLifetime = 1f;
				_particles.Add(p);
			}
		}

		public int GetParticles(Particle[] particles)
		{
			int count = Math.Min(particles.Length, _particles.Count);
			_particles.CopyTo(0, particles, 0, count);
			return count;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			_particles.Clear();
			for (int i = 0; i < size && i < particles.Length && i < _maxParticles; i++) _particles.Add(particles[i]);
		}

		public void SetParticles(Particle[] particles) { SetParticles(particles, particles.Length); }
	}
}
