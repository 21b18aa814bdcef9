using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Valvanix.BasecampBugReporter
{
    /// <summary>
    /// Client of the Basecamp 3 API and of Launchpad, its sign-in service. Every await uses
    /// ConfigureAwait(false): Basecamp.InitializeAsync blocks on these tasks, which would hang a
    /// WinForms caller if a continuation needed the UI thread.
    /// </summary>
    public static class BasecampApi
    {
        private static readonly HttpClient _client = new HttpClient();

        /// <summary>
        /// Status code and reason of the last response that was not a success, e.g. "404 Not Found".
        /// </summary>
        public static string LastError { get; private set; }

        /// <summary>
        /// Body of the last response that was not a success.
        /// </summary>
        public static string LastErrorDetails { get; private set; }

        private static string Launchpad => Environment.GetEnvironmentVariable("BASECAMP_LAUNCHPAD_URL") ?? "https://launchpad.37signals.com";

        /// <summary>
        /// Asks Launchpad for a new access token; null on any failure.
        /// </summary>
        public static async Task<string> RefreshAsync(string refreshToken, string clientId, string clientSecret)
        {
            try
            {
                string url = string.Format("{0}/authorization/token?type=refresh&refresh_token={1}&client_id={2}&client_secret={3}",
                    Launchpad, WebUtility.UrlEncode(refreshToken), WebUtility.UrlEncode(clientId), WebUtility.UrlEncode(clientSecret));
                string json = await SendAsync(new HttpRequestMessage(HttpMethod.Post, url), null, CancellationToken.None).ConfigureAwait(false);
                return json == null ? null : (string) JObject.Parse(json)["access_token"];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The identity and accounts of authToken; null when Launchpad refuses the token.
        /// </summary>
        public static async Task<Authorization> AuthorizeAsync(string authToken)
        {
            string json = await SendAsync(new HttpRequestMessage(HttpMethod.Get, Launchpad + "/authorization.json"), authToken, CancellationToken.None).ConfigureAwait(false);
            if (json == null)
                return null;

            var auth = JsonConvert.DeserializeObject<Authorization>(json);
            auth.AccessToken = authToken;
            return auth;
        }

        public static Task<Project[]> ProjectsAsync(Authorization auth, Account account)
        {
            return GetAsync<Project[]>(auth, account.Href + "/projects.json");
        }

        public static async Task<TodoList[]> TodoListsAsync(Authorization auth, Project project)
        {
            var todoset = project.Dock.First(tool => tool["name"] == "todoset");
            var json = await GetAsync<JObject>(auth, todoset["url"]).ConfigureAwait(false);
            return await GetAsync<TodoList[]>(auth, (string) json["todolists_url"]).ConfigureAwait(false);
        }

        public static Task<Person[]> PeopleAsync(Authorization auth, Project project)
        {
            // The project's url ends in /projects/ID.json; its people are at /projects/ID/people.json.
            return GetAsync<Person[]>(auth, project.Url.Remove(project.Url.Length - ".json".Length) + "/people.json");
        }

        /// <summary>
        /// Uploads fileSize bytes of stream; the name sent is "attachment." plus the content type's subtype.
        /// </summary>
        public static async Task<Attachment> CreateAttachmentAsync(Authorization auth, Account account, Stream stream, int fileSize, string contentType, CancellationToken cancellationToken)
        {
            string name = "attachment." + contentType.Substring(contentType.IndexOf('/') + 1);
            var request = new HttpRequestMessage(HttpMethod.Post, account.Href + "/attachments.json?name=" + WebUtility.UrlEncode(name));
            request.Content = new StreamContent(stream);
            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
            request.Content.Headers.ContentLength = fileSize;

            string json = await SendAsync(request, auth.AccessToken, cancellationToken).ConfigureAwait(false);
            return json == null ? null : JsonConvert.DeserializeObject<Attachment>(json);
        }

        /// <summary>
        /// Files a to-do on todoList; its description is the HTML-encoded body with a mention of each
        /// tagged person and then each attachment. False when the service refuses it.
        /// </summary>
        public static async Task<bool> CreateTodoAsync(Authorization auth, TodoList todoList, string title, string body, Person assignee, Person[] tagged, CancellationToken cancellationToken, Attachment[] attachments)
        {
            var description = new StringBuilder(WebUtility.HtmlEncode(body).Replace(Environment.NewLine, "<br>"));
            foreach (var sgid in tagged.Select(p => p.AttachableSgid).Concat(attachments.Select(a => a.AttachableSgid)))
            {
                description.AppendFormat("<bc-attachment sgid=\"{0}\"></bc-attachment>", sgid);
            }

            string todo = JsonConvert.SerializeObject(new { content = title, description = description.ToString(), assignee_ids = new[] { assignee.Id }, notify = true });
            var request = new HttpRequestMessage(HttpMethod.Post, todoList.TodosUrl);
            request.Content = new StringContent(todo, Encoding.UTF8, "application/json");

            return await SendAsync(request, auth.AccessToken, cancellationToken).ConfigureAwait(false) != null;
        }

        private static async Task<T> GetAsync<T>(Authorization auth, string url)
        {
            string json = await SendAsync(new HttpRequestMessage(HttpMethod.Get, url), auth.AccessToken, CancellationToken.None).ConfigureAwait(false);
            if (json == null)
                throw new HttpRequestException(LastError);

            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Sends request with the bearer token (none for a null token) and gives the response's body,
        /// or null after setting LastError and LastErrorDetails when it is not a success.
        /// </summary>
        private static async Task<string> SendAsync(HttpRequestMessage request, string token, CancellationToken cancellationToken)
        {
            using (request)
            {
                if (token != null)
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                request.Headers.UserAgent.ParseAdd("Valvanix.BasecampBugReporter");

                using (var response = await _client.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                        return body;

                    LastError = (int) response.StatusCode + " " + response.ReasonPhrase;
                    LastErrorDetails = body;
                    return null;
                }
            }
        }
    }
}
