/*
 * Project member: CreateTodoAsync assigns by Id and mentions by AttachableSgid.
 */
using Newtonsoft.Json;

namespace Valvanix.BasecampBugReporter
{
    public class Person
    {
        [JsonProperty("id")]
        public long Id;
        [JsonProperty("name")]
        public string Name;
        [JsonProperty("attachable_sgid")]
        public string AttachableSgid;
    }
}
