/*
 * Describes daub styles and maps them to visuals. DaubExtensions turns a colour value into an
 * image tint and a material picked by the value's integer position. DaubContext extends the
 * content record with state read from DownloadManager and UserInfo: its download entry, expiry,
 * missing files or location, and lock status. Its static helpers search DownloadManager's daub
 * list by category or obtain method, and the random picks return -1 when nothing matches.
 */
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using com.absolute.data;
using UnityEngine;
using com.absolute.system;

public static class DaubExtensions {
    public static void applyDaubColor(this Image daubImage, DaubContext.Color color) {
        daubImage.color = color.toColor();
        // The enum's integer value indexes daubMaterials, so the material list must follow the
        // enum order. For example, RED (1) takes daubMaterials[1].
        daubImage.material = MainGame.instance.daubMaterials[(int)color];
    }

    public static UnityEngine.Color32 toColor(this DaubContext.Color color) {
        UnityEngine.Color32 returnColor = new UnityEngine.Color32(69, 69, 69, 255);
        // Only the eight flat colours from BLACK to PINK get a tint here. SPACE_WARP and every
        // later value reach default and get white.
        switch (color) {
            case DaubContext.Color.BLACK:
                returnColor = new UnityEngine.Color32(69, 69, 69, 255);
                break;
            case DaubContext.Color.RED:
                returnColor = new UnityEngine.Color32(255, 0, 0, 255);
                break;
            case DaubContext.Color.ORANGE:
                returnColor = new UnityEngine.Color32(255, 141, 0, 255);
                break;
            case DaubContext.Color.YELLOW:
                returnColor = new UnityEngine.Color32(255, 255, 0, 255);
                break;
            case DaubContext.Color.GREEN:
                returnColor = new UnityEngine.Color32(0, 255, 0, 255);
                break;
            case DaubContext.Color.BLUE:
                returnColor = new UnityEngine.Color32(0, 192, 255, 255);
                break;
            case DaubContext.Color.PURPLE:
                returnColor = new UnityEngine.Color32(209, 0, 255, 255);
                break;
            case DaubContext.Color.PINK:
                returnColor = new UnityEngine.Color32(255, 0, 200, 255);
                break;
            default:
                returnColor = UnityEngine.Color.white;
                break;
        }
        return returnColor;
    }

}

[Serializable]
public class DaubContext : ContentItemContext {

    /// <summary>
    /// Values are stored as integers and used as material indexes, so inserting or reordering
    /// entries shifts saved choices and material lookups.
    /// </summary>
    public enum Color : int {
        BLACK,
        RED,
        ORANGE,
        YELLOW,
        GREEN,
        BLUE,
        PURPLE,
        PINK,
        SPACE_WARP,
        RAINBOW,
        WAVE,
        HEARTS,
		LAVA,
		ZEBRA,
		CHEETAH,
		VINYL,
		DARK_MATTER,
		BLUE_SWIRL,
		RADIAL_PINK,
		SPIRAL,
		BLUE_PINK_WARP,
		RAINBOW_TILES,
		YELLOW_WARP,
		WHITE_PINK_SUCK,
		RAINBOW_WARP,
		RED_GREEN_DISTORTION,
		MATRIX,
		CRYSTAL_WATER

    }

    /// <summary>
    /// Sets only the id. All other fields come from serialization.
    /// </summary>
    public DaubContext(int id) {
        _id = id;
    }

    public DownloadableDaubContext downloadableDaubContext {
        get
        {
            // Returns null when DownloadManager has no entry for this id.
            if (!(DownloadManager.instance.downloadContext.daubs.ContainsKey(id))) { return null; }
            return DownloadManager.instance.downloadContext.daubs[id];
        }
    }

    public bool isExpired {
        get
        {
            // Content that is not downloaded is never expired and never missing a download. The
            // download entry is consulted only for downloaded content.
            return isDownloadedContent && downloadableDaubContext.isExpired;
        }
    }

    public bool missingDownload {
        get
        {
            return isDownloadedContent && !downloadableDaubContext.downloaded;
        }
    }

    public bool missingLocation {
        get
        {
            // Counts as missing only for downloaded content obtained with NONE or STAMPS whose
            // location has no match in DownloadManager's location list.
            return isDownloadedContent && (_obtainMethod == ObtainMethod.NONE || _obtainMethod == ObtainMethod.STAMPS) && DownloadManager.instance.locations.Find(loc => loc.location == location) == null;
        }
    }

    public bool isLocked {
        get { return !UserInfo.instance.Collections.UnlockedDaubs.Contains(id); }
    }

    public static bool hasNewDaub {
        get {
            bool returnValue = false;
            // The newDaub key holds a stored daub count, and with no key the result is false.
            // Example: a stored 10 with 12 daubs now gives true.
            if (PlayerPrefs.HasKey("newDaub")) {
                int savedNumOfDaubs = PlayerPrefs.GetInt("newDaub");
                int currentNumOfDaubs = DownloadManager.instance.daubbers.Count;

                if (savedNumOfDaubs < currentNumOfDaubs) {
                    returnValue = true;
                }
            }
            return returnValue;
        }
    }

    public static bool isCategoryEmpty(ContentCategory category) {
        var result = DownloadManager.instance.daubbers.Find(daub => daub.category == category);
        return result == null;
    }

    public static int randomDaubByCategory(ContentCategory category) {
        int returnId = -1;
        var results = DownloadManager.instance.daubbers.FindAll(daub => daub.category == category);
        if (results.Count > 0) {
            // Random.Range with ints excludes the upper bound, so rand runs from 0 to Count - 1.
            int rand = UnityEngine.Random.Range(0, results.Count);
            returnId = results[rand].id;
        }
        return returnId;
    }

	public static ContentCategory categoryById(int idToCheck) {
		return DownloadManager.instance.daubbers [idToCheck].category;
	}

    public static int randomLockedDaubByObtainMethod(ObtainMethod method) {
        int returnId = -1;
        List<int> availaleDaubs = new List<int>();
        List<int> unlockedDaubs = UserInfo.instance.Collections.UnlockedDaubs;
        var results = DownloadManager.instance.daubbers.FindAll(daub => daub.obtainMethod == method);
        for (int x = 0; x < results.Count; x++) {
            bool found = true;
            for (int j = 0; j < unlockedDaubs.Count; j++) {
                // A candidate is dropped when any pass of this loop finds its id unlocked or finds
                // it expired.
                if (unlockedDaubs[j] == results[x].id || results[x].isExpired) { found = false; }
            }
            if (found) {
                availaleDaubs.Add(results[x].id);
            }
        }

        // The result stays -1 when no daub matched or every match was dropped.
        if (availaleDaubs.Count > 0) {
            int rand = UnityEngine.Random.Range(0, availaleDaubs.Count);
            returnId = availaleDaubs[rand];
        }

        return returnId;
    }
}
