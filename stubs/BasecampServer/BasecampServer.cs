// Stand-in for Basecamp 3 and Launchpad, its sign-in service, which can't be had here. A small
// HTTP server on 127.0.0.1 that serves the calls of BasecampApi (../../shared/basecamp-api.md)
// from data.json beside it: it checks bearer tokens and their expiry, issues access tokens on
// refresh, stores uploads and checks and stores to-dos.
// Usage: BasecampServer.exe PORT [UPLOAD_FOLDER]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Valvanix.BasecampServer
{
    public class BasecampServer : IDisposable
    {
        public class Upload
        {
            public string Name;
            public string ContentType;
            public byte[] Bytes;
        }

        private const int TokenLifetimeSeconds = 1209600;

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, DateTime> _tokens = new Dictionary<string, DateTime>();
        private readonly string _uploadFolder;

        /// <summary>The account, projects, to-do lists, people and tokens served; tests may change it.</summary>
        public readonly JObject Data;
        public readonly Dictionary<string, Upload> Uploads = new Dictionary<string, Upload>();
        public readonly List<JObject> Todos = new List<JObject>();
        public readonly string Address;
        private Task _loop;

        public BasecampServer(int port, string uploadFolder = null)
        {
            Address = "http://127.0.0.1:" + port;
            _uploadFolder = uploadFolder;
            Data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));
            _tokens[(string) Data["access_token"]] = ((DateTime) Data["access_token_expires_at"]).ToUniversalTime();
            _listener.Prefixes.Add(Address + "/");
        }

        public static void Main(string[] args)
        {
            var server = new BasecampServer(int.Parse(args[0]), args.Length > 1 ? args[1] : null);
            server.Start();
            Console.WriteLine("Basecamp stand-in on " + server.Address);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            _loop = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        Respond(await _listener.GetContextAsync());
                    }
                    catch (Exception ex)
                    {
                        // A request the listener could not take; once stopped, the loop ends.
                        if (_listener.IsListening)
                            Console.Error.WriteLine(ex.Message);
                    }
                }
            });
        }

        public void Dispose()
        {
            _listener.Stop();
            // Requests are served one at a time in the loop: let the one in hand finish.
            _loop?.Wait();
            _listener.Close();
        }

        private void Respond(HttpListenerContext context)
        {
            int status;
            JToken answer;
            try
            {
                lock (Data)
                {
                    status = Answer(context.Request, out answer);
                }
            }
            catch (Exception ex)
            {
                status = 400;
                answer = ex.Message;
            }
            if (status >= 400)
                answer = new JObject { ["error"] = answer };

            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>Serves one request: gives its status code and sets its answer.</summary>
        private int Answer(HttpListenerRequest request, out JToken answer)
        {
            string method = request.HttpMethod, path = request.Url.AbsolutePath;
            answer = "no such resource";

            // Any request that carries the matching refresh token gets a new access token here,
            // and client_id and client_secret are ignored, whereas Launchpad checks the client
            // credentials on a refresh.
            if (method == "POST" && path == "/authorization/token")
            {
                if (request.QueryString["type"] != "refresh" || request.QueryString["refresh_token"] != (string) Data["refresh_token"])
                {
                    answer = "refresh token refused";
                    return 401;
                }
                string newToken = Guid.NewGuid().ToString("N");
                _tokens[newToken] = DateTime.UtcNow.AddSeconds(TokenLifetimeSeconds);
                answer = new JObject { ["access_token"] = newToken, ["expires_in"] = TokenLifetimeSeconds };
                return 200;
            }

            // The User-Agent header goes unchecked here, while Basecamp answers 400 to a request
            // that lacks one.
            string bearer = request.Headers["Authorization"] ?? "";
            DateTime expiry;
            if (!bearer.StartsWith("Bearer ") || !_tokens.TryGetValue(bearer.Substring("Bearer ".Length), out expiry) || expiry < DateTime.UtcNow)
            {
                answer = "access token unknown or expired";
                return 401;
            }

            string href = Address + "/" + Data["account"]["id"];
            if (method == "GET" && path == "/authorization.json")
            {
                var account = new JObject { ["product"] = "bc3", ["id"] = Data["account"]["id"], ["name"] = Data["account"]["name"], ["href"] = href };
                answer = new JObject { ["expires_at"] = expiry, ["identity"] = Data["identity"], ["accounts"] = new JArray(account) };
                return 200;
            }

            if (!path.StartsWith("/" + Data["account"]["id"] + "/"))
                return 404;
            string route = method + " " + path.Substring(href.Length - Address.Length);
            Match match;

            if (route == "GET /projects.json")
            {
                answer = new JArray(Data["projects"].Select(p => new JObject
                {
                    ["id"] = p["id"],
                    ["name"] = p["name"],
                    ["status"] = p["status"],
                    ["url"] = href + "/projects/" + p["id"] + ".json",
                    ["dock"] = new JArray(new JObject
                    {
                        ["id"] = p["todoset_id"],
                        ["name"] = "todoset",
                        ["url"] = href + "/buckets/" + p["id"] + "/todosets/" + p["todoset_id"] + ".json"
                    })
                }));
                return 200;
            }
            if ((match = Regex.Match(route, @"^GET /buckets/(\d+)/todosets/(\d+)(\.json|/todolists\.json)$")).Success)
            {
                var project = FindProject(match.Groups[1].Value);
                if (project == null || (string) project["todoset_id"] != match.Groups[2].Value)
                    return 404;
                if (match.Groups[3].Value == ".json")
                    answer = new JObject { ["todolists_url"] = href + "/buckets/" + project["id"] + "/todosets/" + project["todoset_id"] + "/todolists.json" };
                else
                    answer = new JArray(project["todolists"].Select(l => new JObject
                    {
                        ["id"] = l["id"],
                        ["name"] = l["name"],
                        ["todos_url"] = href + "/buckets/" + project["id"] + "/todolists/" + l["id"] + "/todos.json"
                    }));
                return 200;
            }
            if ((match = Regex.Match(route, @"^GET /projects/(\d+)/people\.json$")).Success)
            {
                var project = FindProject(match.Groups[1].Value);
                if (project == null)
                    return 404;
                answer = project["people"];
                return 200;
            }
            if (route == "POST /attachments.json")
            {
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                string sgid = Guid.NewGuid().ToString("N");
                var upload = new Upload { Name = request.QueryString["name"], ContentType = request.ContentType, Bytes = body.ToArray() };
                Uploads[sgid] = upload;
                if (_uploadFolder != null)
                {
                    Directory.CreateDirectory(_uploadFolder);
                    File.WriteAllBytes(Path.Combine(_uploadFolder, sgid + "-" + Path.GetFileName(upload.Name)), upload.Bytes);
                }
                answer = new JObject { ["attachable_sgid"] = sgid };
                return 201;
            }
            if ((match = Regex.Match(route, @"^POST /buckets/(\d+)/todolists/(\d+)/todos\.json$")).Success)
            {
                var project = FindProject(match.Groups[1].Value);
                var list = project?["todolists"].FirstOrDefault(l => (string) l["id"] == match.Groups[2].Value);
                if (list == null)
                    return 404;

                var todo = JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
                var assignees = (todo["assignee_ids"] ?? new JArray()).Select(id => (string) id);
                if (string.IsNullOrWhiteSpace((string) todo["content"]))
                {
                    answer = "content must not be empty";
                    return 422;
                }
                if (assignees.Any(id => !project["people"].Any(p => (string) p["id"] == id)))
                {
                    answer = "assignee is not one of the project's people";
                    return 422;
                }
                todo["id"] = 1000 + Todos.Count;
                todo["project_id"] = project["id"];
                todo["todolist_id"] = list["id"];
                Todos.Add(todo);
                Console.WriteLine(todo.ToString(Formatting.None));
                answer = todo;
                return 201;
            }
            return 404;
        }

        private JToken FindProject(string id)
        {
            return Data["projects"].FirstOrDefault(p => (string) p["id"] == id);
        }
    }
}
