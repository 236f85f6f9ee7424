/*
 * Connects the game to Firebase Messaging so that push tokens and incoming messages reach the
 * game. tryInit checks Firebase's dependencies, repairs them if needed, and only then attaches the
 * token and message handlers. A new token is handed to AppsFlyer, stored in the game's push
 * settings, saved, and reported to the server in an account update. An incoming message's data
 * fields are read as text and amounts and shown in a popup, and user info is saved two seconds
 * later.
 */
using System;
using com.absolute.data;
using com.absolute.system;
using Firebase;
using Firebase.Messaging;
using UnityEngine;

public class MessageManager : MonoBehaviour
{

    /// <summary>
    /// Set in Awake to the component that woke, and null before that.
    /// </summary>
    public static MessageManager instance;
    public MessageManager ()
    {
    }

    void Awake ()
    {
        instance = this;
    }


    /// <summary>
    /// Overwritten by every dependency check in tryInit, including the re-check inside the repair
    /// continuation.
    /// </summary>
    private DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;

    private static AbsoluteWebServices.OnAccountUpdateMessageSentCompleted accountUpdateMessageHandler;
    private static Action accountUpdateMessageErrorHandler;




    // Use this for initialization
    void Start()
    {
        tryGetIOSToken (4);


    }

    private void tryGetIOSToken(int tries)
    {
        
    }



    public void tryInit()
    {

        dependencyStatus = FirebaseApp.CheckDependencies ();
        if (dependencyStatus != DependencyStatus.Available)
        {

			// This runs only when the first check fails. If the re-check still reports anything
			// other than Available, the error is logged and no handlers are attached.
			FirebaseApp.FixDependenciesAsync().ContinueWith(task => {

				dependencyStatus = FirebaseApp.CheckDependencies();
                if (dependencyStatus == DependencyStatus.Available)
                {
                    Debug.Log("Dependency available - starting firebase");
					InitializeFirebase();
				} else
                {
                    Debug.LogError(
						"Could not resolve all Firebase dependencies: " + dependencyStatus);
                }
			});
        } else
        {
            Debug.Log("Dependency skipped - starting firebase");
			InitializeFirebase();
        }
    }





    private void InitializeFirebase()
    {
        
        // No token or message reaches this class until this subscription runs.
        FirebaseMessaging.MessageReceived += OnMessageReceived;
        FirebaseMessaging.TokenReceived += OnTokenReceived;
        Utils.log("Firebase Messaging Initialized");
    }

    private void OnTokenReceived(object sender, TokenReceivedEventArgs e)
    {
        Debug.Log("Registered Token " + e.Token);

        // The token is saved locally before the account update is sent. The success callback only
        // logs, and null is passed for the error handler.
        AppsFlyer.updateServerUninstallToken(e.Token);
        MainGame.instance.pushNotificationsContext.token = e.Token;
        MainGame.instance.savePushNotificationSettings();

        //Send Notification Update on Account
        AbsoluteWebServices.instance.sendAccountUpdateMessage(() =>
            {
                Utils.log("Firebase sendAccountUpdateMessage Success");
            }
            ,null, true);


    }


    private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
        Debug.Log("Received a new message from: " + e.Message.From);
        AnalyticsManager.instance.LogEvent("notification_received", null);

        // A missing field keeps its default, and TryParse sets 0 on bad text, so a coins value of
        // "abc" gives 0.
        int coins = 0;
        int tickets = 0;
        string message = string.Empty;
        int showInGame = 0;
        if (e.Message.Data.ContainsKey("message"))
        {
            message = e.Message.Data["message"];
        }
        if (e.Message.Data.ContainsKey("showInGame"))
        {
            int.TryParse(e.Message.Data["showInGame"], out showInGame);

        }
        if (e.Message.Data.ContainsKey("coins"))
        {
            int.TryParse(e.Message.Data["coins"], out coins);

        }
        if (e.Message.Data.ContainsKey("tickets"))
        {
            int.TryParse(e.Message.Data["tickets"], out tickets);
        }

        // A message meant for the game shows its text with the amounts; otherwise the amounts
        // alone are collected.
        if (showInGame != 0)
        {
            MessageNotifPopup.open(message, coins, tickets);
        }
        else if (coins > 0 || tickets > 0)
        {
            // For example, showInGame "0" with coins "5" and no tickets opens this popup with 5
            // and 0. Amounts of zero or less open no popup.
            CollectionNotifPopup.open(coins, tickets);
        }

        // The user info save runs two seconds later, after any popup has opened.
        Utils.leanSetTimeout(2f, () =>
            {
                UserInfo.instance.save(false);
            }, null);

    }


}
