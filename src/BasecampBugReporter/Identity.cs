using Newtonsoft.Json;

namespace Valvanix.BasecampBugReporter
{
    public class Identity
    {
        [JsonProperty("first_name")]
        public string FirstName;
        [JsonProperty("last_name")]
        public string LastName;

        /// <summary>
        /// First and last name, as a Person's name reads.
        /// </summary>
        public string Name => FirstName + " " + LastName;
    }
}
