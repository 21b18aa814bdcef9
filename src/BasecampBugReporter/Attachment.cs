/*
 * Upload result; CreateTodoAsync embeds AttachableSgid in the to-do's description.
 */
using Newtonsoft.Json;

namespace Valvanix.BasecampBugReporter
{
    public class Attachment
    {
        [JsonProperty("attachable_sgid")]
        public string AttachableSgid;
    }
}
