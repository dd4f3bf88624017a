// Stand-in for the Swiftly web API: an HttpListener server with the users, catalogue and rates
// of a JSON data file. It answers only the routes the client libraries call, matched by the end
// of the path since callers put their own endpoint in front.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Swiftly.Api.Auth.Models;
using Swiftly.Api.Contracts.Applications.Models.ApplicationDetails;
using Swiftly.Api.Contracts.Models;
using SwiftlyApi.Models;

namespace SwiftlyApiServer
{
    public class ApiServer : IDisposable
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        private readonly HttpListener _listener = new HttpListener();
        private readonly ServerData _data;
        private readonly Dictionary<string, UserRecord> _sessions = new Dictionary<string, UserRecord>();
        private readonly HashSet<string> _paid = new HashSet<string>();
        private readonly object _sync = new object();

        public ApiServer(string prefix, string dataPath)
        {
            _data = JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(dataPath));
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        /// <summary>
        /// For tests only: records that the user has paid for the application, so the next purchase
        /// call adds it to the library.
        /// </summary>
        public void MarkPaid(string email, string guid)
        {
            lock (_sync) _paid.Add(email + "|" + guid);
        }

        public void Dispose()
        {
            if (_listener.IsListening) _listener.Stop();
            _listener.Close();
        }

        private async Task AcceptLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var path = request.Url.AbsolutePath.TrimEnd('/');
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();

                // Exchange rates are public; every other route needs the app token.
                if (request.HttpMethod == "GET" && path.EndsWith("/rates"))
                {
                    WriteJson(response, 200, new JObject { ["conversion_rates"] = JObject.FromObject(_data.Rates) });
                    return;
                }
                if (request.Headers["Authorization"] != "Bearer " + _data.AppToken)
                {
                    WriteError(response, 401, "Неверный токен приложения");
                    return;
                }

                if (request.HttpMethod == "POST" && path.EndsWith("/broadcasting/auth"))
                    BroadcastAuth(response, HttpUtility.ParseQueryString(body));
                else if (request.HttpMethod == "POST")
                    HandlePost(response, path, string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body));
                else if (request.HttpMethod == "GET")
                    HandleGet(response, path, request.QueryString["user_token"], request.QueryString["guid"]);
                else
                    WriteError(response, 405, "Метод не поддерживается");
            }
            catch (Exception ex)
            {
                WriteError(response, 500, ex.Message);
            }
        }

        private void HandlePost(HttpListenerResponse response, string path, JObject body)
        {
            if (path.EndsWith("/auth/refresh"))
            {
                var user = FindUser((string)body["refreshToken"]);
                if (user == null)
                    WriteError(response, 401, "Сессия истекла, войдите снова");
                else
                {
                    lock (_sync) _sessions.Remove((string)body["refreshToken"]);
                    WriteSignIn(response, user);
                }
            }
            else if (path.EndsWith("/login"))
            {
                var email = (string)body["email"];
                var password = (string)body["password"];
                var user = _data.Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase) && u.Password == password);
                if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
                    WriteError(response, 422, "Введите email и пароль");
                else if (user == null)
                    WriteError(response, 401, "Неверный email или пароль");
                else
                    WriteSignIn(response, user);
            }
            else if (path.EndsWith("/store/apps/purchase"))
                Purchase(response, FindUser((string)body["user_token"]), (string)body["guid"]);
            else
                WriteError(response, 404, "Маршрут не найден");
        }

        private void HandleGet(HttpListenerResponse response, string path, string userToken, string guid)
        {
            var user = FindUser(userToken);
            if (path.EndsWith("/library/applications"))
            {
                if (user == null)
                    WriteError(response, 401, "Пользователь не найден");
                else
                    WriteData(response, _data.Applications.Where(a => Owns(user, a.Guid)).Select(a => ForUser(a, user)).ToList());
            }
            else if (path.EndsWith("/applications"))
                WriteData(response, _data.Applications.Select(a => ForUser(a, user)).ToList());
            else if (path.EndsWith("/applicationDetailed"))
            {
                var app = FindApp(guid);
                if (app == null)
                    WriteError(response, 404, "Приложение не найдено");
                else
                    WriteData(response, ForUser(app, user));
            }
            else if (path.Contains("/download/"))
            {
                var app = FindApp(path.Substring(path.LastIndexOf('/') + 1));
                if (app == null || user == null || !Owns(user, app.Guid))
                    WriteError(response, 403, "Нет доступа к загрузке");
                else
                {
                    var package = BuildPackage(app);
                    response.ContentType = "application/zip";
                    response.ContentLength64 = package.Length;
                    response.OutputStream.Write(package, 0, package.Length);
                    response.Close();
                }
            }
            else
                WriteError(response, 404, "Маршрут не найден");
        }

        private void Purchase(HttpListenerResponse response, UserRecord user, string guid)
        {
            var app = FindApp(guid);
            if (user == null)
                WriteError(response, 401, "Пользователь не найден");
            else if (app == null)
                WriteError(response, 404, "Приложение не найдено");
            else
            {
                lock (_sync)
                {
                    if (!Owns(user, app.Guid) && app.Price > 0 && !_paid.Contains(user.Email + "|" + app.Guid))
                    {
                        WriteError(response, 402, "Приложение не оплачено");
                        return;
                    }
                    if (!Owns(user, app.Guid)) user.Library.Add(app.Guid);
                }
                WriteData(response, ForUser(app, user));
            }
        }

        private void BroadcastAuth(HttpListenerResponse response, System.Collections.Specialized.NameValueCollection form)
        {
            if (FindUser(form["user_token"]) == null)
            {
                WriteError(response, 403, "Нет доступа к каналу");
                return;
            }
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_data.PusherSecret)))
            {
                var signature = hmac.ComputeHash(Encoding.UTF8.GetBytes(form["socket_id"] + ":" + form["channel_name"]));
                var hex = BitConverter.ToString(signature).Replace("-", "").ToLowerInvariant();
                WriteJson(response, 200, new JObject { ["auth"] = _data.PusherKey + ":" + hex });
            }
        }

        /// <summary>
        /// The installable package: the application's executable and its version, in a zip.
        /// </summary>
        private static byte[] BuildPackage(ApplicationDetailedResponse<string> app)
        {
            using (var memory = new MemoryStream())
            {
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(app.Name.Replace(" ", "") + ".exe").Open()))
                        writer.Write($"{app.Name} {app.Metadata.Version} ({app.Guid})");
                    using (var writer = new StreamWriter(zip.CreateEntry("version.txt").Open()))
                        writer.Write(app.Metadata.Version);
                }
                return memory.ToArray();
            }
        }

        private void WriteSignIn(HttpListenerResponse response, UserRecord user)
        {
            var token = Guid.NewGuid().ToString("N");
            lock (_sync) _sessions[token] = user;
            WriteData(response, new UserAuthDto
            {
                Token = token,
                User = new PrivateUserDto { Id = user.Id, Nickname = user.Nickname, UserName = user.UserName, Email = user.Email, Status = "online" }
            });
        }

        private UserRecord FindUser(string token)
        {
            lock (_sync) return token != null && _sessions.TryGetValue(token, out var user) ? user : null;
        }

        private ApplicationDetailedResponse<string> FindApp(string guid) => _data.Applications.FirstOrDefault(a => a.Guid == guid);

        private bool Owns(UserRecord user, string guid)
        {
            lock (_sync) return user != null && user.Library.Contains(guid);
        }

        private ApplicationDetailedResponse<string> ForUser(ApplicationDetailedResponse<string> app, UserRecord user)
        {
            var copy = JsonConvert.DeserializeObject<ApplicationDetailedResponse<string>>(JsonConvert.SerializeObject(app));
            copy.IsHased = Owns(user, app.Guid);
            return copy;
        }

        private static void WriteData<T>(HttpListenerResponse response, T data)
        {
            WriteJson(response, 200, new ApiResponseDto<T> { Status = "success", StatusCode = 200, Message = "OK", Data = data });
        }

        private static void WriteError(HttpListenerResponse response, int statusCode, string message)
        {
            WriteJson(response, statusCode, new ApiResponseDto<object> { Status = "error", StatusCode = statusCode, Message = message });
        }

        private static void WriteJson(HttpListenerResponse response, int statusCode, object value)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, JsonSettings));
            response.StatusCode = statusCode;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private class ServerData
        {
            public string AppToken { get; set; }
            public string PusherKey { get; set; }
            public string PusherSecret { get; set; }
            public Dictionary<string, double> Rates { get; set; }
            public List<UserRecord> Users { get; set; }
            public List<ApplicationDetailedResponse<string>> Applications { get; set; }
        }

        private class UserRecord
        {
            public string Id { get; set; }
            public string Email { get; set; }
            public string Password { get; set; }
            public string Nickname { get; set; }
            public string UserName { get; set; }
            public List<string> Library { get; set; } = new List<string>();
        }
    }
}
