// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): no push service here, so a token or message arrives only when a test or the start's `call` sends one (receiveToken, receiveMessage).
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

        // Stand-in only: what the push service would deliver, sent by a test or the start's `call`.
        // Handlers left by the scripts of an earlier game (destroyed) are passed over.
        public static void receiveToken(string token)
        {
            deliver(_tokenReceived, new TokenReceivedEventArgs(token));
        }

        // data: the message's data payload as key=value pairs joined by '&', URL-encoded.
        public static void receiveMessage(string from, string data)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string pair in (data ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                values[Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            deliver(_messageReceived, new MessageReceivedEventArgs(new FirebaseMessage(from, values)));
        }

        private static void deliver<T>(EventHandler<T> handlers, T args)
        {
            if (handlers == null) return;
            foreach (EventHandler<T> handler in handlers.GetInvocationList())
            {
                UnityEngine.Object owner = handler.Target as UnityEngine.Object;
                if (handler.Target is UnityEngine.Object && !owner) continue;
                handler(null, args);
            }
        }
    }
}
