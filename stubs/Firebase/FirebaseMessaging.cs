// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): no push service here, so no token or message ever arrives.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.Messaging
{
    public class FirebaseMessage
    {
        public string From { get; private set; }
        public IDictionary<string, string> Data { get; private set; }

        public FirebaseMessage(string from, IDictionary<string, string> data)
        {
            From = from;
            Data = data;
        }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; private set; }

        public MessageReceivedEventArgs(FirebaseMessage message)
        {
            Message = message;
        }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; private set; }

        public TokenReceivedEventArgs(string token)
        {
            Token = token;
        }
    }

    public static class FirebaseMessaging
    {
        private static EventHandler<MessageReceivedEventArgs> _messageReceived;
        private static EventHandler<TokenReceivedEventArgs> _tokenReceived;

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived
        {
            add { Debug.Log("[Firebase Messaging] listening for messages"); _messageReceived += value; }
            remove { _messageReceived -= value; }
        }

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add { Debug.Log("[Firebase Messaging] listening for the token"); _tokenReceived += value; }
            remove { _tokenReceived -= value; }
        }
    }
}
