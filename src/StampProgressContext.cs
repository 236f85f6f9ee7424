/*
 * Serializable per-location stamp progress. For each of eight ranks it stores the collected piece
 * count and the completion index reached. Adding pieces recomputes a rank's completion index from
 * its running piece total, using thresholds that grow with each index. Each index gained grants
 * the rank's reward avatar. Turning in a collection raises turnInCount, and collectionCount counts
 * the ranks whose completion index is still above that count. Reads and writes go through
 * UserInfo, DownloadManager and MainGame singletons, which must exist first.
 */
using System;
using System.Collections.Generic;
using com.absolute.data;
using com.absolute.system;
using UnityEngine;

[Serializable]
public class StampProgressContext {
    [SerializeField] private int id;
    [SerializeField] private int d;
    /// <summary>
    /// Each rank is a two-element list: element 0 is the piece total, element 1 the completion
    /// index reached.
    /// </summary>
    [SerializeField] private List<int> r = new List<int> {0, 0};
    [SerializeField] private List<int> b = new List<int> {0, 0};
    [SerializeField] private List<int> g = new List<int> {0, 0};
    [SerializeField] private List<int> o = new List<int> {0, 0};
    [SerializeField] private List<int> p = new List<int> {0, 0};
    [SerializeField] private List<int> bs = new List<int> {0, 0};
    [SerializeField] private List<int> ss = new List<int> {0, 0};
    [SerializeField] private List<int> gs = new List<int> {0, 0};

    public int locationIndex {
        get { return id; }
        set { id = value; }
    }

    public int turnInCount {
        get { return d; }
        // Every write, including the increment in turnInCollection, also calls
        // UserInfo.updateMaxCollect.
        set {
            d = value;
            UserInfo.instance.updateMaxCollect();
        }
    }

    public int redPieceAmount {
        get { return r[0]; }
        set { r[0] = value; }
    }

    public int redCompletionIndex {
        get { return r[1]; }
        set { r[1] = value; }
    }

    public int bluePieceAmount {
        get { return b[0]; }
        set { b[0] = value; }
    }

    public int blueCompletionIndex {
        get { return b[1]; }
        set { b[1] = value; }
    }

    public int greenPieceAmount {
        get { return g[0]; }
        set { g[0] = value; }
    }

    public int greenCompletionIndex {
        get { return g[1]; }
        set { g[1] = value; }
    }

    public int orangePieceAmount {
        get { return o[0]; }
        set { o[0] = value; }
    }

    public int orangeCompletionIndex {
        get { return o[1]; }
        set { o[1] = value; }
    }

    public int purplePieceAmount {
        get { return p[0]; }
        set { p[0] = value; }
    }

    public int purpleCompletionIndex {
        get { return p[1]; }
        set { p[1] = value; }
    }

    public int bronzePieceAmount {
        get { return bs[0]; }
        set { bs[0] = value; }
    }

    public int bronzeCompletionIndex {
        get { return bs[1]; }
        set { bs[1] = value; }
    }

    public int silverPieceAmount {
        get { return ss[0]; }
        set { ss[0] = value; }
    }

    public int silverCompletionIndex {
        get { return ss[1]; }
        set { ss[1] = value; }
    }

    public int goldPieceAmount {
        get { return gs[0]; }
        set { gs[0] = value; }
    }

    public int goldCompletionIndex {
        get { return gs[1]; }
        set { gs[1] = value; }
    }

    public static int stampTypeCount {
        // Counts the StampRank names minus NONE, giving 8 ranks.
        get { return Enum.GetNames(typeof(StampRank)).Length - 1; }
    }

    public bool done {
        // True once at least one collection has been turned in.
        get { return turnInCount > 0; }
    }

    public bool hasFullCollection {
        get { return collectionCount == stampTypeCount; }
    }

    public int collectionCount {
        get {
            var count = 0;

            for (var i = 0; i < stampTypeCount; i++) {
                // Ranks are walked as 1 to 8. Example: turnInCount 1 with a rank at index 2 counts
                // that rank, while a rank at index 1 does not.
                var remaining = getCompletionIndexByRank((StampRank) (i + 1)) - turnInCount;

                if (remaining > 0) {
                    count++;
                }
            }

            return count;
        }
    }

    public int getCompletionIndexByRank(StampRank rank) {
        // NONE or any unlisted rank returns -1; the piece lookup below does the same.
        var index = -1;

        switch (rank) {
            case StampRank.RED:
                index = redCompletionIndex;
                break;
            case StampRank.BLUE:
                index = blueCompletionIndex;
                break;
            case StampRank.GREEN:
                index = greenCompletionIndex;
                break;
            case StampRank.ORANGE:
                index = orangeCompletionIndex;
                break;
            case StampRank.PURPLE:
                index = purpleCompletionIndex;
                break;
            case StampRank.BRONZE:
                index = bronzeCompletionIndex;
                break;
            case StampRank.SILVER:
                index = silverCompletionIndex;
                break;
            case StampRank.GOLD:
                index = goldCompletionIndex;
                break;
        }

        return index;
    }

    public int getPieceAmountByRank(StampRank rank) {
        var amount = -1;

        switch (rank) {
            case StampRank.RED:
                amount = redPieceAmount;
                break;
            case StampRank.BLUE:
                amount = bluePieceAmount;
                break;
            case StampRank.GREEN:
                amount = greenPieceAmount;
                break;
            case StampRank.ORANGE:
                amount = orangePieceAmount;
                break;
            case StampRank.PURPLE:
                amount = purplePieceAmount;
                break;
            case StampRank.BRONZE:
                amount = bronzePieceAmount;
                break;
            case StampRank.SILVER:
                amount = silverPieceAmount;
                break;
            case StampRank.GOLD:
                amount = goldPieceAmount;
                break;
        }

        return amount;
    }

    public static int completionIndexByPieceAmount(LocationContext location, StampRank rank, int pieces) {
        // Example with a per-rank amount of 10 and base 0: thresholds are 10, 20, 30. For 35
        // pieces, 10<=35 gives index 1 and a total of 30, 30<=35 gives index 2 and a total of 60,
        // and 60>35 stops, returning 2.
        var threshold = thresholdByCompletionIndex(location, rank, 0);
        var completionIndex = 0;

        while (threshold <= pieces) {
            completionIndex++;
            threshold += thresholdByCompletionIndex(location, rank, completionIndex);
        }

        return completionIndex;
    }

    public static int pieceAmountByCompletionIndex(LocationContext location, StampRank rank, int completionIndex) {
        var pieces = 0;

        // Sums thresholds 0 through completionIndex. With an amount of 10 and base 0, index 1
        // gives 10+20=30, the total at which index 2 is reached.
        for (var i = 0; i < completionIndex + 1; i++) {
            pieces += thresholdByCompletionIndex(location, rank, i);
        }

        return pieces;
    }

    public static int thresholdByCompletionIndex(LocationContext location, StampRank rank, int completionIndex) {
        // The threshold is the rank's configured amount times (index + location base + 1); a
        // higher base makes every step bigger.
        return MainGame.instance.settingsContext.stampCompletionAmounts[(int) rank - 1] *
               (completionIndex + location.baseStampCompletionIndex + 1);
    }

    public int addStampPiecesByRank(StampRank rank, int amount) {
        var previousIndex = 0;
        var gained = 0;
        // Finds the location whose enum value is locationIndex + 1, so locationIndex is one less
        // than that enum value.
        var location = DownloadManager.instance.locations.Find(loc => (int) loc.location == locationIndex + 1);

        switch (rank) {
            case StampRank.RED:
                // The index is recomputed from the whole running total, so one large add can gain
                // several indices. For example, with thresholds of 10 and 20, going from 5 to 35
                // pieces gains 2.
                redPieceAmount += amount;
                previousIndex = redCompletionIndex;
                redCompletionIndex = completionIndexByPieceAmount(location, rank, redPieceAmount);
                gained = redCompletionIndex - previousIndex;
                break;
            case StampRank.BLUE:
                bluePieceAmount += amount;
                previousIndex = blueCompletionIndex;
                blueCompletionIndex = completionIndexByPieceAmount(location, rank, bluePieceAmount);
                gained = blueCompletionIndex - previousIndex;
                break;
            case StampRank.GREEN:
                greenPieceAmount += amount;
                previousIndex = greenCompletionIndex;
                greenCompletionIndex = completionIndexByPieceAmount(location, rank, greenPieceAmount);
                gained = greenCompletionIndex - previousIndex;
                break;
            case StampRank.ORANGE:
                orangePieceAmount += amount;
                previousIndex = orangeCompletionIndex;
                orangeCompletionIndex = completionIndexByPieceAmount(location, rank, orangePieceAmount);
                gained = orangeCompletionIndex - previousIndex;
                break;
            case StampRank.PURPLE:
                purplePieceAmount += amount;
                previousIndex = purpleCompletionIndex;
                purpleCompletionIndex = completionIndexByPieceAmount(location, rank, purplePieceAmount);
                gained = purpleCompletionIndex - previousIndex;
                break;
            case StampRank.BRONZE:
                bronzePieceAmount += amount;
                previousIndex = bronzeCompletionIndex;
                bronzeCompletionIndex = completionIndexByPieceAmount(location, rank, bronzePieceAmount);
                gained = bronzeCompletionIndex - previousIndex;
                break;
            case StampRank.SILVER:
                silverPieceAmount += amount;
                previousIndex = silverCompletionIndex;
                silverCompletionIndex = completionIndexByPieceAmount(location, rank, silverPieceAmount);
                gained = silverCompletionIndex - previousIndex;
                break;
            case StampRank.GOLD:
                goldPieceAmount += amount;
                previousIndex = goldCompletionIndex;
                goldCompletionIndex = completionIndexByPieceAmount(location, rank, goldPieceAmount);
                gained = goldCompletionIndex - previousIndex;
                break;
        }

        // One reward avatar is granted per index gained; NONE leaves gained at 0 and grants
        // nothing.
        for (var i = 0; i < gained; i++) {
            UserInfo.instance.gainAvatar(location.stamps[(int) rank - 1].rewardAvatarIndex);
        }

        return gained;
    }

    public void turnInCollection() {
        // Raises the count, which triggers updateMaxCollect, then saves the user data.
        turnInCount++;
        UserInfo.instance.save(false);
    }

    public enum StampRank {
        /// <summary>
        /// NONE is left out of stampTypeCount, and rank - 1 indexes the per-rank settings and
        /// location stamp arrays.
        /// </summary>
        NONE = 0,
        RED = 1,
        BLUE = 2,
        GREEN = 3,
        ORANGE = 4,
        PURPLE = 5,
        BRONZE = 6,
        SILVER = 7,
        GOLD = 8
    }
}
