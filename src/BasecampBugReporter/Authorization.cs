using System;
using Newtonsoft.Json;

namespace Valvanix.BasecampBugReporter
{
    /// <summary>
    /// Launchpad's authorization.json for the access token it was asked with.
    /// </summary>
    public class Authorization
    {
        [JsonIgnore]
        public string AccessToken;
        [JsonProperty("expires_at")]
        public DateTime Expiration;
        [JsonProperty("identity")]
        public Identity Identity;
        [JsonProperty("accounts")]
        public Account[] Accounts;
    }
}
