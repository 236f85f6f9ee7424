// Stand-in for the game's web server: a small HttpListener server on 127.0.0.1 that answers what AbsoluteWebServices asks, computed from the request and its own data files (Server/Data), keeping what it is sent in a working folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>
    /// POST version, broadcast, account, support and purchase take a JSON body and answer a JSON
    /// MessageResponse; GET serves the files under Data/files with their real length.
    /// </summary>
    public class GameServer
    {
        // The game's VersionCheckAction and JsonVersionCheckAction travel as their int values.
        private enum VersionCheckAction { UP_TO_DATE, RECOMMEND_UPDATE, OFFER_REWARDED_UPDATE, FORCE_UPDATE }
        private enum JsonVersionCheckAction { UP_TO_DATE, UPDATE_NEEDED }

        // The message the game reads as "the server could not send it".
        private const string SUPPORT_FAILED_CODE = "666";

        private const string SETTINGS_FILE = "server.json";
        private const string CONTENT_FILE = "content.json";
        private const string BROADCASTS_FILE = "broadcasts.json";
        private const string FILES_FOLDER = "files";

        private const string ACCOUNTS_FILE = "accounts.json";
        private const string PURCHASES_FILE = "purchases.json";
        private const string SUPPORT_FILE = "support.json";
        private const string BROADCASTS_SENT_FILE = "broadcasts-sent.json";

        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly string _dataDir;
        private readonly string _workDir;
        private Thread _thread;

        public int port { get; private set; }
        public string url { get { return string.Format("http://127.0.0.1:{0}/", port); } }

        private GameServer(int port_, string workDir_)
        {
            port = port_;
            _workDir = Path.GetFullPath(workDir_);
            _dataDir = Path.Combine(AppContext.BaseDirectory, "Server", "Data");
        }

        /// <summary>
        /// Starts listening on 127.0.0.1:port. The working folder (created if missing) is where the
        /// server keeps accounts, purchases, support messages and the broadcasts it has given.
        /// </summary>
        public static GameServer start(int port, string workDir)
        {
            GameServer server = new GameServer(port, workDir);
            Directory.CreateDirectory(server._workDir);

            server._listener.Prefixes.Add(server.url);
            server._listener.Start();

            server._thread = new Thread(server.run);
            server._thread.IsBackground = true;
            server._thread.Name = "GameServer:" + port;
            server._thread.Start();

            return server;
        }

        public void stop()
        {
            if (!_listener.IsListening) return;

            _listener.Stop();
            _listener.Close();
            _thread.Join();
        }

        private void run()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // Stopped.
                    return;
                }

                // Each request on its own worker, so a long download does not hold up the others.
                ThreadPool.QueueUserWorkItem(_ => handle(context));
            }
        }

        private void handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath.Trim('/');

                if (context.Request.HttpMethod == "GET")
                {
                    serveFile(context, path);
                    return;
                }

                JObject body = readBody(context.Request);
                JObject reply;
                switch (path)
                {
                    case "version": reply = checkVersion(body); break;
                    case "broadcast": reply = giveBroadcast(body); break;
                    case "account": reply = keep(ACCOUNTS_FILE, body); break;
                    case "purchase": reply = keep(PURCHASES_FILE, body); break;
                    case "support": reply = keepSupportMessage(body); break;
                    default:
                        sendJson(context, 404, failure("404", "Unknown request: " + path));
                        return;
                }

                sendJson(context, 200, reply);
            }
            catch (Exception e)
            {
                try
                {
                    sendJson(context, 500, failure("500", e.Message));
                }
                catch (Exception)
                {
                    // The client has gone away.
                }
            }
        }

        private static JObject readBody(HttpListenerRequest request)
        {
            string text;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }

            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }

        private static void sendJson(HttpListenerContext context, int status, JObject reply)
        {
            byte[] data = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        private static JObject success()
        {
            JObject reply = new JObject();
            reply["success"] = true;
            return reply;
        }

        private static JObject failure(string code, string error)
        {
            JObject reply = new JObject();
            reply["success"] = false;
            reply["code"] = code;
            reply["error"] = error;
            return reply;
        }

        private static string md5Of(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        /// <summary>
        /// The app version against the server's current and minimum versions picks the update
        /// advice; the content md5 against the md5 of the server's content file decides whether the
        /// content goes along.
        /// </summary>
        private JObject checkVersion(JObject body)
        {
            // A server.json in the working folder (a test's, or one written by hand) overrides the shipped one.
            string settingsPath = Path.Combine(_workDir, SETTINGS_FILE);
            JObject settings = JObject.Parse(File.ReadAllText(File.Exists(settingsPath) ? settingsPath : Path.Combine(_dataDir, SETTINGS_FILE)));
            int version = body.Value<int?>("version") ?? 0;
            int currentVersion = settings.Value<int>("currentVersion");
            int minimumVersion = settings.Value<int>("minimumVersion");

            VersionCheckAction versionAction = VersionCheckAction.UP_TO_DATE;
            if (version < minimumVersion)
            {
                versionAction = VersionCheckAction.FORCE_UPDATE;
            }
            else if (version < currentVersion)
            {
                versionAction = settings.Value<bool>("rewardedUpdate") ? VersionCheckAction.OFFER_REWARDED_UPDATE : VersionCheckAction.RECOMMEND_UPDATE;
            }

            byte[] content = File.ReadAllBytes(Path.Combine(_dataDir, CONTENT_FILE));
            string contentMd5 = md5Of(content);

            JObject reply = success();
            reply["versionAction"] = (int)versionAction;
            reply["md5"] = contentMd5;

            if (body.Value<string>("md5") == contentMd5)
            {
                reply["jsonAction"] = (int)JsonVersionCheckAction.UP_TO_DATE;
            }
            else
            {
                JObject config = JObject.Parse(Encoding.UTF8.GetString(content));
                config["success"] = true;
                config["md5"] = contentMd5;

                reply["jsonAction"] = (int)JsonVersionCheckAction.UPDATE_NEEDED;
                reply["json_config"] = config;
            }

            return reply;
        }

        /// <summary>
        /// The first broadcast of the server's list that this device has not been given yet, with
        /// the name, e-mail and opt-in of the device's last account update. Each broadcast is given
        /// once per device.
        /// </summary>
        private JObject giveBroadcast(JObject body)
        {
            string device = body.Value<string>("device") ?? string.Empty;
            // A broadcasts.json in the working folder (an operator's, written by hand) overrides the shipped one.
            string broadcastsPath = Path.Combine(_workDir, BROADCASTS_FILE);
            JArray broadcasts = JArray.Parse(File.ReadAllText(File.Exists(broadcastsPath) ? broadcastsPath : Path.Combine(_dataDir, BROADCASTS_FILE)));

            JObject reply = success();

            lock (_lock)
            {
                JObject account = null;
                foreach (JObject record in readRecords(ACCOUNTS_FILE))
                {
                    if (record.Value<string>("device") == device) account = record;
                }

                if (account != null)
                {
                    reply["showName"] = account.Value<string>("name") ?? string.Empty;
                    reply["email"] = account.Value<string>("email") ?? string.Empty;
                    reply["optIn"] = (account.Value<bool?>("optIn") ?? false) ? "1" : "0";
                }

                HashSet<string> given = new HashSet<string>();
                foreach (JObject record in readRecords(BROADCASTS_SENT_FILE))
                {
                    if (record.Value<string>("device") == device) given.Add(record.Value<string>("id"));
                }

                foreach (JObject broadcast in broadcasts)
                {
                    string id = broadcast.Value<string>("id");
                    if (given.Contains(id)) continue;

                    JObject message = new JObject();
                    message["msg"] = broadcast.Value<string>("msg");
                    JToken attached = broadcast["attached"];
                    message["attached"] = attached != null ? attached.ToString(Formatting.None) : string.Empty;
                    reply["broadcast"] = message;

                    JObject sent = new JObject();
                    sent["device"] = device;
                    sent["id"] = id;
                    appendRecord(BROADCASTS_SENT_FILE, sent);
                    break;
                }
            }

            return reply;
        }

        private JObject keep(string fileName, JObject body)
        {
            lock (_lock)
            {
                appendRecord(fileName, body);
            }

            return success();
        }

        /// <summary>
        /// A message with no text, or one the server cannot write down, is answered with "666".
        /// </summary>
        private JObject keepSupportMessage(JObject body)
        {
            if (string.IsNullOrWhiteSpace(body.Value<string>("msg")))
            {
                return failure(SUPPORT_FAILED_CODE, "The message is empty.");
            }

            try
            {
                return keep(SUPPORT_FILE, body);
            }
            catch (IOException e)
            {
                return failure(SUPPORT_FAILED_CODE, e.Message);
            }
            catch (UnauthorizedAccessException e)
            {
                return failure(SUPPORT_FAILED_CODE, e.Message);
            }
        }

        /// <summary>
        /// One JSON object a line, stamped with the time it came in.
        /// </summary>
        private void appendRecord(string fileName, JObject record)
        {
            JObject stamped = new JObject();
            stamped["time"] = DateTime.UtcNow.ToString("o");
            stamped.Merge(record);
            File.AppendAllText(Path.Combine(_workDir, fileName), stamped.ToString(Formatting.None) + "\n");
        }

        private List<JObject> readRecords(string fileName)
        {
            List<JObject> records = new List<JObject>();
            string path = Path.Combine(_workDir, fileName);
            if (!File.Exists(path)) return records;

            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length > 0) records.Add(JObject.Parse(line));
            }

            return records;
        }

        private void serveFile(HttpListenerContext context, string path)
        {
            string root = Path.GetFullPath(Path.Combine(_dataDir, FILES_FOLDER)) + Path.DirectorySeparatorChar;
            string filePath = Path.GetFullPath(Path.Combine(_dataDir, Uri.UnescapeDataString(path)));

            if (!filePath.StartsWith(root, StringComparison.Ordinal) || !File.Exists(filePath))
            {
                sendJson(context, 404, failure("404", "No such file: " + path));
                return;
            }

            byte[] data = File.ReadAllBytes(filePath);
            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
