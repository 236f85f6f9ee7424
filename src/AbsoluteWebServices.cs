using System;
using System.Text;
using BestHTTP;
using UnityEngine;
using com.absolute.data;
using com.absolute.system;

/// <summary>
/// The game's client for its web server. Every call posts a JSON body to a path under the base URL
/// and reads the reply as a MessageResponse: `success` routes it to the success callback, and a
/// failed reply hands its `code` and `error` to the error callback. Replies arrive through the
/// request's Callback, which runs on the main thread. It sits in the Login scene and survives the
/// scene change.
/// </summary>
public class AbsoluteWebServices : MonoBehaviour
{
    public delegate void OnAccountUpdateMessageSentCompleted();

    private const string VERSION_PATH = "version";
    private const string BROADCAST_PATH = "broadcast";
    private const string ACCOUNT_PATH = "account";
    private const string SUPPORT_PATH = "support";
    private const string PURCHASE_PATH = "purchase";

    private static AbsoluteWebServices _instance;
    public static AbsoluteWebServices instance
    {
        get { return _instance; }
    }

    [SerializeField]
    private string _baseUrl = string.Empty;

    [SerializeField]
    private string _rateUrl = string.Empty;

    [SerializeField]
    private string _storeUrl = string.Empty;

    [Serializable]
    private class VersionCheckRequest
    {
        public string device;
        public int version;
        public string md5;
    }

    [Serializable]
    private class BroadcastRequest
    {
        public string device;
    }

    [Serializable]
    private class AccountUpdateRequest
    {
        public string device;
        public string name;
        public string email;
        public bool optIn;
        public string token;
        public bool pushOptOut;
    }

    [Serializable]
    private class PurchaseRequest
    {
        public string device;
        public PurchaseContext purchase;
    }

    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Sends the app version and the md5 of the content this device holds; the reply says whether
    /// the app should update and, when the content differs, carries the new content and its md5.
    /// </summary>
    public void checkVersion(Action<VersionCheckMessageResponse> onSuccess, Action<string, string> onError)
    {
        VersionCheckRequest body = new VersionCheckRequest();
        body.device = UserInfo.instance.Device;
        body.version = UserInfo.instance.Version;
        body.md5 = DownloadManager.instance.downloadContext.contentMd5;

        post<VersionCheckMessageResponse>(VERSION_PATH, body, onSuccess, onError);
    }

    /// <summary>
    /// Asks for the operator message waiting for this device, with the account details the server
    /// holds for it. A failure comes back as a MessageResponse carrying its code and error.
    /// </summary>
    public void getBroadcast(Action<BroadcastMessageResponse> onSuccess, Action<MessageResponse> onError)
    {
        BroadcastRequest body = new BroadcastRequest();
        body.device = UserInfo.instance.Device;

        post<BroadcastMessageResponse>(BROADCAST_PATH, body, onSuccess, (string code, string error) =>
        {
            MessageResponse response = new MessageResponse();
            response.code = code;
            response.error = error;

            if (onError != null) onError(response);
        });
    }

    /// <summary>
    /// Sends the account details with the saved push-notification settings, whatever the flag.
    /// </summary>
    public void sendAccountUpdateMessage(OnAccountUpdateMessageSentCompleted onComplete = null, Action onError = null, bool includePushNotifications = false)
    {
        AccountUpdateRequest body = new AccountUpdateRequest();
        body.device = UserInfo.instance.Device;
        body.name = UserInfo.instance.Name;
        body.email = UserInfo.instance.Email;
        body.optIn = UserInfo.instance.OptIn;

        body.token = MainGame.instance.pushNotificationsContext.token;
        body.pushOptOut = MainGame.instance.pushNotificationsContext.opt_out;

        post<MessageResponse>(ACCOUNT_PATH, body, (MessageResponse response) =>
        {
            if (onComplete != null) onComplete();
        },
        (string code, string error) =>
        {
            if (onError != null) onError();
        });
    }

    /// <summary>
    /// The context carries the device id, name, e-mail and text. Code "666" is the server's
    /// failure to send the message; any other code is a connection problem.
    /// </summary>
    public void sendSupportMessage(SupportMessageContext context, Action onSuccess, Action<string, string> onError)
    {
        post<MessageResponse>(SUPPORT_PATH, context, (MessageResponse response) =>
        {
            if (onSuccess != null) onSuccess();
        }, onError);
    }

    public void savePurchase(PurchaseContext purchase)
    {
        PurchaseRequest body = new PurchaseRequest();
        body.device = UserInfo.instance.Device;
        body.purchase = purchase;

        post<MessageResponse>(PURCHASE_PATH, body, null, null);
    }

    /// <summary>
    /// Downloads a file; a relative url is taken from the base URL. The request is always
    /// returned. Unless sendNow is set it is not sent yet, so the caller can watch its progress
    /// and send it itself. Completion goes through the request's Callback, so clearing it before
    /// an abort silences both callbacks.
    /// </summary>
    public HTTPRequest getData(string url, bool sendNow, Action<byte[]> onSuccess, Action<string, string> onError = null)
    {
        HTTPRequest request = new HTTPRequest(new Uri(new Uri(_baseUrl), url), HTTPMethods.Get, (HTTPRequest req, HTTPResponse resp) =>
        {
            if (resp != null && resp.IsSuccess)
            {
                if (onSuccess != null) onSuccess(resp.Data);
            }
            else
            {
                string code = resp != null ? resp.StatusCode.ToString() : req.State.ToString();
                string error = resp != null ? resp.DataAsText : (req.Exception != null ? req.Exception.Message : string.Empty);
                Utils.log(string.Format("Download of {0} failed: {1} {2}", url, code, error));

                if (onError != null) onError(code, error);
            }
        });

        if (sendNow)
        {
            request.Send();
        }

        return request;
    }

    public void openRateURL()
    {
        Application.OpenURL(_rateUrl);
    }

    public void openStoreURL()
    {
        Application.OpenURL(_storeUrl);
    }

    /// <summary>
    /// Exactly one of the callbacks runs, once.
    /// </summary>
    private void post<T>(string path, object body, Action<T> onSuccess, Action<string, string> onError) where T : MessageResponse
    {
        HTTPRequest request = new HTTPRequest(new Uri(new Uri(_baseUrl), path), HTTPMethods.Post, (HTTPRequest req, HTTPResponse resp) =>
        {
            T response = null;
            string code;
            string error;

            if (resp == null)
            {
                code = req.State.ToString();
                error = req.Exception != null ? req.Exception.Message : string.Empty;
            }
            else
            {
                code = resp.StatusCode.ToString();
                error = resp.DataAsText;

                try
                {
                    response = JsonUtility.FromJson<T>(resp.DataAsText);
                }
                catch (Exception e)
                {
                    error = e.Message;
                }

                if (response != null && !(resp.IsSuccess && response.success))
                {
                    if (!string.IsNullOrEmpty(response.code)) code = response.code;
                    error = response.error;
                    response = null;
                }
            }

            if (response != null)
            {
                if (onSuccess != null) onSuccess(response);
            }
            else
            {
                Utils.log(string.Format("Request {0} failed: {1} {2}", path, code, error));

                if (onError != null) onError(code, error);
            }
        });

        request.SetHeader("Content-Type", "application/json");
        request.RawData = Encoding.UTF8.GetBytes(JsonUtility.ToJson(body));
        request.Send();
    }
}
