/*
 * Runs a tutorial as a series of messages shown one at a time in a single FTUX popup. queueMessage
 * appends to a static queue and opens the popup only for the first message, which showMessage then
 * displays. closeMessage removes the head, runs its onComplete, and either shows the next message
 * or closes the popup. Text is revealed one character every 0.01 seconds: a first click reveals it
 * all and a second click advances. Any game state change empties the queue and closes the popup,
 * and showLobbyFTUX builds the lobby tour from these pieces.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using com.absolute.system;

/// <summary>
/// One tutorial step. A null arrowPos hides the arrow, and pos picks the top or bottom layout.
/// onStart runs just before the message is bound, and onComplete runs when the message leaves the
/// head of the queue.
/// </summary>
public class FtuxMessage
{
    public string message;
    public Transform arrowPos;
    public Action onStart;
    public Action onComplete;
    public bool hasSkipButton;
    public Ftux.FtuxPosition pos;
}

public class Ftux : Popup
{
    /// <summary>
    /// These are y positions for TOP messages. bindUI negates each one for BOTTOM, so the message
    /// panel sits at 369 or at -369.
    /// </summary>
    private const float MESSAGE_Y_POS = 369f;
    private const float SHADOW_Y_POS = 500f;
    private const float MASCOT_Y_POS = 242f;
    private const float SKIP_Y_POS = 200f;

    public enum FtuxPosition
    {
        TOP,
        BOTTOM
    }
    
    [SerializeField]
    private RectTransform messageRect;

    [SerializeField]
    private RectTransform mascotRect;

    [SerializeField]
    private RectTransform shadowRect;

    [SerializeField]
    private RectTransform skipButton;

    [SerializeField]
    private TMP_Text messageText;

    [SerializeField]
    private GameObject arrow;

    /// <summary>
    /// The queue is static, so it outlives any popup instance. Index 0 is the message on screen,
    /// and queueMessage, showMessage and closeMessage all depend on that.
    /// </summary>
    private static List<FtuxMessage> _queue = new List<FtuxMessage>();

    /// <summary>
    /// This is false while characters are still being revealed, and onClick uses it to choose
    /// between revealing and advancing.
    /// </summary>
    private bool _fullyShowingMessage;

    private bool _subscribedToEvents;

    private void Awake()
    {
        subscribeToEvents(true);
    }

    private void OnDestroy()
    {
        subscribeToEvents(false);
    }

    private void subscribeToEvents(bool subscribe)
    {
        // The flag stops the handler from being added twice or removed when it was never added.
        if (_subscribedToEvents == subscribe)
        {
            return;
        }
        _subscribedToEvents = subscribe;
        if (subscribe)
        {
            MainGame.instance.StateChangedEvent += onGameStateChanged;
        }
        else
        {
            MainGame.instance.StateChangedEvent -= onGameStateChanged;
        }
    }

    private void onGameStateChanged(MainGame.GameState oldState, MainGame.GameState newState)
    {
        // The queue is cleared first, so closeMessage finds no head and runs no onComplete. It
        // then closes the popup.
        _queue.Clear();
        closeMessage(true);
    }

    /// <summary>
    /// Duplicates are matched by reference and ignored. Only the call that makes the queue length 1
    /// opens the popup and applies closeOpenPopups. Later calls only append, and their message
    /// waits for closeMessage.
    /// </summary>
    public static void queueMessage(FtuxMessage message, bool closeOpenPopups = true)
    {
        if (_queue.Contains(message))
        {
            return;
        }
        
        _queue.Add(message);
        if (_queue.Count > 1)
        {
            return;
        }

        // The FTUX context is read by indexing the popups list with the PopupId value.
        PopupManager.instance.popups[(int)PopupManager.PopupId.FTUX].closeAllOnOpen = closeOpenPopups;
        PopupManager.instance.openPopup(PopupManager.PopupId.FTUX, (Ftux popup) =>
        {
            popup.showMessage();
            popup.show(true);
        });
    }

    public override void close()
    {
        show(false, () =>
        {
            base.close();
        });
    }

    private void showMessage()
    {
        // This needs a non-empty queue. onStart runs before the UI is bound and the text animation
        // starts.
        if (_queue[0].onStart != null)
        {
            _queue[0].onStart();
        }

        bindUI(_queue[0]);
        animateMessage(_queue[0]);
    }

    private void closeMessage(bool ignoreNext = false)
    {

        // With a queue of three, closing the first message runs its onComplete and removes it. The
        // second message is then shown, and the popup closes only after the third one is closed.
        if (_queue.Count > 0)
        {
            if (_queue[0].onComplete != null)
            {
                _queue[0].onComplete();
            }

            _queue[0] = null;
            _queue.RemoveAt(0);
        }

        if (_queue.Count > 0 && !ignoreNext)
        {
            showMessage();
        }
        else
        {
            close();
        }
    }

    public void onClick()
    {
        if (!_fullyShowingMessage)
        {
            // This cancels the pending character timers so they stop adding visible characters
            // once the full text is shown.
            LeanTween.StopByName("showingMessage");
            messageText.maxVisibleCharacters = messageText.text.Length;
            _fullyShowingMessage = true;
        }
        else
        {
            SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
            closeMessage();
        }
    }

    public void onSkipClick()
    {
        SoundManager.instance.playSound(SoundManager.Sound.CLICK3);
        // closeMessage(true) runs the current message's onComplete and closes the popup. skipFtux
        // then clears the remaining messages without running their onComplete.
        closeMessage(true);
        skipFtux();
    }

    private void animateMessage(FtuxMessage message)
    {
        _fullyShowingMessage = false;
        messageText.maxVisibleCharacters = 0;
        messageText.text = message.message;

        // One timer is scheduled per character at i * 0.01 seconds, so an 80-character message
        // finishes after about 0.79 seconds. An empty message schedules no timers, so the flag
        // stays false until the first click.
        for (int i = 0; i < message.message.Length; i++)
        {
            // A copy of i is captured, so each timer compares its own index with the last one.
            int iter = i;
            Utils.leanSetTimeout(i * 0.01f, () =>
            {
                messageText.maxVisibleCharacters++;
                // Only the last timer marks the text as fully shown. Length also counts rich-text
                // tag characters, so for a message with tags the flag is set some time after all
                // visible text has appeared.
                if (iter == message.message.Length - 1)
                {
                    _fullyShowingMessage = true;
                }
            }, gameObject).setName("showingMessage");
        }
    }

    private void bindUI(FtuxMessage message)
    {
        if (messageRect != null)
        {
            // TOP uses the positive constant and BOTTOM uses its negation. The same rule applies
            // to the mascot, shadow and skip button.
            float yPos = (message.pos == FtuxPosition.TOP) ? MESSAGE_Y_POS : -MESSAGE_Y_POS;
            messageRect.localPosition = new Vector3(messageRect.localPosition.x, yPos, 0f);
        }

        if (mascotRect != null)
        {
            float yPos = (message.pos == FtuxPosition.TOP) ? MASCOT_Y_POS : -MASCOT_Y_POS;
            mascotRect.localPosition = new Vector3(mascotRect.localPosition.x, yPos, 0f);
        }

        if (shadowRect != null)
        {
            float yPos = (message.pos == FtuxPosition.TOP) ? SHADOW_Y_POS : -SHADOW_Y_POS;
            shadowRect.localPosition = new Vector3(shadowRect.localPosition.x, yPos, 0f);

        }

        if (arrow != null)
        {
            bool showArrow = message.arrowPos != null;
            arrow.SetActive(showArrow);

            if (showArrow)
            {
                // The arrow takes the target's world x and y and sets z to 0. For a TOP message it
                // is turned 180 degrees.
                arrow.transform.position = new Vector3(message.arrowPos.position.x, message.arrowPos.position.y, 0f);
                arrow.transform.localEulerAngles = (message.pos == FtuxPosition.TOP) ? new Vector3(0f, 0f, 180f) : Vector3.zero;
            }
        }

        if (skipButton != null)
        {
            // The skip button shows whenever more messages are waiting or the message asks for it.
            skipButton.gameObject.SetActive(_queue.Count > 1 || message.hasSkipButton);
            float yPos = (message.pos == FtuxPosition.TOP) ? SKIP_Y_POS : -SKIP_Y_POS;
            skipButton.localPosition = new Vector3(skipButton.localPosition.x, yPos);
        }
    }

    /// <summary>
    /// This sets the four in-game tutorial keys to 1 and drops every queued message.
    /// </summary>
    public void skipFtux()
    {
        PlayerPrefs.SetInt("inGameFtuxFirstDaub", 1);
        PlayerPrefs.SetInt("inGameFtuxFirstBingo", 1);
        PlayerPrefs.SetInt("inGameFtuxFirstBall", 1);
        PlayerPrefs.SetInt("inGameFtuxFirstPowerup", 1);
        _queue.Clear();
    }

    /// <summary>
    /// This deletes the same four keys that skipFtux sets.
    /// </summary>
    public static void resetInGameFtux()
    {
        PlayerPrefs.DeleteKey("inGameFtuxFirstDaub");
        PlayerPrefs.DeleteKey("inGameFtuxFirstBingo");
        PlayerPrefs.DeleteKey("inGameFtuxFirstBall");
        PlayerPrefs.DeleteKey("inGameFtuxFirstPowerup");
    }

    public static void showLobbyFTUX(bool fromSettings = false)
    {
        // Outside MAIN_LOBBY nothing is closed, shown or queued. In the lobby, the card select
        // popup is closed, the lobby is shown and the in-game keys are cleared before the tour is
        // queued.
        if(MainGame.instance.state != MainGame.GameState.MAIN_LOBBY)
        {
            //Not in lobby -> do nothing!
            return;
        }

        //Close Card Select just in case!
        CardSelect cardSelect = PopupManager.instance.getOpenPopup<CardSelect>(PopupManager.PopupId.CARD_SELECT);
        if (cardSelect != null)
        {
            cardSelect.close();
        }

        MainLobby.instance.show(true, false, 0f);


        resetInGameFtux(); //only calls when lobby ftux is beginning!

        // Each step gets a new instance, because queueMessage matches duplicates by reference and
        // would drop a reused object. A normal start queues 13 messages; fromSettings skips the
        // greeting and the closing message and queues 11.
        FtuxMessage message;
        if (!fromSettings)
        {
            message = new FtuxMessage();
            message.message = "Hey there! I'm Abradoodle. Let's go over a couple things before you start playing!";
            message.pos = FtuxPosition.BOTTOM;
            message.hasSkipButton = true;
            // The first queued message opens the popup and is shown at once, while every later
            // queueMessage call only appends.
            queueMessage(message);
        }

        //xp
        message = new FtuxMessage();
        message.message = "This is your <color=yellow>Level Meter</color>. Fill the Level Meter by earning XP.  You earn XP by playing rounds of Bingo!  Reaching higher levels unlocks new Bingo locations and features!";
        message.arrowPos = TopHUD.instance.levelDisplay.transform;
        message.pos = FtuxPosition.BOTTOM;
        message.hasSkipButton = true;
        queueMessage(message); //bottom

        //tickets
        message = new FtuxMessage();
        message.message = "Tickets are used to play each round of bingo.";
        message.arrowPos = TopHUD.instance.ticketDisplay.transform;
        message.pos = FtuxPosition.BOTTOM;
        message.hasSkipButton = true;
        queueMessage(message);

        //coins
        message = new FtuxMessage();
        message.message = "Coins are used to buy powerups, keys, and daub colors!";
        message.arrowPos = TopHUD.instance.coinDisplay.transform;
        message.pos = FtuxPosition.BOTTOM;
        message.hasSkipButton = true;
        queueMessage(message);

        //powerups
        message = new FtuxMessage();
        message.message = "You can trade coins for powerups here. Powerups can greatly increase your chance of winning Bingo and additional rewards!";
        message.arrowPos = TopHUD.instance.powerupDisplay.transform;
        message.pos = FtuxPosition.BOTTOM;
        message.hasSkipButton = true;
        queueMessage(message);

        //keys
        message = new FtuxMessage();
        message.message = "You can trade coins for keys here. Keys are used to open chests that you'll earn playing bingo!  Chests can contain many different types of rewards!";
        message.arrowPos = TopHUD.instance.keyDisplay.transform;
        message.pos = FtuxPosition.BOTTOM;
        message.hasSkipButton = true;
        queueMessage(message);

        //user display
        message = new FtuxMessage();
        message.message = "Customize your name, avatar, daubber and daub colors here! Personalize your Bingo!";
        message.arrowPos = MainLobby.instance.userDisplayButton.transform;
        // TOP places the message above center and flips the arrow.
        message.pos = FtuxPosition.TOP;
        message.hasSkipButton = true;
        queueMessage(message);

        //team
        message = new FtuxMessage();
        message.message = "Once you reach level 5, you can choose a team for additional Bonuses!";
        message.arrowPos = MainLobby.instance.teamButton.transform;
        message.pos = FtuxPosition.TOP;
        message.hasSkipButton = true;
        queueMessage(message);

        //leaderboard
        message = new FtuxMessage();
        message.message = "Once you reach level 3, you can compete daily for great rewards and status!";
        message.arrowPos = MainLobby.instance.leaderboardButton.transform;
        message.pos = FtuxPosition.TOP;
        message.hasSkipButton = true;
        queueMessage(message);

        //achievements
        message = new FtuxMessage();
        message.message = "Complete achievements here to fill your awardometer for a free chest full of prizes!";
        message.arrowPos = MainLobby.instance.achievementButton.transform;
        message.pos = FtuxPosition.TOP;
        message.hasSkipButton = true;
        queueMessage(message);

        //boosts
        message = new FtuxMessage();
        message.message = "Use coins to activate special boosters like double xp or faster free tickets!";
        message.arrowPos = MainLobby.instance.boostShopButton.transform;
        message.pos = FtuxPosition.TOP;
        message.hasSkipButton = true;
        queueMessage(message);

        //collect
        message = new FtuxMessage();
        message.message = "Collect your free tickets here, free tickets are available every day!";
        message.arrowPos = MainLobby.instance.collectButton.transform;
        message.pos = FtuxPosition.TOP;
        message.hasSkipButton = true;
        queueMessage(message);

        if (!fromSettings)
        {
            message = new FtuxMessage();
            message.message = "Click on the picture frames in the lobby to play a round of Bingo in that location.";
            message.pos = FtuxPosition.BOTTOM;
            message.hasSkipButton = true;
            queueMessage(message);
        }
    }

}
