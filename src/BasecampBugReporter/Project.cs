using System.Collections.Generic;
using Newtonsoft.Json;

namespace Valvanix.BasecampBugReporter
{
    public class Project
    {
        [JsonProperty("id")]
        public long Id;
        [JsonProperty("name")]
        public string Name;
        [JsonProperty("status")]
        public string Status;
        [JsonProperty("url")]
        public string Url;
        /// <summary>
        /// The project's tools, each with id, name and url; the "todoset" one leads to the to-do lists.
        /// </summary>
        [JsonProperty("dock")]
        public Dictionary<string, string>[] Dock;

        public bool Archived => Status == "archived";
    }
}
