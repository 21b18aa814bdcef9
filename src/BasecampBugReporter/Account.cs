using Newtonsoft.Json;

namespace Valvanix.BasecampBugReporter
{
    public class Account
    {
        [JsonProperty("id")]
        public long Id;
        /// <summary>
        /// API base of this account; every call for its projects starts here.
        /// </summary>
        [JsonProperty("href")]
        public string Href;
    }
}
