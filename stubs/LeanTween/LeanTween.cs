// Stand-in for LeanTween (Dented Pixel's tweening engine, the game's extended copy with iTween-style capitalised verbs, Stop and StopByName): real tweens on engine time, advanced each frame by a hidden runner object.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class LeanTween
{
	private static readonly List<LTDescr> _tweens = new List<LTDescr>();
	private static LeanTweenRunner _runner;

	/// <summary>Tweens of an earlier engine run (the runner was destroyed by EngineLoop.Reset) are forgotten.</summary>
	private static void sweep()
	{
		if ((object)_runner != null && _runner == null)
		{
			_runner = null;
			_tweens.Clear();
		}
	}

	private static LTDescr push(LTDescr tween, float delay)
	{
		sweep();
		if (_runner == null)
		{
			GameObject runnerObject = new GameObject("~LeanTween");
			UnityEngine.Object.DontDestroyOnLoad(runnerObject);
			_runner = runnerObject.AddComponent<LeanTweenRunner>();
		}
		tween.setDelay(delay);
		if (tween.targetGone) tween.dead = true;
		else _tweens.Add(tween);
		return tween;
	}

	private static LTDescr push(UnityEngine.Object target, float time, float delay, Action init, Func<float, float> apply)
	{
		return push(new LTDescr(target, time, init, apply), delay);
	}

	/// <summary>A tween on a missing object: never runs, calls nothing.</summary>
	private static LTDescr none()
	{
		return new LTDescr(null, 0f, null, null) { dead = true };
	}

	/// <summary>One frame of every live tween; tweens added meanwhile start next frame.</summary>
	internal static void update(float dt)
	{
		sweep();
		LTDescr[] current = _tweens.ToArray();
		for (int i = 0; i < current.Length; i++)
		{
			if (!current[i].dead) current[i].update(dt);
		}
		_tweens.RemoveAll(t => t.dead);
	}

	/// <summary>
	/// The limit is ignored in this stub and the tween list grows without bound, whereas LeanTween
	/// sizes its tween pool from maxSimultaneousTweens.
	/// </summary>
	public static void init(int maxSimultaneousTweens)
	{
		sweep();
	}

	#region Eases

	internal static float ease(LeanTweenType type, float t)
	{
		const float back = 1.70158f;
		const float elastic = 2f * Mathf.PI / 3f;
		switch (type)
		{
			case LeanTweenType.easeInQuad: return t * t;
			case LeanTweenType.easeOutQuad: return t * (2f - t);
			case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
			case LeanTweenType.easeOutQuint: return 1f - Mathf.Pow(1f - t, 5f);
			case LeanTweenType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
			case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
			case LeanTweenType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
			case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case LeanTweenType.easeOutCirc: return Mathf.Sqrt(Mathf.Max(0f, 1f - (t - 1f) * (t - 1f)));
			case LeanTweenType.easeOutBounce: return bounceOut(t);
			case LeanTweenType.easeInBack: return t * t * ((back + 1f) * t - back);
			case LeanTweenType.easeOutBack: t -= 1f; return t * t * ((back + 1f) * t + back) + 1f;
			case LeanTweenType.easeInElastic:
				if (t <= 0f || t >= 1f) return t;
				return -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((t * 10f - 10.75f) * elastic);
			case LeanTweenType.easeOutElastic:
				if (t <= 0f || t >= 1f) return t;
				return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * elastic) + 1f;
			default: return t;
		}
	}

	private static float bounceOut(float t)
	{
		const float n = 7.5625f, d = 2.75f;
		if (t < 1f / d) return n * t * t;
		if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
		if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
		t -= 2.625f / d;
		return n * t * t + 0.984375f;
	}

	/// <summary>The target angle moved by whole turns to the one nearest from, as LeanTween's rotations do.</summary>
	private static float closestRot(float from, float to)
	{
		float minusWhole = to - 360f;
		float plusWhole = to + 360f;
		float toDiff = Mathf.Abs(to - from);
		float minusDiff = Mathf.Abs(minusWhole - from);
		float plusDiff = Mathf.Abs(plusWhole - from);
		if (toDiff < minusDiff && toDiff < plusDiff) return to;
		return minusDiff < plusDiff ? minusWhole : plusWhole;
	}

	#endregion

	#region Stopping and queries

	private static void stopWhere(Predicate<LTDescr> match)
	{
		sweep();
		for (int i = 0; i < _tweens.Count; i++)
		{
			if (!_tweens[i].dead && match(_tweens[i])) _tweens[i].dead = true;
		}
	}

	private static bool isOnOrUnder(LTDescr tween, GameObject gameObject, bool includeChildren)
	{
		if ((object)tween.gameObject == null || tween.gameObject == null) return false;
		if (tween.gameObject == gameObject) return true;
		if (!includeChildren) return false;
		for (Transform parent = tween.gameObject.transform.parent; parent != null; parent = parent.parent)
		{
			if (parent.gameObject == gameObject) return true;
		}
		return false;
	}

	/// <summary>Removes the tween with that id without calling its onComplete; unknown or finished ids do nothing.</summary>
	public static void Stop(int uniqueId)
	{
		stopWhere(t => t.uniqueId == uniqueId);
	}

	public static void Stop(GameObject gameObject)
	{
		Stop(gameObject, false);
	}

	public static void Stop(GameObject gameObject, bool includeChildren)
	{
		if (gameObject == null) return;
		stopWhere(t => isOnOrUnder(t, gameObject, includeChildren));
	}

	public static void cancel(GameObject gameObject)
	{
		Stop(gameObject, false);
	}

	public static void StopByName(string name)
	{
		stopWhere(t => t.name == name);
	}

	public static void StopByName(GameObject gameObject, string name)
	{
		if (gameObject == null) return;
		stopWhere(t => t.name == name && isOnOrUnder(t, gameObject, false));
	}

	public static bool isTweening(int uniqueId)
	{
		sweep();
		return _tweens.Exists(t => !t.dead && !t.targetGone && t.uniqueId == uniqueId);
	}

	public static bool isTweening(GameObject gameObject)
	{
		if (gameObject == null) return false;
		sweep();
		return _tweens.Exists(t => !t.dead && isOnOrUnder(t, gameObject, false));
	}

	#endregion

	#region Timers and values

	/// <summary>Calls onComplete after delayTime seconds of game time.</summary>
	public static LTDescr delayedCall(float delayTime, Action callback)
	{
		return push(null, delayTime, 0f, null, null).setOnComplete(callback);
	}

	/// <summary>As above, dropped if the object is destroyed first; a null object leaves the timer unbound.</summary>
	public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
	{
		if ((object)gameObject != null && gameObject == null) return none();
		return push(gameObject, delayTime, 0f, null, null).setOnComplete(callback);
	}

	/// <summary>Reports from → to through onUpdate; sets nothing itself.</summary>
	public static LTDescr ValueTo(GameObject gameObject, float from, float to, float time, float delay = 0f)
	{
		if ((object)gameObject != null && gameObject == null) return none();
		return push(gameObject, time, delay, null, r => Mathf.LerpUnclamped(from, to, r));
	}

	public static LTDescr ValueTo(GameObject gameObject, Vector2 from, Vector2 to, float time, float delay = 0f)
	{
		if ((object)gameObject != null && gameObject == null) return none();
		LTDescr tween = new LTDescr(gameObject, time, null, null);
		tween.setVectorValue(from, to);
		return push(tween, delay);
	}

	public static LTDescr value(GameObject gameObject, float from, float to, float time)
	{
		return ValueTo(gameObject, from, to, time);
	}

	#endregion

	#region Scale

	public static LTDescr ScaleTo(GameObject gameObject, Vector3 to, float time, float delay = 0f)
	{
		if (gameObject == null) return none();
		Transform transform = gameObject.transform;
		Vector3 from = Vector3.zero;
		return push(gameObject, time, delay, () => from = transform.localScale,
			r => { transform.localScale = Vector3.LerpUnclamped(from, to, r); return r; });
	}

	/// <summary>Jumps to from now and returns to the present scale.</summary>
	public static LTDescr ScaleFrom(GameObject gameObject, Vector3 from, float time, float delay = 0f)
	{
		if (gameObject == null) return none();
		Transform transform = gameObject.transform;
		Vector3 to = transform.localScale;
		transform.localScale = from;
		return push(gameObject, time, delay, null,
			r => { transform.localScale = Vector3.LerpUnclamped(from, to, r); return r; });
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		return ScaleTo(gameObject, to, time);
	}

	public static LTDescr scale(RectTransform rectTransform, Vector3 to, float time)
	{
		if (rectTransform == null) return none();
		Vector3 from = Vector3.zero;
		return push(rectTransform, time, 0f, () => from = rectTransform.localScale,
			r => { rectTransform.localScale = Vector3.LerpUnclamped(from, to, r); return r; });
	}

	public static LTDescr scaleY(GameObject gameObject, float to, float time)
	{
		if (gameObject == null) return none();
		Transform transform = gameObject.transform;
		float from = 0f;
		return push(gameObject, time, 0f, () => from = transform.localScale.y,
			r =>
			{
				Vector3 scale = transform.localScale;
				scale.y = Mathf.LerpUnclamped(from, to, r);
				transform.localScale = scale;
				return scale.y;
			});
	}

	#endregion

	#region Move

	public static LTDescr MoveTo(GameObject gameObject, Vector3 to, float time, float delay = 0f)
	{
		if (gameObject == null) return none();
		Transform transform = gameObject.transform;
		Vector3 from = Vector3.zero;
		return push(gameObject, time, delay, () => from = transform.position,
			r => { transform.position = Vector3.LerpUnclamped(from, to, r); return r; });
	}

	public static LTDescr MoveToLocal(GameObject gameObject, Vector3 to, float time, float delay = 0f)
	{
		if (gameObject == null) return none();
		Transform transform = gameObject.transform;
		Vector3 from = Vector3.zero;
		return push(gameObject, time, delay, () => from = transform.localPosition,
			r => { transform.localPosition = Vector3.LerpUnclamped(from, to, r); return r; });
	}

	/// <summary>Jumps to from now and returns to the present local position.</summary>
	public static LTDescr MoveFromLocal(GameObject gameObject, Vector3 from, float time, float delay = 0f)
	{
		if (gameObject == null) return none();
		Transform transform = gameObject.transform;
		Vector3 to = transform.localPosition;
		transform.localPosition = from;
		return push(gameObject, time, delay, null,
			r => { transform.localPosition = Vector3.LerpUnclamped(from, to, r); return r; });
	}

	/// <summary>One axis (0 x, 1 y) of the world or local position.</summary>
	private static LTDescr moveAxis(GameObject gameObject, int axis, bool local, float to, float time, float delay)
	{
		if (gameObject == null) return none();
		Transform transform = gameObject.transform;
		float from = 0f;
		return push(gameObject, time, delay, () => from = (local ? transform.localPosition : transform.position)[axis],
			r =>
			{
				Vector3 position = local ? transform.localPosition : transform.position;
				position[axis] = Mathf.LerpUnclamped(from, to, r);
				if (local) transform.localPosition = position;
				else transform.position = position;
				return position[axis];
			});
	}

	public static LTDescr MoveXTo(GameObject gameObject, float to, float time, float delay = 0f)
	{
		return moveAxis(gameObject, 0, false, to, time, delay);
	}

	public static LTDescr MoveXToLocal(GameObject gameObject, float to, float time, float delay = 0f)
	{
		return moveAxis(gameObject, 0, true, to, time, delay);
	}

	public static LTDescr MoveYTo(GameObject gameObject, float to, float time, float delay = 0f)
	{
		return moveAxis(gameObject, 1, false, to, time, delay);
	}

	public static LTDescr MoveYToLocal(GameObject gameObject, float to, float time, float delay = 0f)
	{
		return moveAxis(gameObject, 1, true, to, time, delay);
	}

	/// <summary>The anchored position of a UI rect.</summary>
	public static LTDescr move(RectTransform rectTransform, Vector3 to, float time)
	{
		if (rectTransform == null) return none();
		Vector2 from = Vector2.zero;
		Vector2 target = to;
		return push(rectTransform, time, 0f, () => from = rectTransform.anchoredPosition,
			r => { rectTransform.anchoredPosition = Vector2.LerpUnclamped(from, target, r); return r; });
	}

	private static LTDescr moveAnchored(RectTransform rectTransform, int axis, float to, float time)
	{
		if (rectTransform == null) return none();
		float from = 0f;
		return push(rectTransform, time, 0f, () => from = rectTransform.anchoredPosition[axis],
			r =>
			{
				Vector2 position = rectTransform.anchoredPosition;
				position[axis] = Mathf.LerpUnclamped(from, to, r);
				rectTransform.anchoredPosition = position;
				return position[axis];
			});
	}

	public static LTDescr moveX(RectTransform rectTransform, float to, float time)
	{
		return moveAnchored(rectTransform, 0, to, time);
	}

	public static LTDescr moveY(RectTransform rectTransform, float to, float time)
	{
		return moveAnchored(rectTransform, 1, to, time);
	}

	#endregion

	#region Rotate

	public static LTDescr RotateTo(GameObject gameObject, Vector3 to, float time, float delay = 0f)
	{
		return rotateEuler(gameObject, false, new bool[] { true, true, true }, to, time, delay);
	}

	public static LTDescr RotateToLocal(GameObject gameObject, Vector3 to, float time, float delay = 0f)
	{
		return rotateEuler(gameObject, true, new bool[] { true, true, true }, to, time, delay);
	}

	public static LTDescr RotateXTo(GameObject gameObject, float to, float time, float delay = 0f)
	{
		return rotateEuler(gameObject, false, new bool[] { true, false, false }, new Vector3(to, 0f, 0f), time, delay);
	}

	public static LTDescr RotateYTo(GameObject gameObject, float to, float time, float delay = 0f)
	{
		return rotateEuler(gameObject, false, new bool[] { false, true, false }, new Vector3(0f, to, 0f), time, delay);
	}

	/// <summary>Turns the chosen euler axes (world or local) to the target angles the short way round.</summary>
	private static LTDescr rotateEuler(GameObject gameObject, bool local, bool[] axes, Vector3 to, float time, float delay)
	{
		if (gameObject == null) return none();
		Transform transform = gameObject.transform;
		Vector3 from = Vector3.zero;
		Vector3 target = Vector3.zero;
		return push(gameObject, time, delay,
			() =>
			{
				from = local ? transform.localEulerAngles : transform.eulerAngles;
				for (int i = 0; i < 3; i++) target[i] = axes[i] ? closestRot(from[i], to[i]) : from[i];
			},
			r =>
			{
				Vector3 euler = Vector3.LerpUnclamped(from, target, r);
				if (local) transform.localEulerAngles = euler;
				else transform.eulerAngles = euler;
				return r;
			});
	}

	/// <summary>Adds the euler angles to the local rotation over time (whole turns included).</summary>
	public static LTDescr RotateAdd(GameObject gameObject, Vector3 add, float time, float delay = 0f)
	{
		if (gameObject == null) return none();
		Transform transform = gameObject.transform;
		Quaternion from = Quaternion.identity;
		return push(gameObject, time, delay, () => from = transform.localRotation,
			r => { transform.localRotation = from * Quaternion.Euler(add * r); return r; });
	}

	public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
	{
		if (gameObject == null) return none();
		return rotateAround(gameObject, gameObject.transform, axis, add, time);
	}

	public static LTDescr rotateAroundLocal(RectTransform rectTransform, Vector3 axis, float add, float time)
	{
		if (rectTransform == null) return none();
		return rotateAround(rectTransform, rectTransform, axis, add, time);
	}

	/// <summary>Turns by add degrees about an axis of the object's own space.</summary>
	private static LTDescr rotateAround(UnityEngine.Object target, Transform transform, Vector3 axis, float add, float time)
	{
		Quaternion from = Quaternion.identity;
		return push(target, time, 0f, () => from = transform.localRotation,
			r => { transform.localRotation = from * Quaternion.AngleAxis(add * r, axis); return add * r; });
	}

	#endregion

	#region Alpha and colour

	public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
	{
		if (canvasGroup == null) return none();
		float from = 0f;
		return push(canvasGroup, time, 0f, () => from = canvasGroup.alpha,
			r => { canvasGroup.alpha = Mathf.LerpUnclamped(from, to, r); return canvasGroup.alpha; });
	}

	/// <summary>The alpha of the UI graphic on the rect (an Image's colour).</summary>
	public static LTDescr alpha(RectTransform rectTransform, float to, float time)
	{
		if (rectTransform == null) return none();
		return fade(rectTransform, rectTransform.gameObject, false, true, null, to, time, 0f);
	}

	/// <summary>The alpha of the text graphic on the rect.</summary>
	public static LTDescr textAlpha(RectTransform rectTransform, float to, float time)
	{
		// textAlpha fades the same graphics as alpha in this stub, any Graphic on the rect,
		// whereas LeanTween's textAlpha targets the Text component's colour.
		return alpha(rectTransform, to, time);
	}

	public static LTDescr color(RectTransform rectTransform, Color to, float time)
	{
		if (rectTransform == null) return none();
		Graphic[] graphics = null;
		Color[] from = null;
		return push(rectTransform, time, 0f,
			() =>
			{
				List<Component> found = new List<Component>();
				collectShown(rectTransform.gameObject, false, true, found);
				graphics = found.ConvertAll(c => (Graphic)c).ToArray();
				from = new Color[graphics.Length];
				for (int i = 0; i < graphics.Length; i++) from[i] = graphics[i].color;
			},
			r =>
			{
				for (int i = 0; i < graphics.Length; i++)
				{
					if (graphics[i] != null) graphics[i].color = Color.LerpUnclamped(from[i], to, r);
				}
				return r;
			});
	}

	/// <summary>Fades what the object and its children show: UI graphics (images, texts), and sprites when it is not a UI object.</summary>
	public static LTDescr FadeTo(GameObject gameObject, float alpha, float time, float delay = 0f, bool isRecttransform = false)
	{
		if (gameObject == null) return none();
		return fade(gameObject, gameObject, true, isRecttransform, null, alpha, time, delay);
	}

	/// <summary>Jumps to the from alpha now and returns to the present one.</summary>
	public static LTDescr FadeFrom(GameObject gameObject, float alpha, float time, float delay = 0f, bool isRecttransform = false)
	{
		if (gameObject == null) return none();
		return fade(gameObject, gameObject, true, isRecttransform, alpha, alpha, time, delay);
	}

	/// <summary>
	/// The shown things are gathered when the fade starts (for a From fade, now, where each jumps to fromAlpha and goes back to
	/// its own alpha); a To fade takes each one from its own alpha to the target.
	/// </summary>
	private static LTDescr fade(UnityEngine.Object target, GameObject gameObject, bool withChildren, bool uiOnly, float? fromAlpha, float toAlpha, float time, float delay)
	{
		List<Component> shown = null;
		float[] start = null;
		float[] end = null;
		Action gather = () =>
		{
			shown = new List<Component>();
			collectShown(gameObject, withChildren, uiOnly, shown);
			start = new float[shown.Count];
			end = new float[shown.Count];
			for (int i = 0; i < shown.Count; i++)
			{
				start[i] = fromAlpha ?? getAlpha(shown[i]);
				end[i] = fromAlpha.HasValue ? getAlpha(shown[i]) : toAlpha;
				if (fromAlpha.HasValue) setAlpha(shown[i], start[i]);
			}
		};
		if (fromAlpha.HasValue) gather();
		return push(target, time, delay, fromAlpha.HasValue ? null : gather,
			r =>
			{
				for (int i = 0; i < shown.Count; i++)
				{
					if (shown[i] != null) setAlpha(shown[i], Mathf.LerpUnclamped(start[i], end[i], r));
				}
				return Mathf.LerpUnclamped(fromAlpha ?? 0f, toAlpha, r);
			});
	}

	private static void collectShown(GameObject gameObject, bool withChildren, bool uiOnly, List<Component> shown)
	{
		// The engine's own list: GetComponent would add what is missing.
		foreach (Component component in gameObject.m_components)
		{
			if (component is Graphic || (!uiOnly && component is SpriteRenderer)) shown.Add(component);
		}
		if (!withChildren) return;
		Transform transform = gameObject.transform;
		for (int i = 0; i < transform.childCount; i++)
		{
			collectShown(transform.GetChild(i).gameObject, true, uiOnly, shown);
		}
	}

	private static float getAlpha(Component shown)
	{
		Graphic graphic = shown as Graphic;
		if (graphic != null) return graphic.color.a;
		return ((SpriteRenderer)shown).color.a;
	}

	private static void setAlpha(Component shown, float alpha)
	{
		Graphic graphic = shown as Graphic;
		if (graphic != null)
		{
			Color color = graphic.color;
			color.a = alpha;
			graphic.color = color;
			return;
		}
		SpriteRenderer sprite = (SpriteRenderer)shown;
		Color spriteColor = sprite.color;
		spriteColor.a = alpha;
		sprite.color = spriteColor;
	}

	#endregion
}

/// <summary>The hidden object whose Update advances every tween by the frame's game time.</summary>
internal class LeanTweenRunner : MonoBehaviour
{
	private void Update()
	{
		LeanTween.update(Time.deltaTime);
	}
}
