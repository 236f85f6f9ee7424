using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using com.absolute.data;

/// <summary>
/// Shared helpers: timers on LeanTween, random picks, time conversion (Unix milliseconds, UTC),
/// text and screen helpers.
/// </summary>
public static class Utils {
    /// <summary>
    /// The layouts are designed for 2208 x 1242 (16:9 landscape).
    /// </summary>
    private const float DESIGN_ASPECT = 2208f / 1242f;

    private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private static bool _convertingAvatars;

    /* === TIMERS === */

    /// <summary>
    /// Runs callback once after the delay, as a LeanTween delayed call, so it can be named,
    /// stopped (without running) and tied to an owner that cancels it when destroyed.
    /// </summary>
    public static LTDescr leanSetTimeout(float seconds, Action callback, GameObject owner = null) {
        Action onTimeout = () => {
            if (callback != null) {
                callback();
            }
        };

        if (owner != null) {
            return LeanTween.delayedCall(owner, seconds, onTimeout);
        }
        return LeanTween.delayedCall(seconds, onTimeout);
    }

    /// <summary>
    /// Press bounce: the object snaps smaller and springs back to restScale. stopTweens first
    /// stops whatever is already animating the object.
    /// </summary>
    public static LTDescr bounce(GameObject target, Vector3 restScale, bool stopTweens = false) {
        if (stopTweens) {
            LeanTween.Stop(target);
        }
        target.transform.localScale = restScale * 0.8f;
        return LeanTween.ScaleTo(target, restScale, 0.5f).setEase(LeanTweenType.easeOutElastic);
    }

    /* === LOGGING AND TEXT === */

    public static void log(string message) {
        Debug.Log(message);
    }

    /// <summary>
    /// Adds an "s" unless count is 1 ("S" when upperCase).
    /// </summary>
    public static string pluralize(string word, int count, bool upperCase = false) {
        if (count == 1) {
            return word;
        }
        return word + (upperCase ? "S" : "s");
    }

    public static bool IsValidEmail(string email) {
        if (string.IsNullOrEmpty(email)) {
            return false;
        }
        return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }

    /* === RANDOM === */

    /// <summary>
    /// Index picked with probability proportional to its weight; a zero weight is never picked.
    /// </summary>
    public static int weightedRandom(IList<float> weights) {
        float total = 0f;
        for (int i = 0; i < weights.Count; i++) {
            total += weights[i];
        }

        float pick = UnityEngine.Random.Range(0f, total);
        int last = 0;
        for (int i = 0; i < weights.Count; i++) {
            if (weights[i] <= 0f) {
                continue;
            }
            last = i;
            if (pick < weights[i]) {
                return i;
            }
            pick -= weights[i];
        }
        // pick == total lands here: the last non-zero weight.
        return last;
    }

    public static void shuffle<T>(List<T> list) {
        for (int i = list.Count - 1; i > 0; i--) {
            int j = UnityEngine.Random.Range(0, i + 1);
            T swap = list[i];
            list[i] = list[j];
            list[j] = swap;
        }
    }

    /* === NUMBERS === */

    public static bool AboutEqual(double a, double b) {
        return Math.Abs(a - b) < 0.0001d;
    }

    /// <summary>
    /// Rounds down to the given number of decimals: (1.75, 1) is 1.7.
    /// </summary>
    public static double Floor(double value, int decimals) {
        double scale = Math.Pow(10, decimals);
        return Math.Floor(value * scale) / scale;
    }

    /// <summary>
    /// Maps a 0..360 euler angle to -180..180: 330 is -30.
    /// </summary>
    public static float unwrapAngle(float angle) {
        angle %= 360f;
        if (angle > 180f) {
            angle -= 360f;
        }
        return angle;
    }

    /* === TIME === */

    /// <summary>
    /// Unix time in milliseconds; the input is UTC.
    /// </summary>
    public static double ConvertToUnixTimestamp(DateTime date) {
        return (date - UNIX_EPOCH).TotalMilliseconds;
    }

    public static DateTime FromUnixTimeMilliseconds(double milliseconds) {
        return UNIX_EPOCH.AddMilliseconds(milliseconds);
    }

    /// <summary>
    /// Clock form with total hours, e.g. "15:30:21"; a negative span shows as zero.
    /// </summary>
    public static string convertTimeSpanString(TimeSpan span) {
        if (span < TimeSpan.Zero) {
            span = TimeSpan.Zero;
        }
        return string.Format("{0:00}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
    }

    /// <summary>
    /// Time left until a UTC moment, clamped at zero. With includeDays, whole days are written out
    /// ("2 days 03:10:05").
    /// </summary>
    public static string convertTimerString(DateTime targetUtc, bool includeDays = false) {
        TimeSpan left = targetUtc - DateTime.UtcNow;
        if (left < TimeSpan.Zero) {
            left = TimeSpan.Zero;
        }

        if (includeDays && left.Days > 0) {
            return string.Format("{0} {1} {2:00}:{3:00}:{4:00}", left.Days, pluralize("day", left.Days), left.Hours, left.Minutes, left.Seconds);
        }
        return convertTimeSpanString(left);
    }

    /* === ART === */

    public static Sprite spriteFromTexture(Texture2D texture) {
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Tint per content category.
    /// </summary>
    public static Color toColor(ContentCategory category) {
        switch (category) {
            case ContentCategory.COMMON:
                return new Color(0.3f, 0.8f, 0.3f);
            case ContentCategory.RARE:
                return new Color(0.2f, 0.5f, 1f);
            case ContentCategory.EPIC:
                return new Color(0.7f, 0.3f, 1f);
        }
        return Color.white;
    }

    /* === SCREEN === */

    public static bool isWideScreen {
        get { return (float)Screen.width / Screen.height > DESIGN_ASPECT + 0.01f; }
    }

    public static bool hasNotch {
        get { return Screen.safeArea.width < Screen.width || Screen.safeArea.height < Screen.height; }
    }

    /// <summary>
    /// Screen aspect over the design aspect: above 1 on wide screens, 0.75 on 4:3.
    /// </summary>
    public static float scaleDeltaUnclamped {
        get { return ((float)Screen.width / Screen.height) / DESIGN_ASPECT; }
    }

    /// <summary>
    /// Shrink factor for layouts: 1 on the design screen and wider.
    /// </summary>
    public static float scaleDelta {
        get { return Mathf.Min(1f, scaleDeltaUnclamped); }
    }

    /* === AVATAR INVENTORY === */

    /// <summary>
    /// Saved form of the avatar inventory: one "id:count" per avatar.
    /// </summary>
    public static List<string> toStringList(AvatarDictionary avatars) {
        List<string> list = new List<string>();
        foreach (KeyValuePair<int, int> avatar in avatars) {
            list.Add(string.Format("{0}:{1}", avatar.Key, avatar.Value));
        }
        return list;
    }

    /// <summary>
    /// Builds the player's avatar inventory from the saved Collections.Avatars, or, when that is
    /// empty, from the legacy UnlockedAvatars with one of each. On a profile that was never
    /// loaded, reading Collections.Avatars comes back here through avatarDictionary; that inner
    /// call answers empty instead of recursing.
    /// </summary>
    public static AvatarDictionary convertLegacyAvatarCollection() {
        AvatarDictionary avatars = new AvatarDictionary();
        if (_convertingAvatars) {
            return avatars;
        }

        Collections collections = UserInfo.instance.Collections;
        _convertingAvatars = true;
        List<string> saved = collections.Avatars;
        _convertingAvatars = false;

        if (saved.Count > 0) {
            for (int i = 0; i < saved.Count; i++) {
                string[] parts = saved[i].Split(':');
                avatars[int.Parse(parts[0])] = int.Parse(parts[1]);
            }
        } else {
            for (int i = 0; i < collections.UnlockedAvatars.Count; i++) {
                avatars[collections.UnlockedAvatars[i]] = 1;
            }
        }
        return avatars;
    }
}
