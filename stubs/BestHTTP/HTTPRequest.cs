// Stand-in for BestHTTP.HTTPRequest (Best HTTP): a real request over one shared HttpClient; progress and the finished callback run on the engine's frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);

    public class HTTPRequest
    {
        /// <summary>
        /// The connect timeout is fixed at 20 s for every request in this stub, whereas Best HTTP
        /// gives each request its own ConnectTimeout, 20 s by default.
        /// </summary>
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { ConnectTimeout = TimeSpan.FromSeconds(20) })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        private const int CHUNK_SIZE = 16 * 1024;

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; private set; }

        /// <summary>Called once on the frame loop when the request ends (finished, error, aborted or timed out).</summary>
        public OnRequestFinishedDelegate Callback;

        /// <summary>Called on the frame loop as the body arrives, with the bytes read so far and the full length.</summary>
        public OnDownloadProgressDelegate OnProgress;

        /// <summary>Time allowed for the whole request, from Send to the last byte. Best HTTP's default is 60 s.</summary>
        public TimeSpan Timeout = TimeSpan.FromSeconds(60);

        /// <summary>Body sent as is.</summary>
        public byte[] RawData;

        public HTTPRequestStates State { get; private set; }
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private CancellationTokenSource _cancel;
        private volatile bool _aborted;
        private bool _sent;

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
            State = HTTPRequestStates.Initial;
        }

        public void SetHeader(string name, string value)
        {
            _headers[name] = value;
        }

        public HTTPRequest Send()
        {
            if (_sent) return this;
            _sent = true;
            State = HTTPRequestStates.Processing;
            _cancel = new CancellationTokenSource();
            EngineLoop.BeginWork();
            Task.Run(run);
            return this;
        }

        /// <summary>Stops the request; its callback still runs, with State Aborted, unless it was cleared first.</summary>
        public void Abort()
        {
            if (!_sent || _aborted) return;
            _aborted = true;
            try { _cancel.Cancel(); } catch (ObjectDisposedException) { }
        }

        private async Task run()
        {
            HTTPRequestStates state;
            HTTPResponse response = null;
            Exception exception = null;
            _cancel.CancelAfter(Timeout);
            try
            {
                using (HttpRequestMessage message = buildMessage())
                using (HttpResponseMessage reply = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, _cancel.Token))
                {
                    long length = reply.Content.Headers.ContentLength ?? -1;
                    MemoryStream body = new MemoryStream(length > 0 ? (int)Math.Min(length, int.MaxValue) : CHUNK_SIZE);
                    using (Stream stream = await reply.Content.ReadAsStreamAsync(_cancel.Token))
                    {
                        byte[] buffer = new byte[CHUNK_SIZE];
                        int read;
                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, _cancel.Token)) > 0)
                        {
                            body.Write(buffer, 0, read);
                            // Without a known length, the one report comes at the end.
                            if (length > 0) postProgress(body.Length, length);
                        }
                    }
                    if (length <= 0 && body.Length > 0) postProgress(body.Length, body.Length);
                    response = new HTTPResponse((int)reply.StatusCode, body.ToArray());
                    state = HTTPRequestStates.Finished;
                }
            }
            catch (Exception e)
            {
                if (_aborted)
                {
                    state = HTTPRequestStates.Aborted;
                }
                else if (e is OperationCanceledException && _cancel.IsCancellationRequested)
                {
                    state = HTTPRequestStates.TimedOut;
                    exception = new TimeoutException("The request did not finish in " + Timeout + ".", e);
                }
                else if (isConnectTimeout(e))
                {
                    state = HTTPRequestStates.ConnectionTimedOut;
                    exception = e;
                }
                else
                {
                    state = HTTPRequestStates.Error;
                    exception = e;
                }
            }
            finally
            {
                _cancel.Dispose();
            }

            EngineLoop.Post(() =>
            {
                if (_aborted) state = HTTPRequestStates.Aborted;
                State = state;
                Response = state == HTTPRequestStates.Finished ? response : null;
                Exception = exception;
                if (Callback != null) Callback(this, Response);
            });
            EngineLoop.EndWork();
        }

        private HttpRequestMessage buildMessage()
        {
            // Every method other than Post goes out as GET in this stub, whereas Best HTTP sends
            // Put, Delete, Head and its other methods as named.
            HttpRequestMessage message = new HttpRequestMessage(MethodType == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, Uri);
            if (RawData != null)
            {
                message.Content = new ByteArrayContent(RawData);
            }
            foreach (KeyValuePair<string, string> header in _headers)
            {
                if (message.Headers.TryAddWithoutValidation(header.Key, header.Value)) continue;
                if (message.Content != null)
                {
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }
            return message;
        }

        private void postProgress(long downloaded, long length)
        {
            EngineLoop.Post(() =>
            {
                if (_aborted || OnProgress == null) return;
                OnProgress(this, downloaded, length);
            });
        }

        private static bool isConnectTimeout(Exception e)
        {
            for (Exception inner = e; inner != null; inner = inner.InnerException)
            {
                if (inner is TimeoutException) return true;
                SocketException socket = inner as SocketException;
                if (socket != null && socket.SocketErrorCode == SocketError.TimedOut) return true;
            }
            return false;
        }
    }
}
