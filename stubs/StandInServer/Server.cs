// Stand-in (see Program.cs): the HTTP side. The login chain under /gameLogin, with an RSA key pair
// of its own and a check against the accounts it was started with, and the blobs of BuildStore
// under /builds/. Repeated slashes in a path count as one.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public sealed class Server : IDisposable
    {
        private const string InvalidCredentials = "Invalid username or password.";

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> accounts;
        private readonly string launcherVersion;
        // Name -> address of each game server that GetServerList answers with, in order.
        private readonly List<KeyValuePair<string, string>> servers;
        private readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);
        // Login id (from Meet) -> account name (from ExchangeName, "" until then).
        private readonly ConcurrentDictionary<string, string> logins = new ConcurrentDictionary<string, string>();
        // Game session id (from ExchangeCredentials) -> account name.
        private readonly ConcurrentDictionary<string, string> sessions = new ConcurrentDictionary<string, string>();

        public BuildStore Builds { get; }
        public string LoginAddress { get; }
        public string BuildsAddress { get; }

        public Server(int port, string buildsDir, IDictionary<string, string> accounts, string launcherVersion = "187", int chunkSize = 256, IEnumerable<KeyValuePair<string, string>> servers = null)
        {
            Builds = new BuildStore(buildsDir, chunkSize);
            this.accounts = new Dictionary<string, string>(accounts);
            this.launcherVersion = launcherVersion;
            this.servers = (servers ?? new[] { new KeyValuePair<string, string>("Stand-in", "localhost:7777") }).ToList();

            string root = "http://127.0.0.1:" + port + "/";
            LoginAddress = root + "gameLogin";
            BuildsAddress = root + "builds/";

            listener.Prefixes.Add(root);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }

                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = Regex.Replace(Uri.UnescapeDataString(context.Request.Url.AbsolutePath), "/+", "/");
                byte[] body = null;

                if (path.StartsWith("/builds/"))
                {
                    Builds.Blobs.TryGetValue(path.Substring("/builds/".Length), out body);
                }
                else if (path == "/gameLogin/getversion")
                {
                    string version = GetVersion(context.Request.QueryString);
                    body = version == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Value = version }));
                    response.StatusCode = version == null ? 403 : 200;
                }
                else if (path.StartsWith("/gameLogin/") && context.Request.HttpMethod == "POST")
                {
                    string request = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    string answer = Login(path.Substring("/gameLogin/".Length), JObject.Parse(request));
                    body = answer == null ? null : Encoding.UTF8.GetBytes(answer);
                    response.ContentType = "application/json";
                }

                if (body == null && response.StatusCode == 200)
                {
                    response.StatusCode = 404;
                }

                body = body ?? new byte[0];
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// targetEnv=PTRPatcher gives the launcher's version; targetEnv=PTR the latest build, for a
        /// login id that Meet gave out. Anything else is refused (null).
        /// </summary>
        private string GetVersion(NameValueCollection query)
        {
            if (query["targetEnv"] == "PTRPatcher")
            {
                return launcherVersion;
            }

            if (query["targetEnv"] == "PTR" && logins.ContainsKey(query["loginGuid"] ?? ""))
            {
                return Builds.Latest;
            }

            return null;
        }

        private string Login(string stage, JObject request)
        {
            string loginGuid = (string)request["LoginGuid"] ?? "";

            switch (stage)
            {
                case "Meet":
                case "MeetCute":
                    string id = Guid.NewGuid().ToString();
                    logins[id] = "";
                    return Answer(1, "", id);

                case "Greet":
                    return logins.ContainsKey(loginGuid) ? Answer(1, "", rsa.ToXmlString(false)) : Answer(0, "Unknown login.", "");

                case "ExchangeName":
                    string name = Decrypt((string)request["AccountName"]);
                    if (name == null || !accounts.ContainsKey(name) || !logins.ContainsKey(loginGuid))
                    {
                        return Answer(0, InvalidCredentials, "");
                    }

                    logins[loginGuid] = name;
                    return Answer(1, "", "");

                case "ExchangeCredentials":
                    string password = Decrypt((string)request["Password"]);
                    if (password == null || !logins.TryGetValue(loginGuid, out string account) || !accounts.TryGetValue(account, out string expected) || password != expected)
                    {
                        return Answer(0, InvalidCredentials, "");
                    }

                    string session = Guid.NewGuid().ToString();
                    sessions[session] = account;
                    return Answer(1, "", session);

                case "GetServerList":
                    if (!sessions.ContainsKey(loginGuid))
                    {
                        return "";
                    }

                    return JsonConvert.SerializeObject(servers.Select(s =>
                        new { ServerName = s.Key, ServerAddress = s.Value, ServerLoad = "Low", ServerLoadValue = 0, ServerVersion = Builds.Latest }));
            }

            return null;
        }

        private static string Answer(int code, string message, string value)
        {
            return JsonConvert.SerializeObject(new { Code = code, Message = message, Value = value });
        }

        /// <summary>
        /// Base64 of PKCS#1 v1.5 ciphertext of UTF-8 text; null when it does not decrypt.
        /// </summary>
        private string Decrypt(string base64)
        {
            try
            {
                lock (rsa)
                {
                    return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(base64), false));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
