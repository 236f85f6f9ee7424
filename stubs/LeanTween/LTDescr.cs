// Stand-in for LTDescr (Dented Pixel's LeanTween, the game's extended copy): one tween or timer and its chainable settings; LeanTween's runner drives it on engine time.
using System;
using UnityEngine;

public class LTDescr
{
	private static int _lastId;

	private readonly int _uniqueId;
	public int uniqueId { get { return _uniqueId; } }

	internal readonly UnityEngine.Object target;
	internal readonly GameObject gameObject;
	internal readonly bool bound;
	internal string name;
	internal bool dead;

	private readonly float _time;
	private float _delay;
	private float _waited;
	private float _passed;
	private bool _started;
	private LeanTweenType _ease = LeanTweenType.linear;
	private LeanTweenType _loopType = LeanTweenType.once;
	private int _loopCount;
	private bool _backward;
	private bool _onCompleteOnRepeat;

	private readonly Action _init;
	private readonly Func<float, float> _apply;
	private Vector2 _fromVector, _toVector;
	private bool _vectorValue;

	private Action _onStart;
	private Action _onComplete;
	private Action<float> _onUpdateFloat;
	private Action<Vector2> _onUpdateVector2;

	/// <summary>init runs once when the delay has passed; apply gets the eased ratio and sets the value, returning what a float onUpdate receives.</summary>
	internal LTDescr(UnityEngine.Object target, float time, Action init, Func<float, float> apply)
	{
		_uniqueId = ++_lastId;
		this.target = target;
		bound = (object)target != null;
		if (target is GameObject) gameObject = (GameObject)target;
		else if (target is Component) gameObject = ((Component)target).gameObject;
		_time = Mathf.Max(0f, time);
		_init = init;
		_apply = apply;
	}

	internal void setVectorValue(Vector2 from, Vector2 to)
	{
		_vectorValue = true;
		_fromVector = from;
		_toVector = to;
	}

	/// <summary>A bound tween whose object has been destroyed is over.</summary>
	internal bool targetGone
	{
		get { return bound && (target == null || ((object)gameObject != null && gameObject == null)); }
	}

	public LTDescr setEase(LeanTweenType easeType)
	{
		_ease = easeType;
		return this;
	}

	public LTDescr setDelay(float delay)
	{
		_delay = delay;
		return this;
	}

	public LTDescr setOnStart(Action onStart)
	{
		_onStart = onStart;
		return this;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		_onComplete = onComplete;
		return this;
	}

	public LTDescr setOnUpdate(Action<float> onUpdate)
	{
		_onUpdateFloat = onUpdate;
		return this;
	}

	public LTDescr setOnUpdate(Action<Vector2> onUpdate, object onUpdateParam = null)
	{
		_onUpdateVector2 = onUpdate;
		return this;
	}

	/// <summary>Back and forth without end.</summary>
	public LTDescr setLoopPingPong()
	{
		_loopType = LeanTweenType.pingPong;
		_loopCount = -1;
		return this;
	}

	public LTDescr setLoopType(LeanTweenType loopType)
	{
		_loopType = loopType;
		if (_loopCount == 0 && loopType != LeanTweenType.once) _loopCount = -1;
		return this;
	}

	/// <summary>Number of runs in all; a negative count loops without end.</summary>
	public LTDescr setLoopCount(int loopCount)
	{
		_loopCount = loopCount;
		if (_loopType == LeanTweenType.once && loopCount != 1) _loopType = LeanTweenType.clamp;
		return this;
	}

	/// <summary>onComplete also fires at the end of each run of a loop.</summary>
	public LTDescr setOnCompleteOnRepeat(bool isOn)
	{
		_onCompleteOnRepeat = isOn;
		return this;
	}

	public LTDescr setName(string name)
	{
		this.name = name;
		return this;
	}

	/// <summary>Advances by dt game seconds; the runner drops the tween once dead is set.</summary>
	internal void update(float dt)
	{
		if (targetGone) { dead = true; return; }

		if (!_started)
		{
			_waited += dt;
			if (_waited < _delay - 0.00001f) return;
			dt = Mathf.Max(0f, _waited - _delay);
			_started = true;
			if (_onStart != null) _onStart();
			if (dead || targetGone) { dead = true; return; }
			if (_init != null) _init();
		}

		_passed += dt;
		bool runEnded = _passed >= _time - 0.00001f;
		float ratio = runEnded ? 1f : _passed / _time;
		if (_backward) ratio = 1f - ratio;
		float eased = LeanTween.ease(_ease, ratio);

		if (_apply != null)
		{
			float value = _apply(eased);
			if (_onUpdateFloat != null) _onUpdateFloat(value);
		}
		if (_vectorValue && _onUpdateVector2 != null)
		{
			_onUpdateVector2(Vector2.LerpUnclamped(_fromVector, _toVector, eased));
		}
		if (dead || targetGone) { dead = true; return; }
		if (!runEnded) return;

		if (_loopType == LeanTweenType.once || _loopCount == 1)
		{
			dead = true;
			if (_onComplete != null) _onComplete();
			return;
		}

		if (_onCompleteOnRepeat && _onComplete != null) _onComplete();
		if (_loopCount > 1) _loopCount--;
		_passed = _time > 0f ? Mathf.Max(0f, _passed - _time) : 0f;
		if (_loopType == LeanTweenType.pingPong) _backward = !_backward;
	}
}
