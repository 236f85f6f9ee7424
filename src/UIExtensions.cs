/*
 * Tweens a CanvasGroup's alpha from its current value to the target, writing each step back. delay
 * holds the start, and onComplete, if given, runs at the end.
 */
using System;
using UnityEngine;

public static class UIExtensions {
    public static void fadeTo(this CanvasGroup canvasGroup, float alpha, float time, Action onComplete = null, float delay = 0f) {
        LeanTween.ValueTo(canvasGroup.gameObject, canvasGroup.alpha, alpha, time, 0f).setDelay(delay).setOnUpdate((float value) => {
            canvasGroup.alpha = value;
        }).setOnComplete(onComplete);
    }
}
