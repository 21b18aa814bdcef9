using Newtonsoft.Json;

namespace Valvanix.BasecampBugReporter
{
    public class TodoList
    {
        [JsonProperty("name")]
        public string Name;
        /// <summary>
        /// The to-do for this list is posted to this URL.
        /// </summary>
        [JsonProperty("todos_url")]
        public string TodosUrl;
    }
}
